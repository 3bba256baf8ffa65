// Stand-in for the Unity engine: Application (platform facts, quitting, URLs, level loading).
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Application
    {
        public static string dataPath { get; set; } = Directory.GetCurrentDirectory();
        public static string absoluteURL { get; set; } = "";
        public static string srcValue { get; set; } = "";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        /// <summary>
        /// Fixed answers, unlike Unity's, which depend on where the game runs: never the editor or
        /// a web player, and always playing.
        /// </summary>
        public static bool isEditor => false;
        public static bool isWebPlayer => false;
        public static bool isPlaying => true;
        public static NetworkReachability internetReachability { get; set; } = (NetworkReachability)2;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit() => PlayerLoop.QuitRequested = true;
        /// <summary>
        /// OpenURL and both External calls only log. No browser or page script is reached, as it
        /// would be in Unity.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        public static void ExternalEval(string script) => Debug.Log("Application.ExternalEval: " + script);
        public static void ExternalCall(string functionName, params object[] args) =>
            Debug.Log("Application.ExternalCall: " + functionName + "(" + string.Join(", ", args.Select(a => a?.ToString() ?? "null")) + ")");

        public static string loadedLevelName => PlayerLoop.levelName;
        public static int loadedLevel => PlayerLoop.levelName == "" ? -1 : PlayerLoop.SceneNames.IndexOf(PlayerLoop.levelName);
        public static int levelCount => PlayerLoop.SceneNames.Count;
        public static bool CanStreamedLevelBeLoaded(string levelName) => PlayerLoop.SceneNames.Contains(levelName);
        public static bool CanStreamedLevelBeLoaded(int levelIndex) => levelIndex >= 0 && levelIndex < PlayerLoop.SceneNames.Count;
        public static float GetStreamProgressForLevel(string levelName) => CanStreamedLevelBeLoaded(levelName) ? 1f : 0f;
        public static float GetStreamProgressForLevel(int levelIndex) => CanStreamedLevelBeLoaded(levelIndex) ? 1f : 0f;

        public static void LoadLevel(string name) => PlayerLoop.RequestLoad(name, false);
        public static void LoadLevel(int index) => PlayerLoop.RequestLoad(PlayerLoop.NameOf(index), false);
        public static void LoadLevelAdditive(string name) => PlayerLoop.RequestLoad(name, true);
        public static void LoadLevelAdditive(int index) => PlayerLoop.RequestLoad(PlayerLoop.NameOf(index), true);
        public static AsyncOperation LoadLevelAsync(string name) => PlayerLoop.RequestLoadAsync(name, false);
        public static AsyncOperation LoadLevelAsync(int index) => PlayerLoop.RequestLoadAsync(PlayerLoop.NameOf(index), false);
        public static AsyncOperation LoadLevelAdditiveAsync(string name) => PlayerLoop.RequestLoadAsync(name, true);
        public static AsyncOperation LoadLevelAdditiveAsync(int index) => PlayerLoop.RequestLoadAsync(PlayerLoop.NameOf(index), true);
    }
}
