using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : GameTest
{
    // A campaign level as the game plays it: the scenario spawns the hero, the waves and the computer's AI send units
    // that walk the line and kill the idle hero; the player declines to resurrect and the level is lost.
    [Fact]
    public void CampaignLevelRunsUntilTheIdleHeroDiesAndTheLevelIsLost()
    {
        // The index is zero-based into the campaign's levels: 16 is level17, and 1 is level02.
        LoadCampaignLevel(16, "level17");

        var logic = (GameLogic)Object.FindObjectOfType(typeof(GameLogic));
        PreloseScreen resurrect = null;
        Monster hero = null;
        // Starts at the computer's castle (x=75) and keeps the smallest x any computer unit
        // reaches.
        int furthestEnemy = 75;
        // At most 500 × 10 = 5000 frames. The loop stops as soon as the resurrect screen appears.
        for (int i = 0; i < 500 && resurrect == null; i++)
        {
            PlayerLoop.RunFrames(10);
            // The hero is kept from the first frame he exists, so he can still be checked after
            // dying.
            hero = hero ?? The.Players.Human.Hero;
            foreach (var unit in The.Cells.GetAllUnitsForPlayer(The.Players.Computer).Where(u => u.monster != null))
                furthestEnemy = Mathf.Min(furthestEnemy, (int)unit.Position.x);
            resurrect = (PreloseScreen)Object.FindObjectOfType(typeof(PreloseScreen));
        }

        Assert.True(logic.GameStarted);
        Assert.NotNull(hero);
        Assert.False(Monster.IsAlive(hero));
        Assert.True(furthestEnemy < 30, "the computer's units walk from their castle (x=75) towards the human's");
        Assert.NotNull(resurrect);
        // The level must not end while the resurrect offer is open; only declining ends it.
        Assert.False(logic.GameEnded);

        UICamera.Click(resurrect.buttonDontResurrect);
        PlayerLoop.RunFrames(10);
        Assert.True(logic.GameEnded);
        Assert.Equal(FinishState.Lose, logic.finishState);
    }

    // The level scene's layout (the host's, as the scenes are not written): the scenario's own points (the hero's spawn,
    // his slots, where only he builds) by the player's castle, the others out of the hero's reach towards the computer's
    // castle in the order the scenario declares them. Level 2's intro walks the hero right to his lumbermill's slot.
    [Fact]
    public void SecondLevelsIntroWalksTheHeroToHisLumbermillSlotWithTheArchersFarAhead()
    {
        LoadCampaignLevel(1, "level02");

        var scenario = (Level02scenario)Object.FindObjectOfType(typeof(Level02scenario));
        bool introEnded = RunIntro();

        var hero = The.Players.Human.Hero;
        float castle = The.Players.Computer.Main.transform.position.x;
        Assert.True(introEnded, "the intro does not end");
        Assert.True(Vector3.Distance(hero.transform.position, scenario.LumbermillPoint.transform.position) <= 5);
        Assert.True(The.Players.Human.Main.transform.position.x < scenario.HeroSpawn.transform.position.x);
        Assert.True(scenario.HeroSpawn.transform.position.x < scenario.LumbermillPoint.transform.position.x);
        // A gap of more than 20 units keeps the computer's spawns out of the hero's reach.
        Assert.True(scenario.LumbermillPoint.transform.position.x + 20 < scenario.MonsterSpawn.transform.position.x);
        Assert.True(scenario.MonsterSpawn.transform.position.x < scenario.MonsterSpawn2.transform.position.x);
        Assert.True(scenario.MonsterSpawn2.transform.position.x < castle);
        // The lumbermill slot is one where only the hero's player may build.
        Assert.False(scenario.LumbermillPoint.IsAllowedToBuid(The.Players.Computer));
    }

    // The level's end wears the hero's equipped artifacts by the time played over their life time: one is worn down, one
    // breaks and stops counting as worn; the broken one is listed in the level's statistics and the victory screen's
    // reward button shows it.
    [Fact]
    public void ALevelWearsTheEquippedArtifactsAndTheVictoryScreenShowsTheOneThatBroke()
    {
        LoadCampaignLevel(16, "level17");
        var player = Session.sessionPlayer;
        System.Func<ArtifactKind, Artifact> equip = kind =>
        {
            var artifact = player.CreateArtifact(kind, 1);
            player.CollectArtifactRaw(artifact);
            Assert.True(player.EquipArtifact(artifact));
            return artifact;
        };
        var worn = equip(ArtifactKind.HydraulicServoAmplifier);
        var broken = equip(ArtifactKind.CeramicArmorPlates);
        // Small enough to break over the 300 frames played, while the other artifact wears only to
        // 0.9 to 0.9999.
        broken.Durability = 0.001f;
        PlayerLoop.RunFrames(300);

        // The win is recorded before FinishLevel applies the wear.
        Session.SessionWin();
        Session.FinishLevel(FinishState.Win);
        Assert.InRange(worn.Durability, 0.9f, 0.9999f);
        Assert.Equal(0f, broken.Durability);
        // The broken artifact no longer counts as equipped.
        Assert.Equal(new[] { worn }, player.GetEquippedArtifacts(false));
        Assert.Contains(string.Format(Localization.Localize("BrokenArtifact"), Localization.Localize(broken.ArtifactKind.ToString())), player.gameInfo.GenerateStats());
        PlayerLoop.RunFrames(100);
        Assert.True(Ui.Click("rewardButton"));
        WinScreenNewBuildings shown = null;
        // Up to 20 popups, 60 frames apart. Each popup that is not the broken-artifacts one is
        // closed, until that one shows.
        for (int i = 0; i < 20 && (shown == null || shown.HeaderName1.text != Localization.Localize("BrokenArtifactsAvailable1")); i++)
        {
            if (shown != null) UICamera.Click(shown.CloseButton.gameObject);
            PlayerLoop.RunFrames(60);
            shown = Object.FindObjectsOfType(typeof(WinScreenNewBuildings)).Cast<WinScreenNewBuildings>().LastOrDefault(p => p.gameObject.activeInHierarchy);
        }
        // If the broken-artifacts popup never showed, this fails on a null or on another popup.
        Assert.Equal(new[] { broken }, shown.artifactList);
    }

    // Level 3's intro cinematic begins with the HUD in its normal state; once it ends, the arrow key walks the hero and
    // the 1 key fires his steam shot, with no click on the HUD first.
    [Fact]
    public void AfterTheIntroTheArrowKeysMoveTheHeroAndTheAbilityKeysWork()
    {
        LoadCampaignLevel(2, "level03");
        Assert.True(RunIntro(), "the intro does not end");

        var hero = The.Players.Human.Hero;
        float x = hero.transform.position.x;
        // Held for 60 frames, the hero must move more than one unit.
        Ui.Hold(KeyCode.RightArrow, 60);
        Assert.True(hero.transform.position.x > x + 1, "the arrow key does not walk the hero");
        var shot = hero.SpellContainer.Get(SpellKind.SteamShot);
        int shots = shot.CastCount;
        // The test never passes through the main menu, so Spell1 must be bound here.
        cInput.SetKey("Spell1", "Alpha1", "Space"); // as the main menu binds it
        Ui.Hold(KeyCode.Alpha1, 30);
        Assert.True(shot.CastCount > shots, "the 1 key does not fire the steam shot");
    }

    // Level 3's girl, hit below a quarter of her life, retreats untouchable until she has healed; the hero who walks back
    // to her does not make her a target again.
    [Fact]
    public void TheRetreatingGirlStaysUntouchableWithTheHeroBesideHer()
    {
        LoadCampaignLevel(2, "level03");
        Assert.True(RunIntro(), "the intro does not end");
        var hero = The.Players.Human.Hero;
        var girl = The.gameLogic.FindAnyMonster(Player.Human, MonsterKind.RevoGirl);
        // A hit of 95% of MaxHP leaves her at 5%, below a quarter.
        girl.attackable.Hit(girl.attackable.MaxHP * 0.95f, DamageEffect.None);
        for (int i = 0; i < 100 && !girl.attackable.HasCategory(UnitCategory.Invul); i++)
            PlayerLoop.RunFrames(10);
        Assert.True(girl.attackable.HasCategory(UnitCategory.Invul), "the girl does not retreat");

        // The window is measured in game time: 12 seconds from here.
        float start = Time.time;
        PlayerLoop.RunFrames(100);
        // Walk left until within 3 units of her, one frame per step, for at most 1000 frames.
        for (int i = 0; i < 1000 && Vector3.Distance(hero.transform.position, girl.transform.position) > 3; i++)
            Ui.Hold(KeyCode.LeftArrow, 1);
        while (Time.time < start + 12)
            PlayerLoop.RunFrames(10);
        // Still below half her life, so she has not healed, yet she must stay untouchable.
        Assert.True(girl.attackable.HpPercent < 0.5f, "the girl has healed");
        Assert.True(girl.attackable.HasCategory(UnitCategory.Invul), "the girl is a target again");
    }

    // Runs the level's intro cinematic to its end.
    static bool RunIntro()
    {
        bool introSeen = false;
        // At most 3000 frames. The intro must first be seen to start, so a level that never enters
        // cinematic mode returns false.
        for (int i = 0; i < 300 && !(introSeen && !The.ui.CinematicMode); i++)
        {
            PlayerLoop.RunFrames(10);
            // The.ui may be null before the level's UI exists.
            introSeen |= The.ui != null && The.ui.CinematicMode;
        }
        return introSeen && !The.ui.CinematicMode;
    }

    // A level of a new human campaign profile, loaded through Session.LoadLevel as a level button does.
    static void LoadCampaignLevel(int index, string scene)
    {
        Scenes.Register();
        Session.GameType = GameType.Campaign;
        Session.Save = Session.sessionPlayer = SessionPlayer.CreateDefaultSave(Campaign.HumanCampaign);
        Session.LoadLevel(CampaignSetup.Campaigns[Campaign.HumanCampaign].Levels[index]);
        // At most 1000 frames. No assert here; a wrong scene fails in the caller.
        for (int i = 0; i < 100 && Application.loadedLevelName != scene; i++)
            PlayerLoop.RunFrames(10);
    }
}
