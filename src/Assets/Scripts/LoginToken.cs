/*
 * Builds per-login gift and bonus state from a LoginToken and answers whether gifts can be sent,
 * based on the gift timer and the friend list.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using JsonFx.Json;
using UnityEngine;

public class LoginData
{
    internal Timer giftTimer;
    public float giftAfter;
    public List<BonusResponse> bonuses;

    public LoginData(LoginToken loginToken = null)
    {
        if(loginToken != null)
        {
            giftAfter = loginToken.giftAfter;
            bonuses = loginToken.bonuses;
            giftTimer = new Timer(giftAfter);
        }
        // Bonuses are not null after construction, even with no token or a token lacking them.
        if(bonuses == null)
            bonuses = new List<BonusResponse>();
    }

    public bool CanGiftsBeSentNow
    {
        get 
        {
            if(giftTimer == null)
            {
                return false;
            }
            if(Session.IntegrationService.GetFriends().Count == 0)
            {
                return false;
            }
            
            return giftTimer.IsEnded();
        }
    }

    public bool CanGiftsBeSentInGeneral
    {
        get 
        {
            // True whenever any friend exists, even while the timer still runs.
            return CanGiftsBeSentNow || Session.IntegrationService.GetFriends().Count > 0;
        }
    }
}
