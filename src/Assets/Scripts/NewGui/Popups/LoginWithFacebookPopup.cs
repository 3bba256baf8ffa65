/*
 * Sets up a login prompt on awake. The login button runs a JavaScript function in the web player's
 * page and closes; the cancel button, also the Esc button, only closes.
 */
using UnityEngine;

public class LoginWithFacebookPopup : IngamePopup
{
    public UILabel Descr;
    public UIButton loginButton;
    public UIButton cancelButton;

    protected override void ManualAwake()
    {
        Descr.text = Localization.Localize("LoginWithFbDescr");
        UIEventListener.Get(loginButton.gameObject).onClick = delegate(GameObject go)
        {
            Application.ExternalEval("dalderioLogin();");
            Close();
        };
        UIEventListener.Get(cancelButton.gameObject).onClick = delegate(GameObject go) { Close(); };
        onEscButton = cancelButton.gameObject;
    }
}
