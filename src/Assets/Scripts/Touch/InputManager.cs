/*
 * Merges Unity finger touches and two mouse buttons into one list of persistent Touch records,
 * rebuilt each LateUpdate. Each record carries a usage tag saying which system has claimed the
 * pointer. Finger records persist in touchMap by fingerId, so a claim lasts across frames until
 * the finger lifts, its id is reused, or it jumps far. Touches beginning over a GUI element are
 * tagged GUI. Mouse records are listed only when no fingers are down and the button is not idle.
 * Newly begun finger touches also send OnMouseDown to the object they hit.
 */
using UnityEngine;
using System.Collections.Generic;

public class InputManager : Script
{
    /// <summary>
    /// Button 0 maps to MouseLeft and button 1 to MouseRight.
    /// </summary>
    private const int MouseButtonCount = 2;
    private Touch[] mouse = new Touch[MouseButtonCount];
    private List<Touch> touches = new List<Touch>();
    /// <summary>
    /// Entries not reported by Unity this frame are removed at the end of UpdateTouches.
    /// </summary>
    private Dictionary<int, Touch> touchMap = new Dictionary<int, Touch>();

    internal List<Touch> Touches
    {
        get
        {
            return touches;
        }
    }

    /// <summary>
    /// Anything reading Touches earlier in a frame sees the list built at the end of the previous
    /// frame.
    /// </summary>
    private void LateUpdate()
    {
        UpdateTouches();
    }

    internal void UpdateTouches()
    {
        UpdateMouse();
        touches.Clear();
        foreach (var touch in touchMap)
        {
            // Cleared first; every finger still reported sets it again, and the rest are removed
            // below.
            touch.Value.used = false;
        }
        foreach (var touch in Input.touches)
        {
            if (!touchMap.ContainsKey(touch.fingerId))
            {
                var newTouch = new Touch(touch.fingerId);
                newTouch.type = TouchType.Finger;
                newTouch.usage = The.ui.IsOnGuiElement(touch.position) 
                    ? TouchUsage.GUI : TouchUsage.Free;
                newTouch.started = Time.time;

                touchMap.Add(touch.fingerId, newTouch);
            }
            Touch tmpTouch = touchMap[touch.fingerId];
            // A reused finger id, or a jump of more than 10% of screen height (for example, over
            // 108 px on a 1080 px screen), releases the claim. The distance uses last frame's
            // position.
            if (tmpTouch.phase == TouchPhase.Ended 
                || tmpTouch.phase == TouchPhase.Canceled
                || Vector2.Distance(tmpTouch.position, touch.position)/Screen.height > 0.1f
               ) { 
                tmpTouch.usage = TouchUsage.Free;
            }
            tmpTouch.position = touch.position;
            tmpTouch.deltaPosition = touch.deltaPosition;
            tmpTouch.phase = touch.phase;
            tmpTouch.used = true;

            // Only new or unclaimed touches are taken by the GUI, so a scroll touch dragged over a
            // button keeps its claim.
            if (tmpTouch.phase == TouchPhase.Began 
                || tmpTouch.usage == TouchUsage.Free) {
                if (The.ui.IsOnGuiElement(touch.position)) {
                    tmpTouch.usage = TouchUsage.GUI;
                }
            }

            touches.Add(tmpTouch);
        }
        var removeKeyList = new List<int>();
        foreach (var keyValue in touchMap)
        {
            if (!keyValue.Value.used)
            {
                removeKeyList.Add(keyValue.Key);
            }
        }
        foreach (var removeKey in removeKeyList)
        {
            touchMap.Remove(removeKey);
        }
        // Idle buttons stay Canceled and are skipped; Ended is listed for exactly one frame.
        foreach (var touch in mouse)
        {
            if (Input.touchCount == 0 && touch != null && touch.phase != TouchPhase.Canceled)
            {
                touches.Add(touch);
            }
        }
    }

    /// <summary>
    /// Phases per button: Ended becomes Canceled next frame, a press gives Began, holding gives
    /// Stationary or Moved by comparing positions, and release gives Ended.
    /// </summary>
    private void UpdateMouse()
    {
        Vector2 mousePosition = Input.mousePosition;
        for (int i = 0; i < mouse.Length; ++i)
        {
            if (mouse[i] == null)
            {
                // Negative ids (-1, -2) keep mouse records apart from Unity finger ids.
                mouse[i] = new Touch(-(1 + i)) {
                    position = Input.mousePosition,
                    type = i == 0 ? TouchType.MouseLeft : TouchType.MouseRight,
                    phase = TouchPhase.Canceled,
                };
            }

            Touch m = mouse[i];

            if (m.phase == TouchPhase.Ended)
            {
                m.phase = TouchPhase.Canceled;
            }

            if (Input.GetMouseButton(i))
            {
                if (Input.GetMouseButtonDown(i))
                {
                    m.phase = TouchPhase.Began;
                    // A press is left free only if no IMGUI control is active and the cursor is
                    // not over a GUI element.
                    m.usage =
                        GUIUtility.hotControl == 0
                        && !The.ui.IsOnGuiElement(m.position)
                        ? TouchUsage.Free
                        : TouchUsage.GUI;
                }
                else
                    if (m.position == mousePosition)
                    {
                        m.phase = TouchPhase.Stationary;
                    }
                    else
                    {
                        m.phase = TouchPhase.Moved;
                    }
            }
            else if (m.phase != TouchPhase.Canceled
                     && m.phase != TouchPhase.Ended
                     && Input.GetMouseButtonUp(i))
            {
                m.phase = TouchPhase.Ended;
            }

            // The delta is taken before position is overwritten.
            m.deltaPosition = mousePosition - m.position;
            m.position = mousePosition;
        }
        RaycastHit hit;
        for (int i = 0; i < Input.touchCount; ++i)
        {
            if (Input.GetTouch(i).phase == TouchPhase.Began)
            {
                var ray = The.camera.ScreenPointToRay(Input.GetTouch(i).position);
                if (Physics.Raycast(ray, out hit))
                {
                    hit.transform.gameObject.SendMessage("OnMouseDown");
                }
            }
        }
    }

    internal static void SetTouchUsage(Touch touch, TouchUsage touchUsage)
    {
        touch.usage = touchUsage;
    }

    /// <summary>
    /// Claims every currently free touch for the given usage; touches already claimed are left
    /// alone.
    /// </summary>
    public void SetCurrentTouchUsage(TouchUsage touchUsage)
    {
        foreach (Touch item in Touches)
        {
            if (item.usage == TouchUsage.Free)
            {
                item.usage = touchUsage;
            }
        }
    }

    /// <summary>
    /// Mutable per-pointer record reused across frames. `used` marks presence this frame, and
    /// `started` is Time.time when a finger record was created.
    /// </summary>
    public class Touch
    {
        public Vector2      deltaPosition;
        public int          fingerId;
        public TouchPhase   phase;
        public Vector2      position;
        public TouchType    type;
        public TouchUsage   usage;
        public bool used;
        public float started;

        public Touch(int fingerId)
        {
            this.fingerId = fingerId;
        }

        public override string ToString()
        {
            return string.Format(
                "Used: {0}, DeltaPosition: {1}, FingerId: {2}, Phase: {3}, " +
                    "Position: {4}, Type: {5}, Usage: {6}",
                used, deltaPosition, fingerId, phase, position, type, usage
            );
        }
    }
}
