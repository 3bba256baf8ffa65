// Stand-in for NGUI 2.x: Localization (key = value language files, the current language, lookups) as the game patched it (static Localize).
using System.Collections.Generic;
using UnityEngine;

public class Localization : MonoBehaviour
{
    protected static Localization mInstance;

    public string startingLanguage = "English";
    public TextAsset[] languages;
    protected Dictionary<string, string> mDictionary = new Dictionary<string, string>();
    protected string mLanguage;

    // The one in the scene, else a new one kept across scenes.
    public static Localization instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = (Localization)Object.FindObjectOfType(typeof(Localization));
                if (mInstance == null)
                {
                    GameObject go = new GameObject("_Localization");
                    DontDestroyOnLoad(go);
                    mInstance = go.AddComponent<Localization>();
                }
            }
            return mInstance;
        }
    }

    public virtual string currentLanguage
    {
        get { return mLanguage; }
        set
        {
            if (mLanguage == value) return;
            startingLanguage = value;
            if (!string.IsNullOrEmpty(value))
            {
                if (languages != null)
                    foreach (TextAsset asset in languages)
                        if (asset != null && asset.name == value) { Load(asset); return; }
                TextAsset txt = Resources.Load(value, typeof(TextAsset)) as TextAsset;
                if (txt != null) { Load(txt); return; }
            }
            mDictionary.Clear();
            PlayerPrefs.DeleteKey("Language");
        }
    }

    void Awake()
    {
        if (mInstance == null)
        {
            mInstance = this;
            DontDestroyOnLoad(gameObject);
            currentLanguage = PlayerPrefs.GetString("Language", startingLanguage);
            if (string.IsNullOrEmpty(mLanguage) && languages != null && languages.Length > 0)
                currentLanguage = languages[0].name;
        }
        else if (mInstance != this) Destroy(gameObject);
    }

    void OnEnable() { if (mInstance == null) mInstance = this; }
    void OnDestroy() { if (mInstance == this) mInstance = null; }

    protected virtual void Load(TextAsset asset)
    {
        mLanguage = asset.name;
        PlayerPrefs.SetString("Language", mLanguage);
        mDictionary = new ByteReader(asset).ReadDictionary();
        UIRoot.Broadcast("OnLocalize", this);
    }

    // The entry for `key` in the current language, or the key itself when there is none.
    public string Get(string key)
    {
        string val;
        if (key != null && mDictionary != null && mDictionary.TryGetValue(key, out val)) return val;
        return key;
    }

    public static string Localize(string key)
    {
        Localization loc = instance;
        return loc != null ? loc.Get(key) : key;
    }
}
