/*
 * Places an object against a screen side or corner, in coordinates centered on the screen. Enabled
 * anchors sit in one static list. OnResize prunes destroyed entries and repositions every
 * remaining anchor.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIOptimizedAnchor : MonoBehaviour
{
    public enum Side
    {
        BottomLeft,
        Left,
        TopLeft,
        Top,
        TopRight,
        Right,
        BottomRight,
        Bottom,
        Center
    }

    private static readonly List<UIOptimizedAnchor> anchors = new List<UIOptimizedAnchor>();

    public Side side = Side.Center;
    public Vector2 relativeOffset = Vector2.zero;
    public Vector2 pixelOffset = Vector2.zero;

    void OnEnable()
    {
        if (!anchors.Contains(this))
        {
            anchors.Add(this);
        }
        UpdatePosition();
    }

    void OnDisable()
    {
        anchors.Remove(this);
    }

    void OnDestroy()
    {
        anchors.Remove(this);
    }

    public static void OnResize()
    {
        // Destroyed anchors compare equal to null in Unity, so they are dropped first. The loop
        // then walks a copy, so the list can change during it without breaking the enumeration.
        anchors.RemoveAll(a => a == null);
        foreach (UIOptimizedAnchor anchor in anchors.ToArray())
        {
            anchor.UpdatePosition();
        }
    }

    private void UpdatePosition()
    {
        float halfWidth = GuiBase.screenWidth / 2f;
        float halfHeight = GuiBase.screenHeight / 2f;
        float x = 0f;
        float y = 0f;

        // Center matches no case, so it stays at 0, 0.
        switch (side)
        {
            case Side.BottomLeft: x = -halfWidth; y = -halfHeight; break;
            case Side.Left: x = -halfWidth; break;
            case Side.TopLeft: x = -halfWidth; y = halfHeight; break;
            case Side.Top: y = halfHeight; break;
            case Side.TopRight: x = halfWidth; y = halfHeight; break;
            case Side.Right: x = halfWidth; break;
            case Side.BottomRight: x = halfWidth; y = -halfHeight; break;
            case Side.Bottom: y = -halfHeight; break;
        }

        // The offsets add to the side's point. For example, on a screen 1000 wide, Right with a
        // relativeOffset.x of -0.1 and a pixelOffset.x of 20 gives 500 - 100 + 20 = 420.
        x += relativeOffset.x * GuiBase.screenWidth + pixelOffset.x;
        y += relativeOffset.y * GuiBase.screenHeight + pixelOffset.y;

        // The position is divided by the parent's world scale so that it lands in screen units. A
        // zero scale axis is treated as 1, which avoids dividing by zero.
        Vector3 parentScale = transform.parent != null ? transform.parent.lossyScale : Vector3.one;
        float scaleX = Mathf.Approximately(parentScale.x, 0f) ? 1f : parentScale.x;
        float scaleY = Mathf.Approximately(parentScale.y, 0f) ? 1f : parentScale.y;
        transform.localPosition = new Vector3(x / scaleX, y / scaleY, transform.localPosition.z);
    }
}
