// The menus' wealth counters (ResourcesListenerSmall), which the scenes held: lives, rubies and gifts in the main menu's
// header, and with them stars and gold in the upgrade screen's money panel beside its bank. Each writes into its Label,
// shows its Icon and orb, is clicked through its own collider (the lives open the VIP popup, or the life popup when
// lives are missing; the rubies the bank, the gifts the mass gift, the stars the next level, the gold the gold window),
// and the lives' Timer counts down to the next life.
using UnityEngine;

public static partial class Scenes
{
    static readonly ResourceType[] MenuWealth = { ResourceType.Life, ResourceType.Ruby, ResourceType.Gift };
    static readonly ResourceType[] UpgradeWealth = { ResourceType.Life, ResourceType.Ruby, ResourceType.Gift, ResourceType.Star, ResourceType.Gold };

    static void MenuHeader(GameObject root)
    {
        if (root.GetComponent<MainMenu>() != null) WealthCounters(Path(root.transform, "Header"), MenuWealth);
    }

    static void WealthCounters(Transform header, ResourceType[] types)
    {
        foreach (var type in types)
        {
            var counter = Path(header, "ResourceListener" + type, typeof(BoxCollider));
            if (counter.GetComponent<ResourcesListenerSmall>() != null) continue;
            var label = Path(counter, "Label", typeof(UILabel)).GetComponent<UILabel>();
            var listener = counter.gameObject.AddComponent<ResourcesListenerSmall>();
            listener.ListenerResourceType = type;
            listener.labelSmall = label;
            if (type == ResourceType.Life)
            {
                listener.labelTimer = Path(counter, "Timer", typeof(UILabel), typeof(CountDown));
                listener.labelCountdown = listener.labelTimer.GetComponent<CountDown>();
            }
            listener.Button = counter.GetComponent<Collider>();
            listener.resOrb = Path(counter, "Resources-Orb", typeof(UISprite)).GetComponent<UISprite>();
            listener.icon = Path(counter, "Icon", typeof(UISprite)).GetComponent<UISprite>();
            listener.icon.spriteName = type.ToString().ToLowerInvariant() + "-icon";
        }
    }
}
