/*
 * Shows a full-width cinematic dialog panel. Configure shows and fades in the panel, slides in the
 * next button, fills the text and face, and then starts the SimpleDialog on the same object.
 * Tapping the next button triggers that dialog's default button.
 */
using System;
using UnityEngine;

// classes: Monster, NGUITools, PrefabLibrary, SimpleDialog, The, UIEventListener
public class DialogCloudCinematic : Script
{
    public UILabel dialogLabel;
    public UITexture dialogFaceTexture;
    public UIButton nextDialog;
    public GameObject nextDialogButton;

    private Monster speaker;
    internal SimpleDialog simpleDialog;

    public void SetSpeaker(Monster monster, Texture2D face)
    {
        speaker = monster;
        if (face == null && speaker != null)
        {
            // With no icon given, the face is loaded by the monster kind's lowercase name. If that
            // also yields null, the previous texture stays.
            face = PrefabLibrary.GetFace(speaker.MonsterKind.ToString().ToLower() + "-monster-icon300");
        }

        if (face != null)
        {
            dialogFaceTexture.mainTexture = face;
        }
    }

    public SimpleDialog Configure(DialogConfig config)
    {
        NGUITools.SetActive(gameObject, true);
        TweenPosition.Begin(nextDialogButton.gameObject, 0.2f, new Vector2(GuiBase.screenWidth / GuiBase.resizeKoef + 2, -2)).from =
        new Vector2(GuiBase.screenWidth / GuiBase.resizeKoef + 64, -64);
        nextDialog.GetComponent<BoxCollider>().size = new Vector3(GuiBase.screenWidth / GuiBase.resizeKoef, The.gameLogic.gui.bottomPanel.GetBottomPanelHeight() / GuiBase.resizeKoef);
        // The centre is half the size, so the collider's corner sits at the object's origin and
        // spans the screen width by the bottom panel height.
        nextDialog.GetComponent<BoxCollider>().center = new Vector3(nextDialog.GetComponent<BoxCollider>().size.x / 2, nextDialog.GetComponent<BoxCollider>().size.y / 2);
        dialogLabel.text = Localization.Localize(config.Text);
        SetSpeaker(config.Speaker, config.Icon);
        TweenAlpha.Begin(gameObject, 0.2f, 1.0f).from = 0;
        simpleDialog = GetComponent<SimpleDialog>();
        // This doubles the caller's config in place, so configuring twice with the same object
        // quadruples it.
        config.Timeout *= 2;
        simpleDialog.ManualStart(config);
        simpleDialog.destroy = true;
        UIEventListener.Get(nextDialog.gameObject).onClick = a =>
        {
            if (simpleDialog != null)
            {
                simpleDialog.DefaultButtonClick();
            }
        };
        return simpleDialog;
    }
}
