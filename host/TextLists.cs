// The text lists on screen (NGUI's UITextList, e.g. the chat window's log) with their lines, which --list shows and
// --until reads: a text list is no clickable object, but what it shows is read by a player.
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;

public static partial class Ui
{
    public static IEnumerable<string> TextLists() =>
        from list in Object.FindObjectsOfType(typeof(UITextList)).Cast<UITextList>()
        where list.gameObject.activeInHierarchy && list.textLabel != null && list.textLabel.gameObject.activeInHierarchy
        select list.name + " \"" + list.textLabel.text.Replace("\n", " | ") + "\"";
}
