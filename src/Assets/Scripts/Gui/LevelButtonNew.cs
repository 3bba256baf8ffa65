/*
 * Drives one level marker on the world map, reading its level's state from Session and setting
 * sprites, star bar, dialog bubble, tweens and visibility to match. Awake caches the child parts
 * by name and applies levelIndex. Because the class runs in edit mode, Update repeats that outside
 * play mode, where SetLevelIndex instead draws a fixed preview and renames and sizes the button
 * for the scene. Hover sets the world map description. A click, reached directly or through a drag
 * followed by selection, opens the difficulty selector for the cached level; the endless marker
 * first has Session choose an endless level.
 */
using UnityEngine;
using quateMex;

[ExecuteInEditMode]
public class LevelButtonNew : MonoBehaviour
{

    /// <summary>
    /// Index passed to the campaign config to look up the level name and LevelConfig; SetLevelIndex
    /// also writes it back.
    /// </summary>
    public int levelIndex;
    public bool bossLevel = false;
    public bool endlessLevel = false;
    /// <summary>
    /// Campaign level name for levelIndex, used as the key for the completion, unlock and star
    /// lookups.
    /// </summary>
    private string levelName = "";

    public GameObject textureOnCompleted;
    public GameObject textureOnActive;

    private UISprite icon;
    private UISprite dialogWindow;
    private UILabel label;
    private UISprite starsUndone;
    private UISprite starsDone;
    private Transform dialog;
    private Transform stars;
    private Transform dots;
    private LevelConfig currentLevel;

    /// <summary>
    /// Holds this button's own object after a drag on it, letting OnSelect treat the following
    /// selection as a click; cleared after every select, drop or click.
    /// </summary>
    private GameObject dragObject;


    void Awake()
    {
        // These lookups assume the Icon, Dialog, Stars and Dots children and their named sub-parts
        // exist; SetLevelIndex uses all of them.
        icon = transform.FindChild("Icon").GetComponent<UISprite>();
        dialog = transform.FindChild("Dialog");
        stars = transform.FindChild("Stars");
        dots = transform.FindChild("Dots");
        label = dialog.FindChild("Label").GetComponent<UILabel>();
        dialogWindow = dialog.FindChild("DialogWindow").GetComponent<UISprite>();
        starsDone = stars.FindChild("StarsDone").GetComponent<UISprite>();
        starsUndone = stars.FindChild("StarsUndone").GetComponent<UISprite>();
        SetLevelIndex(levelIndex);
    }

    void Update()
    {
        // Runs only in the editor outside play mode, so the preview follows inspector edits to
        // levelIndex, bossLevel and endlessLevel; during play this does nothing.
        if (Application.isEditor && !Application.isPlaying)
        {
            Debug.Log("Setting level index!");
            SetLevelIndex(levelIndex);
        }
    }

    internal void SetPosition(int j, int i)
    {
    }

    public void OnHover(bool isOver)
    {
		// UpgradeScreen is looked up on each hover, and its world map is used without a null
		// check. Entering sets the description for this level, or 0 for the endless marker;
		// leaving resets it to 0.
		UpgradeScreen upgradeScreen = FindObjectOfType(typeof(UpgradeScreen)) as UpgradeScreen;
        if (isOver)
        {
			if(endlessLevel){
				upgradeScreen.worldMap.SetWorldMapDescription(0);
			}else{
				upgradeScreen.worldMap.SetWorldMapDescription (levelIndex);
			}
        }
        else
        {
            upgradeScreen.worldMap.SetWorldMapDescription(0);
        }
    }

    void OnSelect(bool selected)
    {
        // Runs OnClick only when the selection follows a drag recorded on this same button.
        if (selected && dragObject == gameObject)
        {
            OnClick();
        }
        dragObject = null;
    }

    void OnDrag(Vector2 delta)
    {
        dragObject = gameObject;
    }

    void OnDrop(GameObject go)
    {
        dragObject = null;
    }

    public void OnClick()
    {
        // For the endless marker, Session chooses the level at click time rather than using
        // levelIndex, and currentLevel is replaced with that choice.
        if (endlessLevel)
        {
            Session.ChooseEndlessLevel();
            currentLevel = Session.CurrentLevel;
        }
        dragObject = null;
        GuiBase.ShowDifficultySelector(currentLevel, false);
    }

    public void ResetLevelIndex()
    {
        SetLevelIndex(levelIndex);
    }

    internal void SetLevelIndex(int index)
    {
        // Runtime branch; in the editor outside play mode, the else branch draws a preview that
        // needs no Session data.
        if (!Application.isEditor || Application.isPlaying)
        {
            // Both highlight textures start hidden; only the completed or unlocked states turn
            // them back on.
            if (textureOnActive != null)
            {
                NGUITools.SetActive(textureOnActive, false);
            }
            if (textureOnCompleted != null)
            {
                NGUITools.SetActive(textureOnCompleted, false);
            }
            levelName = Session.CurrentCampaignConfig.GetLevelName(index);
            currentLevel = Session.CurrentCampaignConfig.GetLevelByIndex(index);


            levelIndex = index;
            label.text = string.Format(Localization.Localize("MapLevel"), index);

            if (!GlobalSetup.Cheats && !Session.sessionPlayer.IsLevelUnlocked(levelName) && !Session.sessionPlayer.IsLevelCompleted(levelName) && Session.sessionPlayer.AllLevelsCompleted())
            {
            }

            // Stars come from the stored completion value for this level, or 0 if it is not
            // completed.
            int starCount = 0;
            if (Session.sessionPlayer != null && Session.sessionPlayer.IsLevelCompleted(levelName))
            {
                //level is completed!
                starCount = Session.ToStars(Session.sessionPlayer.CompletedLevels[levelName]);
            }
            
            // The star bar has 4 slots of 20 units. The done part is 20 per earned star and the
            // undone part fills the rest; either part is hidden at zero. E.g. 3 stars give widths
            // of 60 and 20, and 4 stars hide the undone part.
            if(starCount > 0){
                starsDone.width = 20 * starCount;
                NGUITools.SetActive(starsDone.gameObject, true);
            }else {
                NGUITools.SetActive(starsDone.gameObject, false);
            }
            if(starCount < 4) {
                starsUndone.width = 20 * (4 - starCount);
                NGUITools.SetActive(starsUndone.gameObject, true);
            }else {
                NGUITools.SetActive(starsUndone.gameObject, false);
            }


            
            label.enabled = true;
            // States are checked in order: completed, unlocked, endless available, and otherwise
            // locked.
            if (Session.sessionPlayer != null && Session.sessionPlayer.IsLevelCompleted(levelName))
            {
                //level is COMPLETED!
                if (textureOnCompleted != null)
                {
                    NGUITools.SetActive(textureOnCompleted,true);
                }

                NGUITools.SetActive(stars.gameObject, true);
                NGUITools.SetActive(dialog.gameObject, true);
                icon.spriteName = "level-map-done";
                // Completed levels get blue hover and pressed tints and a blue dialog and dots.
                GetComponent<UIButton>().hover = new Color(0, 0.8f, 1);
                GetComponent<UIButton>().pressed = new Color(0, 0.2f, 0.5f);
                dialogWindow.spriteName = "blue-map-dialog";
                foreach (UISprite dot in dots.GetComponentsInChildren<UISprite>())
                {
                    dot.spriteName = "blue-map-dot";
                }
                NGUITools.SetActive(this.gameObject, true);
            }
            else if (Session.sessionPlayer != null && Session.sessionPlayer.IsLevelUnlocked(levelName))
            {
                if (bossLevel)
                {
                    icon.spriteName = "level-map-boss-current";
                    icon.MakePixelPerfect();
                }
                else
                {
                    icon.spriteName = "level-map-current";
                    icon.MakePixelPerfect();
                }
                NGUITools.SetActive(stars.gameObject, false);
                NGUITools.SetActive(dialog.gameObject, true);
                if (textureOnActive != null)
                {
                    NGUITools.SetActive(textureOnActive,true);
                }
                dialogWindow.spriteName = "red-map-dialog";
                // Unlocked levels pulse: the dialog ping-pongs toward y 20 and the icon scales to
                // 1.1, each over one second.
                TweenPosition tpDialog = TweenPosition.Begin(dialog.gameObject, 1f, new Vector2(0, 20));
                tpDialog.style = UITweener.Style.PingPong;
                tpDialog.method = UITweener.Method.EaseOut;
                TweenScale tpIcon = TweenScale.Begin(icon.gameObject, 1f, new Vector2(1.1f, 1.1f));
                tpIcon.style = UITweener.Style.PingPong;
                tpIcon.method = UITweener.Method.EaseOut;
                foreach (UISprite dot in dots.GetComponentsInChildren<UISprite>())
                {
                    dot.spriteName = "red-map-dot";
                }
                NGUITools.SetActive(this.gameObject, true);
            }
			        else if (Session.sessionPlayer.AllLevelsCompleted () && endlessLevel && Session.CurrentCampaignConfig.IsEndlessEnabled())
			        {
				          // Reached only when the level is neither completed nor unlocked, every
				          // level is completed, this is the endless marker and the campaign allows
				          // endless play. The label shows the next endless level number, and the
				          // icon pulses larger, to 1.2.
				          label.text = string.Format (Localization.Localize ("EndlessLevelIndexSmall"), Session.sessionPlayer.GetNextEndlessLevel ());
				          icon.spriteName = "level-map-boss-current";
				          NGUITools.SetActive (stars.gameObject, false);
				          NGUITools.SetActive (dialog.gameObject, true);
				          dialogWindow.spriteName = "red-map-dialog";
				          TweenPosition tpDialog = TweenPosition.Begin(dialog.gameObject, 1f, new Vector2 (0, 20));
				          tpDialog.style = UITweener.Style.PingPong;
				          tpDialog.method = UITweener.Method.EaseOut;
				          TweenScale tpIcon = TweenScale.Begin(icon.gameObject, 1f, new Vector2 (1.2f, 1.2f));
				          tpIcon.style = UITweener.Style.PingPong;
				          tpIcon.method = UITweener.Method.EaseOut;
				          foreach (UISprite dot in dots.GetComponentsInChildren<UISprite>()) {
				           	 dot.spriteName = "red-map-dot";
				          }
				          NGUITools.SetActive (this.gameObject, true);
				
			        }
            else
            {
                //level is LOCKED!
                icon.spriteName = "level-map-locked";
                // Locked: stars and dialog are hidden, dots are faded to half alpha, and the whole
                // button is deactivated, so locked levels do not appear on the map.
                NGUITools.SetActive(stars.gameObject, false);
                NGUITools.SetActive(dialog.gameObject, false);
                foreach (UISprite dot in dots.GetComponentsInChildren<UISprite>())
                {
                    dot.spriteName = "red-map-dot";
                    dot.color = new Color(1f, 1f, 1f, 0.5f);
                }
                NGUITools.SetActive(this.gameObject, false);
            }
        }
        else
        {
            NGUITools.SetActive(stars.gameObject, true);
            // The editor preview always shows 2 of 4 stars: 40 units done and 40 undone.
            int starCount = 2;

            starsDone.width = 20 * starCount;
            NGUITools.SetActive(starsDone.gameObject, true);
            starsUndone.width = 20 * (4 - starCount);
            NGUITools.SetActive(starsUndone.gameObject, true);
            if (bossLevel || endlessLevel )
            {
                icon.spriteName = "level-map-boss-current";
                icon.MakePixelPerfect();
            }
            else
            {
                icon.spriteName = "level-map-current";
                icon.MakePixelPerfect();
            }
            NGUITools.SetActive(dialog.gameObject, true);
            dialogWindow.spriteName = "red-map-dialog";
            // Renames the object by kind and sizes its BoxCollider: boss and endless markers get
            // 130 by 120 centred 10 up, plain levels 90 by 100 centred 20 up.
            if (bossLevel)
            {
                transform.name = "LevelButton" + levelIndex + "Boss";
                transform.GetComponent<BoxCollider>().center = new Vector2(0, 10);
                transform.GetComponent<BoxCollider>().size = new Vector2(130, 120);
            }
            else if (endlessLevel)
            {
                transform.name = "LevelButtonEndless";
                transform.GetComponent<BoxCollider>().center = new Vector2(0, 10);
                transform.GetComponent<BoxCollider>().size = new Vector2(130, 120);
            }
            else
            {
                transform.name = "LevelButton" + levelIndex;
                transform.GetComponent<BoxCollider>().center = new Vector2(0, 20);
                transform.GetComponent<BoxCollider>().size = new Vector2(90, 100);
            }
            NGUITools.SetActive(this.gameObject, true);
        }
    }
}
