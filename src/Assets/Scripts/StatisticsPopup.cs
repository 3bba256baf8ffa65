/*
 * Fills an end-of-game statistics popup from the finished match. FillData runs SetText and then
 * AddUnitsAndBuildingIcons, and that order matters: SetText loads gameInfo, currentPlayer and
 * enemyPlayer, and the icon pass reads all three. SetText picks a menu variant by game type and
 * finish state. It also starts count-up tweens for the gold, resource and experience labels and
 * fills the campaign level panel, the time label, the skill points and the win or lose headers.
 * AddUnitsAndBuildingIcons rebuilds the KindButton icons in four panels, and SetActions wires the
 * close, map, restart and quit buttons. CustomStyle and Style are serializable holders for
 * GUIStyle settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StatisticsPopup : IngamePopup {
    /// <summary>
    /// Local player's match statistics, taken from currentPlayer.gameInfo in SetText or made by
    /// GenerateGameInfo; while it is null the gold and experience labels are not filled and no
    /// icons are built.
    /// </summary>
    internal GameInfo gameInfo;
    /// <summary>
    /// Read only for the enemy wood and crystal labels, and only in Network, AfterNetwork and
    /// Skirmish games.
    /// </summary>
    internal GameInfo enemyGameInfo;
    internal string stats;

    public UIButton crossButton;
	/// <summary>
	/// Shown by the cross button instead of closing when SetActions receives at least one action;
	/// SetActions makes it persistent and gives it this popup as parent.
	/// </summary>
	public IngamePopup BeforeClosePopup;
    public UIButton ButtonMap;
    public UIButton ButtonRestart;
    public UIButton ButtonQuit;

    /// <summary>
    /// Of these three menu roots, SetText leaves exactly one active.
    /// </summary>
    public GameObject MenuMultiplayerShare;
    public GameObject MenuMultiplayer;
    public GameObject MenuCampaign;
    public UILabel StatsTmpLabel;

    /// <summary>
    /// Cloned once per listed kind into the four panels below.
    /// </summary>
    public KindButton kindButtonPrefab;
    /// <summary>
    /// The first UILabel found under each of these panels is a header that is disabled once the
    /// panel has entries.
    /// </summary>
    public GameObject UnitsLostPanel;
    public GameObject UnitsKilledPanel;
    public GameObject BuildingsLostPanel;
    public GameObject BuildingsKilledPanel;

    public UITexture LeftUnit;
    public UITexture RightUnit;
    /// <summary>
    /// SetTextures takes both monster kinds by ref, so it can change them before they reach the
    /// account buttons.
    /// </summary>
    public VersusImages alternativeTextures;
    public FriendSmallButton MyAccount;
    public FriendSmallButton EnemyAccount;
    public UILabel EnemyStatusText;
    public UILabel MyStatusText;

    public GameObject VictoryHeader, LoseHeader;

    public UILabel TimeLabel;
    public UILabel MyWoodText;
    public UILabel MyCrystalText;
    /// <summary>
    /// Hidden whenever the enemy resource labels are not filled.
    /// </summary>
    public GameObject EnemyResourcesObject;
    public UILabel EnemyWoodText;
    public UILabel EnemyCrystalText;

    public UILabel RewardGoldText;
    public UILabel BonusGoldText;
    public UILabel FoundGoldText;
    public UILabel TotalGoldText;
    /// <summary>
    /// Hidden when SpentGold is zero or less, so no "- 0" line appears.
    /// </summary>
    public UILabel SpentGoldText;

    public UILabel BattleExpText;
	public UILabel RewardExpText;
    public UILabel SkillExpText;
    public UILabel ArtifactExpText;
    public UILabel TotalExpText;

    /// <summary>
    /// Active only in campaign games, where FillLevelData fills it.
    /// </summary>
    public GameObject LevelDescrPanel;
	public UILabel LevelStarsLabel;
    public UILabel LevelNameLabel;
    public UILabel LevelDescrLabel;
    public UILabel LevelRewardEasyLabel;
    public UILabel LevelRewardNormalLabel;
    public UILabel LevelRewardHardLabel;
    public UILabel LevelRewardInsaneLabel;
    public UISprite LevelRewardEasyCheck;
    public UISprite LevelRewardNormalCheck;
    public UISprite LevelRewardHardCheck;
    public UISprite LevelRewardInsaneCheck;
    public UILabel LevelMyGoldLabel;
    public UILabel LevelMyRubyLabel;


    public UILabel SkillPointsText;
    /// <summary>
    /// Hidden by RefreshSkillPoints when there are no free skill points.
    /// </summary>
    public UIButton SkillPointsButton;
    public UISprite ExpSlider;
    public UILabel ExpCurrentExp;
    public UILabel ExpNextExp;
    public UILabel ExpCurrentLevel;
    public UILabel CurrentCharNameText;

    // data
    private SessionPlayer currentPlayer;
    /// <summary>
    /// May stay null, with a warning; the enemy kill icons pass it on to KindButton.SetKind.
    /// </summary>
    private SessionPlayer enemyPlayer;
    /// <summary>
    /// Overwritten by the game logic's duration whenever game logic exists; GenerateGameInfo sets a
    /// random 0–10000 value.
    /// </summary>
    private float gameDuration;
    /// <summary>
    /// Drives the header switch and the share menu; Disconnected counts as a win for the headers
    /// only.
    /// </summary>
    private FinishState finishState;

    // alt
    private MonsterKind leftPlayerMonsterKind, rightPlayerMonsterKind;
    /// <summary>
    /// Copied from currentPlayer in SetText and sent with the share call.
    /// </summary>
    private DifficultyLevel difficultyLevel;

    /// <summary>
    /// Animates the bar and labels for progress inside the current hero level, so it reads
    /// currentPlayer, which SetText sets first. Example: previous-level threshold 1000, next 2000,
    /// current 1500 gives progress 0.5 and a width of 416 of 832.
    /// </summary>
    private void UpdateExp() {
        float currentExp = currentPlayer.CurrentExperience;
        float currentMinExp = currentPlayer.GetExpForPrevLevel();
        float nextExp = currentPlayer.GetExpForNextLevel();
        float currentLevel = currentPlayer.CurrentHeroLevel;

        // If experience is below the previous-level threshold, the threshold drops to it, so
        // progress becomes 0 rather than negative.
        currentMinExp = Mathf.Min(currentMinExp, currentExp);

        // Capped at 1 so experience past the next threshold fills the bar without overflowing its
        // width.
        float progress = Math.Min(1, (currentExp - currentMinExp) / ( nextExp - currentMinExp ));
        const float sliderWidth = 832f;
        int width = (int)(sliderWidth * progress);
        const float expTime = 0.8f;
        // The width grows from 0 to the target over 0.8 seconds with ease-out.
        var expSliderAnim = TweenWidth.Begin(ExpSlider, expTime, width);

        expSliderAnim.from = 0;
        expSliderAnim.method = UITweener.Method.EaseOut;

        // The label starts at the level's lower bound and counts up to currentExp over the same
        // 0.8 seconds.
        ExpCurrentExp.text = "" + currentMinExp;

        TweenLabelText expAnim = TweenLabelText.Begin(ExpCurrentExp.gameObject, expTime, (int)currentExp);
        expAnim.format = "{0:#,0}";
        expAnim.method = UITweener.Method.EaseOut;

        // The Xp unit word is chosen with currentMinExp as its count, not nextExp.
        ExpNextExp.text = "/" + string.Format("{0:#,0}", nextExp) + Utils.GetUnits((int) currentMinExp, "Xp", " [aaeeff]{1}[-]");

        ExpCurrentLevel.text = currentLevel + "";
    }

    /// <summary>
    /// Replaces the session data with generated statistics, a random duration and a random finish
    /// state. It also writes a random experience value (0–999) for the local hero in its current
    /// campaign group and hands both infos to the local and enemy session players.
    /// </summary>
    private void GenerateGameInfo() {
        this.gameInfo = GuiTestUtils.GenerateGameInfo();
        this.enemyGameInfo = GuiTestUtils.GenerateGameInfo();
        gameDuration = UnityEngine.Random.Range(0, 10000);
        finishState = Utils.GetRandomEnum<FinishState>();
        SessionPlayer sp = The.Players.Local.sessionPlayer;
        sp.SessionProgress[sp.CurrentCampaignGroup].Experience[ sp.HeroMonster ] = UnityEngine.Random.Range(0, 1000);
        sp.gameInfo = gameInfo;
        The.Players.Local.Enemy.sessionPlayer.gameInfo = enemyGameInfo;
    }

    /// <summary>
    /// The popup is filled as soon as it starts.
    /// </summary>
    protected override void ManualStart()
    {
        FillData();
    }

    public void FillData()
    {
        SetText();
        AddUnitsAndBuildingIcons();
    }
    /// <summary>
    /// Same two steps as FillData, but generated data is put in place first.
    /// </summary>
    public void FillRandomData()
    {
        GenerateGameInfo();
        SetText();
        AddUnitsAndBuildingIcons();
    }
    
    /// <summary>
    /// Does nothing without game logic; RefreshSkillPoints is passed as the callback so the skill
    /// point text updates after a pick.
    /// </summary>
    public void OpenSkillPickWindow() {
        Debug.Log("Opening level up window!");
        if(The.gameLogic != null){
            The.gameLogic.gui.ShowLevelupWindow(false, RefreshSkillPoints);
        }
    }

    public void OpenSkillInfoPopup() {
        Debug.Log("Opening skill info popup!");
        GuiBase.OpenSkillInfoPopup(this.currentPlayer, null);
    }

    /// <summary>
    /// Order matters here: finishState and gameDuration come from game logic first. currentPlayer
    /// must be set before UpdateExp, FillLevelData and RefreshSkillPoints read it. If currentPlayer
    /// is null, gameInfo and enemyGameInfo keep their earlier values, such as generated ones.
    /// </summary>
    private void SetText() {
        if (The.gameLogic != null) {
            finishState = The.gameLogic.finishState;
            gameDuration = The.gameLogic.GetGameDuration();
        }
        // Outside campaign games the player's own account button does not react to clicks.
        if( Session.GameType != GameType.Campaign ) {
            MyAccount.collider.enabled = false;
        }
        // Campaign gets the campaign menu. Other modes get the share menu only on a Win with an
        // integration service that can share, and the plain multiplayer menu otherwise.
        if (Session.GameType == GameType.Campaign) {
            NGUITools.SetActive(MenuCampaign, true);
            NGUITools.SetActive(MenuMultiplayer, false);
            NGUITools.SetActive(MenuMultiplayerShare, false);
        } else if ( finishState == FinishState.Win  &&
                   Session.IntegrationServiceExists() &&
                   Session.IntegrationService.CanShare()) {
            NGUITools.SetActive(MenuCampaign, false);
            NGUITools.SetActive(MenuMultiplayer, false);
            NGUITools.SetActive(MenuMultiplayerShare, true);
        } else {
            NGUITools.SetActive(MenuCampaign, false);
            NGUITools.SetActive(MenuMultiplayer, true);
            NGUITools.SetActive(MenuMultiplayerShare, false);
        }

        currentPlayer = Utils.GetPlayer();
        leftPlayerMonsterKind = Session.GetMyMonster();
        rightPlayerMonsterKind = Session.GetEnemyMonster();

        if (currentPlayer != null) {
            difficultyLevel = currentPlayer.DifficultyLevel;
            gameInfo = currentPlayer.gameInfo;

            enemyPlayer = Utils.GetEnemyPlayer();
            if (enemyPlayer != null) {
                enemyGameInfo = enemyPlayer.gameInfo;
            } else
            {
                Debug.LogWarning("Enemy player is null!");
            }
            // The hero's enum name is used as its localization key.
            CurrentCharNameText.text = Localization.Localize(currentPlayer.HeroMonster.ToString());
        }
        alternativeTextures.SetTextures(LeftUnit, RightUnit, ref leftPlayerMonsterKind, ref rightPlayerMonsterKind);
        // With an integration service, both account buttons get profile info plus the monster
        // kind; without one, only the kind.
        if (Session.IntegrationServiceExists())
        {
            MyAccount.SetFriendInfo(Session.IntegrationService.GetMyInfo(), leftPlayerMonsterKind);
            EnemyAccount.SetFriendInfo(Session.IntegrationService.GetOpponentInfo(), rightPlayerMonsterKind);
        }
        else
        {
            MyAccount.SetFriendInfo(leftPlayerMonsterKind);
            EnemyAccount.SetFriendInfo(rightPlayerMonsterKind);
        }
        UpdateExp();

        if (gameInfo != null) {

            // The total includes spent gold, e.g. TotalGold 300 and SpentGold 50 show "+ 350",
            // with "- 50" shown on the spent line.
            SetLabelText(TotalGoldText, gameInfo.TotalGold + gameInfo.SpentGold, "+ {0:#,0}");
			SetLabelText( BonusGoldText, gameInfo.lastWinGoldOnce, "+ {0:#,0} [gold]" );
			SetLabelText( RewardGoldText, gameInfo.lastWinGoldEveryWin, "+ {0:#,0} [gold]" );
			SetLabelText( FoundGoldText, gameInfo.CollectedGold, "+ {0:#,0} [gold]" );

            if (gameInfo.SpentGold > 0) {
                SetLabelText( SpentGoldText, gameInfo.SpentGold, "- {0:#,0} [gold]" );
            } else
            { // hide text
                NGUITools.SetActive(SpentGoldText.gameObject, false);
            }

			SetLabelText( MyWoodText, gameInfo.TotalResourcesGenerated[ResourceType.Wood], "+ {0:#,0} [wood]" );
			SetLabelText( MyCrystalText, gameInfo.TotalResourcesGenerated[ResourceType.Crystal], "+ {0:#,0} [crystal]" );

            // The five-argument overload turns "{0}" into the number format and "{1}" into the
            // localized Xp unit for this value.
            SetLabelText( BattleExpText, gameInfo.GetXpForKillWithourBonusses(), "+ {0} [aaeeff]{1}[-]", "{0:#,0}", "Xp" );
            SetLabelText( RewardExpText, gameInfo.GetBattleOnceRewardXp(), "+ {0} [aaeeff]{1}[-]", "{0:#,0}", "Xp" );
            SetLabelText( SkillExpText, gameInfo.GetSkillXp(), "+ {0} [aaeeff]{1}[-]", "{0:#,0}", "Xp" );
            SetLabelText( ArtifactExpText, gameInfo.GetArtifactXp(), "+ {0} [aaeeff]{1}[-]", "{0:#,0}", "Xp" );
            SetLabelText( TotalExpText, gameInfo.GetTotalXp(), "+ {0} [aaeeff]{1}[-]", "{0:#,0}", "Xp" );
            

        } else {
            Debug.LogWarning("Gameinfo = null!");
        }
        
        // Enemy resources appear only in versus modes with enemy data. Otherwise the enemy block
        // is hidden and the level panel is shown only in campaign.
        if (enemyGameInfo != null &&
            (Session.GameType == GameType.Network ||
             Session.GameType == GameType.AfterNetwork ||
             Session.GameType == GameType.Skirmish)) {
			SetLabelText( EnemyWoodText, enemyGameInfo.TotalResourcesGenerated[ResourceType.Wood], "+ {0:#,0} [wood]" );
			SetLabelText( EnemyCrystalText, enemyGameInfo.TotalResourcesGenerated[ResourceType.Crystal], "+ {0:#,0} [crystal]" );
            NGUITools.SetActive(LevelDescrPanel, false);
        } else {
            NGUITools.SetActive(EnemyResourcesObject, false);
			if( Session.GameType == GameType.Campaign ) {
                NGUITools.SetActive(LevelDescrPanel, true);
                FillLevelData();
			} else {
                NGUITools.SetActive(LevelDescrPanel, false);
			}
        }

        // Campaign games with a current level use a time format that also carries the level index.
        if (Session.GameType == GameType.Campaign && Session.CurrentLevel != null )
        {
            LevelConfig config = Session.CurrentLevel;
            TimeLabel.text = String.Format(Localization.Localize("StatisticsGameTimeLevel"),
                config.Index,
                Utils.ToFullStringTime(gameDuration)
                );
        }
        else
        {
            TimeLabel.text = String.Format(Localization.Localize("StatisticsGameTime"),
                Utils.ToFullStringTime(gameDuration)
                );

        }
        
        RefreshSkillPoints();

        // Win and Disconnected show the victory header, None and Lose the defeat header; any other
        // state leaves both headers as they were.
        switch (finishState) {
            case FinishState.Win:
            case FinishState.Disconnected:
                NGUITools.SetActive(VictoryHeader, true);
                NGUITools.SetActive(LoseHeader, false);
                Utils.Localize(MyStatusText, "StatisticsWinner");
                Utils.Localize(EnemyStatusText, "StatisticsLoser");
                break;
            case FinishState.None:
            case FinishState.Lose:
                NGUITools.SetActive(VictoryHeader, false);
                NGUITools.SetActive(LoseHeader, true);
                Utils.Localize(MyStatusText, "StatisticsLoser");
                Utils.Localize(EnemyStatusText, "StatisticsWinner");
                break;
        }


    }
    
    /// <summary>
    /// Shows the free point count in green when it is above zero and otherwise hides the button;
    /// this method never shows the button again once hidden.
    /// </summary>
    private void RefreshSkillPoints() {
        if (currentPlayer !=null && currentPlayer.CurrentSkillPoints > 0) {
            SkillPointsText.text = Utils.GetUnits( currentPlayer.CurrentSkillPoints, "FreeSkillPoints", "[00ff00]{0}[-] {1}");
        } else {
            NGUITools.SetActive(SkillPointsButton.gameObject, false);
        }
    }

    /// <summary>
    /// Shares the sum of earlier and newly earned reward stars together with the stored difficulty.
    /// </summary>
    public void Share() {
        Session.IntegrationService.ShareWin(gameInfo.RewardStarsOld + gameInfo.RewardStars , difficultyLevel);
    }

	/// <summary>
	/// Campaign only, and it needs a non-null currentPlayer and Session.CurrentLevel. The stars
	/// line reads "earned / needed [star]", with the earned count green when it is enough for the
	/// level and red when it is not.
	/// </summary>
	private void FillLevelData() {
		LevelConfig config = Session.CurrentLevel;
		string levelName = config.Name;

        if (currentPlayer.IsStarsEnoughtForLevel(levelName, currentPlayer.CurrentCampaign))
        {
            LevelStarsLabel.text = "[00dd00]" +
                currentPlayer.GetTotalStarsEarnedAndBought(currentPlayer.CurrentCampaign) +
                "[-] / " + CampaignSetup.Campaigns[currentPlayer.CurrentCampaign].GetNeededStartForLevel(config.Index) + " [star]";
        }
        else
        {
            LevelStarsLabel.text =  "[FF0000]"+
                currentPlayer.GetTotalStarsEarnedAndBought(currentPlayer.CurrentCampaign) 
                + "[-] / " + CampaignSetup.Campaigns[currentPlayer.CurrentCampaign].GetNeededStartForLevel(config.Index) +
                " [star]";
        }


        // Endless levels (EndlessIndex above 0) show the player's next endless level number and a
        // shared description instead of per-level texts.
        if (config.EndlessIndex > 0)
        {
            LevelNameLabel.text = string.Format(Localization.Localize("EndlessLevelIndex"), currentPlayer.GetNextEndlessLevel());
            Utils.Localize(LevelDescrLabel, "EndlessLevelIndexDescr" );
        }
        else
        {
            // Level texts are looked up under the level name plus "Name" and "Descr".
            Utils.Localize(LevelNameLabel, levelName + "Name");
            Utils.Localize(LevelDescrLabel, levelName + "Descr");
        }

        // A difficulty's check mark is hidden unless the level was completed at that difficulty;
        // nothing here turns it back on.
        if (!currentPlayer.IsLevelCompletedAt(levelName, DifficultyLevel.Easy)) {
			NGUITools.SetActive( LevelRewardEasyCheck.gameObject, false );
		}
        if (!currentPlayer.IsLevelCompletedAt(levelName, DifficultyLevel.Normal))
        {
			NGUITools.SetActive( LevelRewardNormalCheck.gameObject, false );
		}
        if (!currentPlayer.IsLevelCompletedAt(levelName, DifficultyLevel.Hard))
        {
			NGUITools.SetActive( LevelRewardHardCheck.gameObject, false );
		}
        if (!currentPlayer.IsLevelCompletedAt(levelName, DifficultyLevel.Insane))
        {
            NGUITools.SetActive( LevelRewardInsaneCheck.gameObject, false );
		}

        // Each label shows the gold paid per win at that difficulty for this level.
        LevelRewardEasyLabel.text = currentPlayer.GetWinGoldEveryWin(DifficultyLevel.Easy, config) + " [gold]";
        LevelRewardNormalLabel.text = currentPlayer.GetWinGoldEveryWin(DifficultyLevel.Normal, config) + " [gold]";
        LevelRewardHardLabel.text = currentPlayer.GetWinGoldEveryWin(DifficultyLevel.Hard, config) + " [gold]";
        LevelRewardInsaneLabel.text = currentPlayer.GetWinGoldEveryWin(DifficultyLevel.Insane, config) + " [gold]";


        // Rubies appear only with an integration service; gold comes from Session.sessionPlayer,
        // not from currentPlayer.
        if (Session.IntegrationServiceExists() )
        {
            LevelMyRubyLabel.text = Session.IntegrationService.Get(WealthType.RUBIES) + " [ruby]";
        }
        LevelMyGoldLabel.text = Session.sessionPlayer.CurrentGold + " [gold]";


    }

    /// <summary>
    /// Counts the label up from 0 to value over one second with ease-out; TweenLabelText applies
    /// the format to each shown number.
    /// </summary>
    private void SetLabelText(UILabel label, int value, string format)
    {
        float time = 1f;
        TweenLabelText anim = TweenLabelText.Begin(label.gameObject, time, value);

        anim.from = 0;
        anim.format = format;
        anim.method = UITweener.Method.EaseOut;
    }

    /// <summary>
    /// Builds the tween format in two stages. With format "+ {0} [aaeeff]{1}[-]", valueFormat
    /// "{0:#,0}" and unit word "Xp", the tween gets "+ {0:#,0} [aaeeff]Xp[-]", so only the number
    /// changes while it animates.
    /// </summary>
    private void SetLabelText(UILabel label, int value, string format, string valueFormat, string units)
    {
        string unit = Utils.GetUnits(value, units, "{1}");
        float time = 1f;
        TweenLabelText anim = TweenLabelText.Begin(label.gameObject, time, value);

        anim.from = 0;
        anim.format = string.Format( format, valueFormat, unit);
        anim.method = UITweener.Method.EaseOut;
    }

    /// <summary>
    /// Rebuilds the icon grids for own units, killed enemy units, own buildings and killed enemy
    /// buildings. Each panel has its own column counter starting at 0, and the panel total goes to
    /// SetPosition as the second argument.
    /// </summary>
    internal void AddUnitsAndBuildingIcons() {
        if (gameInfo == null) {
            return;
        }
        Dictionary<MonsterKind, int> builtUnits = gameInfo.monstersBuilt;
        Dictionary<MonsterKind, int> lostUnits = gameInfo.monstersLost;
        Dictionary<BuildingKind, int> builtBuildings = gameInfo.buildingsBuilt;
        Dictionary<BuildingKind, int> lostBuildings = gameInfo.buildingsLost;

        int numberOfUnitsForPanels = 0;
        int numberOfEnemyUnitsForPanels = 0;
        int numberOfBuildingsForPanels = 0;
        int numberOfEnemyBuildingsForPanels = 0;

        //calculate the total amount of monsters and buildings to devide them between the panels
        numberOfUnitsForPanels = SumKinds(builtUnits, lostUnits);
        numberOfEnemyUnitsForPanels = gameInfo.monstersKilled.Count;
        numberOfBuildingsForPanels = SumKinds(builtBuildings, lostBuildings);
        numberOfEnemyBuildingsForPanels = gameInfo.buildingsKilled.Count;

        //if there are buildings/monsters to show, hide the header texts
        if (numberOfUnitsForPanels > 0) {
            UILabel unitsLostLabel = UnitsLostPanel.GetComponentsInChildren<UILabel>(true)[0];
            unitsLostLabel.enabled = false;
        }
        if (numberOfEnemyUnitsForPanels > 0) {
            UILabel enemyUnitsLostLabel = UnitsKilledPanel.GetComponentsInChildren<UILabel>(true)[0];
            enemyUnitsLostLabel.enabled = false;
        }
        if (numberOfBuildingsForPanels > 0) {
            UILabel buildingsLostLabel = BuildingsLostPanel.GetComponentsInChildren<UILabel>(true)[0];
            buildingsLostLabel.enabled = false;
        }
        if (numberOfEnemyBuildingsForPanels > 0) {
            UILabel enemyBuildingsLostLabel = BuildingsKilledPanel.GetComponentsInChildren<UILabel>(true)[0];
            enemyBuildingsLostLabel.enabled = false;
        }

        // Old buttons are removed before new ones are added, so filling the popup again does not
        // stack duplicates.
        DestroyOldButtons();

        int column = 0;
        // Each built kind gets one button showing lost out of built. The matching lost entry is
        // removed from gameInfo.monstersLost itself, so the next loop sees only kinds that were
        // lost but never built.
        foreach (var pair in builtUnits) {

            //add icon for units built, didn't lose
            MonsterKind monsterKind = pair.Key;
            MonsterConfig monsterConfig = MonstersSetup.GetMonsterConfig(monsterKind, true);
            // Kinds of the Effects race get no icon.
            if(monsterConfig.UnitConfig.Race == Race.Effects)
            {
                continue;
            }
            KindButton unitsLostButton = NGUITools.AddChild(UnitsLostPanel, kindButtonPrefab.gameObject).GetComponent<KindButton>();
            int unitsBuilt = pair.Value;
            int unitsLost = 0;
            if (lostUnits.ContainsKey(monsterKind)) {
                unitsLost = lostUnits[monsterKind];
                lostUnits.Remove(monsterKind);
            }

            unitsLostButton.SetKind(monsterKind, currentPlayer, gameInfo.MonsterLevelBuilt[monsterKind]);
            unitsLostButton.SetText(unitsLost, unitsBuilt);
            unitsLostButton.SetPosition(column, numberOfUnitsForPanels);
            column++;
        }
        // Only kinds lost without ever being built remain here; they show as lost out of 0 built,
        // with the level taken from MonsterLevelLost.
        foreach (var pair in lostUnits) {
            //add icon for units built and lost
            MonsterKind monsterKind = pair.Key;
            MonsterConfig monsterConfig = MonstersSetup.GetMonsterConfig(monsterKind, true);
            if (monsterConfig.UnitConfig.Race == Race.Effects) {
                continue;
            }
            KindButton unitsLostButton = NGUITools.AddChild(UnitsLostPanel, kindButtonPrefab.gameObject).GetComponent<KindButton>();
            int unitsLost = pair.Value;
            int unitsBuilt = 0;

            unitsLostButton.SetKind(monsterKind, currentPlayer, gameInfo.MonsterLevelLost[monsterKind]);
            unitsLostButton.SetText(unitsLost, unitsBuilt);
            unitsLostButton.SetPosition(column, numberOfUnitsForPanels);
            column++;
        }

        column = 0;
        // Enemy unit kills are keyed by kind and show only the kill count; their level comes from
        // MonsterLevelKilled and the owner is enemyPlayer.
        foreach (var pair in gameInfo.monstersKilled) {
            //add icon for enemy units killed
            MonsterKind monsterKind = pair.Key;
            MonsterConfig monsterConfig = MonstersSetup.GetMonsterConfig(monsterKind, true);
            if (monsterConfig.UnitConfig.Race == Race.Effects) {
                continue;
            }
            KindButton enenemyUnitsKilledButton = NGUITools.AddChild(UnitsKilledPanel, kindButtonPrefab.gameObject).GetComponent<KindButton>();
            enenemyUnitsKilledButton.SetKind(monsterKind, enemyPlayer, gameInfo.MonsterLevelKilled[monsterKind]);
            enenemyUnitsKilledButton.SetText(pair.Value.ToString());
            enenemyUnitsKilledButton.SetPosition(column, numberOfEnemyUnitsForPanels);
            column++;
        }

        column = 0;
        // Same merge as for units: lost counts join the built button and are removed from
        // gameInfo.buildingsLost.
        foreach (var pair in builtBuildings) {
            //add icon for bulidings built, didn't lose
            BuildingKind buildingKind = pair.Key;
            // Buildings with the Main role get no icon in any of the building panels.
            if(BuildingsSetup.GetBuildingRole(buildingKind) == BuildingRole.Main) {
                continue;
            }
            KindButton buildingLostButton = NGUITools.AddChild(BuildingsLostPanel, kindButtonPrefab.gameObject).GetComponent<KindButton>();
            int buildingsBuilt = pair.Value;
            int buildingsLost = 0;
            if (lostBuildings.ContainsKey(buildingKind)) {
                buildingsLost = lostBuildings[buildingKind];
                lostBuildings.Remove(buildingKind);
            }
            buildingLostButton.SetKind(buildingKind, currentPlayer, gameInfo.BuildingsLevelBuilt[buildingKind]);
            buildingLostButton.SetText(buildingsLost, buildingsBuilt);
            buildingLostButton.SetPosition(column, numberOfBuildingsForPanels);
            column++;
        }
        foreach (var pair in lostBuildings) {
            //add icon for bulidings built and lost
            BuildingKind buildingKind = pair.Key;
            if (BuildingsSetup.GetBuildingRole(buildingKind) == BuildingRole.Main) {
                continue;
            }
            KindButton buildingLostButton = NGUITools.AddChild(BuildingsLostPanel, kindButtonPrefab.gameObject).GetComponent<KindButton>();
            int buildingsLost = pair.Value;
            int buildingsBuilt = 0;
            buildingLostButton.SetKind(buildingKind, currentPlayer, gameInfo.BuildingsLevelLost[buildingKind]);
            buildingLostButton.SetText(buildingsLost, buildingsBuilt);
            buildingLostButton.SetPosition(column, numberOfBuildingsForPanels);
            column++;
        }

        column = 0;
        foreach (var pair in gameInfo.buildingsKilled) {
            //add icon for enemy bulidings destroyed
            BuildingKind buildingKind = pair.Key;
            if (BuildingsSetup.GetBuildingRole(buildingKind) == BuildingRole.Main) {
                continue;
            }
            KindButton buildingKilledButton = NGUITools.AddChild(BuildingsKilledPanel, kindButtonPrefab.gameObject).GetComponent<KindButton>();
            buildingKilledButton.SetKind(buildingKind, enemyPlayer, gameInfo.BuildingsLevelKilled[buildingKind]);
            buildingKilledButton.SetText(pair.Value.ToString());
            buildingKilledButton.SetPosition(column, numberOfEnemyBuildingsForPanels);
            column++;
        }
    }

    /// <summary>
    /// Counts distinct kinds across built and lost. Example: built {A, B} and lost {B, C} gives 2 +
    /// 1 = 3.
    /// </summary>
    private int SumKinds(Dictionary<BuildingKind, int> builtB, Dictionary<BuildingKind, int> lostB) {
        int sum = builtB.Count;
        foreach (var item in lostB) {
            if (!builtB.ContainsKey(item.Key)) {
                sum++;
            }
        }
        return sum;
    }

    private int SumKinds(Dictionary<MonsterKind, int> built, Dictionary<MonsterKind, int> lost) {
        int sum = built.Count;
        foreach (var item in lost) {
            if (!built.ContainsKey(item.Key)) {
                sum++;
            }
        }
        return sum;
    }

    /// <summary>
    /// Removes every KindButton under the popup, inactive ones included, at once rather than at the
    /// end of the frame.
    /// </summary>
    private void DestroyOldButtons() {
        foreach (KindButton button in GetComponentsInChildren<KindButton>(true)) {
            NGUITools.DestroyImmediate(button.gameObject);
        }
    }

    /// <summary>
    /// With at least one action, the cross opens BeforeClosePopup and the map and restart buttons
    /// run their actions; a button whose action is null is disabled. Quit loads the main menu. With
    /// no actions, closing the popup loads the main menu. In both cases Escape acts like the cross
    /// button.
    /// </summary>
    public void SetActions(Action onPrepareAction, Action onRestartAction)
    { 
        // Loads the "MainMenu" scene, passing false as the second argument.
        Action newOnCloseAction = ()=>{ 
            Session.LoadScene("MainMenu", false);
        };
		if( onPrepareAction != null || onRestartAction != null ) {
			BeforeClosePopup.parentPopup = this;
			BeforeClosePopup.persistent = true;
			UIEventListener.Get (crossButton.gameObject).onClick = delegate(GameObject go) {
				BeforeClosePopup.StartAnimation();
			};
			UIEventListener.Get (ButtonMap.gameObject).onClick = delegate(GameObject go) {
				onPrepareAction();
			};
			UIEventListener.Get (ButtonRestart.gameObject).onClick = delegate(GameObject go) {
				onRestartAction();
			};
			UIEventListener.Get (ButtonQuit.gameObject).onClick = delegate(GameObject go) {
                newOnCloseAction();
            };
            if (onPrepareAction == null) {
                Utils.SetEnabled(ButtonMap.transform, false);
            }
            if (onRestartAction == null) {
                Utils.SetEnabled(ButtonRestart.transform, false);
            }
		} else { // normal case
			onClose = newOnCloseAction;
			UIEventListener.Get (crossButton.gameObject).onClick = delegate(GameObject go) {
				Close();
			};
		}
        onEscButton = crossButton.gameObject;
    }
}

/// <summary>
/// Pairs a GUIStyle with a font size; Serializable so Unity can store and edit it on components.
/// </summary>
[Serializable]
public class CustomStyle
{
    public GUIStyle Style;
    public int FontSize;
}

/// <summary>
/// Groups the message styles and the window background into one serializable set.
/// </summary>
[Serializable]
public class Style
{
    public CustomStyle MesssageCentredStyle;
    public CustomStyle MesssageSubCentredStyle;
    public CustomStyle MesssageToolStyle;
    public GUIStyle WindowBackground;
}
