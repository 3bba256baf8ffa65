/*
 * Shows one reusable modal popup with a title, a header line and icon, a main description, up to
 * three side-by-side description columns and a row of buttons. When no buttons are given and a UI
 * exists, it shows an on-screen message instead. CallSmallPopup builds a single SmallPopup from a
 * prefab on first use, keeps it in a static field and reruns ManualStart on it for every call.
 * ManualStart destroys the previous call's buttons, lays out the text through SetText and
 * ResizePopup, then places each new button with SmallPopupButton.SetParent. Each button closes
 * that shared popup on click before running its own action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class SmallPopup : IngamePopup
{
    /// <summary>
    /// Width of one button in pixels. The panel width and each button's x position are both derived
    /// from it plus a 6-pixel gap.
    /// </summary>
    internal int buttonSize = 202;
    public List<SmallPopupButton> buttons;
    public UILabel dialogTitle;
    public UILabel header;
    public UILabel description;
    public UILabel description1;
    public UILabel description2;
    public UILabel description3;
    public UISprite descriptionBack;
    public UISprite headerIcon;
    public UISprite BorderBg;

    public GameObject headerIconFrame;
    public Transform buttonPanel;
    public Transform goldPanel;
    public Transform panelContents;
    public UISprite buttonPanelBack;

    /// <summary>
    /// The one shared instance, created on first use and then reused, so every call refills the
    /// same popup.
    /// </summary>
    private static SmallPopup thePopup;
    /// <summary>
    /// Buttons of the content currently shown. ManualStart replaces this with the caller's list, so
    /// the field then refers to that list.
    /// </summary>
    private List<SmallPopupButton> smallPopupButtons = new List<SmallPopupButton>();

    internal static void CallSmallPopup(Transform speaker, string header, string headerIconName, string dialogTitle = "", string textDescription = "", string[] descriptions = null, List<SmallPopupButton> smallPopupButtons = null, bool blocker = false)
    {
        // A null button list ends the call here whenever The.ui exists, so the default Close
        // button below is only created when The.ui is null. In that case only a centred 5-second
        // message with textDescription is shown, and the header, icon and title are ignored.
        if (smallPopupButtons == null && The.ui != null)
        {
            The.ui.messages.Add(textDescription, MessageKind.SubCentred, string.Empty, 5f);

            return;
        }

        if (dialogTitle == string.Empty)
        {
            dialogTitle = header;
        }
        if (smallPopupButtons == null)
        {
            // The default button is blue, labelled "Close" and has no extra action, so clicking it
            // only closes the popup.
            smallPopupButtons = new List<SmallPopupButton> { new SmallPopupButton() };
        }

        if (thePopup == null)
        {
            // The prefab is loaded from Resources and parented under the non-resizing popup panel.
            // Later calls skip this and reuse the same component.
            var prefab = Resources.Load("ui/Popup/SmallPopup", typeof(Transform)) as Transform;
            Transform pop = NGUITools.AddChild(GuiBase.PopupPanelNoResize, prefab.gameObject).transform;
            thePopup = pop.GetComponent<SmallPopup>();
        }

        thePopup.ManualStart(dialogTitle, header, headerIconName, textDescription, descriptions, smallPopupButtons, blocker);
        thePopup.StartAnimation();
    }

    /// <summary>
    /// Destroys the GameObjects of the previous call's buttons and empties that list, so old
    /// buttons don't pile up under the panel. It runs before ManualStart assigns the new list, so
    /// the caller's new buttons are never touched.
    /// </summary>
    void ClearPrevPopup()
    {
        foreach (SmallPopupButton item in smallPopupButtons)
        {
            item.Terminate();
        }

        smallPopupButtons.Clear();
    }

    public void ManualStart(string titleText, string headerText, string headerIconName, string testDescription, string[] descriptions, List<SmallPopupButton> smallPopupButtonsList, bool blocker)
    {
        ClearPrevPopup();
        // A blocking popup hides the close cross, leaving its buttons to close it.
        NGUITools.SetActive(CloseCross.gameObject, !blocker);
        SetTitle(titleText);
        smallPopupButtons = smallPopupButtonsList;
        header.text = headerText;
        // With an icon, the frame and border are shown and the columns start at y 47; without one
        // they are hidden and the columns sit at y 109. SetText overrides these positions whenever
        // there is at least one non-empty description line, so they only hold for empty columns.
        if (headerIconName != string.Empty)
        {
            headerIcon.spriteName = headerIconName;

            NGUITools.SetActive(headerIconFrame, true);
            NGUITools.SetActive(BorderBg.transform.parent.gameObject, true);
            NGUITools.SetActive(BorderBg.gameObject, true);
            description1.transform.localPosition = new Vector2(description1.transform.localPosition.x, 47);
            description2.transform.localPosition = new Vector2(description2.transform.localPosition.x, 47);
            description3.transform.localPosition = new Vector2(description3.transform.localPosition.x, 47);
        }
        else
        {
            NGUITools.SetActive(headerIconFrame, false);
            NGUITools.SetActive(BorderBg.transform.parent.gameObject, false);
            NGUITools.SetActive(BorderBg.gameObject, false);
            description1.transform.localPosition = new Vector2(description1.transform.localPosition.x, 109);
            description2.transform.localPosition = new Vector2(description2.transform.localPosition.x, 109);
            description3.transform.localPosition = new Vector2(description3.transform.localPosition.x, 109);
        }

        SetText(testDescription, descriptions);

        // index counts only the buttons actually placed. Removed buttons have already destroyed
        // their GameObject in SetButtonColor and are skipped, so they leave no gap.
        int index = 0;
        foreach (SmallPopupButton smallPopupButton in smallPopupButtons)
        {
            if (smallPopupButton.buttonType != SmallPopupButton.ButtonType.Removed)
            {
                // SetParent also records this popup as the owner that the button's click handler
                // closes.
                smallPopupButton.SetParent(buttonPanel, index, this);
                index += 1;
            }
        }

        // Panel width is one 208-pixel slot per placed button plus 29 pixels of padding. For
        // example, two buttons give 208 * 2 + 29 = 445.
        buttonPanelBack.width = (buttonSize + 6) * index + 6 + 23;
    }

    void SetTitle(string newTitle)
    {
        dialogTitle.text = newTitle;
        dialogTitle.GetComponent<LabelSizeListener>().SetSize();
    }

    void SetText(string newText, string[] descriptions)
    {
        // Empty strings in descriptions are dropped before the columns are counted, so they
        // neither get a column nor narrow the others.
        var Lines = new List<string>();
        if (descriptions != null)
        {
            foreach (string line in descriptions)
            {
                if (line != string.Empty)
                {
                    Lines.Add(line);
                }
            }
        }

        // The main text always spans the full 630-pixel width from x -315. The three columns are
        // cleared before refilling so no text from a previous call remains.
        description.text = newText;
        description.width = 630;
        description.transform.localPosition = new Vector2(-315, 47);
        description1.text = string.Empty;
        description2.text = string.Empty;
        description3.text = string.Empty;

        if (Lines.Count > 0)
        {
            // The 630-pixel width is split evenly by the number of lines. For example, three lines
            // give 210 each, with columns at x -315, -105 and 105. Only the first three lines get
            // a label, while the width is split by the full count.
            description1.width = 630 / Lines.Count;
            description2.width = 630 / Lines.Count;
            description3.width = 630 / Lines.Count;

            float descriptionY = description.transform.localPosition.y;
            // Columns go just below the main text (its height plus a 10-pixel gap) when there is
            // main text; otherwise they take its place at y 47.
            if (newText != string.Empty)
            {
                descriptionY -= description.height + 10;
            }
            description1.transform.localPosition = new Vector2(-315 + description1.width * 0, descriptionY);
            description2.transform.localPosition = new Vector2(-315 + description1.width * 1, descriptionY);
            description3.transform.localPosition = new Vector2(-315 + description1.width * 2, descriptionY);

            if (Lines.Count >= 1)
            {
                description1.text = Lines[0].Trim();
            }

            if (Lines.Count >= 2)
            {
                description2.text = Lines[1].Trim();
            }

            if (Lines.Count >= 3)
            {
                description3.text = Lines[2].Trim();
            }
        }

        ResizePopup();
    }

    void ResizePopup()
    {
        // Popup height is 110 + main text block + tallest column + 30. For example, main text 40
        // high and a tallest column of 60 give 110 + 50 + 70 + 30 = 260.
        float descriptionHeight = 0;
        if (description.text != string.Empty)
        {
            descriptionHeight = description.height + 10;
        }

        float description2YOffset = 0;
        // Starts at 0 and takes the tallest column plus 10, so it is at least 10 even when every
        // column is empty.
        description2YOffset = Mathf.Max(description2YOffset, description1.height + 10);
        description2YOffset = Mathf.Max(description2YOffset, description2.height + 10);
        description2YOffset = Mathf.Max(description2YOffset, description3.height + 10);
        var PopUpHeight = 110 + descriptionHeight + description2YOffset + 30;
        // The cap is the smaller of 580 and screen height minus 120. The floor of 220 is applied
        // last, so it wins on very short screens.
        PopUpHeight = Mathf.Min(Mathf.Min(GuiBase.screenHeight - 120, 580), PopUpHeight); // Main popups heights can be [220..580]
        PopUpHeight = Mathf.Max(220, PopUpHeight);

        // Recentres the clipped content for the new height. For 260 the shift is 135 - (260 - 60)
        // / 2 = 35, so the 630 by 200 clip window is centred at y 35 and the contents move down by
        // 35 to match.
        var contentsShift = 135 - (PopUpHeight - 60) / 2;
        descriptionBack.width = 729;
        descriptionBack.height = (int)PopUpHeight;
        panelContents.GetComponent<UIPanel>().clipRange = new Vector4(0, contentsShift, 630, PopUpHeight - 60);
        panelContents.localPosition = new Vector2(-10, -contentsShift);
    }
}

public class SmallPopupButton
{
    public enum ButtonType
    {
        Green,
        Red,
        Disabled,
        Blue,
        Removed
    }

    /// <summary>
    /// Instantiates the button under the popup panel at once, wires its click handler and styles
    /// it. SetParent later moves it into a popup's button panel. A Removed type destroys the new
    /// GameObject at the end, and SmallPopup then skips it.
    /// </summary>
    public SmallPopupButton(string text = "Close", ButtonType buttonType = ButtonType.Blue, Action action = null)
    {
        smallPopupButton = Resources.Load("ui/Popup/SmallPopupButton", typeof(Transform)) as Transform;
        smallPopupButton = NGUITools.AddChild(GuiBase.PopupPanelNoResize, smallPopupButton.gameObject).transform;
        this.buttonType = buttonType;
        SetAction(action);

        // These lookups must run before SetButtonColor, which destroys the object for Removed.
        label = smallPopupButton.FindChild("ButtonLabel").GetComponent<UILabel>();
        back = smallPopupButton.FindChild("ButtonBg").GetComponent<UISprite>();

        label.text = text;
        SetButtonColor(buttonType, label, back, smallPopupButton);
    }

    /// <summary>
    /// Also styles buttons of other windows. Hover is the background colour doubled and pressed is
    /// it halved. Red and Disabled also switch off the collider so the button receives no clicks,
    /// and Disabled uses the same colour for every state. Any unlisted type throws.
    /// </summary>
    internal static void SetButtonColor(ButtonType currentButtonType, UILabel uiLabel, UISprite uiBackground, Transform buttonTransform)
    {
        switch (currentButtonType)
        {
            case ButtonType.Green:
                uiLabel.color = new Color(0, 255, 0);
                uiBackground.color = new Color(0.11372549f, 0.33333334f, 0);

                buttonTransform.GetComponent<UIButton>().hover = uiBackground.color * 2;
                buttonTransform.GetComponent<UIButton>().pressed = uiBackground.color * 0.5f;
                break;

            case ButtonType.Red:
                uiLabel.color = new Color(255, 0, 0);
                uiBackground.color = new Color(0.40784314f, 0, 0);

                buttonTransform.GetComponent<UIButton>().hover = uiBackground.color * 2;
                buttonTransform.GetComponent<UIButton>().pressed = uiBackground.color * 0.5f;
                buttonTransform.GetComponent<UIButton>().disabledColor = uiBackground.color;
                buttonTransform.collider.enabled = false;
                break;

            case ButtonType.Blue:
                uiLabel.color = new Color(255, 255, 255);
                uiBackground.color = new Color(0, 186.0f / 255.0f, 255.0f / 255.0f);

                buttonTransform.GetComponent<UIButton>().hover = uiBackground.color * 2;
                buttonTransform.GetComponent<UIButton>().pressed = uiBackground.color * 0.5f;
                break;

            case ButtonType.Disabled:
                uiLabel.color = new Color(128, 128, 128);
                uiBackground.color = new Color(0.32941177f, 0.32941177f, 0.32941177f);

                buttonTransform.GetComponent<UIButton>().hover = uiBackground.color;
                buttonTransform.GetComponent<UIButton>().pressed = uiBackground.color;
                buttonTransform.GetComponent<UIButton>().disabledColor = uiBackground.color;
                buttonTransform.collider.enabled = false;
                break;

            case ButtonType.Removed:
                // DestroyImmediate removes the object at once rather than at frame end, so it is
                // already gone when the popup or Terminate next looks at it.
                NGUITools.DestroyImmediate(buttonTransform.gameObject);
                break;

            default:
                throw new ArgumentOutOfRangeException("currentButtonType");
        }
    }

    /// <summary>
    /// Replaces any previous click handler. A click always closes the owning popup first and then
    /// runs the action, if one was given.
    /// </summary>
    internal void SetAction(Action action)
    {
        UIEventListener.Get(smallPopupButton.gameObject).onClick = delegate
        {
            ClosePopup();
            if (action != null)
            {
                action();
            }
        };
    }

    void ClosePopup()
    {
        // smallPopup is only set by SetParent, so the button must have been placed in a popup
        // before it is clicked.
        smallPopup.Close();
    }

    internal void SetParent(Transform parent, int i, SmallPopup smallPopupParent)
    {
        index = i;
        smallPopup = smallPopupParent;
        smallPopupButton.parent = parent;
        // Buttons are laid out right to left from x -107 in 208-pixel steps at y -52. For example,
        // index 0 sits at -107 and index 1 at -315.
        smallPopupButton.localPosition = new Vector2(-(smallPopupParent.buttonSize + 6) * index - 107, -52);
    }

    public void Terminate()
    {
        // Unity's equality treats a destroyed object as null, so Removed buttons and already
        // terminated ones are skipped.
        if (smallPopupButton != null)
        {
            NGUITools.DestroyImmediate(smallPopupButton.gameObject);
        }
    }

    #region Properties
    internal Transform smallPopupButton;
    internal SmallPopup smallPopup;
    internal ButtonType buttonType;
    private int index;
    UILabel label;
    UISprite back;
    #endregion
}
