// Stand-in for NGUI: UIRoot, the top of a UI hierarchy, scaling it so one unit is one virtual pixel of its active height.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public enum Scaling { PixelPerfect, FixedSize, FixedSizeOnMobiles }

    static readonly List<UIRoot> mRoots = new List<UIRoot>();

    public Scaling scalingStyle = Scaling.PixelPerfect;
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;

    public int activeHeight
    {
        get
        {
            // FixedSizeOnMobiles is not checked here, so it takes the clamped screen height on
            // every platform, whereas NGUI's UIRoot uses manualHeight for it in mobile builds.
            if (scalingStyle == Scaling.FixedSize) return Mathf.Max(2, manualHeight);
            return Mathf.Max(2, Mathf.Clamp(Screen.height, minimumHeight, maximumHeight));
        }
    }

    public float pixelSizeAdjustment { get { return GetPixelSizeAdjustment(Screen.height); } }

    public float GetPixelSizeAdjustment(int height)
    {
        height = Mathf.Max(2, height);
        if (scalingStyle == Scaling.FixedSize) return (float)manualHeight / height;
        if (height < minimumHeight) return (float)minimumHeight / height;
        if (height > maximumHeight) return (float)maximumHeight / height;
        return 1f;
    }

    void OnEnable() { mRoots.Add(this); }
    void OnDisable() { mRoots.Remove(this); }

    void Start() { UpdateScale(); }
    void Update() { UpdateScale(); }

    void UpdateScale()
    {
        float size = 2f / activeHeight;
        Vector3 s = transform.localScale;
        if (Mathf.Abs(s.x - size) > float.Epsilon || Mathf.Abs(s.y - size) > float.Epsilon || Mathf.Abs(s.z - size) > float.Epsilon)
            transform.localScale = new Vector3(size, size, size);
    }

    public static void Broadcast(string funcName, object param)
    {
        foreach (UIRoot root in mRoots.ToArray())
            if (root != null) root.BroadcastMessage(funcName, param, SendMessageOptions.DontRequireReceiver);
    }
}
