// The parts of the popups, dialogs and windows that their code looks up: the faces the scenes' prefab configs hold,
// the save merge dialog, the chat window and the hero tab's equipment screen.
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class Scenes
{
    // The dialog faces a scene's prefab config holds (PrefabLibrary.GetFace), blank, named as the code looks them up: a
    // friend without a photo (FriendInfo), a monster speaking or standing in for a player (DialogCloudCinematic, FriendInfo),
    // a hero skill (SkillUpgradeButton, SkillSmallButton: the skill, with the race where the skill is told by race).
    public static PrefabConfig Faces()
    {
        var prefab = ((Transform)Resources.Load("Faces", typeof(Transform))).gameObject;
        var config = prefab.GetComponent<PrefabConfig>();
        if (config != null) return config;
        config = prefab.AddComponent<PrefabConfig>();
        foreach (var field in typeof(PrefabConfig).GetFields())
            field.SetValue(config, Activator.CreateInstance(field.FieldType));
        var names = new[] { "UnknownFace", "LockedSkill" }
            .Concat(Enum.GetValues(typeof(MonsterKind)).Cast<MonsterKind>().Select(m => m.ToString().ToLower() + "-monster-icon300"))
            .Concat(from SkillKind skill in Enum.GetValues(typeof(SkillKind))
                    from race in new[] { "" }.Concat(Enum.GetNames(typeof(Race)))
                    select skill + race);
        foreach (var name in names.Distinct())
            config.DialogFaces.Add(new Texture2D(2, 2) { name = name });
        return config;
    }

    // The save merge dialog (IntegrationService.ShowMergeDialog) is a prefab: the local save's button and the server's,
    // each with the Label that tells the save.
    static void MergeDialogParts(GameObject root)
    {
        foreach (var service in root.GetComponents<IntegrationService>())
        {
            if (service.MergeDialog != null && service.MergeDialog.transform.parent != null) Object.DestroyImmediate(service.MergeDialog);
            var dialog = (Transform)Resources.Load("IntegrationService.MergeDialog", typeof(Transform));
            foreach (var button in new[] { "Button1", "Button2" })
                Path(Path(dialog, button, typeof(BoxCollider)), "Label", typeof(UILabel));
            service.MergeDialog = dialog.gameObject;
        }
    }

    // The friend list's chat window: its text list writes into the chat log's label, as many lines as fit into the height
    // of its collider (ChatWindow.Resize); its input (CustomChatInput, clicked to type into) shows the typed line in the
    // window's InputText label and adds the lines it sends and receives to the window's text list.
    static void ChatWindowParts(ChatWindow window)
    {
        window.textList.textLabel = Path(window.ChatLog, "", typeof(UILabel)).GetComponent<UILabel>();
        Path(window.textList.transform, "", typeof(BoxCollider)).GetComponent<BoxCollider>().size = new Vector3(600, 150, 0);
        var input = window.chatInput;
        input.label = Path(window.InputText, "", typeof(UILabel)).GetComponent<UILabel>();
        Path(input.transform, "", typeof(BoxCollider));
        input.textList = window.textList;
        input.chatWindow = window;
    }
}
