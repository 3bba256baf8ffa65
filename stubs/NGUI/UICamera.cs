// Stand-in for NGUI: UICamera, the UI event source. No rays are cast here: the host or a test drives events through Click/Hover;
// the characters typed in a frame (Input.inputString) go to the selected object as OnInput, as NGUI 2.x sends them.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public static GameObject hoveredObject;
    static GameObject mSel;
    static int lastInputFrame = -1;

    // Selecting another object sends it OnSelect(true) and the one before OnSelect(false).
    public static GameObject selectedObject
    {
        get { return mSel; }
        set
        {
            if (mSel == value) return;
            if (mSel != null && mSel.activeInHierarchy) mSel.SendMessage("OnSelect", false, SendMessageOptions.DontRequireReceiver);
            mSel = value;
            if (mSel != null && mSel.activeInHierarchy) mSel.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
        }
    }

    public static bool IsHighlighted(GameObject go) { return go != null && hoveredObject == go; }

    // A press (which selects it), release and click on `go`, as a mouse click on it would send; false when it can't be clicked.
    public static bool Click(GameObject go)
    {
        if (go == null || !go.activeInHierarchy) return false;
        Collider col = go.GetComponent<Collider>();
        if (col != null && !col.enabled) return false;
        UIButton button = go.GetComponent<UIButton>();
        if (button != null && !button.isEnabled) return false;
        go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        selectedObject = go;
        go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        return true;
    }

    // Moves the mouse onto (true) or off (false) `go`, sending OnHover as NGUI does.
    public static void Hover(GameObject go, bool isOver)
    {
        if (isOver && hoveredObject != null && hoveredObject != go)
            hoveredObject.SendMessage("OnHover", false, SendMessageOptions.DontRequireReceiver);
        if (go == null) { hoveredObject = null; return; }
        hoveredObject = isOver ? go : (hoveredObject == go ? null : hoveredObject);
        if (go.activeInHierarchy) go.SendMessage("OnHover", isOver, SendMessageOptions.DontRequireReceiver);
    }

    // Once a frame (by the first camera, NGUI's event handler): the typed characters go to the selected object.
    void Update()
    {
        if (lastInputFrame == Time.frameCount) return;
        lastInputFrame = Time.frameCount;
        string input = Input.inputString;
        if (mSel != null && mSel.activeInHierarchy && input.Length > 0)
            mSel.SendMessage("OnInput", input, SendMessageOptions.DontRequireReceiver);
    }
}
