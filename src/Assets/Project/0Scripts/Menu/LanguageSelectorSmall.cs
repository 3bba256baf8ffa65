/*
 * A small settings bar with fullscreen, sound and language buttons. Start wires the clicks, builds
 * one flag button for each allowed language in the language panel, closes the panel and sets each
 * icon from the current state. Choosing a language sets NGUI's Localization, updates the GUI,
 * closes the panel and runs the action given to SetLanguageAction. DisableLanguages hides the
 * language button and panel, and the flag it sets keeps the toggle from reopening the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LanguageSelectorSmall : MonoBehaviour
{
    public UIButton fullscreenButton;
    public UISprite fullscreenIcon;
    public UIButton soundButton;
    public UISprite soundIcon;
    public UIButton languageButton;
    public UISprite languageIcon;
    public GameObject languagePanel;
    public UIButton languageButtonPrefab;
    /// <summary>
    /// Button n, counted from 0, sits at y = -spacing * (n + 1): at 48, the first is at -48 and the
    /// second at -96.
    /// </summary>
    public float languageButtonSpacing = 48f;

    private Action languageAction;
    private readonly List<GameObject> languageButtons = new List<GameObject>();
    /// <summary>
    /// If DisableLanguages ran before Start, Start keeps the language button hidden.
    /// </summary>
    private bool languagesDisabled;

    void Start()
    {
        UIEventListener.Get(fullscreenButton.gameObject).onClick = delegate(GameObject go)
        {
            Utils.ToggleFullscreen();
            // Read back after toggling, so the icon shows the actual state.
            SyncFullScreen();
        };
        UIEventListener.Get(soundButton.gameObject).onClick = delegate(GameObject go)
        {
            Utils.ToggleSound();
            SyncSound();
        };
        UIEventListener.Get(languageButton.gameObject).onClick = delegate(GameObject go)
        {
            if (!languagesDisabled)
            {
                NGUITools.SetActive(languagePanel, !languagePanel.activeSelf);
            }
        };
        // The buttons are built while the panel may be active, and the panel then starts closed.
        CreateLanguageButtons();
        NGUITools.SetActive(languagePanel, false);
        NGUITools.SetActive(languageButton.gameObject, !languagesDisabled);
        SyncFullScreen();
        SyncSound();
        SyncLanguage();
    }

    private void CreateLanguageButtons()
    {
        int index = 0;
        foreach (Language language in Enum.GetValues(typeof(Language)))
        {
            // With no project config, no language gets a button. Skipped languages take no index,
            // so the buttons stay evenly spaced.
            if (GlobalSetup.ProjectConfig == null || !GlobalSetup.IsLanguageAllowed(language))
            {
                continue;
            }
            GameObject button = NGUITools.AddChild(languagePanel, languageButtonPrefab.gameObject);
            button.name = language.ToString();
            button.transform.localPosition = new Vector3(0f, -languageButtonSpacing * (index + 1), 0f);
            UISprite icon = button.GetComponentInChildren<UISprite>();
            if (icon != null)
            {
                icon.spriteName = "flag-" + language.ToString().ToLowerInvariant();
            }
            // A copy made on each pass, so each click handler captures its own language and not
            // the loop variable.
            Language selected = language;
            UIEventListener.Get(button).onClick = delegate(GameObject go) { SelectLanguage(selected); };
            languageButtons.Add(button);
            index++;
        }
    }

    private void SelectLanguage(Language language)
    {
        // Without a Localization instance, only the GUI refresh and the panel change take effect.
        if (Localization.instance != null)
        {
            Localization.instance.currentLanguage = language.ToString();
        }
        GuiBase.UpdateLanguage();
        NGUITools.SetActive(languagePanel, false);
        SyncLanguage();
        if (languageAction != null)
        {
            languageAction();
        }
    }

    private void SyncLanguage()
    {
        if (Localization.instance != null && !string.IsNullOrEmpty(Localization.instance.currentLanguage))
        {
            // Uses the same lowercased "flag-" naming as the buttons. An empty language leaves the
            // icon as it is.
            languageIcon.spriteName = "flag-" + Localization.instance.currentLanguage.ToLowerInvariant();
        }
    }

    private void SyncSound()
    {
        soundIcon.spriteName = Utils.IsSoundMuted() ? "sound-off" : "sound-on";
    }

    internal void SyncFullScreen()
    {
        fullscreenIcon.spriteName = Utils.IsFullscreen() ? "fullscreen-off" : "fullscreen-on";
    }

    internal void SetLanguageAction(Action action)
    {
        languageAction = action;
    }

    internal void DisableLanguages()
    {
        languagesDisabled = true;
        NGUITools.SetActive(languageButton.gameObject, false);
        NGUITools.SetActive(languagePanel, false);
    }
}
