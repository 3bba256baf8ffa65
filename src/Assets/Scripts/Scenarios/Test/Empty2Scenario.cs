/*
 * Shows a bare FPS readout and an Exit button. Vsync is turned off and the target frame rate set
 * to 1000, so the reading is not held to the display's refresh rate.
 */
using UnityEngine;

public class Empty2Scenario : MonoBehaviour
{
    public GUISkin DefaultSkin;

    FPS fps;
    void Awake()
    {
        fps = GetComponent<FPS>();
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 1000;
    }

    void OnGUI()
    {
        GUI.skin = DefaultSkin;
        GuiBase.SetGuiMatrix();
        GUILayout.BeginVertical();
        GUILayout.Label("FPS: " + fps.stringFPS);
        if (GUILayout.Button("Exit"))
            Application.Quit();
        GUILayout.EndVertical();
    }
}
