/*
 * Sets up a login prompt on awake. The login button switches the payment system to OkAndroid when
 * an integration service exists, then closes either way; the cancel button, also the Esc button,
 * only closes.
 */
using UnityEngine;

public class LoginWithOdnoklassnikiPopup : IngamePopup
{
    public UILabel Descr;
    public UIButton loginButton;
    public UIButton cancelButton;

    protected override void ManualAwake()
    {
        Descr.text = Localization.Localize("LoginWithOkDescr");
        UIEventListener.Get(loginButton.gameObject).onClick = delegate(GameObject go)
        {
            if (Session.IntegrationServiceExists())
            {
                Session.IntegrationService.SwitchPaymentSystem(PartnerKind.OkAndroid);
            }
            Close();
        };
        UIEventListener.Get(cancelButton.gameObject).onClick = delegate(GameObject go) { Close(); };
        onEscButton = cancelButton.gameObject;
    }
}
