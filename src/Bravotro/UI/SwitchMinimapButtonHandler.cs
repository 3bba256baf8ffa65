/*
 * Forwards a manually dispatched click to its scene switch, acting just like clicking that switch.
 */
using UnityEngine;

public class SwitchMinimapButtonHandler : UnityEngine.MonoBehaviour
{
    internal Switch ParentSwitch;

    public void OnMouseDownManual()
    {
        ParentSwitch.OnMouseDown();
    }
}
