// Stand-in for the Unity engine (UnityEngine): an orthographic camera looking straight down on the
// board (turned about the vertical axis by its eulerAngles.y), rays and box colliders on layers.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 4f;
        /// <summary>
        /// The screen size is a fixed, writable pair of fields here. In Unity, pixelWidth and
        /// pixelHeight are read-only and follow the screen or render target.
        /// </summary>
        public int pixelWidth = 1920;
        public int pixelHeight = 1080;

        /// <summary>The enabled camera tagged MainCamera.</summary>
        public static Camera main =>
            Engine.AllObjects.Where(o => o.tag == "MainCamera" && o.activeInHierarchy)
                .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public float aspect => (float)pixelWidth / pixelHeight;
        public Rect pixelRect => new Rect(0, 0, pixelWidth, pixelHeight);

        private float UnitsPerPixel => 2f * orthographicSize / pixelHeight;

        private void Axes(out Vector3 right, out Vector3 up)
        {
            double yaw = transform.eulerAngles.y * Math.PI / 180.0;
            right = new Vector3((float)Math.Cos(yaw), 0, (float)-Math.Sin(yaw));
            up = new Vector3((float)Math.Sin(yaw), 0, (float)Math.Cos(yaw));
        }

        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            Axes(out Vector3 right, out Vector3 up);
            float k = UnitsPerPixel;
            return transform.position + right * ((screen.x - pixelWidth / 2f) * k) + up * ((screen.y - pixelHeight / 2f) * k) + Vector3.down * screen.z;
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Axes(out Vector3 right, out Vector3 up);
            Vector3 d = world - transform.position;
            float k = UnitsPerPixel;
            return new Vector3(Dot(d, right) / k + pixelWidth / 2f, Dot(d, up) / k + pixelHeight / 2f, -d.y);
        }

        public Ray ScreenPointToRay(Vector3 screen) => new Ray(ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0)), Vector3.down);

        private static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        /// <summary>
        /// The direction is kept as given, unlike Unity's Ray constructor, which normalizes it.
        /// </summary>
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform => collider?.transform;
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    /// <summary>An axis-aligned box around the object's position (rotation and scale are not applied).</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public static class LayerMask
    {
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "ChessPlane" };

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | (1 << l));
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float best = float.MaxValue;
            foreach (GameObject go in Engine.AllObjects)
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                // Only BoxColliders are tested, where Unity's Raycast hits any enabled collider.
                foreach (BoxCollider box in go.GetComponents<BoxCollider>())
                {
                    if (!box.enabled) continue;
                    Vector3 c = go.transform.position + box.center, h = box.size / 2;
                    if (Slab(ray, c - h, c + h, out float t) && t <= maxDistance && t < best)
                    {
                        best = t;
                        hitInfo = new RaycastHit { point = ray.GetPoint(t), distance = t, collider = box };
                    }
                }
            }
            return best < float.MaxValue;
        }

        private static bool Slab(Ray r, Vector3 min, Vector3 max, out float t)
        {
            // Because tMin starts at zero, a box that contains the ray's origin counts as a hit at
            // distance zero. Unity's Raycast does not report such colliders.
            float tMin = 0, tMax = float.MaxValue;
            float[] o = { r.origin.x, r.origin.y, r.origin.z }, d = { r.direction.x, r.direction.y, r.direction.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) { t = 0; return false; }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
            }
            t = tMin;
            return tMin <= tMax;
        }
    }
}
