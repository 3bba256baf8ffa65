// Stand-in for NGUI: NGUITools, the static helpers the scripts call (AddChild, SetActive, DestroyImmediate, colliders, sound volume).
using UnityEngine;

public static class NGUITools
{
    static float mSoundVolume = 1f;
    static bool mVolumeLoaded;

    public static float soundVolume
    {
        get
        {
            if (!mVolumeLoaded) { mVolumeLoaded = true; mSoundVolume = PlayerPrefs.GetFloat("Sound", 1f); }
            return mSoundVolume;
        }
        set
        {
            mVolumeLoaded = true;
            if (mSoundVolume == value) return;
            mSoundVolume = value;
            PlayerPrefs.SetFloat("Sound", value);
        }
    }

    // An instance of `prefab` (a new empty object when null) placed at the origin of `parent`, on its layer.
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject();
        if (go != null && parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    // As in a built player, the object goes at the end of the frame (the editor would destroy it at once).
    public static void DestroyImmediate(Object obj)
    {
        if (obj == null) return;
        if (Application.isEditor) Object.DestroyImmediate(obj);
        else Object.Destroy(obj);
    }

    public static void SetActiveSelf(GameObject go, bool state)
    {
        if (go != null && go.activeSelf != state) go.SetActive(state);
    }

    // Deactivating hides the object. Activating shows it and, when none of its children is active
    // (a hierarchy switched off the old recursive way), all of them below it too.
    public static void SetActive(GameObject go, bool state)
    {
        if (go == null) return;
        if (state) Activate(go.transform);
        else SetActiveSelf(go, false);
    }

    static void Activate(Transform t)
    {
        SetActiveSelf(t.gameObject, true);
        int count = t.childCount;
        for (int i = 0; i < count; ++i)
            if (t.GetChild(i).gameObject.activeSelf) return;
        for (int i = 0; i < count; ++i) Activate(t.GetChild(i));
    }

    // Fits the box to the rectangle of the widget on its object, flat in z.
    public static void UpdateWidgetCollider(BoxCollider box)
    {
        if (box == null) return;
        UIWidget w = box.GetComponent<UIWidget>();
        if (w == null) return;
        Vector2 o = w.pivotOffset;
        box.center = new Vector3(o.x + w.width * 0.5f, o.y + w.height * 0.5f, 0f);
        box.size = new Vector3(w.width, w.height, 0f);
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }
}
