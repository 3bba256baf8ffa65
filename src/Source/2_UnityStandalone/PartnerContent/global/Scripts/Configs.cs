/*
 * Per-partner settings: feature switches, item prices, and a rubies threshold for monster levels.
 * ItemPrice pairs a price with base and bonus rubies.
 */
using System.Collections.Generic;
using UnityEngine;

internal class PartnerConfig
{
	public bool ProfilesEnabled;
	public bool KeyOptionsEnabled;
	public bool FullMultiplayer;
	public bool MultiplayerDisabled;
	public bool ChatDisabled;
	public bool RealMoneyPurchaseDisabled;
	public bool AuthDisabled;
	public Dictionary<ItemType, ItemPrice> Prices = new Dictionary<ItemType, ItemPrice>();
	public int AddMonsterLevelBySpentRubies = 500;
}

internal class ItemPrice
{
	public float price;
	public int baseRubies;
	public int bonusRubies;

	public ItemPrice(float price, int baseRubies, int bonusRubies)
	{
		this.price = price;
		this.baseRubies = baseRubies;
		this.bonusRubies = bonusRubies;
	}

	/// <summary>
	/// Total rubies granted; a base of 100 and a bonus of 20 give 120.
	/// </summary>
	public int GetValue()
	{
		return baseRubies + bonusRubies;
	}
}
