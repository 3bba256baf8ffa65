/*
 * Defines request payloads for the game server, each naming its endpoint through url, and the
 * response shapes read back for pings, duels, gifts, friends and bonuses. The constructors only
 * copy their arguments into public fields. DuelCommand is the one type with behaviour: it turns a
 * duel status into GUI and multiplayer calls.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;
#pragma warning disable 168

internal class InventoryGiveRequest : Request
{
    public string itemId;

    public InventoryGiveRequest(string itemId, DateTime? expireDate)
    {
        this.itemId = itemId;
    }

    public override string url
    {
        get { return "wealth/addItem"; }
    }
}

public class LevelDoneRequest : Request
{
    public int level;
    public Campaign campaign;
    public bool win;

    public LevelDoneRequest(int level, Campaign campaign, bool win)
    {
        this.level = level;
        this.campaign = campaign;
        this.win = win;
    }

    public override string url
    {
        get { return "game/lvlDone"; }
    }
}

public class PingRequest : Request
{
    public PingRequest()
    {
    }

    #region implemented abstract members of Request

    public override string url
    {
        get { return "ping"; }
    }

    #endregion
}

#region New ping api

public class P
{
    public List<GiftResponse> gifts;
    public int sl;
    public List<BonusResponse> bonuses;
    public DuelCommand command;
}

/// <summary>
/// Base for commands carried by a ping; DoCommand does nothing unless overridden.
/// </summary>
public abstract class PingCommand
{
    protected PingCommand()
    {
    }

    public virtual void DoCommand()
    {
    }
}

public class DuelCommand : PingCommand
{
    public DuelStatus duelStatus;
    public bool isHost;
    public string gameId = string.Empty;
    public string friendUid;

    /// <summary>
    /// Maps the duel status onto the GUI; any status not listed has no effect.
    /// </summary>
    public override void DoCommand()
    {
        switch (duelStatus)
        {
            case DuelStatus.UnseenInvite:
            case DuelStatus.Waiting:
                // The host sees a waiting popup for the friend, while the guest only records the
                // friend as an invitation.
                if (isHost)
                    GuiBase.WaitingDuelPopup(friendUid);
                else
                    GuiBase.SetDuelInvitationFriendUid(friendUid);
                break;
            case DuelStatus.ReadyGame:
                // Without a Multiplayer object in the scene, the ready game is ignored and nothing
                // starts.
                Multiplayer multiplayer = UnityEngine.Object.FindObjectOfType(typeof(Multiplayer)) as Multiplayer;
                if (multiplayer == null)
                    break;
                // Clears the pending duel friend before waiting for the match and setting the
                // opponent, then opens race picking with the game id and the host flag.
                multiplayer.Enable();
                GuiBase.SetDuelFriendUid(null);
                Session.IntegrationService.WaitDuel(multiplayer);
                Session.IntegrationService.SetOpponentInfo(friendUid);
                GuiBase.DuelPickRacePopup(friendUid, gameId, isHost);
                break;
            // Denied, canceled and finished duels all clear both the pending duel friend and the
            // invitation friend.
            case DuelStatus.Denied:
            case DuelStatus.Canceled:
            case DuelStatus.Finished:
                GuiBase.SetDuelFriendUid(null);
                GuiBase.SetDuelInvitationFriendUid(null);
                break;
        }
    }
}

public class DuelRequest : Request
{
    public string uid;
    public int protocolVersion;
    public string ip;

    public DuelRequest(string uid, int protocolVersion)
    {
        this.uid = uid;
        this.protocolVersion = protocolVersion;
        // The IP is read once, when the request is built, from Unity's network player.
        this.ip = Network.player.ipAddress;
    }

    public override string url
    {
        get { return "integration/duel"; }
    }

    public override string ToString()
    {
        return string.Format("Uid: {0}, Protocol: {1}, IP: {2}", uid, protocolVersion, ip);
    }
}

public class DuelCreateResponse
{
    public bool success;
}

public class DuelInvite
{
    public long id;
    public string uid;
    public string nick;
    public string photo;
    public int protocol;
    public string gameId;

    public override string ToString()
    {
        return string.Format("ID: {0}, nick: {1}, photo: {2}, protocol: {3}, gameId: {4}", id, nick, photo, protocol, gameId);
    }
}

public class DuelGetInvite : Request
{
    public DuelGetInvite()
    {
    }

    public override string url
    {
        get { return "integration/duel/invite"; }
    }
}

internal class DuelAccept : Request
{
    public int protocol;

    public DuelAccept(int protocol)
    {
        // Accepting a duel sends the local protocol version.
        this.protocol = protocol;
    }

    public override string url
    {
        get { return "integration/duel/accept"; }
    }
}

internal class DuelDeny : Request
{
    public DuelDeny()
    {
    }

    public override string url
    {
        get { return "integration/duel/deny"; }
    }
}

internal class DuelStart : Request
{
    public DuelStart()
    {
    }

    public override string url
    {
        get { return "integration/duel/start"; }
    }
}

internal class DuelFinish : Request
{
    public DuelFinish()
    {
    }

    public override string url
    {
        get { return "integration/duel/finish"; }
    }
}

internal class DuelCancel : Request
{
    public DuelCancel()
    {
    }

    public override string url
    {
        get { return "integration/duel/cancel"; }
    }
}

public class GiftResponse
{
    public string sender;
    public string uid;
    public GiftType type;
}

internal class GetFriendInfoRequest : Request
{
    public string uid;
    public string source;

    public GetFriendInfoRequest(string uid, string source)
    {
        this.uid = uid;
        this.source = source;
    }

    public override string url
    {
        get { return "integration/friendInfo"; }
    }
}

internal class BonusRequest : Request
{
    public string bonusId;

    public BonusRequest(string bonusId)
    {
        this.bonusId = bonusId;
    }

    public override string url
    {
        get { return "bonus/report"; }
    }
}

public class FriendInfoResponse
{
    public string name;
    public string lastName;
    public int livesAmount;
    public bool online;
    /// <summary>
    /// Stays 1200 unless a value is assigned.
    /// </summary>
    public int rating = 1200;

    public override string ToString()
    {
        return "FriendInfoResponse:\nName: " + name +
               "\nLastname: " + lastName +
               "\nLives: " + livesAmount +
               "\nRating: " + rating;
    }
}

internal class GiftRequest : Request
{
    public List<string> uids;
    public string source;
    public string giftType;

    public GiftRequest(List<string> uids, string source, GiftType giftType)
    {
        // A single request carries every recipient uid for the gift.
        this.uids = uids;
        this.source = source;
        // The gift type travels as its enum name.
        this.giftType = giftType.ToString();
    }

    public override string url
    {
        get { return "integration/gift"; }
    }
}

internal class GetFriendsResponse
{
    public List<FriendInfo> friends;
}

internal class GetFriendsRequest : Request
{
    public GetFriendsRequest()
    {
    }

    public override string url
    {
        get { return "integration/getFriends"; }
    }
}

#endregion

public class LInfo
{
    public List<HostInfo> s;
}

public class HostInfo
{
    public string url;
    public int w;
}
