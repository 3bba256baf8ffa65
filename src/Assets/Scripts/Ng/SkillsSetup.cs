/*
 * Holds the skill settings per campaign. The static constructor builds one table per campaign,
 * each from its own HeroSkills call, so the campaigns share contents but not instances. Lookups
 * fall back to the human campaign's table for a campaign without one. ShowInUI decides from a
 * skill's config whether the player is shown the skill.
 */
using System.Collections.Generic;

public static class SkillsSetup
{
    public static readonly Dictionary<Campaign, Dictionary<SkillKind, SkillConfig>> Skills;

    static SkillsSetup()
    {
        // Each campaign gets a fresh dictionary of new configs, so changing one campaign's configs
        // leaves the others untouched.
        Skills = new Dictionary<Campaign, Dictionary<SkillKind, SkillConfig>>
        {
            { Campaign.HumanCampaign, HeroSkills() },
            { Campaign.NatureCampaign, HeroSkills() },
            { Campaign.AliensCampaign, HeroSkills() },
        };
    }

    private static Dictionary<SkillKind, SkillConfig> HeroSkills()
    {
        var skills = new Dictionary<SkillKind, SkillConfig>();
        Add(skills, new SkillConfig { Kind = SkillKind.MaxHp });
        Add(skills, new SkillConfig { Kind = SkillKind.AutoHealSpeed });
        Add(skills, new SkillConfig { Kind = SkillKind.EnergyRegenSpeed, LocalizeByRace = true });
        Add(skills, new SkillConfig { Kind = SkillKind.MaxEnergy, LocalizeByRace = true });
        Add(skills, new SkillConfig { Kind = SkillKind.Armor });
        Add(skills, new SkillConfig { Kind = SkillKind.Speed });
        Add(skills, new SkillConfig { Kind = SkillKind.Vision });
        Add(skills, new SkillConfig { Kind = SkillKind.Luck });
        Add(skills, new SkillConfig { Kind = SkillKind.Wisdom });
        Add(skills, new SkillConfig { Kind = SkillKind.ReloadSpeed, LocalizeByRace = true });
        Add(skills, new SkillConfig { Kind = SkillKind.ShotPerMinute, LocalizeByRace = true });
        Add(skills, new SkillConfig { Kind = SkillKind.MaxBullets, LocalizeByRace = true });
        Add(skills, new SkillConfig { Kind = SkillKind.UpgradeChance });
        // given on level up (ExpSetup.MandatorySkillsForLevelup), never picked by the player
        Add(skills, new SkillConfig { Kind = SkillKind.Learner, MaxLevel = 5, Hide = true });
        return skills;
    }

    /// <summary>
    /// Entries are keyed by the config's own Kind. Dictionary.Add throws on a duplicate kind, so
    /// each kind may be added only once per table.
    /// </summary>
    private static void Add(Dictionary<SkillKind, SkillConfig> skills, SkillConfig config)
    {
        skills.Add(config.Kind, config);
    }

    public static Dictionary<SkillKind, SkillConfig> GetSkillsForCampaign(Campaign campaign)
    {
        Dictionary<SkillKind, SkillConfig> skills;
        if (Skills.TryGetValue(campaign, out skills))
            return skills;
        return Skills[Campaign.HumanCampaign];
    }

    public static SkillConfig GetSkillConfig(Campaign campaign, SkillKind skillKind)
    {
        SkillConfig config;
        if (GetSkillsForCampaign(campaign).TryGetValue(skillKind, out config))
            return config;
        // Returns null when the campaign's table lacks the kind; ShowInUI treats that as hidden.
        return null;
    }

    public static bool ShowInUI(SessionPlayer player, SkillKind skillKind)
    {
        var config = GetSkillConfig(player.CurrentCampaign, skillKind);
        // A skill is hidden when it is unknown, flagged Hide, or has a MaxLevel of 0 or less. For
        // example, Learner has Hide set, so it stays hidden despite its MaxLevel of 5.
        if (config == null || config.Hide || config.MaxLevel <= 0)
            return false;
        // Race.None means any race; otherwise the player's race must match.
        return config.Race == Race.None || config.Race == player.Race;
    }
}
