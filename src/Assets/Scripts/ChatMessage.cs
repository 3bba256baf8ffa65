/*
 * Defines the request that reads a room's chat from a given position, and the chat message record
 * that turns each entry into display text. GetText formats only join entries and returns every
 * other type's text unchanged.
 */
using System;

class GetChatRequest : Request
{
    public int pos;
    public string rmNm;

    /// <summary>
    /// Stores the last read position and the room name exactly as passed, with no checks on either.
    /// </summary>
    public GetChatRequest(int lastPos, string room)
    {
        pos = lastPos;
        rmNm = room;
    }

    public override string url
    {
        get { return "chat/get"; }
    }
}

public class ChatMsg
{
    public string roomName;
    public int id;
    public string name;
    public long time;
    public string text;
    public MsgType type;

    /// <summary>
    /// Only Join runs through the PlayerJoined localization key, with the text as its argument.
    /// Every other listed case and the default return the raw text, so a new type needs a case only
    /// if it needs formatting.
    /// </summary>
    public string GetText()
    {
        switch (type)
        {
            case MsgType.Msg: return text;
            case MsgType.Join: return Utils.LocalizeFormat("PlayerJoined", text);
            case MsgType.MGame: return text;
            case MsgType.GArt: return text;
            case MsgType.LWin: return text;
            case MsgType.CDone: return text;
            case MsgType.UUnlock: return text;
            case MsgType.SUnlock: return text;
            case MsgType.BUnlock: return text;
            default:
                return text;
        }
    }

    public override string ToString()
    {
        return string.Format("RoomName: {0}, ID: {1}, Name: {2}, Time: {3}, Text: {4}, Type: {5}", roomName, id, name, time, text, type);
    }
}
