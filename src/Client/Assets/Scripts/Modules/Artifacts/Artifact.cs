/*
 * Represents an owned artifact item: its kind, level, serial, durability and optional expiry.
 * Prices and upgrade data come from its kind's entry in ArtifactsSetup. The ownership checks look
 * up the serial in the player's artifact collection and, on a miss, set Serial to -1 through
 * Destroy before returning false.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class Artifact
{
	public float Durability;
	public DateTime? expireDate;
	
	internal StandartItemSlot CurrentSlot;

	public Artifact()
	{
	}

	public Artifact(ArtifactKind artifactKind, int level, int serial)
	{
		Level = level;
		Serial = serial;
		ArtifactKind = artifactKind;
	}

	public ArtifactKind ArtifactKind { get; private set; }
	public pint Level { get; private set; }
	public int Serial { get; private set; }

	public ArtifactsConfig Config
	{
		get { return ArtifactsSetup.Artifacts[ArtifactKind]; }
	}

	public bool CanExpire()
	{
		return expireDate != null;
	}

	/// <summary>
	/// Returns true both when no expiry date is set and when the date has passed.
	/// </summary>
	public bool IsExpired()
	{
		return expireDate == null || expireDate < DateTime.Now;
	}

	public bool CanBeEquipped(SessionPlayer player)
	{
		if (!player.Artifacts.ContainsKey(Serial))
		{
			Destroy();
			return false;
		}

		// An artifact can be equipped only when its durability is above a small epsilon and its
		// kind maps to a real slot.
		return Durability > 0.0001f && GetSlot() != ArtifactSlot.None;
	}

	public ArtifactSlot GetSlot()
	{
		return Config.Slot;
	}

	public string GetDescription()
	{
		return Localization.Localize(ArtifactKind + "Descr");
	}

	/// <summary>
	/// A level of 0 means the artifact's current level is used.
	/// </summary>
	public string GetStatsDescription(SessionPlayer player, int level=0)
	{
		if (level == 0)
		{
			level = Level;
		}
		return Config.ArtifactDescription(ArtifactKind, level, player);
	}

	public bool CanUpgrade(SessionPlayer player)
	{
		if (!player.Artifacts.ContainsKey(Serial))
		{
			Destroy();
			return false;
		}
		return Level < Config.MaxArtifactLevel;
	}

	public int GetUpgradeCost()
	{
		// Without a dedicated upgrade cost, falls back to one hundredth of the buy price using
		// integer division: 250 gives 2.
		if(Config.UpgradeCostGold != null)
		{
			return Config.UpgradeCostGold.GetIntValue(Level);
		}
		return Config.BuyPriceGold.GetIntValue(Level)/100;
	}

	public float GetUpgradeProbability()
	{
		return Config.UpgradeProbability.GetValue(Level);
	}
		
	public bool CanSell(SessionPlayer player)
	{
		if (!player.Artifacts.ContainsKey(Serial))
		{
			Destroy();
			return false;
		}
		return Config.CanSell;
	}

	public int GetSellPrice()
	{
		// Without a sell price, uses half the buy price. The result is scaled by durability,
		// rounded to a multiple of 10 and held to at least 10: price 150 at durability 0.6 gives 9
		// tens, so 90.
		float resultPrice = Config.SellPriceGold != null ? Config.SellPriceGold.GetValue(Level) : (Config.BuyPriceGold.GetValue(Level) / 2);
		
		return Mathf.Max(10, Mathf.RoundToInt(resultPrice * Durability / 10f) * 10);
	}

	public int GetRepairPriceRubies()
	{
		return Mathf.FloorToInt(Config.RepairCostRubies.GetValue(Level));
	}

	public int GetRepairPriceGold()
	{
		return Mathf.FloorToInt(Config.RepairCostGold.GetValue(Level));
	}

	public int GetBuyPrice()
	{
		return (Mathf.FloorToInt(Config.BuyPriceGold.GetValue(Level)));
	}

	public void IncreaseLevel()
	{
		Level = Level + 1;
	}

	public int ExpireAfter()
	{
		if (expireDate != null)
		{
			// Returns whole seconds until expiry, truncated; the value is negative once the date
			// has passed, and 0 when no expiry is set.
			return (int)((TimeSpan)(expireDate - DateTime.Now)).TotalSeconds;
		}

		return 0;
	}

	public void Destroy()
	{
		Serial = -1;
	}

	public bool CanRepair(SessionPlayer player)
	{
		if (!player.Artifacts.ContainsKey(Serial))
		{
			Destroy();
			return false;
		}
		// Any durability below about 1 counts as repairable.
		return Durability < 0.9999f;
	}

	public override string ToString()
	{
		return string.Format("ArtifactKind: {0}, Level: {1}, Serial: {2}, Durability: {3}, ExpireDate: {4}", ArtifactKind, Level, Serial, Durability, expireDate);
	}
}
