/*
 * Lays out a small popup: a title, a header with an optional icon, a main description and up to
 * three side-by-side description columns. It then sizes the background and the clipping panel to
 * fit. SetContents runs SetTitle, SetHeader and SetText in that order. SetText finishes with
 * ResizePopup, which reads label heights after the texts have been assigned. When any column has
 * text, SetText overwrites the column y positions that SetHeader set. RunSuccessParticles plays
 * the upgrade sound and particle feedback on a button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DefaultSmallPopup : IngamePopup {
    public AudioClip upgradeSound;
    public UILabel dialogTitle;
    public UISprite dialogTitleBack;
    public UILabel header;
    public UILabel description;
    public UILabel description1;
    public UILabel description2;
    public UILabel description3;
    public GameObject buttonUpgrade;
    public GameObject buttonUpgradeRuby;

    public UISprite descriptionBack;
    public UISprite Icon;
    public ParticleSystem SuccessParticles;
    public ParticleSystem SuccessParticles2;

    public GameObject HeaderIconObject;
    public UISprite buttonPanelBackground;
    public Transform panelContents;
    protected UnlockButtonState unlockButtonState;
    protected int maxLevel;
    protected int currentLevel;
    protected int currentHeroLevel;
    protected int nextLevel;
    protected int upgradeCost;
    protected string popupDescr;
    protected SessionPlayer localPlayer;
    private int buttonSize = 202;
    public ArtifactPopup ingamePopupPrefab;

    public void SetPlayer(SessionPlayer player) {
        localPlayer = player;
    }

    protected void RunSuccessParticles(GameObject button) {
        Utils.PlaySound(upgradeSound);
        SuccessParticles.gameObject.SetActive(true);
        SuccessParticles.Play();
        // Looping is switched off after Play, so each burst runs only once.
        SuccessParticles.loop = false;

        SuccessParticles2.gameObject.SetActive(true);
        SuccessParticles2.Play();
        SuccessParticles2.loop = false;

        Utils.AnimateGhost(button, null, 0.5f);
    }

    internal void SetContents(string newHeader, string headerIconName, string newDialogTitle, string textDescription, string[] descriptions) {
        SetTitle(newDialogTitle);
        SetHeader(newHeader, headerIconName);
        SetText(textDescription, descriptions);

        var columns = 3; //buttons count
        // With three columns: (202 + 6) * 3 + 6 + 23 = 653.
        buttonPanelBackground.width = (buttonSize + 6) * columns + 6 + 23;
    }

    private void SetHeader(string newHeader, string newHeaderIconName) {
        header.text = newHeader;
        // Only an exactly empty string hides the icon; null takes the icon branch.
        if (newHeaderIconName != string.Empty) {
            Icon.spriteName = newHeaderIconName;
            NGUITools.SetActive(HeaderIconObject, true);
            description1.transform.localPosition = new Vector2(description1.transform.localPosition.x, 47);
            description2.transform.localPosition = new Vector2(description2.transform.localPosition.x, 47);
            description3.transform.localPosition = new Vector2(description3.transform.localPosition.x, 47);
        } else {
            NGUITools.SetActive(HeaderIconObject, false);
            description1.transform.localPosition = new Vector2(description1.transform.localPosition.x, 109);
            description2.transform.localPosition = new Vector2(description2.transform.localPosition.x, 109);
            description3.transform.localPosition = new Vector2(description3.transform.localPosition.x, 109);
        }
    }

    private void SetTitle(string newTitle) {
        dialogTitle.text = newTitle;

        // The title background is at least 220 wide; a title 200 wide gives 200 + 95 = 295.
        float backWidth = Math.Max(220, dialogTitle.width + 30 + 65);
        float backHeight = dialogTitle.height + dialogTitle.transform.localPosition.y * 2;
        // The computed height is replaced by a fixed 67.
        backHeight = 67;

        dialogTitleBack.width = (int)backWidth;
        dialogTitleBack.height = (int)backHeight;
    }

    private void SetText(string newText, string[] descriptions) {
        var descript = new List<string>();

        // Empty entries are dropped, so the columns close up; ["A", "", "B"] gives two columns of
        // 315 each.
        if (descriptions != null) {
            foreach (var d in descriptions) {
                if (d != string.Empty) {
                    descript.Add(d);
                }
            }
        }

        description.text = newText;
        description.width = 630;
        description.transform.localPosition = new Vector2(-315, 47);

        if (descript.Count > 0) {
            // Integer division of 630 by the column count: 1 gives 630, 2 gives 315, 3 gives 210.
            description1.width = (630 / descript.Count);
            description2.width = (630 / descript.Count);
            description3.width = (630 / descript.Count);

            var descrTextPosY = description.transform.localPosition.y;

            // When there is main text, the columns sit below it by its height plus 10.
            if (newText != string.Empty) {
                descrTextPosY -= description.height + 10;
            }

            // Columns start at -315 and step by the column width; with three they sit at -315,
            // -105 and 105.
            description1.transform.localPosition = new Vector2((-315 + description1.width * 0), descrTextPosY);
            description2.transform.localPosition = new Vector2((-315 + description1.width * 1), descrTextPosY);
            description3.transform.localPosition = new Vector2((-315 + description1.width * 2), descrTextPosY);

            // Labels without a matching entry keep their previous text.
            if (descript.Count >= 1) {
                description1.text = descript[0].Trim();
            }

            if (descript.Count >= 2) {
                description2.text = descript[1].Trim();
            }

            if (descript.Count >= 3) {
                description3.text = descript[2].Trim();
            }
        }

        ResizePopup();
    }

    /// <summary>
    /// Height is 30 + 80 + main text block + tallest column + 30, capped at the smaller of screen
    /// height − 120 and 580, then raised to at least 220. For example, a main text 40 high and a
    /// tallest column of 60 give 30 + 80 + 50 + 70 + 30 = 260, and a content offset of 135 − (260 −
    /// 60) / 2 = 35.
    /// </summary>
    private void ResizePopup() {
        float contentsHeight = 0;
        if (description.text != string.Empty) {
            contentsHeight = description.height + 10;
        }

        float descrHeight = 0;
        // All three columns are measured, including unused ones, so stale text in a hidden column
        // still counts toward the height.
        descrHeight = Mathf.Max(descrHeight, description1.height + 10);
        descrHeight = Mathf.Max(descrHeight, description2.height + 10);
        descrHeight = Mathf.Max(descrHeight, description3.height + 10);

        float dialogMargin = 30;

        float dialogHeight = dialogMargin + 80 + contentsHeight + descrHeight + dialogMargin;
        dialogHeight = Mathf.Min(GuiBase.screenHeight - 120, 580, dialogHeight);
        // The floor is applied after the cap, so 220 wins even on screens shorter than 340.
        dialogHeight = Mathf.Max(220, dialogHeight);

        var gridHeight = 270;
        var gridWidth = 729;

        float descriptionPosY = 0;
        descriptionPosY = (gridHeight / 2f) - (dialogHeight - dialogMargin * 2) / 2;

        descriptionBack.width = (int)gridWidth;
        descriptionBack.height = (int)dialogHeight;
        descriptionBack.transform.localPosition = new Vector2(0, 0);

        // The clip window is centred at descriptionPosY and excludes both margins; the contents
        // are moved by the opposite offset so they line up with it.
        panelContents.GetComponent<UIPanel>().clipRange = new Vector4(0, descriptionPosY, 630, dialogHeight - dialogMargin * 2);
        panelContents.localPosition = new Vector2(-10, -descriptionPosY);
    }
}
