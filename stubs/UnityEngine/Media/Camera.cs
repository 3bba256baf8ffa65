// Stand-in for the Unity engine: Camera (Camera.main, viewport settings, real orthographic/perspective projection; nothing drawn).
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }

        // The first enabled camera tagged "MainCamera", else the first enabled camera, on active objects.
        public static Camera main
        {
            // With no enabled camera tagged "MainCamera", this falls back to another enabled
            // camera, unlike Unity, which gives null.
            get
            {
                Camera first = null;
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                {
                    var c = (Camera)o;
                    if (!c.enabled) continue;
                    if (c.CompareTag("MainCamera")) return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }

        // The camera's part of the screen in pixels (its normalized rect clipped to the screen).
        Rect PixelRect
        {
            get
            {
                Rect r = rect;
                float x0 = Mathf.Clamp01(r.xMin), y0 = Mathf.Clamp01(r.yMin), x1 = Mathf.Clamp01(r.xMax), y1 = Mathf.Clamp01(r.yMax);
                return new Rect(x0 * Screen.width, y0 * Screen.height, (x1 - x0) * Screen.width, (y1 - y0) * Screen.height);
            }
        }

        public float aspect
        {
            get { Rect p = PixelRect; return p.height > 0f ? p.width / p.height : 1f; }
        }

        float HalfHeightAt(float distance) =>
            orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0) * distance;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float halfH = HalfHeightAt(local.z);
            float halfW = halfH * aspect;
            return new Vector3(0.5f + local.x / (2f * halfW), 0.5f + local.y / (2f * halfH), local.z);
        }

        Vector3 ViewportToWorld(Vector3 v)
        {
            Transform t = transform;
            float halfH = HalfHeightAt(v.z);
            float halfW = halfH * aspect;
            var local = new Vector3((v.x - 0.5f) * 2f * halfW, (v.y - 0.5f) * 2f * halfH, v.z);
            return t.position + t.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect p = PixelRect;
            return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect p = PixelRect;
            float vx = p.width > 0f ? (position.x - p.x) / p.width : 0f;
            float vy = p.height > 0f ? (position.y - p.y) / p.height : 0f;
            return ViewportToWorld(new Vector3(vx, vy, position.z));
        }

        // From the near clip plane through the screen point: parallel to the view for orthographic cameras.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Transform t = transform;
            return new Ray(near, orthographic ? t.rotation * Vector3.forward : near - t.position);
        }
    }
}
