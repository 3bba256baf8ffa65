/*
 * Grants local bonuses tracked in PlayerPrefs: a daily chained reward whose day counter grows on
 * consecutive days, and premium bonuses given once each. Both produce BonusResponse entries. The
 * chained one is appended to the service's login bonuses, and the premium ones are returned to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class BonusSetup
{
    private const string ChainedBonusId = "daily_chained";
    private const string ChainedDateKey = "ChainedBonusDate";
    private const string ChainedDayKey = "ChainedBonusDay";
    private const string PremiumBonusKey = "PremiumBonus_";

    // Reward of each day of the daily chain (the daily popup shows five days)
    public static readonly List<Reward> ChainedRewards = new List<Reward>
    {
        new Reward(RewardType.GOLD, 1000),
        new Reward(RewardType.GOLD, 2000),
        new Reward(RewardType.GOLD, 3000),
        new Reward(RewardType.GOLD, 4000),
        new Reward(RewardType.GOLD, 5000),
    };

    // Given once when the premium account is bought
    public static readonly List<KeyValuePair<Bonus, Reward>> PremiumBonuses = new List<KeyValuePair<Bonus, Reward>>
    {
        new KeyValuePair<Bonus, Reward>(new Bonus("premium_gold", BonusType.VIP), new Reward(RewardType.GOLD, 10000)),
    };

    // A chained bonus a day: the chain goes on while the game is started every day, a missed day starts it again
    public static void GrantChainedBonusIfAvailable(IntegrationService service)
    {
        if (service == null || service.LoginData == null || service.LoginData.bonuses == null)
            return;

        DateTime today = DateTime.UtcNow.Date;
        int day = 0;
        DateTime lastDate;
        if (DateTime.TryParseExact(PlayerPrefs.GetString(ChainedDateKey, string.Empty), "yyyy-MM-dd",
            CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out lastDate))
        {
            // A date saved for today, or any later date, grants nothing more today.
            if (lastDate >= today)
                return;
            // Only a claim made yesterday continues the chain. An older or unreadable date leaves
            // day at 0.
            if (lastDate == today.AddDays(-1))
                day = PlayerPrefs.GetInt(ChainedDayKey, 0) + 1;
        }

        // The day wraps over the five rewards, so day 7 gets index 2, which is 3000 gold.
        var reward = ChainedRewards[day % ChainedRewards.Count];
        service.LoginData.bonuses.Add(new BonusResponse(new Bonus(ChainedBonusId, BonusType.PER_DAY_CHAINED), reward, day));

        PlayerPrefs.SetString(ChainedDateKey, today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        PlayerPrefs.SetInt(ChainedDayKey, day);
        PlayerPrefs.Save();
    }

    public static List<BonusResponse> ProcessAndGetPremiumBonuses()
    {
        var bonuses = new List<BonusResponse>();
        foreach (var premiumBonus in PremiumBonuses)
        {
            string key = PremiumBonusKey + premiumBonus.Key.bonusId;
            // A nonzero flag means the bonus was already given. The flag is set before the bonus
            // is returned, so the next call skips it.
            if (PlayerPrefs.GetInt(key, 0) != 0)
                continue;
            PlayerPrefs.SetInt(key, 1);
            bonuses.Add(new BonusResponse(premiumBonus.Key, premiumBonus.Value));
        }
        PlayerPrefs.Save();
        return bonuses;
    }
}
