using System.Collections.Generic;

public static class WavesSetup
{
    private const int Endless = 100000000;

    public static readonly Dictionary<string, WaveConfig> Configs = new Dictionary<string, WaveConfig>();

    static WavesSetup()
    {
        foreach (var campaign in CampaignSetup.Campaigns.Values)
        {
            if (campaign.InitialHumanPlayer == null || !campaign.DefaultPlayers.ContainsKey(Player.Computer))
                continue;

            Race enemyRace = campaign.DefaultPlayers[Player.Computer].Race;
            foreach (var level in campaign.Levels)
            {
                // the first mission of a campaign is fully scripted
                if (level.Index == 1)
                    continue;

                Configs[level.Name] = MakeCampaignWaves(level, enemyRace);
            }
        }
    }

    // One endless wave per enemy tier opened at this mission: the first tier from the start,
    // every next tier a minute later; the first tier wave grows by one monster every ten waves.
    private static WaveConfig MakeCampaignWaves(LevelConfig level, Race enemyRace)
    {
        var config = new WaveConfig { LevelName = level.Name, Waves = new List<Wave>() };
        int maxTier = System.Math.Min(4, 1 + (level.Index - 1) / 6);
        for (int tier = 1; tier <= maxTier; tier++)
        {
            List<MonsterKind> monsters;
            if (!TiersSetup.Monsters[enemyRace].TryGetValue(tier, out monsters) || monsters.Count == 0)
                continue;

            var wave = new Wave(monsters[0], Player.Computer,
                startTime: 30.0f + 60.0f * (tier - 1),
                numberOfWaves: Endless,
                waveDuration: 10.0f,
                monsterCoountInWave: tier == 1 ? 1 + level.Index / 8 : 1,
                delayBetweenWaves: 40.0f + 20.0f * (tier - 1));
            if (tier == 1)
            {
                wave.Add(new WaveCurve(1, Endless, 0.0f, 0.1f, 0.0f));
            }
            config.Waves.Add(wave);
        }
        return config;
    }

    public static WaveConfig GetConfig(string levelName)
    {
        WaveConfig config;
        if (levelName != null && Configs.TryGetValue(levelName, out config))
            return config;
        return null;
    }
}
