/*
 * Chat panel that sits beside a FriendList. The friend list supplies the mute flag and window
 * size, so SetFriendList must run before PlaySound or Resize. Join passes the nickname to the chat
 * input only on the first call.
 */
using System;
using UnityEngine;

public class ChatWindow : MonoBehaviour
{
	public enum SoundType
	{
		Send,
		Recieve
	}

	public UITextList textList;

	public CustomChatInput chatInput;

	public Transform titleBar;

	public UISprite windowBg;

	public UISprite InputBg;

	public Transform InputText;

	public Transform ChatLog;

	public int padding = 10;

	public AudioClip sendSound;

	public AudioClip newMessageSound;

	internal FriendList friendList;

	private bool joined;

	private void Awake()
	{
		this.ChatLog.GetComponent<UILabel>().text = Localization.Localize("ChatTutorial");
	}

	internal void PlaySound(ChatWindow.SoundType soundType)
	{
		// When the friend list is muted, both send and receive sounds are skipped.
		if (this.friendList.muted)
		{
			return;
		}
		switch (soundType)
		{
		case ChatWindow.SoundType.Send:
			Utils.PlaySound(this.sendSound);
			break;
		case ChatWindow.SoundType.Recieve:
			Utils.PlaySound(this.newMessageSound);
			break;
		default:
			throw new ArgumentOutOfRangeException("soundType");
		}
	}

	internal void SetFriendList(FriendList newFriendList)
	{
		// A null argument keeps the current friend list.
		if (newFriendList != null)
		{
			this.friendList = newFriendList;
		}
	}

	internal void Resize()
	{
		if (this.friendList == null)
		{
			return;
		}
		// The width is the screen width divided by resizeKoef, or the full screen width when the
		// friend list has a world map.
		int num = (int)(GuiBase.screenWidth / GuiBase.resizeKoef);
		if (this.friendList.worldMap != null)
		{
			num = (int)GuiBase.screenWidth;
		}
		this.friendList.windowWidth = num;
		base.transform.localPosition = new Vector3(0f, 0f, 0f);
		this.windowBg.width = this.friendList.windowWidth;
		this.windowBg.height = this.friendList.windowHeight;
		BoxCollider component = this.textList.GetComponent<BoxCollider>();
		UILabel component2 = this.ChatLog.GetComponent<UILabel>();
		// The text list height grows with the font scale. For example, a collider height of 200
		// with fontSize 24 and PrefFontSize 20 gives 240. The check avoids dividing by a zero
		// preferred size.
		if (component2.PrefFontSize > 0)
		{
			this.textList.maxHeight = component.size.y * ((float)component2.fontSize * 1f / (float)component2.PrefFontSize);
		}
		else
		{
			this.textList.maxHeight = component.size.y;
		}
	}

	public void Join(string nickname)
	{
		// Only the first call joins. Later calls just log a message.
		if (!this.joined)
		{
			this.chatInput.Join(nickname);
			this.joined = true;
		}
		else
		{
			Debug.Log("Already Join chat!");
		}
	}
}
