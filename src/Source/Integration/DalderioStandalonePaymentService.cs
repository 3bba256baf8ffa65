/*
 * Implements sharing, friend invites and purchases for a web-hosted build. Each Share method turns
 * game state into localized key/value pairs, which GetShareImageTitle and GetShareText fill into
 * templates. It also builds a per-language image path, and CallStreamPublish turns title, text and
 * image into a Facebook sharer URL. OpenUrl opens that URL in the system browser, or, in the web
 * player, through a JavaScript popup template whose size values it patches. Purchase builds an
 * InitPayment request for the configured payment system and sends it through ProcessPayment. On a
 * non-null reply it opens the matching payments page with the reply URL-escaped as its data
 * parameter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class DalderioStandalonePaymentService : AbstractWebPlatform
{
    /// <summary>
    /// Chooses the request builder Purchase uses, the payments page URL and window size it opens,
    /// and the currency icon reported. The field is private and nothing in this class assigns it
    /// after initialization, so the Xsolla branches are the ones taken.
    /// </summary>
    DaldeRioPaymentSystem PaymentSystem = DaldeRioPaymentSystem.Xsolla;

    public DalderioStandalonePaymentService()
    {

    }

    /// <summary>
    /// Runs the page location check before returning an auth request keyed by the device ID with
    /// the "msa" partner code.
    /// </summary>
    public override AuthRequest GetAuthRequest()
    {
        InitJsLocationCheck("game-site.example");
        return new AuthRequest(GlobalSetup.DeviceID, "msa");
    }

    /// <summary>
    /// Leaves fullscreen before the share window opens, then shares only the partner URL, with no
    /// title, text or image.
    /// </summary>
    public override void InviteFriends()
    {
        Debug.Log("Inviting friends:" + GetPartnerName());
        Utils.SetFullscreen(false);
        CallStreamPublish();
    }

    public override bool IsFriendsSupported()
    {
        return false;
    }



    /// <summary>
    /// The keys added here are the placeholders the title and text templates receive. The image
    /// path is built from the current language and the artifact kind's name under an "Artifact"
    /// folder, and CallStreamPublish later prefixes it with the public images URL.
    /// </summary>
    public override void ShareCollectArtifact(Artifact artifact)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("artifactName", Localization.Localize(artifact.ArtifactKind.ToString()));
        data.Add("artifactDescr", Localization.Localize(artifact.ArtifactKind + "Descr"));
        data.Add("artifactLevel", artifact.Level.ToString());

        string image = "wallImages50x50/" + Localization.instance.currentLanguage + "/Artifact/" + artifact.ArtifactKind + ".png";

        string title = Session.IntegrationService.GetShareImageTitle("collect", KindKind.Artifact, Session.sessionPlayer.CurrentCampaign, data);
        string text = Session.IntegrationService.GetShareText("collect", KindKind.Artifact, Session.sessionPlayer.CurrentCampaign, data);
        CallStreamPublish(title, text, image);
    }

    /// <summary>
    /// Both next-level keys are always present: when no next level is found they hold empty
    /// strings, so templates that reference them still get a value.
    /// </summary>
    public override void ShareWin(int starsCount, DifficultyLevel difficultyLevel)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> data = new Dictionary<string, string>();

        LevelConfig nextLevel = Session.DetectNextUnlockedOrEndlessLevel();
        if (nextLevel != null)
        {
            string nextLevelKey = nextLevel.Name;
            data.Add("nextLevelName", Localization.Localize(nextLevelKey + "Name"));
            data.Add("nextLevelDescr", Localization.Localize(nextLevelKey + "Descr"));
        }
        else
        {
            data.Add("nextLevelName", string.Empty);
            data.Add("nextLevelDescr", string.Empty);
        }




        data.Add("levelNumber", Session.CurrentLevel.Index.ToString());
        data.Add("difficultyLevel", Localization.Localize(difficultyLevel.ToString()));
        data.Add("starCount", Utils.Multiply("*", starsCount));

        // The file name joins campaign and star count; if CurrentCampaign prints as HumanCampaign
        // and starsCount is 3, this yields ".../Win/HumanCampaign_3.png" under the language
        // folder.
        string image = "wallImages50x50/" + Localization.instance.currentLanguage + "/Win/" + Session.sessionPlayer.CurrentCampaign + "_" + starsCount + ".png";

        string title = Session.IntegrationService.GetShareImageTitle("win", KindKind.None, Session.sessionPlayer.CurrentCampaign, data);
        string text = Session.IntegrationService.GetShareText("win", KindKind.None, Session.sessionPlayer.CurrentCampaign, data);
        CallStreamPublish(title, text, image);
    }

    /// <summary>
    /// Buildings use the "DescriptionSmall" localization suffix, while units use "Descr" and spells
    /// use "_Desc". Changing a suffix changes which localization key is looked up.
    /// </summary>
    public override void ShareUpgrade(BuildingKind kind, int level)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> data = new Dictionary<string, string>();

        data.Add("buildingName", Localization.Localize(kind.ToString()));
        data.Add("buildingDescr", Localization.Localize(kind + "DescriptionSmall"));
        data.Add("buildingLevel", level.ToString());

        string image = "wallImages50x50/" + Localization.instance.currentLanguage + "/Building/" + kind + ".png";

        string title = Session.IntegrationService.GetShareImageTitle("upgrade", KindKind.Building, Session.sessionPlayer.CurrentCampaign, data);
        string text = Session.IntegrationService.GetShareText("upgrade", KindKind.Building, Session.sessionPlayer.CurrentCampaign, data);
        CallStreamPublish(title, text, image);
    }

    /// <summary>
    /// Same data as the building upgrade share minus the level key, sent under the "unlock" action.
    /// </summary>
    public override void ShareUnlock(BuildingKind kind)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> data = new Dictionary<string, string>();

        data.Add("buildingName", Localization.Localize(kind.ToString()));
        data.Add("buildingDescr", Localization.Localize(kind + "DescriptionSmall"));

        string image = "wallImages50x50/" + Localization.instance.currentLanguage + "/Building/" + kind + ".png";

        string title = Session.IntegrationService.GetShareImageTitle("unlock", KindKind.Building, Session.sessionPlayer.CurrentCampaign, data);
        string text = Session.IntegrationService.GetShareText("unlock", KindKind.Building, Session.sessionPlayer.CurrentCampaign, data);
        CallStreamPublish(title, text, image);
    }

    /// <summary>
    /// For MonsterKind.Elf the image path ends in "/Monster/Elf.png" under the current language
    /// folder.
    /// </summary>
    public override void ShareUpgrade(MonsterKind kind, int level)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> data = new Dictionary<string, string>();

        data.Add("unitName", Localization.Localize(kind.ToString()));
        data.Add("unitDescr", Localization.Localize(kind + "Descr"));
        data.Add("unitLevel", level.ToString());

        string image = "wallImages50x50/" + Localization.instance.currentLanguage + "/Monster/" + kind + ".png";

        string title = Session.IntegrationService.GetShareImageTitle("upgrade", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, data);
        string text = Session.IntegrationService.GetShareText("upgrade", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, data);
        CallStreamPublish(title, text, image);
    }

    public override void ShareUnlock(MonsterKind kind)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> data = new Dictionary<string, string>();

        data.Add("unitName", Localization.Localize(kind.ToString()));
        data.Add("unitDescr", Localization.Localize(kind + "Descr"));

        string image = "wallImages50x50/" + Localization.instance.currentLanguage + "/Monster/" + kind + ".png";

        string title = Session.IntegrationService.GetShareImageTitle("unlock", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, data);
        string text = Session.IntegrationService.GetShareText("unlock", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, data);
        CallStreamPublish(title, text, image);
    }

    /// <summary>
    /// Spell descriptions are looked up with the "_Desc" suffix, unlike the other kinds.
    /// </summary>
    public override void ShareUpgrade(SpellKind kind, int level)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> data = new Dictionary<string, string>();

        data.Add("spellName", Localization.Localize(kind.ToString()));
        data.Add("spellDescr", Localization.Localize(kind + "_Desc"));
        data.Add("spellLevel", level.ToString());

        string image = "wallImages50x50/" + Localization.instance.currentLanguage + "/Spell/" + kind + ".png";

        string title = Session.IntegrationService.GetShareImageTitle("upgrade", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, data);
        string text = Session.IntegrationService.GetShareText("upgrade", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, data);
        CallStreamPublish(title, text, image);
    }

    public override void ShareUnlock(SpellKind kind)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> data = new Dictionary<string, string>();

        data.Add("spellName", Localization.Localize(kind.ToString()));
        data.Add("spellDescr", Localization.Localize(kind + "_Desc"));

        string image = "wallImages50x50/" + Localization.instance.currentLanguage + "/Spell/" + kind + ".png";

        string title = Session.IntegrationService.GetShareImageTitle("unlock", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, data);
        string text = Session.IntegrationService.GetShareText("unlock", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, data);
        CallStreamPublish(title, text, image);
    }

    /// <summary>
    /// Unlike the other shares, the campaign is part of the file name ("LevelUp" plus campaign)
    /// rather than a folder.
    /// </summary>
    public override void ShareLevelUp(int level)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> data = new Dictionary<string, string>();

        data.Add("level", level.ToString());

        string image = "wallImages50x50/" + Localization.instance.currentLanguage + "/LevelUp/LevelUp" + Session.sessionPlayer.CurrentCampaign + ".png";

        string title = Session.IntegrationService.GetShareImageTitle("levelUp", KindKind.None, Session.sessionPlayer.CurrentCampaign, data);
        string text = Session.IntegrationService.GetShareText("levelUp", KindKind.None, Session.sessionPlayer.CurrentCampaign, data);
        CallStreamPublish(title, text, image);
    }



    /// <summary>
    /// Newlines become " \r\n" before escaping so line breaks survive as encoded CRLF in the query.
    /// Each part is escaped separately because it is placed directly into a p[...] query parameter.
    /// The popup is fixed at 723x325 and is not allowed to embed.
    /// </summary>
    void CallStreamPublish(string title, string text, string image)
    {
        string imageUrl = "http://game-site.example/public/images/" + image;
        string link = GetPartnerUrl();
        text = WWW.EscapeURL(text.Replace("\n", " \r\n"));
        title = WWW.EscapeURL(title.Replace("\n", " \r\n"));
        imageUrl = WWW.EscapeURL(imageUrl);
        link = WWW.EscapeURL(link);

        string url = "http://www.facebook.com/sharer.php?s=100&p[title]=" + title + "&p[summary]=" + text + "&p[url]=" + link + "&p[images][0]=" + imageUrl;
        OpenUrl(url, 723, 325, false);
    }

    /// <summary>
    /// Shares only a link, through the sharer's "u" parameter, with the same popup size and
    /// embedding setting as the detailed variant.
    /// </summary>
    void CallStreamPublish()
    {
        string url = "http://www.facebook.com/sharer.php?u=" + WWW.EscapeURL(GetPartnerUrl());
        OpenUrl(url, 723, 325, false);
    }

    /// <summary>
    /// Width and height are always appended with "&amp;", so callers must pass a URL that already
    /// has a query string, as every caller here does. In the web player the page script comes from
    /// OpenExternalUrlJS: "%URL%" is replaced with the URL, and the literal defaults "w = 740;" and
    /// "h = 640;" are swapped for the requested size (723 gives "w = 723;"). If the template text
    /// differs from these literals, the default size is kept.
    /// </summary>
    void OpenUrl(string url, int w, int h, bool canEmbed = true)
    {
        url += "&width=" + w + "&height=" + h;
        if (!Application.isWebPlayer)
        {
            Application.OpenURL(url);
            return;
        }
        string js = Session.IntegrationService.OpenExternalUrlJS.ToString();
        js = js.Replace("%URL%", url);
        js = js.Replace("w = 740;", "w = " + w + ";");
        js = js.Replace("h = 640;", "h = " + h + ";");
        if (!canEmbed)
        {
            // Only the exact text "var canEmbed = true;" is rewritten; when canEmbed is true the
            // template is left as it is.
            js = js.Replace("var canEmbed = true;", "var canEmbed = false;");
        }
        Application.ExternalEval(js);
    }



    public override string GetPartnerShareIcon()
    {
        return "facebook";
    }

    /// <summary>
    /// Follows PaymentSystem: the Xsolla setting gives "xsolla", and any other value gives
    /// "paypal".
    /// </summary>
    public override string GetPartnerCurrencyIcon()
    {
        if (PaymentSystem == DaldeRioPaymentSystem.Xsolla)
        {
            return "xsolla";
        }
        return "paypal";
    }

    public override bool CanShare()
    {
        return true;
    }

    public override string GetPartnerName()
    {
        return "DALDERIO_COM";
    }


    /// <summary>
    /// Returns after showing the payment error popup when no request could be built, for example
    /// when the PayPal builder finds no auth or when WrapRequest throws. The callback maps
    /// premium_account to "type=vip" and every other item to "type=ruby". Xsolla adds
    /// "payment=xsolla" and a 755x644 window, while PayPal uses 740x600; the server reply is passed
    /// URL-escaped as "data".
    /// </summary>
    public override void Purchase(ItemType type)
    {
        Debug.Log("Purchase" + type);
        InitPayment data = null;
        switch (PaymentSystem)
        {
            case DaldeRioPaymentSystem.Paypal:
                data = InitPaymentRequestPaypal();
                break;
            case DaldeRioPaymentSystem.Xsolla:
                data = InitPaymentRequestXsolla();
                break;
        }
        if (data == null)
        {
            Debug.Log("Payment = null");
            GuiBase.ShowPaymentErrorPopup();
            return;
        }
        // The item type's enum name is what the payment request carries as its type.
        data.type = type.ToString();
        ProcessPayment(data, (string s) =>
        {
            if (s != null)
            {
                Debug.Log("Process payment");
                Debug.Log(PaymentSystem);
                Debug.Log(s);
                switch (PaymentSystem)
                {
                    case DaldeRioPaymentSystem.Xsolla:
                        if (type == ItemType.premium_account)
                        {
                            string url2 = "http://game-site.example/payments.php?payment=xsolla&type=vip&lang=" + Localization.instance.currentLanguage + "&data=" + WWW.EscapeURL(s);
                            OpenUrl(url2, 755, 644, true);
                        }
                        else
                        {
                            string url2 = "http://game-site.example/payments.php?payment=xsolla&type=ruby&lang=" + Localization.instance.currentLanguage + "&data=" + WWW.EscapeURL(s);
                            OpenUrl(url2, 755, 644, true);
                        }
                        break;
                    case DaldeRioPaymentSystem.Paypal:
                        if (type == ItemType.premium_account)
                        {
                            string url = "http://game-site.example/payments.php?type=vip&lang=" + Localization.instance.currentLanguage + "&data=" + WWW.EscapeURL(s);
                            OpenUrl(url, 740, 600, true);
                        }
                        else
                        {
                            string url = "http://game-site.example/payments.php?type=ruby&lang=" + Localization.instance.currentLanguage + "&data=" + WWW.EscapeURL(s);
                            OpenUrl(url, 740, 600, true);
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                // A null reply from ProcessPayment is treated as a failed purchase.
                GuiBase.ShowPaymentErrorPopup();
                Debug.Log("Null on purchase");
            }
            // Runs after both success and failure, so fullscreen is left whether a payments page
            // or the error popup is shown.
            Utils.SetFullscreen(false);
        });
    }

    public override void SyncFriends(string data)
    {
    }



    /// <summary>
    /// Unlike the PayPal builder, this one does not check for a current auth. Any exception from
    /// WrapRequest is logged and turned into a null return, which Purchase reports with the error
    /// popup.
    /// </summary>
    InitPayment InitPaymentRequestXsolla()
    {
        Debug.Log("InitPaymentRequest xsolla");
        InitPayment request = new InitPayment("XSOLLA");
        try
        {
            Session.IntegrationService.WrapRequest(request);
            return request;
        }
        catch (Exception e)
        {
            Debug.LogError("Error:" + e);
        }
        return null;
    }

    /// <summary>
    /// Returns null when no auth exists yet, so a purchase attempted before login ends in the error
    /// popup.
    /// </summary>
    InitPayment InitPaymentRequestPaypal()
    {
        Debug.Log("InitPaymentRequest standalone");

        if (Session.IntegrationService.currentAuth == null)
        {
            return null;
        }
        InitPayment request = new InitPayment("PAYPAL");
        try
        {
            Session.IntegrationService.WrapRequest(request);
            return request;
        }
        catch (Exception e)
        {
            Debug.LogError("Error:" + e);
        }
        return null;
    }



    /// <summary>
    /// Formats the localized "msa_item_name_template" with the item's float price as argument {0}.
    /// </summary>
    public override string GetItemPrice(ItemType type)
    {
        return string.Format(Localization.Localize("msa_item_name_template"), Session.IntegrationService.GetItemPriceFloat(type));
    }
}
