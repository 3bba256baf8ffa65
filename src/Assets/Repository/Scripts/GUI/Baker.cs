/*
 * Refreshes every UIPanel under this object. The list is gathered once, by ManualStart or on the
 * first Bake.
 */
using UnityEngine;

public class Baker : MonoBehaviour
{
    private UIPanel[] panels;

    public void ManualStart()
    {
        panels = GetComponentsInChildren<UIPanel>();
    }

    public void Bake()
    {
        if (panels == null)
            ManualStart();
        foreach (var panel in panels)
        {
            // Skips panels destroyed since the list was gathered.
            if (panel != null)
                panel.Refresh();
        }
    }
}
