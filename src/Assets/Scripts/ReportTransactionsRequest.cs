/*
 * Carries a list of transactions to the wealth endpoint and applies a completed purchase to the
 * player's wealth. Ruby packs and any unlisted item type credit rubies, and the credit is doubled
 * when the UltimateRuby artifact is owned. The premium account grants its enchant, appends the
 * premium bonuses to the login data and then shows the gifts popup.
 */
using System.Collections.Generic;
using UnityEngine;

class ReportTransactionsRequest : Request
{
    public List<Transaction> transactions;

    public ReportTransactionsRequest(List<Transaction> transactions)
    {
        this.transactions = transactions;
    }

    public override string url
    {
        get { return "wealth"; }
    }
}

public static class DefaultPurchaseCallback
{

	/// <summary>
	/// The balance argument is never read; only amountAdded decides the credit. For example, 100 is
	/// credited as 200 when UltimateRuby is owned.
	/// </summary>
	public static void PurchaseMade (ItemType type, int balance, int amountAdded)
	{
		switch (type)
		{
		case ItemType.purchase_100_rubies:
		case ItemType.purchase_250_rubies:
		case ItemType.purchase_750_rubies:
		case ItemType.purchase_2000_rubies:
		case ItemType.purchase_30_rubies:
		case ItemType.purchase_55_rubies:
		case ItemType.purchase_120_rubies:
		case ItemType.purchase_260_rubies:
		case ItemType.purchase_700_rubies:
		case ItemType.purchase_1500_rubies:
		default:
			// The listed ruby cases fall into default, so an unrecognized item type is also
			// credited as rubies.
			if(Session.LoadSave().HasArtifact(ArtifactKind.UltimateRuby))
			{
				Debug.Log("Has UltimateRuby, doubling bought rubies");
				amountAdded *= 2;
			}

			// Добавляем руб.
			Session.IntegrationService.Add(WealthType.RUBIES,amountAdded, TransactionType.PurchaseRubies);
			break;

		case ItemType.premium_account:
			Session.IntegrationService.GiveEnchant(WealthType.PREMIUM_ACCOUNT);
			Session.IntegrationService.LoginData.bonuses.AddRange(BonusSetup.ProcessAndGetPremiumBonuses());
			Session.IntegrationService.ShowGiftsAndBonusesPopup();
			break;
		}
	}
}
