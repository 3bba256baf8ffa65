/*
 * Request posted to chat/send that carries the position, message text, room name and message type,
 * each copied unchanged from the constructor arguments.
 */
using System;
using Random = UnityEngine.Random;

class SendMessageRequest : Request
{
    public int pos;
    public string msg;
    public string rmNm;
    public MsgType type;

    public SendMessageRequest(int pos,string msg,string rmNm,MsgType type)
    {
        this.pos = pos;
        this.msg = msg;
        this.rmNm = rmNm;
        this.type = type;
    }

    public override string url
    {
        get { return "chat/send"; }
    }
}
