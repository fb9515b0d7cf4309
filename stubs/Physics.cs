// Stand-in for the Unity engine's physics queries and camera: axis-aligned box and sphere
// colliders in world space, raycasts, overlap spheres, a plain rigidbody and a perspective camera.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        // The distance along the ray to where it enters this collider; a ray starting inside doesn't hit.
        internal virtual float Enter(Ray ray) => float.PositiveInfinity;
        internal virtual bool Overlaps(Vector3 center, float radius) => false;

        internal static IEnumerable<Collider> Live(int layerMask) => EngineHost.SceneObjects()
            .Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
            .SelectMany(g => g.components).OfType<Collider>().Where(c => c.enabled);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override float Enter(Ray ray)
        {
            // The box ignores the transform's rotation and scale, unlike Unity, where a box
            // collider turns and scales with its transform; Overlaps below builds its box the same
            // way.
            Vector3 min = transform.position + center - size * 0.5f, max = min + size;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return float.PositiveInfinity;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far && near >= 0 ? near : float.PositiveInfinity;
        }

        internal override bool Overlaps(Vector3 c, float radius)
        {
            Vector3 min = transform.position + center - size * 0.5f, max = min + size;
            Vector3 closest = new Vector3(Mathf.Clamp(c.x, min.x, max.x), Mathf.Clamp(c.y, min.y, max.y), Mathf.Clamp(c.z, min.z, max.z));
            return Vector3.Distance(closest, c) <= radius;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override float Enter(Ray ray)
        {
            // The sphere ignores the transform's scale, unlike Unity, where the radius grows with
            // the largest scale axis.
            Vector3 oc = ray.origin - (transform.position + center);
            float b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - radius * radius;
            if (c < 0) return float.PositiveInfinity;
            float disc = b * b - c;
            if (disc < 0) return float.PositiveInfinity;
            float t = -b - MathF.Sqrt(disc);
            return t >= 0 ? t : float.PositiveInfinity;
        }

        internal override bool Overlaps(Vector3 c, float r) => Vector3.Distance(c, transform.position + center) <= radius + r;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = Hits(ray, maxDistance, layerMask).FirstOrDefault();
            return hitInfo.collider != null;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) => Hits(new Ray(origin, direction), maxDistance, DefaultRaycastLayers).ToArray();

        static IEnumerable<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask) => Collider.Live(layerMask)
            .Select(c => (c, t: c.Enter(ray))).Where(h => h.t < float.PositiveInfinity && h.t <= maxDistance).OrderBy(h => h.t)
            .Select(h => new RaycastHit { collider = h.c, distance = h.t, point = ray.GetPoint(h.t) });

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Collider.Live(layerMask).Where(c => c.Overlaps(position, radius)).ToArray();
    }

    // Holds its settings only: the stand-in runs no physics simulation.
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 velocity;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            // Only VelocityChange is applied, at once and even on a kinematic body, and the other
            // modes are dropped, unlike Unity, which applies every mode to a non-kinematic body at
            // its next physics step.
            if (mode == ForceMode.VelocityChange) velocity += force;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        float Aspect => (float)Screen.width / Screen.height;
        float TanHalf => MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        // Screen pixels (origin bottom left) and, in z, the depth in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float x = local.x / (local.z * TanHalf * Aspect), y = local.y / (local.z * TanHalf);
            return new Vector3((x + 1) / 2 * Screen.width, (y + 1) / 2 * Screen.height, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float x = position.x / Screen.width * 2 - 1, y = position.y / Screen.height * 2 - 1;
            Vector3 local = new Vector3(x * TanHalf * Aspect, y * TanHalf, 1);
            return new Ray(transform.position, transform.rotation * local);
        }
    }
}
