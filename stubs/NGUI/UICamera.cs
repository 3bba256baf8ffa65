// Stand-in for NGUI: UICamera, the UI event source. No rays are cast here: the host or a test drives events through Click/Hover.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public static GameObject hoveredObject;
    public static GameObject selectedObject;

    public static bool IsHighlighted(GameObject go) { return go != null && hoveredObject == go; }

    // A press, release and click on `go`, as a mouse click on it would send; false when it can't be clicked.
    public static bool Click(GameObject go)
    {
        if (go == null || !go.activeInHierarchy) return false;
        Collider col = go.GetComponent<Collider>();
        if (col != null && !col.enabled) return false;
        UIButton button = go.GetComponent<UIButton>();
        if (button != null && !button.isEnabled) return false;
        selectedObject = go;
        go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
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
}
