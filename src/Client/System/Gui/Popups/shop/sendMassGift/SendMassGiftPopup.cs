/*
 * Popup that picks up to six friends at random, shows them as checkable buttons in a grid and
 * sends each checked friend a life gift. ResetRandomFriends fills a pool keyed by uid. It prefers
 * online friends below the lives cap, then offline ones, then any friend, and finally requests
 * data for friends that lack it. GetRandomFriend draws from that pool without repeats.
 * UpdateFriendList refills tracked buttons, adopts buttons already under the panel, or creates new
 * ones, and each assigned friend starts checked. SendGifts checks the login data's gift
 * permissions before sending.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class SendMassGiftPopup : IngamePopup
{
    public FriendButton extistingFriendButtonPrefab;
    public GameObject existingFriendsPanel;
    public UIButton reloadButton;
    public UIButton sendGiftsButton;
    /// <summary>
    /// Candidate pool keyed by uid. Entries are removed as they are drawn, so one refresh never
    /// puts a friend on two buttons.
    /// </summary>
    private Dictionary<string, FriendInfo> availableRandomFriends = new Dictionary<string, FriendInfo>();
	/// <summary>
	/// Friends currently ticked. CheckboxCallback keeps it free of duplicates, and SendGifts sends
	/// to exactly this list.
	/// </summary>
	private List<FriendInfo> checkedFriends = new List<FriendInfo>();
    private List<FriendButton> friendButtonsList = new List<FriendButton>();
    /// <summary>
    /// Grid layout in local units, together with the three fields below: columns 144 apart starting
    /// at x -144, rows 190 apart going down from y 90.
    /// </summary>
    private int spacing = 144;
    private int spacingY = 190;
    private int paddingX = -144;
    private int paddingY = 90;
    /// <summary>
    /// Number of buttons AddFriendButtons creates. ResetRandomFriends recomputes it as the pool
    /// size capped at 6.
    /// </summary>
    private int maxItemCount = 6;

    protected override void ManualStart()
    {
        UIEventListener.Get(reloadButton.gameObject).onClick = delegate(GameObject a) { ReloadFriends(); };
        UIEventListener.Get(sendGiftsButton.gameObject).onClick = delegate(GameObject a) { SendGifts(); };
    }

	private void SendGifts()
	{
		// When gifts cannot be sent now, this shows the timer popup if gifting is allowed in
		// general and the invite popup otherwise. Both close this popup through their callback.
		if (!(Session.IntegrationService.LoginData.CanGiftsBeSentNow))
		{
			if (Session.IntegrationService.LoginData.CanGiftsBeSentInGeneral)
			{
				GuiBase.ShowDefaultIngamePopup(Close, typeof (GiftNotSentTimerPopup));
			}
			else
			{
				GuiBase.ShowDefaultIngamePopup(Close, typeof (GiftNotSentInvitePopup));
			}
		}
		else if (checkedFriends.Count>0)
		{
			// The confirmation popup is chosen by how many friends are checked. The LIFE gift
			// request is sent after it is shown.
			if (checkedFriends.Count > 1)
				GuiBase.ShowDefaultIngamePopup(Close, typeof (MultipleGiftSentPopup));
			else
				GuiBase.ShowDefaultIngamePopup(Close, typeof (GiftSentPopup));
			Session.IntegrationService.GiveGiftRequest(checkedFriends, GiftType.LIFE);
		}
		else
		{
			// If nothing is checked, this prompts the player to pick a friend with no callback, so
			// this popup stays open.
			GuiBase.ShowDefaultIngamePopup(null, typeof (PickAFriendPopup));
		}
		
	}

    internal void ReloadFriends()
    {
        
				// Reloading only happens while gifts can be sent now; otherwise it only logs.
				if (Session.IntegrationService.LoginData.CanGiftsBeSentNow)
				{
					Debug.Log("Reload Friends for mass gift!");
					UpdateFriendList();
				}
				else
				{
					Debug.Log("No friends found...");
				}
    }

    internal void UpdateFriendList()
    {
        // The pool is rebuilt and the selection cleared first, so every button gets a fresh draw
        // and only the newly assigned friends end up checked.
        ResetRandomFriends();
        checkedFriends.Clear();
        if (friendButtonsList!=null && friendButtonsList.Count>0)
        {
            Debug.Log("friend list not empty!");
            foreach (FriendButton friendButton in friendButtonsList)
            {
                // Each tracked button gets a new random friend and is reset. Its friend is then
                // added to the checked list, and its checkbox is synced from that list.
                friendButton.SetFriendInfo(GetRandomFriend());
				friendButton.Reset();
				CheckboxCallback(friendButton.friendInfo, true);
				friendButton.CheckboxCheck(checkedFriends);
            }
        }
        else if (existingFriendsPanel.transform.childCount > 0)
        {
            Debug.Log("Children found, but list is empty");
            // Buttons already under the panel but not yet tracked are placed by their order,
            // tracked, and wired to CheckboxCallback. Later calls take the first branch instead.
            var gridScript = existingFriendsPanel.GetComponentsInChildren<FriendButton>();
            int x=0;
            foreach (FriendButton button in gridScript)
            {
            	SetPosition(button, x); //recalculate position
                friendButtonsList.Add(button);
                button.Reset();
                button.CheckboxCallback(CheckboxCallback);
                button.SetFriendInfo(GetRandomFriend());
                CheckboxCallback(button.friendInfo, true);
                button.CheckboxCheck(checkedFriends);
                x++;
            }
        }
        else
        {
            // No buttons exist yet, so maxItemCount new ones are created.
            AddFriendButtons();
        }
    }

    private FriendInfo GetRandomFriend()
    {
        // An empty pool returns null instead of indexing an empty list.
        if (availableRandomFriends.Count == 0)
        {
            return null;
        }
        // Random.Range with int arguments excludes the upper bound, so the index falls in 0 to
        // Count - 1. The values are copied to a list on each draw.
        int cardIndex = Random.Range(0, availableRandomFriends.Count);
        List<FriendInfo> values = new List<FriendInfo>(availableRandomFriends.Values);
        FriendInfo friendInfo1 = values[cardIndex];
        availableRandomFriends.Remove(friendInfo1.uid);
        return friendInfo1;
    }

    private void ResetRandomFriends()
    {
        availableRandomFriends.Clear();
        foreach (var friendInfo in Session.IntegrationService.GetFriends())
        {
            // First pass: only online friends whose data has loaded and whose lives are below
            // RubySetup.MaxLives.
            if (friendInfo.online && friendInfo.friendInfoResponse != null)
            {
                if (friendInfo.friendInfoResponse.livesAmount<RubySetup.MaxLives)
                {
                    availableRandomFriends[friendInfo.uid] = friendInfo;
                }
            }            
        }
        // Offline friends are added, under the same data and lives test, only while fewer than 6
        // are pooled and some friends are still outside the pool.
        if (availableRandomFriends.Count<6 && availableRandomFriends.Count<Session.IntegrationService.GetFriends().Count)
        {
            foreach (var friendInfo in Session.IntegrationService.GetFriends())
            {
                if (!friendInfo.online && friendInfo.friendInfoResponse != null)
                {
                    if (friendInfo.friendInfoResponse.livesAmount<RubySetup.MaxLives)
                    {
                        availableRandomFriends[friendInfo.uid] = friendInfo;
                    }
                }                
            }
        }
        // Third pass: adds every friend regardless of online state, lives or missing data.
        if (availableRandomFriends.Count < 6 && availableRandomFriends.Count<Session.IntegrationService.GetFriends().Count)
        {
            Debug.Log("Nado dogruzitj info dlja druzej - gruzim bez serdec! slishkom malo "+availableRandomFriends.Count+'/'+Session.IntegrationService.GetFriends().Count);
            foreach (var friendInfo in Session.IntegrationService.GetFriends())
            {
                availableRandomFriends[friendInfo.uid] = friendInfo;
            }
        }
        // For friends whose data is missing, more data is requested while fewer than 6 are pooled.
        // Each callback adds its friend whenever the data arrives, which can be after maxItemCount
        // below has been computed.
        if (availableRandomFriends.Count < 6 && availableRandomFriends.Count<Session.IntegrationService.GetFriends().Count)
        {
            Debug.Log("Nado dogruzitj info dlja druzej - slishkom malo "+availableRandomFriends.Count+'/'+Session.IntegrationService.GetFriends().Count+"! Vozmozhno, vremennaja funkcija");
            
            foreach (var friendInfo in Session.IntegrationService.GetFriends())
            {
                if (friendInfo.friendInfoResponse == null)
                {
                    if (availableRandomFriends.Count < 6)
                    {
                        friendInfo.GetAdditionalData(delegate(FriendInfoResponse a) { availableRandomFriends[friendInfo.uid] = friendInfo; }, false);
                    }
                }
            }
        }

        if (availableRandomFriends.Count == 0)
        {
            Debug.LogException(new Exception("No friends found!"));
        }
        // For example, 9 candidates give 6 buttons and 4 candidates give 4.
        maxItemCount = Math.Min(6, availableRandomFriends.Count);
        Debug.Log(string.Concat(new object[]{"Found random friends:", availableRandomFriends.Count, "/", Session.IntegrationService.GetFriends().Count}));
        // With no candidates the popup closes itself.
        if (maxItemCount == 0)
        {
            Close();
        }
    }

    private void AddFriendButtons()
    {
        Debug.Log("Creating mass friend buttons");
        // A fresh list is started before the buttons are created.
        friendButtonsList = new List<FriendButton>();
        Debug.Log("Max children:" + maxItemCount);
        for (int friendNumber = 0; friendNumber < maxItemCount; friendNumber++)
        {
            AddFriendButton(friendNumber);
        }
    }

	/// <summary>
	/// Checking adds the friend once; unchecking removes it.
	/// </summary>
	private void CheckboxCallback (FriendInfo friendInfo, bool Checked)
    {
		if (Checked) 
		{
			if (!checkedFriends.Contains(friendInfo)) 
			{
				checkedFriends.Add(friendInfo);
			}
		} else {
			checkedFriends.Remove(friendInfo);
		}

	} 

    private void AddFriendButton(int x)
    {
        // AddChild creates the prefab instance as a child of the panel.
        FriendButton friend = NGUITools.AddChild(existingFriendsPanel,  extistingFriendButtonPrefab.gameObject).GetComponent<FriendButton>();
        SetPosition(friend, x);
        friend.CheckboxCallback(CheckboxCallback);
        friend.SetFriendInfo(GetRandomFriend());
		// A new button starts checked, and CheckboxCheck then syncs its checkbox to the list.
		CheckboxCallback(friend.friendInfo,true);
		friend.CheckboxCheck(checkedFriends);
		friendButtonsList.Add(friend);
    }

    private void SetPosition(FriendButton friend, int x)
    {
        // Slot x goes in column x % 3 and row x / 3. For x = 4 that is column 1, row 1, placed at
        // (-144 + 144, 90 - 190) = (0, -100), with z -1.
        friend.transform.localPosition = new Vector3(paddingX + (x % 3*spacing),paddingY - x / 3*spacingY, -1f);
        friend.slotNumber = x;
    }

	/// <summary>
	/// Only logs the current friend count.
	/// </summary>
	public void SetFriends ()
	{
		Debug.Log ("Dobavilosj druzej!" + Session.IntegrationService.GetFriends().Count);
	}

}
