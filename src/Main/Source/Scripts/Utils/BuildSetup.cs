/*
 * Decides which scenes download in which ScenesPack. Init reads flags and platform from the
 * project config, using None and Unknown when there is no config, and rebuilds both static lists.
 * The instant pack is always Loader and Loading. The other packs exist only for the web player and
 * are filled from the menus, each campaign's levels and the multiplayer scenes. A scene lands in
 * only one pack, the first that claims it, the list ends sorted by pack number, and every size
 * starts at 0.
 */
using System;
using System.Collections.Generic;

public static class BuildSetup
{
    // Scenes of the player's own download, needed before any bundle
    public static ScenesPack InstantScenes = GetInstantScenesPack(BuildFlags.None, BuildTargetGroupDaldeRio.Unknown);

    // Asset bundles downloaded after the start, in the order of Pack
    public static List<ScenesPack> OtherPacks = new List<ScenesPack>();

    /// <summary>
    /// Urls passed to SetBrokenUrl; the set keeps each one once.
    /// </summary>
    public static HashSet<string> brokenUrls = new HashSet<string>();

    public static void Init()
    {
        var config = GlobalSetup.ProjectConfig;
        var flags = config != null ? config.Flags : BuildFlags.None;
        var platform = config != null ? config.TargetPlatform : BuildTargetGroupDaldeRio.Unknown;
        InstantScenes = GetInstantScenesPack(flags, platform);
        OtherPacks = GetOtherPacks(flags, platform);
    }

    public static ScenesPack GetInstantScenesPack(BuildFlags flags, BuildTargetGroupDaldeRio platform)
    {
        // The same two scenes for any flags and platform.
        return new ScenesPack(Pack.Instant)
        {
            { SceneManager.Loader, 0L },
            { SceneManager.Loading, 0L },
        };
    }

    public static ScenesPack GetInstantScenesSize(BuildFlags flags)
    {
        // Returns the pack itself, built for GlobalSetup.Platform, with sizes of 0.
        return GetInstantScenesPack(flags, GlobalSetup.Platform);
    }

    public static void SetBrokenUrl(string url)
    {
        brokenUrls.Add(url);
    }

    // Only the web player streams its scenes from bundles; other builds hold every scene
    private static List<ScenesPack> GetOtherPacks(BuildFlags flags, BuildTargetGroupDaldeRio platform)
    {
        var packs = new List<ScenesPack>();
        if (platform != BuildTargetGroupDaldeRio.WebPlayer)
            return packs;

        AddScene(packs, Pack.MainMenu, SceneManager.MainMenu);
        AddScene(packs, Pack.MainMenuAdditive, "MainMenuAdditive");
        AddScene(packs, Pack.UpgradeScreen, "UpgradeScreen");

        // Comic scenes are packed unless the HideComix flag is set.
        bool comix = (flags & BuildFlags.HideComix) == 0;
        foreach (var campaign in CampaignSetup.Campaigns.Values)
        {
            Pack campaignPack;
            // A campaign whose name is not a Pack member is skipped with all its levels.
            if (!TryGetPack(campaign.Campaign.ToString(), out campaignPack))
                continue;
            foreach (var level in campaign.Levels)
            {
                if (comix && !string.IsNullOrEmpty(level.ComixScene))
                    AddScene(packs, PackOf(level.ComixScene, campaignPack), level.ComixScene);
                AddScene(packs, PackOf(level.Scene, campaignPack), level.Scene);
            }
        }

        foreach (var scenes in MultiplayerSetup.ScenesSets.Values)
        {
            foreach (var scene in scenes)
                AddScene(packs, Pack.Network, scene);
        }
        foreach (var scene in MultiplayerSetup.RandomScenes)
            AddScene(packs, Pack.Network, scene);

        // Orders packs by their numeric Pack value, whatever order the scenes were added in.
        packs.Sort((a, b) => ((int)a.name).CompareTo((int)b.name));
        return packs;
    }

    private static Pack PackOf(string scene, Pack campaignPack)
    {
        Pack own;
        return TryGetPack(scene, out own) ? own : campaignPack;
    }

    private static bool TryGetPack(string name, out Pack pack)
    {
        pack = Pack.None;
        // The match is on the exact, case-sensitive member name.
        if (!Enum.IsDefined(typeof(Pack), name))
            return false;
        pack = (Pack)Enum.Parse(typeof(Pack), name);
        return true;
    }

    private static void AddScene(List<ScenesPack> packs, Pack packName, string scene)
    {
        ScenesPack found = null;
        foreach (var pack in packs)
        {
            // A scene already in any pack stays there, so the menu scenes added first keep their
            // packs even if a campaign or multiplayer list repeats them.
            if (pack.ContainsKey(scene))
                return;
            if (pack.name == packName)
                found = pack;
        }
        if (found == null)
        {
            found = new ScenesPack(packName);
            packs.Add(found);
        }
        found.Add(scene, 0L);
    }
}
