/*
 * Shows one friend entry in a list. SetFriendInfo fills in the photo, names and online state, then
 * requests extra data whose callback shows the rating and a gift marker. Start wires the gift,
 * duel and profile buttons to popups. The whole entry either acts as the gift button or, when it
 * has a UIToggle, reports its checked state through the callback set by CheckboxCallback.
 * SetFriendInfo must run before Start, because Start reads friendInfo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// classes: FriendInfo, FriendInfoResponse, FriendList, LoginData, MonsterKind, NGUITools, RubySetup, Session, UILabel, UIPanel, UITexture
public class FriendButton : MonoBehaviour
{
    internal FriendInfo friendInfo;
    internal FriendList friendList;
    internal int slotNumber;
    public UILabel RatingLabel;
    public UILabel LivesLabel;

    public GameObject RatingPanel;
    public GameObject onlineObject;
    public UILabel FriendFullNameLabel;
    public UILabel FriendNameLabel;
    public UILabel FriendSurenameLabel;

    public UISprite Loading;
    public UITexture PhotoTexture;
    public UIPanel ButtonPanel;
    public UIButton InviteToDuelButton;
    public UIButton SendGiftButton;
    public UIButton ProfileButton;
    private Action<FriendInfo,bool> checkboxCallback;

    void Start()
    {
        UpdateData();

        if (ButtonPanel != null)
        {
            NGUITools.SetActive(ButtonPanel.gameObject, false);
            ButtonPanel.GetComponent<UIPanel>().alpha = 0;
        }
        UIEventListener.Get(gameObject).onHover = onHover;

        if (InviteToDuelButton != null)
        {
            UIEventListener.Get(InviteToDuelButton.gameObject).onHover = onHover;
        }
        if (SendGiftButton != null)
        {
            UIEventListener.Get(SendGiftButton.gameObject).onHover = onHover;
        }
        if (ProfileButton != null)
        {
            UIEventListener.Get(ProfileButton.gameObject).onHover = onHover;
        }

        if (SendGiftButton != null)
        {
            UIEventListener.Get(SendGiftButton.gameObject).onClick = a =>
            {
                GuiBase.SendGiftPopup(() =>
                {
                    // After a gift is sent, the extra data is requested again with true as the
                    // second argument, and the owning list, if there is one, is refreshed.
                    friendInfo.GetAdditionalData(UpdateAdditionalData, true);					
					if (friendList != null) {
						friendList.UpdateFriendList ();
					}
                }, friendInfo);
            };
        }
        if (InviteToDuelButton != null)
        {
            UIEventListener.Get(InviteToDuelButton.gameObject).onClick = a =>
            {
                GuiBase.CreateDuelPopup(friendInfo);
            };
        }
        if (ProfileButton != null)
        {
            UIEventListener.Get(ProfileButton.gameObject).onClick = a =>
            {
                GuiBase.FriendProfilePopup(friendInfo);
            };
        }

        if (gameObject.GetComponent<UIToggle>() == null)
        {
            // Without a toggle, clicking the entry does what the gift button does. This reads
            // SendGiftButton, so such entries need one.
            UIEventListener.Get(gameObject).onClick = UIEventListener.Get(SendGiftButton.gameObject).onClick;
        }
        else
        {
            EventDelegate.Set(gameObject.GetComponent<UIToggle>().onChange, OnCheck);
        }        
    }

    public void OnCheck()
    {
        // UIToggle.current is the toggle whose change is being reported.
        bool state = UIToggle.current.value;
        if (checkboxCallback!=null){
            checkboxCallback(friendInfo, state);
        } else
        {
            Debug.Log ("Callback = null");
        }

    }

    private void onHover(GameObject go, bool state)
    {
    }

    internal void SetFriendInfo(FriendInfo newFriendInfo)
    {
        friendInfo = newFriendInfo;
        friendInfo.GetPhoto(Loading.gameObject, PhotoTexture, MonsterKind.None,100,100);
        if (onlineObject!=null)
        {
            NGUITools.SetActive(onlineObject, friendInfo.online);
        }

        if (FriendFullNameLabel != null)
        {
            // The name goes either into one label, with the name and last name on two lines, or
            // into two separate labels.
            FriendFullNameLabel.text = ( friendInfo.name + "\n" + friendInfo.lastName).Trim();
        }
        else
        {
            FriendNameLabel.text = friendInfo.name;
            FriendSurenameLabel.text = friendInfo.lastName;
        }

        // The rating and lives stay hidden until the extra-data callback arrives.
        NGUITools.SetActive(RatingPanel, false);
        NGUITools.SetActive(LivesLabel.gameObject, false);
        friendInfo.GetAdditionalData(UpdateAdditionalData,false);
    }

	internal void CheckboxCheck(List<FriendInfo> checkedFriends)
	{
		if (GetComponent<UIToggle>() != null)
		{
            // The box is checked when the list holds this friend, judged by the list's equality
            // test.
            GetComponent<UIToggle>().value = checkedFriends.Contains(friendInfo);
		}
	}

    private void UpdateAdditionalData(FriendInfoResponse friendInfoResponse)
    {
        if (friendInfoResponse != null)
        {
            if (onlineObject != null)
            {
                NGUITools.SetActive(onlineObject, friendInfoResponse.online);
            }
            NGUITools.SetActive(RatingPanel, true);
            RatingLabel.text = friendInfoResponse.rating.ToString();
            // The gift marker shows only when the friend has fewer than RubySetup.MaxLives lives
            // and the login data allows gifts now. Otherwise the label is emptied, but its
            // visibility is left unchanged.
            if (friendInfoResponse.livesAmount < RubySetup.MaxLives && Session.IntegrationService.LoginData.CanGiftsBeSentNow)
            {
				LivesLabel.text = "[gift]";
				NGUITools.SetActive(LivesLabel.gameObject, true);
            }
            else
            {
                LivesLabel.text = string.Empty;
            }
        }
        else
        {
            NGUITools.SetActive(RatingPanel, false);
        }
    }

	internal void Reset()
	{
		// Reset and UpdateData both redraw from the cached response without sending a new request.
		UpdateAdditionalData (friendInfo.friendInfoResponse);
	}

    private void UpdateData()
    {
        UpdateAdditionalData(friendInfo.friendInfoResponse);
    }

    public void CheckboxCallback(Action<FriendInfo, bool> checkboxCallback)
    {
        this.checkboxCallback = checkboxCallback;
    }
}
