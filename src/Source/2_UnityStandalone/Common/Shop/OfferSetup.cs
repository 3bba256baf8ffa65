/*
 * Chooses one shop offer to show the player at a game event. Offers is the catalogue, which the
 * static constructor copies into OffersDict by id, and Events gives a weight per offer id for each
 * campaign and event. GetOffer loads the save and asks GetAllowedOffers for the offers not yet
 * shown for this event that still fit the player. It then picks one by weight, marks it as shown
 * and saves. If nothing is left, the shown marks for the event are cleared and the list is built
 * again.
 */
using System.Collections.Generic;
using UnityEngine;

public static class OfferSetup
{
	#region Data
	/// <summary>
	/// One catalogue entry; Fit reads only the field that matches OfferKind.
	/// </summary>
	public class Offer
	{
		public OfferId		Id;
		public OfferKind	OfferKind;

		public MonsterKind	MonsterKind;
		public SpellKind	SpellKind;
		public ArtifactKind	ArtifactKind;
		public BuildingKind	BuildingKind;
		public int			Level;
		/// <summary>
		/// An artifact offer is hidden when the player owns the same kind with Level +
		/// MaxArtifactLevelDelta &gt; offer Level. With an offer Level of 5, an owned level 2 gives
		/// 5 &gt; 5, which is false, so the offer is shown; an owned level 3 gives 6 &gt; 5, so it
		/// is hidden.
		/// </summary>
		public int			MaxArtifactLevelDelta = 3;
		public GoldPack		GoldPack;

		/// <summary>
		/// Reports whether the offer still means anything to this player. Unlock kinds ask the
		/// session, premium shows only to non-premium accounts, gold always fits, and an unknown
		/// kind logs an error and returns false.
		/// </summary>
		public bool Fit(SessionPlayer session)
		{
			switch(OfferKind)
			{
				case OfferKind.Spell: return session.CanUnlockSpell(SpellKind);
				case OfferKind.Monster: return session.CanUnlockMonster(MonsterKind);
				case OfferKind.Building: return session.CanUnlockBuilding(BuildingKind);
				case OfferKind.PremiumAccount: return !Session.IntegrationService.IsPremiumAccount();
				case OfferKind.Artifact:
					bool buyArtifact = true;
					// The first owned artifact that blocks the offer ends the search.
					foreach (var a in session.Artifacts)
					{
						if (a.Value.ArtifactKind == ArtifactKind && a.Value.Level + MaxArtifactLevelDelta > Level)
						{
							buyArtifact = false;
							break;
						}
					}
					return buyArtifact;
				case OfferKind.Gold:
					return true;//allways show gold offer
				default:
					Debug.LogError("Unknown offer " + OfferKind);
					return false;
			}
		}

		public override string ToString()
		{
			return string.Format("Id: {0}, OfferKind: {1}, MonsterKind: {2}, SpellKind: {3}, ArtifactKind: {4}, BuildingKind: {5}, Level: {6}, MaxArtifactLevelDelta: {7}, GoldPack: {8}", Id, OfferKind, MonsterKind, SpellKind, ArtifactKind, BuildingKind, Level, MaxArtifactLevelDelta, GoldPack);
		}
	}

	public enum OfferKind
	{
		None,
		PremiumAccount,
		Artifact,
		Monster,
		Spell,
		Building,
		Gold,
	}

	/// <summary>
	/// Ids must be unique, because the static constructor adds each one to OffersDict with Add,
	/// which throws on a duplicate key.
	/// </summary>
	static readonly List<Offer> Offers = new List<Offer>
	{
		new Offer{ Id = OfferId.PremiumAccount,	OfferKind = OfferKind.PremiumAccount },
		new Offer{ Id = OfferId.SomeSpell,		OfferKind = OfferKind.Spell,		SpellKind = SpellKind.JetPack },
		new Offer{ Id = OfferId.SecondUnit,		OfferKind = OfferKind.Monster,		MonsterKind = MonsterKind.Hammer },
		new Offer{ Id = OfferId.Boiler,			OfferKind = OfferKind.Building,		BuildingKind = BuildingKind.Boiler },
		new Offer{ Id = OfferId.Artifact,		OfferKind = OfferKind.Artifact,		ArtifactKind = ArtifactKind.PlatinumReactionCatalyst, Level = 5 },
		new Offer{ Id = OfferId.Gold,			OfferKind = OfferKind.Gold,			GoldPack = GoldPack.Pack100 },
	};
	#endregion


	#region Events
	/// <summary>
	/// Weights per campaign and event. Campaign.Human + 1 and + 2 are the two enum values after
	/// Human. Their tables are empty, so GetOffer returns null for those campaigns.
	/// </summary>
	static readonly Dictionary<Campaign, Dictionary<OfferEvent, Dictionary<OfferId, float>>> Events = new Dictionary<Campaign, Dictionary<OfferEvent, Dictionary<OfferId, float>>>
	{
		{
			Campaign.Tutorial, new Dictionary<OfferEvent, Dictionary<OfferId, float>>
			{
				{
					OfferEvent.GameStart, new Dictionary<OfferId, float>
					{
						{OfferId.PremiumAccount,	1},
						{OfferId.Artifact,			1},
						{OfferId.SecondUnit,		1},
						{OfferId.SomeSpell,			1},
						{OfferId.Gold,				1},
						{OfferId.Boiler,			1},
					}
				},
				{
					OfferEvent.LevelLose, new Dictionary<OfferId, float>
					{
						{OfferId.Boiler,			1},
					}
				},
			}
		},
		{
			Campaign.Human, new Dictionary<OfferEvent, Dictionary<OfferId, float>>
			{
				{OfferEvent.GameStart, new Dictionary<OfferId, float> {}},
				{OfferEvent.LevelLose, new Dictionary<OfferId, float> {}},
			}
		},
		{
			Campaign.Human + 1, new Dictionary<OfferEvent, Dictionary<OfferId, float>>
			{
				{OfferEvent.GameStart, new Dictionary<OfferId, float> {}},
				{OfferEvent.LevelLose, new Dictionary<OfferId, float> {}},
			}
		},
		{
			Campaign.Human + 2, new Dictionary<OfferEvent, Dictionary<OfferId, float>>
			{
				{OfferEvent.GameStart, new Dictionary<OfferId, float> {}},
				{OfferEvent.LevelLose, new Dictionary<OfferId, float> {}},
			}
		},
	};
	#endregion

	public static int OfferMaskCount = 1;

	static readonly Dictionary<OfferId, Offer> OffersDict = new Dictionary<OfferId, Offer>();
	static OfferSetup()
	{
		foreach (var offer in Offers)
		{
			OffersDict.Add(offer.Id, offer);
		}
	}

	/// <summary>
	/// Returns null when there is no save, no active campaign, no Events entry for the campaign or
	/// event, or no eligible offer even after the reset.
	/// </summary>
	public static Offer GetOffer(OfferEvent currentEvent)
	{
		var session = Session.LoadSave();
		if(session == null || session.CurrentCampaign == Campaign.None) return null;
		float weightSum;
		var offers = GetAllowedOffers(currentEvent, Session.Save, out weightSum);
		if(offers == null) return null;
		if (offers.Count == 0)
		{
			Debug.Log("Cleaning offers for " + currentEvent);
			// Clears the shown mark of every id configured for this event, so offers shown before
			// become eligible again on the second call.
			foreach (var id in Events[session.CurrentCampaign][currentEvent])
			{
				session.CancelShowOffer(currentEvent, id.Key);
			}
			offers = GetAllowedOffers(currentEvent, Session.Save, out weightSum);
		}
		// Weighted pick: subtract each weight until chance drops below zero. With weights 1, 1, 1
		// (sum 3) and chance 1.5, the steps give 0.5 and then -0.5, so the second offer is chosen.
		var chance = Random.Range(0, weightSum);
		Debug.Log("Offer count " + offers.Count);
		foreach (var offer in offers)
		{
			chance -= offer.Value;
			if (chance < 0)
			{
				// Marking the offer before saving keeps it out of later picks for this event until
				// the reset above.
				session.SetOfferShown(currentEvent, offer.Key);
				Session.SoftSave();
				return OffersDict[offer.Key];
			}
		}
		return null;
	}

	/// <summary>
	/// Builds a filtered copy of the event's weights and returns their total in sum. It logs an
	/// error and returns null when the campaign or the event is missing from Events.
	/// </summary>
	static Dictionary<OfferId, float> GetAllowedOffers(OfferEvent currentEvent, SessionPlayer player, out float sum)
	{
		sum = 0;
		Dictionary<OfferEvent, Dictionary<OfferId, float>> campaignOffers;
		if (!Events.TryGetValue(player.CurrentCampaign, out campaignOffers))
		{
			Debug.LogError("No " + player.CurrentCampaign + " in OffersSetup");
			return null;
		}
		Dictionary<OfferId, float> eventOffers;
		if (!campaignOffers.TryGetValue(currentEvent, out eventOffers))
		{
			Debug.LogError("No " + player.CurrentCampaign + "::" + currentEvent + " in OffersSetup");
			return null;
		}
		var result = new Dictionary<OfferId, float>();
		foreach (var offer in Events[player.CurrentCampaign][currentEvent])
		{
			var id = offer.Key;
			// An id listed in Events but missing from Offers throws KeyNotFoundException here.
			var offerObject = OffersDict[id];
			if (player.ShowedOffer(currentEvent, offerObject.Id) || !offerObject.Fit(player))
			{
				continue;
			}
			Debug.Log("Allowed offer " + offerObject);
			sum += offer.Value;
			result.Add(id, offer.Value);
		}
		return result;
	}
}
