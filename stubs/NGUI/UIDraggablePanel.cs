// Stand-in for NGUI 2.x: UIDraggablePanel (a clipped panel whose contents are dragged) and UIDragPanelContents (forwards drags to it).
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIDraggablePanel : MonoBehaviour
{
    public Vector3 scale = new Vector3(1f, 1f, 0f);

    // Moves the contents while the clip window stays where it is on screen.
    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        UIPanel p = GetComponent<UIPanel>();
        if (p != null)
        {
            Vector4 cr = p.clipRange;
            p.clipRange = new Vector4(cr.x - relative.x, cr.y - relative.y, cr.z, cr.w);
        }
    }

    internal void Drag(Vector2 delta)
    {
        MoveRelative(new Vector3(delta.x * scale.x, delta.y * scale.y, 0f));
    }
}

public class UIDragPanelContents : MonoBehaviour
{
    public UIDraggablePanel draggablePanel;

    void Start()
    {
        if (draggablePanel == null) draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
    }

    void OnDrag(Vector2 delta)
    {
        if (enabled && draggablePanel != null) draggablePanel.Drag(delta);
    }
}
