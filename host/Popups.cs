// The parts of the popups, dialogs and windows that their code looks up: the faces the scenes' prefab configs hold,
// the save merge dialog, the chat window, the upgrade screen's hero tab and the hero's skill panel in a level.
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

    // The upgrade screen's hero tab: the hero's button, which calls WindowPanelUnlock.MainHeroPopup (no code calls it; his
    // unit popup upgrades him for gold), and the equipment screen (EquipScreenPrefab): the EquipmentScreen with its backpack,
    // whose storage slots are made from its template, the hero's equipment slots (as many of each kind as
    // ArtifactsSetup.SlotCount holds) and the small menu of the equip, sharpen, repair and sell buttons that work on the
    // artifact picked next; each slot and button is clicked and shows its icon, durability, name and price.
    static void HeroTabParts(WindowPanelUnlock panel)
    {
        var hero = Path(panel.PanelContentsHeroScreen.transform, "MainHero", typeof(BoxCollider), typeof(UIButtonMessage)).GetComponent<UIButtonMessage>();
        hero.target = panel.gameObject;
        hero.functionName = "MainHeroPopup";
        var prefab = panel.EquipScreenPrefab;
        if (prefab.GetComponent<EquipmentScreen>() != null) return;
        var screen = prefab.gameObject.AddComponent<EquipmentScreen>();
        PlayerLoop.FillSerializedFields(screen);
        Object.DestroyImmediate(screen.backpack.template);
        var template = (StorageSlot)Resources.Load("Backpack.template", typeof(StorageSlot));
        Path(template.transform, "", typeof(BoxCollider));
        screen.backpack.template = template.gameObject;
        foreach (var slot in ArtifactsSetup.SlotCount.Where(s => s.Key != ArtifactSlot.None))
            for (int i = 0; i < slot.Value; i++)
            {
                var equipmentSlot = Path(prefab, "EquipmentSlot-" + slot.Key + i, typeof(EquipmentSlot), typeof(BoxCollider)).GetComponent<EquipmentSlot>();
                equipmentSlot.slot = slot.Key;
                PlayerLoop.FillSerializedFields(equipmentSlot);
            }
        Path(screen.smallMenu.transform, "", typeof(UIPanel));
        foreach (var button in new[] { typeof(EquipButton), typeof(SharpenButton), typeof(RepairButton), typeof(SellButton) })
            PlayerLoop.FillSerializedFields(Path(screen.smallMenu.transform, button.Name, button, typeof(BoxCollider)).GetComponent(button));
    }

    // The hero's skill panel (GameGUI.ShowLevelupWindow, from the HUD's hero face and at a level-up): a SkillUpgradeButton
    // for each skill offered, made from its prefab, shows the skill's face, name, level and change and, clicked (its
    // UIButtonMessage: Activate), spends a skill point on the skill; the level-up's particles scale once (the TweenScale
    // that ShowLevelUpParticles waits for).
    static void SkillPanelParts(SkillPickPanel panel)
    {
        if (panel.skillUpgradeButtonPrefab.GetComponent<SkillUpgradeButton>() != null) return;
        Object.DestroyImmediate(panel.skillUpgradeButtonPrefab);
        var button = (SkillUpgradeButton)Resources.Load("SkillPickPanel.skillUpgradeButtonPrefab", typeof(SkillUpgradeButton));
        Path(button.transform, "", typeof(BoxCollider), typeof(UIButtonMessage)).GetComponent<UIButtonMessage>().functionName = "Activate";
        panel.skillUpgradeButtonPrefab = button.gameObject;
        Object.DestroyImmediate(panel.LevelUpParticlesMeshPrefab);
        panel.LevelUpParticlesMeshPrefab = Path((Transform)Resources.Load("SkillPickPanel.LevelUpParticlesMeshPrefab", typeof(Transform)), "", typeof(TweenScale)).gameObject;
    }
}
