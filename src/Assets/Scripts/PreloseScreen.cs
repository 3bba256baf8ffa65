/*
 * Shows the prelose screen after the hero falls, offering paid resurrection, restart, return to
 * the map, or plain defeat. StartAnimation pauses the game, turns off camera effects, and plays
 * the logo zoom and panel slide. Most exits set a defeat mode on Session, after which Close
 * destroys the object and pops the pause pushed earlier. Update closes the screen on any frame in
 * which resurrection is no longer allowed.
 */
using UnityEngine;

public class PreloseScreen : MonoBehaviour {
    public UIPanel Logo;
    public UIPanel FrontPanel;
    public GameObject statsButton;
    public GameObject buttonMap;
    public GameObject buttonRestart;
    public GameObject buttonResurrect;
    public GameObject buttonDontResurrect;
    public UILabel ResurrectPriceLabel;
    public GameObject buttonClose;
    public IngamePopup PanelMenu;
    private Vector3 logoPos;
    private GameInfo gameInfo;

    private void RestartFromPreloseScreen()
    {
        // Restarts when there is no integration service or lives are sufficient; otherwise the
        // life and VIP popup opens and this screen stays.
        if (!Session.IntegrationServiceExists() || Session.IntegrationService.IsLivesOk())
        {
            Lose(DefeatMode.Restart);
        }
        else
        {
            GuiBase.ShowLifeAndVipPopup(null);
        }
    }

    private void Start() {
        ResurrectPriceLabel.text = RubySetup.ResurrectPriceRuby.ToString() + " [ruby]";
        PanelMenu.persistent = true;
        UIEventListener.Get(statsButton.gameObject).onClick = ShowStats;
        UIEventListener.Get(buttonRestart.gameObject).onClick = (a) => {
            RestartFromPreloseScreen();
        };
        // The map and close buttons both end with HeroDeath.
        UIEventListener.Get(buttonMap.gameObject).onClick = (a) => {
            Lose(DefeatMode.HeroDeath);
        };

        UIEventListener.Get(buttonClose.gameObject).onClick = (a) => {
            Lose(DefeatMode.HeroDeath);
        };

        UIEventListener.Get(buttonResurrect.gameObject).onClick = (a) => {
            if (Session.IntegrationServiceExists()) {
                // Paid resurrection consumes the ruby price; if that fails, the payment window
                // opens and the screen remains.
                bool paidResurrect = Session.IntegrationService.Consume(WealthType.RUBIES, RubySetup.ResurrectPriceRuby, TransactionType.Resurrect);
                if (paidResurrect) {
                    Session.SetResurrectMode(DefeatMode.Resurrect);
                    Music.RestorePrevious();
                    Close();
                } else {
                    GuiBase.OpenPaymentWindow(null);
                }
            } else if (GlobalSetup.Cheats) {
                Session.SetResurrectMode(DefeatMode.Resurrect);
                Music.RestorePrevious();
                Close();
            }
        };

        UIEventListener.Get(buttonDontResurrect.gameObject).onClick = (a) => {
            // Finishes the level as a loss directly, without closing this screen.
            Session.FinishLevel(FinishState.Lose, false, null);
        };
    }

    private void Lose(DefeatMode defeatMode) {
        Session.SetResurrectMode(defeatMode);
        Close();
    }

    private void Close() {
        // Destroys the screen first, then releases the pause taken in StartAnimation and
        // re-enables camera effects.
        NGUITools.DestroyImmediate(gameObject);
        The.gameLogic.PopPause();
        The.ui.cameraFX.enabled = true;
    }

    private void Update() {
        if (!The.gameLogic.AllowRessurect) {
            Debug.Log("!The.gameLogic.AllowRessurect - close ressurect window");
            Close();
        }
    }

    internal void StartAnimation() {
        if (!The.gameLogic.AllowRessurect) {
            Close();
            return;
        }

        
        The.gameLogic.PushPause(false, true);
        The.ui.cameraFX.enabled = false;
        // RefreshData records the logo's laid-out position before the logo is moved to the centre
        // below, so it can return there later.
        RefreshData();
        float delay = 0.5f;
        float logo2nd = 0.3f;
        float logoDelay = 0.3f;

        Logo.transform.localPosition = new Vector3(0, 0 + 0, 0);

        // The logo fades in and shrinks from scale 30 to 1 over 0.5s. After a further 0.3s it
        // moves back to logoPos over 0.3s, while FrontPanel fades in and slides up to the origin.
        TweenAlpha tween1 = TweenAlpha.Begin(Logo.gameObject, delay, 1);
        tween1.from = 0;

        TweenScale tween = TweenScale.Begin(Logo.gameObject, delay, new Vector3(1, 1, 1));
        tween.from = new Vector3(30, 30, 1);
        tween.method = UITweener.Method.EaseIn;
        EventDelegate.Set(tween.onFinished, delegate {

            TweenPosition tween0 = TweenPosition.Begin(Logo.gameObject, logo2nd, logoPos);
            tween0.delay = logoDelay;

            TweenAlpha tween2 = TweenAlpha.Begin(FrontPanel.gameObject, logo2nd, 1);
            tween2.from = 0;
            tween2.delay = logoDelay;

            TweenPosition tween3 = TweenPosition.Begin(FrontPanel.gameObject, logo2nd, new Vector3(0, 0 + 0, 0));
            tween3.delay = logoDelay;
        }, true);
    }

    void ShowStats(GameObject go) {
        GuiBase.ShowStatisticsPopup(null, null, "StatsFromPreloseScreen");
    }

    void GenerateStats() {
        The.gameLogic.SetEndGameTime();
        gameInfo = The.Players.Local.gameInfo;
        // The stats button shows only when the local player has gameInfo.
        if (gameInfo != null) {
            NGUITools.SetActive(statsButton, true);
        } else {
            NGUITools.SetActive(statsButton, false);
        }
    }

    void RefreshData() {
        Logo.alpha = 0;
        // FrontPanel starts one scaled screen height below the centre, off screen, ready to slide
        // up.
        FrontPanel.transform.localPosition = new Vector3(0, -Screen.height * GuiBase.resizeKoef, 0);
        logoPos = Logo.transform.localPosition;
        GenerateStats();
    }
}
