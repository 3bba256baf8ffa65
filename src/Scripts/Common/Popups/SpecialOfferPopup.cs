/*
 * Fills an in-game popup with a single special offer and animates its opening. SetOffer reads the
 * offer kind and hands off to one setter per kind. Each setter overwrites the same shared widgets:
 * icon sprite, level label, popup header, buy-button label, header and description. All setters
 * except the artifact one zero and hide the durability bar. The unit, spell and building setters
 * also store their kind in a private field. SetPremium reads the stored monster kind.
 */
using System;
using UnityEngine;

public class SpecialOfferPopup : IngamePopup
{
	public ParticleSystem iconParticles;
	public AudioClip soundParticles;
	public UILabel PopupHeader;
	public GameObject BuyButton;
	public UILabel BuyButtonLabel;
	public UILabel lvlLabel;
	public UILabel Header;
	public UILabel Descr;
	public UISprite ArtifactIcon;
	public UISprite Durability;

	public VersusImages versusImages;
	public UITexture leftUnit, rightUnit;

	private MonsterKind monsterKind;
	private SpellKind spellKind;
	private BuildingKind buildingKind;
	internal Action onRepairSuccess;

	/// <summary>
	/// Picks two random monster kinds for the versus images. They are passed by ref, so SetTextures
	/// may replace either choice before they are used.
	/// </summary>
	protected override void ManualStart()
	{
		var left = versusImages.GetRandomMonsterKind();
		var right = versusImages.GetRandomMonsterKind();
		versusImages.SetTextures(leftUnit, rightUnit, ref left, ref right);
	}

	/// <summary>
	/// Only the header and description labels change here; the icon argument is not read.
	/// </summary>
	internal void SetText(string header, string descr, string icon)
	{
		Header.text = header;
		Descr.text = descr;
	}

	internal void SetArtifact(Artifact item)
	{
		ArtifactIcon.spriteName = item.ArtifactKind.ToString();
		ArtifactIcon.MakePixelPerfect();
		lvlLabel.text = item.Level + " [level]";
		// The bar shows wear, not remaining durability: a durability of 0.25 gives a fill of 0.75.
		Durability.fillAmount = 1 - item.Durability;
		PopupHeader.text = "[star] [FFFFFF]Супер[-] предложение - art! [star]";
		// Artifacts are priced in gold from the item itself, while every other offer kind shows a
		// ruby price.
		BuyButtonLabel.text = "Купить по цене " + item.GetBuyPrice() + " [gold]";

		Header.text = Localization.Localize(item.ArtifactKind.ToString());
		Descr.text = item.GetDescription();
	}

	override protected void AfterStartAnimation()
	{
		Utils.PlaySound(soundParticles);
		iconParticles.Play();
		// Looping is switched off after Play starts, so the current emission finishes and no new
		// cycle follows.
		iconParticles.loop = false;
	}

	private void SetPremium()
	{
		ArtifactIcon.spriteName = "vip-icon-big";
		ArtifactIcon.MakePixelPerfect();
		lvlLabel.text = string.Format("1 [level]");
		PopupHeader.text = "[star] [FFFFFF]Супер[-] предложение - premium! [star]";
		BuyButtonLabel.text = "Купить по цене 100 [ruby]";

		// The text comes from the stored monster kind, so it reflects the last SetUnit call, or
		// the enum's default value if SetUnit has not run.
		Header.text = Localization.Localize(monsterKind.ToString());
		Descr.text = Localization.Localize(monsterKind + "Descr");
		Durability.fillAmount = 0;
		Durability.enabled = false;
	}

	public void SetUnit(MonsterKind kind)
	{
		this.monsterKind = kind;
		SessionPlayer sp = Session.sessionPlayer;

		// Falls back to level 1 when there is no session player, so the cost and label still get a
		// value.
		int sessionLevel = 1;
		if (sp != null)
		{
			sessionLevel = sp.GetNextUpgradeLevel(monsterKind);
		}
		int cost = MonstersSetup.GetMonsterUpgradeCost(monsterKind, sessionLevel);
		
		ArtifactIcon.spriteName = Utils.GetSpriteName(monsterKind);
		ArtifactIcon.MakePixelPerfect(); 
		lvlLabel.text = sessionLevel + " [level]";
		PopupHeader.text = "[star] [FFFFFF]Супер[-] предложение - unit! [star]";
		BuyButtonLabel.text = "Купить по цене " + cost + " [ruby]";

		Header.text = Localization.Localize(monsterKind.ToString());
		Descr.text = Localization.Localize(monsterKind + "Descr");
		Durability.fillAmount = 0;
		Durability.enabled = false;
	}

	public void SetSpell(SpellKind kind)
	{
		this.spellKind = kind;
		SessionPlayer sp = Session.sessionPlayer;

		int sessionLevel = 1;
		if (sp != null)
		{
			sessionLevel = sp.GetNextUpgradeLevel(spellKind);
		}
		// Unlike SetUnit, the cost comes from the session player rather than a static setup table.
		int cost = sp.GetNextSpellUpgradeCost(spellKind, sessionLevel);

		ArtifactIcon.spriteName = Utils.GetSpriteName(spellKind, level: 0);
		ArtifactIcon.MakePixelPerfect();
		lvlLabel.text = sessionLevel + " [level]";
		PopupHeader.text = "[star] [FFFFFF]Супер[-] предложение - spell! [star]";
		BuyButtonLabel.text = "Купить по цене " + cost + " [ruby]";

		Header.text = Localization.Localize(spellKind.ToString());
		// Spell descriptions use the "_Desc" key suffix, unlike the "Descr" suffix used for
		// monsters.
		Descr.text = Localization.Localize(spellKind + "_Desc");
		Durability.fillAmount = 0;
		Durability.enabled = false;
	}

	public void SetBuilding(BuildingKind kind)
	{
		this.buildingKind = kind;
		var sp = Session.sessionPlayer;

		var nextLevel = sp.GetNextUpgradeLevel(buildingKind);
		var next = BuildingsSetup.GetBuildingLevelConfig(buildingKind, nextLevel);
		// The shown price is the research unlock cost of the next level's config, not of the
		// current level.
		var price = next.ResearchUnlockCost;

		ArtifactIcon.spriteName = Utils.GetSpriteName(buildingKind);
		ArtifactIcon.MakePixelPerfect();
		lvlLabel.text = nextLevel + " [level]";
		PopupHeader.text = "[star] [FFFFFF]Супер[-] предложение - building! [star]";
		BuyButtonLabel.text = "Купить по цене " + price + " [ruby]";

		Header.text = Localization.Localize(buildingKind.ToString());
		Descr.text = Localization.Localize(buildingKind + "DescriptionMedium");
		Durability.fillAmount = 0;
		Durability.enabled = false;
	}

	private void SetGoldPack(GoldPack goldPack)
	{
		ArtifactIcon.spriteName = "gold-icon";
		ArtifactIcon.MakePixelPerfect();
		// The level label shows the pack's enum name rather than a number.
		lvlLabel.text = goldPack + " [level]";
		PopupHeader.text = "[star] [FFFFFF]Супер[-] предложение - gold!! [star]";
		// The dictionary indexer throws KeyNotFoundException if the pack has no exchange-rate
		// entry.
		BuyButtonLabel.text = "Купить по цене " + RubySetup.GoldExchangeRatesDict[goldPack].Ruby + " [ruby]";

		Header.text = Localization.Localize(goldPack.ToString());
		Descr.text = Localization.Localize(goldPack + "DescriptionMedium");
		Durability.fillAmount = 0;
		Durability.enabled = false;
	}

	public void SetOffer(OfferSetup.Offer getOffer)
	{
		Debug.Log(getOffer);
		
		switch(getOffer.OfferKind)
		{
			// A None offer leaves every widget as the previous setter, or the prefab, left it.
			case OfferSetup.OfferKind.None:
				break;
			case OfferSetup.OfferKind.PremiumAccount:
				SetPremium();
				break;
			case OfferSetup.OfferKind.Artifact:
				// The artifact is built by the session player from the offer's kind and level
				// before its fields are displayed.
				SetArtifact(Session.sessionPlayer.CreateArtifact(getOffer.ArtifactKind, getOffer.Level));
				break;
			case OfferSetup.OfferKind.Monster:
				SetUnit(getOffer.MonsterKind);
				break;
			case OfferSetup.OfferKind.Spell:
				SetSpell(getOffer.SpellKind);
				break;
			case OfferSetup.OfferKind.Building:
				SetBuilding(getOffer.BuildingKind);
				break;
			case OfferSetup.OfferKind.Gold:
				SetGoldPack(getOffer.GoldPack);
				break;
			default:
				// Any kind not listed above is rejected with an exception, so no partly filled
				// popup is shown.
				throw new ArgumentOutOfRangeException();
		}
	}
}
