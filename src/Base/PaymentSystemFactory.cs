/*
 * Returns the payment component for a GameObject. An AbstractPaymentService already on the object
 * is reused, with only its integration callback replaced, unless replace is true. Otherwise a new
 * component is added, and its type follows PartnerSetup.Partner. A newly added component gets no
 * callback and no Init call in this method.
 */
using System;

using UnityEngine;

public class PaymentSystemFactory
{
    public static IPaymentService CreatePaymentService(GameObject gameObject, PurchaseCallback purchaseCallback, IntegrationCallback aCallback, string uid, bool replace = false)
    {
        // Any subclass counts, since GetComponent matches derived types.
        var paymentService = gameObject.GetComponent<AbstractPaymentService>();

        // With replace true, the existing component is not removed here; the new one is added
        // beside it.
        if (paymentService != null && !replace)
        {
            paymentService.SetCallback(aCallback);
            return paymentService;
        }

        switch (PartnerSetup.Partner)
        {
            case PartnerKind.None:
                paymentService = gameObject.AddComponent<EmptyPaymentService>();
                break;
            // DevelopersWidget and Cheats share the same cheat service.
            case PartnerKind.DevelopersWidget:
            case PartnerKind.Cheats:
                paymentService = gameObject.AddComponent<CheatsPaymentService>();
                break;
            case PartnerKind.Facebook:
                paymentService = gameObject.AddComponent<Facebook>();
                break;
            case PartnerKind.AppStoreiOS:
                paymentService = gameObject.AddComponent<SoomlaPurchaseService>();
                break;
            case PartnerKind.Dalderio:
                paymentService = gameObject.AddComponent<DalderioPaymentService>();
                break;
            case PartnerKind.DalderioStandalone:
                paymentService = gameObject.AddComponent<DalderioStandalonePaymentService>();
                break;
            case PartnerKind.Kongregate:
                paymentService = gameObject.AddComponent<KongregatePaymentService>();
                break;
            case PartnerKind.Vk:
                paymentService = gameObject.AddComponent<VKPaymentService>();
                break;
            case PartnerKind.Inbox:
                paymentService = gameObject.AddComponent<InboxLvPaymentService>();
                break;
            case PartnerKind.Ok:
                paymentService = gameObject.AddComponent<OdnoklassnikiRu>();
                break;
            case PartnerKind.Moimir:
                paymentService = gameObject.AddComponent<MoimirRu>();
                break;
            case PartnerKind.Nopay:
                paymentService = gameObject.AddComponent<NopayPaymentService>();
                break;
            case PartnerKind.Fog:
                paymentService = gameObject.AddComponent<FogPaymentService>();
                break;
            case PartnerKind.NotDoppler:
                paymentService = gameObject.AddComponent<NotDoppler>();
                break;
            case PartnerKind.Unknown:
                paymentService = gameObject.AddComponent<UnknownPaymentService>();
                break;
            case PartnerKind.Draugiem:
                paymentService = gameObject.AddComponent<DraugiemPaymentService>();
                break;
            // Any partner value without a case here fails with ArgumentException.
            default:
                throw new ArgumentException("Cannot use " + PartnerSetup.Partner + " in unknown target");
        }
        return paymentService;
    }
}
