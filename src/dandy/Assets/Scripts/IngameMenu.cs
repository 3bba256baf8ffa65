/*
 * Runs the in-game pause menu. StartAnimation activates it, scales it up from 0.01 and pushes one
 * pause on the game logic. Close scales it back down, pops that pause and deactivates the menu
 * when the tween ends. The paused flag pairs each push with at most one pop, and the restart and
 * quit handlers call Unpause first so the pause is not left pushed. The fullscreen and sound
 * buttons toggle their setting and refresh their icon.
 */
using UnityEngine;

public class IngameMenu : MonoBehaviour
{
    public UIButton resumeButton;
    public UIButton restartButton;
    public UIButton quitButton;
    public UIButton fullscreenButton;
    public UISprite fullscreenIcon;
    public UIButton soundButton;
    public UISprite soundIcon;
    public float animationTime = 0.25f;

    private bool shown;
    private bool paused;

    void Awake()
    {
        UIEventListener.Get(resumeButton.gameObject).onClick = delegate(GameObject go) { Close(); };
        UIEventListener.Get(restartButton.gameObject).onClick = delegate(GameObject go)
        {
            // The pause is popped before anything else, even when the level is not reloaded
            // because lives are short.
            Unpause();
            if (Session.CurrentLevel != null)
            {
                if (!Session.IntegrationServiceExists() || Session.IntegrationService.IsLivesOk())
                {
                    Session.LoadLevel(Session.CurrentLevel);
                }
                else
                {
                    GuiBase.ShowLifeAndVipPopup(null);
                }
            }
        };
        UIEventListener.Get(quitButton.gameObject).onClick = delegate(GameObject go)
        {
            Unpause();
            if (The.gameLogic != null)
            {
                The.gameLogic.OnQuit();
            }
            // Campaign games return to the upgrade screen; every other game type goes to the main
            // menu.
            Session.LoadScene(Session.GameType == GameType.Campaign ? "UpgradeScreen" : SceneManager.MainMenu);
        };
        UIEventListener.Get(fullscreenButton.gameObject).onClick = delegate(GameObject go)
        {
            Utils.ToggleFullscreen();
            SyncFullScreen();
        };
        UIEventListener.Get(soundButton.gameObject).onClick = delegate(GameObject go)
        {
            Utils.ToggleSound();
            SyncSound();
        };
    }

    void Update()
    {
        // Back does nothing here while another in-game popup is shown.
        if (shown && Utils.Back() && !IngamePopup.PopupsShown())
        {
            Close();
        }
    }

    internal bool IsActive()
    {
        // Returns false during the closing tween, because Close clears shown before the scale-down
        // starts.
        return shown && gameObject.activeSelf;
    }

    internal void StartAnimation()
    {
        NGUITools.SetActive(gameObject, true);
        shown = true;
        // Skipped when this menu already holds a pause, so calling StartAnimation twice pushes
        // only once.
        if (!paused && The.gameLogic != null)
        {
            The.gameLogic.PushPause(true, true);
            paused = true;
        }
        SyncFullScreen();
        SyncSound();
        transform.localScale = new Vector3(0.01f, 0.01f, 1f);
        TweenScale tween = TweenScale.Begin(gameObject, animationTime, Vector3.one);
        tween.method = UITweener.Method.EaseOut;
    }

    internal void Close()
    {
        if (!shown)
        {
            return;
        }
        shown = false;
        Unpause();
        TweenScale tween = TweenScale.Begin(gameObject, animationTime, new Vector3(0.01f, 0.01f, 1f));
        tween.method = UITweener.Method.EaseIn;
        EventDelegate.Set(tween.onFinished, delegate
        {
            // If the menu was reopened during the scale-down, shown is true again and the menu
            // stays active.
            if (!shown)
            {
                transform.localScale = Vector3.one;
                NGUITools.SetActive(gameObject, false);
            }
        }, true);
    }

    private void Unpause()
    {
        if (paused && The.gameLogic != null)
        {
            The.gameLogic.PopPause();
        }
        // Cleared even without game logic, so a later open pushes a fresh pause.
        paused = false;
    }

    internal void SyncFullScreen()
    {
        fullscreenIcon.spriteName = Utils.IsFullscreen() ? "fullscreen-off" : "fullscreen-on";
    }

    private void SyncSound()
    {
        soundIcon.spriteName = Utils.IsSoundMuted() ? "sound-off" : "sound-on";
    }
}
