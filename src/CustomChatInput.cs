/*
 * Collects typed characters while the box is selected, sends the line on Enter through the
 * session's integration service and shows chat lines in a text list. Join stores the nickname,
 * announces it and starts polling every pollInterval seconds. Sends, joins and polls all deliver
 * to AddMessages, which appends the lines and plays a receive sound if any came from someone else.
 * The chat room is the current localization language.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomChatInput : MonoBehaviour
{
    public UILabel label;
    public UITextList textList;
    public ChatWindow chatWindow;
    public int maxChars = 140;
    public float pollInterval = 5f;

    private string text = string.Empty;
    private bool selected;
    private string nickname;

    internal string Text
    {
        get { return text; }
        set
        {
            // Accepts null as empty, cuts the text to maxChars and mirrors it onto the label;
            // every edit goes through this setter, so the limit holds.
            text = value ?? string.Empty;
            if (text.Length > maxChars)
            {
                text = text.Substring(0, maxChars);
            }
            label.text = text;
        }
    }

    internal void Focus()
    {
        selected = true;
        UICamera.selectedObject = gameObject;
    }

    void OnSelect(bool isSelected)
    {
        selected = isSelected;
    }

    void OnClick()
    {
        Focus();
    }

    void OnInput(string input)
    {
        // Typed input is ignored unless the box is selected.
        if (!selected || string.IsNullOrEmpty(input))
        {
            return;
        }
        foreach (char c in input)
        {
            // A backspace removes one character. Enter or return submits mid-input, and any
            // characters after it begin the next message.
            if (c == '\b')
            {
                if (text.Length > 0)
                {
                    Text = text.Substring(0, text.Length - 1);
                }
            }
            else if (c == '\n' || c == '\r')
            {
                OnSubmit();
            }
            else
            {
                Text = text + c;
            }
        }
    }

    void OnSubmit()
    {
        string message = text.Trim();
        // Blank or whitespace-only text is not sent; neither is anything when the service is
        // missing. In both cases the box keeps its text.
        if (message.Length == 0 || !Session.IntegrationServiceExists())
        {
            return;
        }
        // Clears the box before sending; Focus afterwards keeps it selected for the next line.
        Text = string.Empty;
        Session.IntegrationService.SendChat(message, MsgType.Msg, AddMessages, RoomName);
        if (chatWindow != null)
        {
            chatWindow.PlaySound(ChatWindow.SoundType.Send);
        }
        Focus();
    }

    internal void Join(string newNickname)
    {
        nickname = newNickname;
        if (!Session.IntegrationServiceExists())
        {
            return;
        }
        Session.IntegrationService.StartChat(nickname, MsgType.Join, AddMessages, RoomName);
        // Cancelling first stops a repeated Join from starting a second polling schedule.
        CancelInvoke("Poll");
        InvokeRepeating("Poll", pollInterval, pollInterval);
    }

    private string RoomName
    {
        get { return Localization.instance != null ? Localization.instance.currentLanguage : string.Empty; }
    }

    private void Poll()
    {
        if (Session.IntegrationServiceExists())
        {
            Session.IntegrationService.GetChat(AddMessages);
        }
    }

    private void AddMessages(List<ChatMsg> messages)
    {
        // this == null uses Unity's overloaded comparison to ignore callbacks that arrive after
        // the component is destroyed.
        if (messages == null || this == null)
        {
            return;
        }
        bool received = false;
        foreach (ChatMsg message in messages)
        {
            textList.Add(message.GetText());
            // Only plain messages that don't start with this user's "nickname:" count as received,
            // so the user's own lines play no receive sound.
            if (message.type == MsgType.Msg && !message.text.StartsWith(nickname + ":"))
            {
                received = true;
            }
        }
        if (received && chatWindow != null)
        {
            chatWindow.PlaySound(ChatWindow.SoundType.Recieve);
        }
    }
}
