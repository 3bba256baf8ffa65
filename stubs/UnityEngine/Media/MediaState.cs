// Stand-in for the Unity engine: puts the media statics (network, master server, GUI, render and physics settings) back to their start values.
namespace UnityEngine
{
    internal static class MediaState
    {
        // Meant to be called by PlayerLoop.Reset so each test starts clean.
        internal static void Reset()
        {
            Network.ResetState();
            MasterServer.ResetState();
            GUIUtility.hotControl = 0;
            GUI.enabled = true;
            GUI.matrix = Matrix4x4.identity;
            GUI.skin = null;
            RenderSettings.ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
            RenderSettings.fogStartDistance = 0f;
            RenderSettings.fogEndDistance = 300f;
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
            AudioListener.volume = 1f;
        }
    }
}
