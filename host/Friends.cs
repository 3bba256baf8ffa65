// The friend list's parts (on the main menu and the world map) that its code looks up: the colliders it turns on and off
// as the list scrolls, and the friend buttons' parts (their duel, gift and profile buttons); and the duel's race choice,
// whose buttons send StartGameHuman, StartGameNature and DeclineDuel (the prefab's NGUI UIButtonMessages).
using UnityEngine;

public static partial class Scenes
{
    static void FriendListParts(FriendList list)
    {
        foreach (var button in list.GetComponentsInChildren<UIButton>(true))
            Path(button.transform, "", typeof(BoxCollider));
        var friend = list.extistingFriendButtonPrefab;
        FillInside(friend);
        foreach (var button in new[] { friend.InviteToDuelButton, friend.SendGiftButton, friend.ProfileButton })
            Path(button.transform, "", typeof(BoxCollider));
        var races = (DuelPickRacePopup)Resources.Load("ui/Popup/DuelPickRacePopup", typeof(DuelPickRacePopup));
        foreach (var message in new[] { "HumanButton StartGameHuman", "NatureButton StartGameNature", "DeclineDuelButton DeclineDuel" })
        {
            var button = Path(races.transform, message.Split(' ')[0], typeof(BoxCollider), typeof(UIButtonMessage)).GetComponent<UIButtonMessage>();
            button.target = races.gameObject;
            button.functionName = message.Split(' ')[1];
        }
    }
}
