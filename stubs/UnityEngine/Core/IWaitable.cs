// Stand-in for the Unity engine: what a coroutine can wait on (IWaitable, YieldInstruction, WaitForSeconds, Coroutine, AsyncOperation).
using System.Collections;

namespace UnityEngine
{
    public interface IWaitable
    {
        bool keepWaiting { get; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly System.Collections.Generic.Stack<IEnumerator> stack = new System.Collections.Generic.Stack<IEnumerator>();
        internal object waitingOn;
        internal double resumeTime;
        internal int resumeFrame;
        internal bool done, stopped;
        internal Coroutine() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal System.Action onActivate;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}
