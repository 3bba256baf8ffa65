/*
 * Exercises a profile's life in Session and SessionPlayer. A won level is saved to PlayerPrefs,
 * read back after a reload and merged with a level's initial progress. Saves are refused when
 * edited against their hash or when written in a newer format, and gold altered behind its
 * encoding marks the game as hacked and blocks saving. The constructor clears the Session statics
 * and JsonHelper's hacking state so each test starts with no profile.
 */
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using Xunit;

public class ProgressTests : GameTest
{
    public ProgressTests()
    {
        Session.sessionPlayer = null;
        Session.Save = null;
        Session.CurrentLevel = null;
        Session.GameType = GameType.None;
        JsonHelper.ClearHacking();
    }

    [Fact]
    public void ProfileIsCreatedPlayedThroughALevelSavedLoadedBackAndMerged()
    {
        Session.StartSingleplayerWithCampaign(Campaign.HumanCampaign);
        LevelConfig level = Session.CurrentLevel;
        Assert.Equal(1, level.Index);
        Session.sessionPlayer.DifficultyLevel = DifficultyLevel.Insane;
        Session.SessionWin(); // NativeScenario.PreWin: the win is certain
        Session.SoftSave();
        int gold = Session.sessionPlayer.CurrentGold;
        int experience = Session.sessionPlayer.CurrentExperience;
        Assert.True(gold > 0 && experience > 0);

        // the next start of the game reads the profile from PlayerPrefs
        PlayerPrefs.Reload();
        // Both in-memory references are cleared, so LoadSave has to read the profile back from the
        // reloaded PlayerPrefs.
        Session.sessionPlayer = null;
        Session.Save = null;
        SessionPlayer loaded = Session.LoadSave();
        Assert.Equal(DifficultyLevel.Insane, loaded.CompletedLevels[level.Name]);
        Assert.True(loaded.IsLevelUnlocked(CampaignSetup.Campaigns[Campaign.HumanCampaign].GetLevelName(2)));
        Assert.Equal(gold, loaded.CurrentGold);
        Assert.Equal(experience, loaded.CurrentExperience);
        // A first-level win on Insane is worth 4 stars.
        Assert.Equal(4, loaded.GetTotalStarsEarnedAndBought(Campaign.HumanCampaign));

        // the next level's own player merges in: what the profile has stays, what it lacks is added
        loaded.Merge(new InitialProgress
        {
            SessionProgress = new SessionProgress
            {
                MonsterLevel = { { MonsterKind.RevoGirl, 0 }, { MonsterKind.Hammer, 2 } },
            },
        });
        // Merging keeps the higher level: RevoGirl stays at 1 despite the merged 0, and Hammer is
        // added at 2.
        Assert.Equal(1, (int)loaded.MonsterLevel[MonsterKind.RevoGirl]);
        Assert.Equal(2, (int)loaded.MonsterLevel[MonsterKind.Hammer]);
        // The merged progress names no hero, so the profile's SteamHero stays.
        Assert.Equal(MonsterKind.SteamHero, loaded.HeroMonster);
    }

    [Fact]
    public void SavesEditedOutsideTheGameOrFromANewerVersionAreRefused()
    {
        SessionPlayer player = SessionPlayer.CreateDefaultSave(Campaign.HumanCampaign);
        string hash;
        string text = player.GetSaveTextAndHash(out hash);
        // The untouched text loads with its own hash.
        Assert.Equal(Campaign.HumanCampaign, SessionPlayer.LoadProgressFromBytes(hash, Encoding.UTF8.GetBytes(text)).CurrentCampaign);

        // the server (IntegrationService.LoadServerSave) hands back what was sent: edited, it no longer matches its hash
        var edited = Assert.Throws<InvalidSaveException>(() =>
            SessionPlayer.LoadProgressFromBytes(hash, Encoding.UTF8.GetBytes(text.Replace("level01", "level24"))));
        Assert.Equal("SaveHashWrong", edited.error);

        // Raising the Format field by one also breaks the hash, yet the error reported is
        // SaveFromNewerVersion, so the newer format is reported ahead of the hash mismatch.
        string newerText = text.Replace("\"Format\":" + GlobalSetup.CurrentSaveFormatVersion, "\"Format\":" + (GlobalSetup.CurrentSaveFormatVersion + 1));
        var newer = Assert.Throws<InvalidSaveException>(() => SessionPlayer.LoadProgressFromBytes(hash, Encoding.UTF8.GetBytes(newerText)));
        Assert.Equal("SaveFromNewerVersion", newer.error);
    }

    [Fact]
    public void GoldChangedInMemoryIsDetectedAndNotSaved()
    {
        SessionPlayer player = SessionPlayer.CreateDefaultSave(Campaign.HumanCampaign);
        player.AddGold(500);
        try
        {
            // a memory editor changes the stored number behind its encoding
            pint gold = player.Gold[Campaign.HumanCampaign];
            // Unsafe.As reads the start of the pint as a plain int and adds 1000 to the raw stored
            // value, bypassing pint's encoding.
            Unsafe.As<pint, int>(ref gold) += 1000;
            player.Gold[Campaign.HumanCampaign] = gold;
            // Writing the altered value back is not noticed; detection comes only when the value
            // is read.
            Assert.False(GameLogic.WasHacked);

            int seen = player.CurrentGold;
            Assert.True(GameLogic.WasHacked);
            player.SaveProgress();
            // Once the hack is flagged, SaveProgress leaves no save behind.
            Assert.False(SessionPlayer.HasSave());
        }
        finally
        {
            // The static WasHacked flag is reset through reflection so later tests are not treated
            // as hacked.
            typeof(pint).GetProperty("WasHacked").SetValue(null, false);
        }
    }
}
