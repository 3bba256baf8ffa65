// Stand-in for the Unity engine: legacy Animation and Mecanim Animator, keeping what plays and the parameters set (nothing is animated).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        // No clip data exists here: a clip plays from Play/CrossFade until it is stopped, so a queued clip waits for good.
        readonly List<string> playing = new List<string>();
        readonly List<string> queued = new List<string>();

        public bool IsPlaying(string name) => playing.Contains(name);

        public bool Play() => Play("");
        public bool Play(string animation)
        {
            playing.Clear();
            queued.Clear();
            playing.Add(animation ?? "");
            return true;
        }
        public void CrossFade(string animation) => Play(animation);
        public void CrossFade(string animation, float fadeLength) => Play(animation);
        public void PlayQueued(string animation)
        {
            if (playing.Count == 0) Play(animation);
            else queued.Add(animation ?? "");
        }
        public void Stop()
        {
            playing.Clear();
            queued.Clear();
        }
    }

    public enum AnimatorCullingMode { AlwaysAnimate = 0, BasedOnRenderers = 1 }

    public struct AnimatorStateInfo
    {
        public int nameHash { get; internal set; }
    }

    public class Animator : Behaviour
    {
        // Parameters are keyed by the hash of their name, so the string and the hash overloads meet.
        Dictionary<int, object> parameters = new Dictionary<int, object>();
        float[] layerWeights = { 1f };

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public int layerCount => layerWeights.Length;

        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public bool GetBool(string name) => parameters.TryGetValue(StringToHash(name), out object v) && v is bool b && b;
        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => parameters.TryGetValue(id, out object v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;

        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (layerIndex < 0 || layerIndex >= layerWeights.Length) { Debug.LogError("Animator.SetLayerWeight: no layer " + layerIndex); return; }
            layerWeights[layerIndex] = weight;
        }

        // No controller states exist here: the current state is the empty one (hash 0) and nothing is in transition.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo();
        public bool IsInTransition(int layerIndex) => false;

        // The CRC-32 of the name, as Unity hashes state and parameter names.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }
    }
}
