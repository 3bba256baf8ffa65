/*
 * Turns a page-supplied string of user id, access token and name into encoded auth data. It then
 * either starts a first login or moves the current account to the new id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JsonFx.Json;
using UnityEngine;

public class FacebookLoginAdapter : Script
{
    public void OnFacebookLogin(IPaymentService paymentService, string uid, string data, Action<string> callback)
    {
        try
        {
            if (string.IsNullOrEmpty(data))
            {
                callback.Invoke(uid);
                return;
            }

            // Anything but exactly three pipe-separated parts falls back to the unchanged uid.
            string[] strings = data.Split('|');
            if(strings.Length != 3)
            {
                callback.Invoke(uid);
                return;
            }
            string userId = strings[0];

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("accessToken", strings[1]);
            parameters.Add("auth", "FACEBOOK");
            parameters.Add("name", strings[2]);

            // Serialized as JSON, then Base64 over ASCII bytes; non-ASCII name characters become
            // '?'.
            data = Convert.ToBase64String(Encoding.ASCII.GetBytes(JsonWriter.Serialize(parameters)));

            Debug.Log("Facebook auth data prepared");

            if(Session.IntegrationService.CurrentAuth == null)
            {
                Debug.Log("Attempting facebook login");
                uid = userId;
                StartCoroutine(paymentService.RequestAuthCoroutine(new AuthRequestWithData(uid, "fba", data)));
                // The callback gets the new uid at once, before the login finishes.
                callback.Invoke(uid);
            }
            else
            {
                Debug.Log("Changing current uid");
                Session.IntegrationService.ChangeUid(userId, data, response =>
                {
                    // On failure the callback is not called.
                    if(response.success)
                    {
                        uid = userId;
                        Session.SaveToServer(false);
                        callback.Invoke(uid);
                    }
                });
            }
        }
        catch(Exception e)
        {
            // Exceptions are logged and the callback is not invoked.
            Debug.LogError("Exception caught while logging through facebook: " + e);
        }
    }
}
