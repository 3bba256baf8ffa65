/*
 * Sets up one persistent localization component that narrows the configured language assets to
 * those the project config allows. It then picks a starting language from a command-line argument,
 * the saved preference or the first allowed asset, and loads that text asset into the string
 * dictionary. Every language change goes through the currentLanguage setter. The setter finds an
 * asset and hands it to Load, which saves the name to PlayerPrefs and the session; if no asset is
 * found, the setter clears the dictionary and the saved key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CustomLocalization : Localization {

    public ProjectConfig ProjectConfig;

    void Awake() {
        // The project config must be stored before the filter loop, because IsLanguageAllowed
        // below depends on it.
        GlobalSetup.SetProjectConfig(ProjectConfig);
        // The first instance survives scene loads; any later copy is destroyed in the else branch.
        if (mInstance == null) {
            mInstance = this;
            DontDestroyOnLoad(gameObject);

            var tmpLanguages = new List<TextAsset>();
            var allowedLanguages = new List<TextAsset>(languages);
            foreach (var la in allowedLanguages) {
                // Enum.Parse throws if an asset name is not exactly a Language member, so every
                // asset in languages must be named after one.
                var language = (Language)Enum.Parse(typeof(Language), la.name);
                if (GlobalSetup.IsLanguageAllowed(language)) {
                    tmpLanguages.Add(la);
                }
            }

            // A "language" command-line argument replaces the configured starting language and is
            // applied at once through the setter.
            var commandArg = Utils.GetArgument("language");
            if (commandArg != null) {
                currentLanguage = startingLanguage = commandArg;
                UnityEngine.Debug.Log("Starting language from arguments = " + startingLanguage);
            }

            languages = tmpLanguages.ToArray();

            TextAsset startingLanguageAsset = null;
            foreach (var l in languages) {
                if (l.name == startingLanguage) {
                    startingLanguageAsset = l;
                    break;
                }
            }

            // If the starting language is not among the allowed assets, the first allowed asset is
            // used; e.g. allowed [English, German] with starting "French" gives English.
            if ((languages.Length > 0) && (startingLanguageAsset == null)) {
                var lAsset = (TextAsset)null;
                foreach (var l in languages) {
                    lAsset = l;
                    break;
                }
                currentLanguage = startingLanguage = lAsset.name;
                UnityEngine.Debug.Log("No allowed language. Setting to default = " + startingLanguage);
            }

            // A saved preference wins over startingLanguage; the default applies only when the key
            // is absent, and Load rewrites the key, so the last loaded language carries over
            // between runs.
            currentLanguage = PlayerPrefs.GetString("Language", startingLanguage);
            // mLanguage is set only by Load, so it stays empty when the saved name matched no
            // allowed asset and no resource.
            if (string.IsNullOrEmpty(mLanguage) && (languages != null) && languages.Length > 0) {
                // PlayerPrefs does not contain a language and no language is set: use the first.
                currentLanguage = languages[0].name;
                UnityEngine.Debug.Log("Empty mLanguage = " + currentLanguage);
            }
        } else if (mInstance != this) {
            Destroy(gameObject);
        }
    }


    /// <summary>
    /// Parses the asset into the dictionary and broadcasts OnLocalize so widgets relabel, then maps
    /// the name onto the Language enum; a name that is not an enum member is logged rather than
    /// thrown, so the text is still loaded.
    /// </summary>
    protected override void Load(TextAsset asset) {
        mLanguage = asset.name;
        PlayerPrefs.SetString("Language", mLanguage);
        var reader = new ByteReader(asset);
        mDictionary = reader.ReadDictionary();
        UIRoot.Broadcast("OnLocalize", this);

        try {
            var language = (Language)Enum.Parse(typeof(Language), mLanguage);
            Session.CurrentLanguage = language;
        } catch (Exception e) {
            Session.LogError(e.ToString());
        }
    }

    public override string currentLanguage {
        get {
            return mLanguage;
        }
        set {

            // Setting the current value again does nothing; startingLanguage is updated even when
            // no asset is found.
            if (mLanguage != value) {
                startingLanguage = value;
                if (!string.IsNullOrEmpty(value)) {
                    if (languages != null) {
                        for (int i = 0, imax = languages.Length; i < imax; ++i) {
                            TextAsset asset = languages[i];
                            {
                                if (asset != null && asset.name == value) {
                                    Load(asset);
                                    return;
                                }
                            }
                        }
                    }

                    // Resources are searched only after the allowed assets, and only when Utils
                    // permits it.
                    if (Utils.AllowResourceLoad()) {
                        var txt = Resources.Load(value, typeof(TextAsset)) as TextAsset;
                        if (txt != null) {
                            Load(txt);
                            return;
                        }
                    }
                }
                // Reached for an empty name or one found nowhere; the saved key is removed so the
                // next start does not retry it.
                mDictionary.Clear();
                PlayerPrefs.DeleteKey("Language");
            }
        }
    }
}
