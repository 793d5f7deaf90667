// Stand-in for the Unity engine written for this project (no Unity source copied): physics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };

        /// <summary>
        /// Layer names come from a fixed table here: only Default, Player and Ground map to 0, 8
        /// and 9, and every other name gives -1, built-in ones such as Water or UI included,
        /// whereas Unity reads the project's layer settings.
        /// </summary>
        public static int NameToLayer(string name) => name == "Default" ? 0 : name == "Player" ? 8 : name == "Ground" ? 9 : -1;

        public static int GetMask(params string[] names)
        {
            int m = 0;
            foreach (string n in names)
                m |= NameToLayer(n) < 0 ? 0 : 1 << NameToLayer(n);
            return m;
        }
    }

    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        /// <summary>
        /// Always the collider's own Transform, while Unity gives the Transform of the attached
        /// Rigidbody when there is one.
        /// </summary>
        public Transform transform => collider ? collider.transform : null;
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger;

        // World shape: true for a box from lo to hi, else a vertical capsule: segment lo-hi, radius r.
        internal abstract bool Shape(out Vector3 lo, out Vector3 hi, out float r);

        internal void Bounds(out Vector3 min, out Vector3 max)
        {
            Shape(out min, out max, out float r);
            min -= Vector3.one * r;
            max += Vector3.one * r;
        }

        internal static bool Flat(Vector3 a, Vector3 b, Vector3 lo, Vector3 hi) => a.x < hi.x && b.x > lo.x && a.z < hi.z && b.z > lo.z;
        internal static bool Box(Collider c) => c is BoxCollider && !c.isTrigger && c.gameObject.layer == 9;

        internal bool Capsule(Vector3 center, float radius, float height, out Vector3 lo, out Vector3 hi, out float r)
        {
            Vector3 s = transform.localScale, c = transform.position + center;
            r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            float h = Math.Max(height * Math.Abs(s.y) / 2 - r, 0);
            hi = c + Vector3.up * h;
            lo = c - Vector3.up * h;
            return false;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        /// <summary>
        /// The radius is scaled by the larger of the x and z scales only, whereas Unity scales a
        /// sphere's radius by the largest of all three axes.
        /// </summary>
        internal override bool Shape(out Vector3 lo, out Vector3 hi, out float r) => Capsule(center, radius, 0, out lo, out hi, out r);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;

        internal override bool Shape(out Vector3 lo, out Vector3 hi, out float r)
        {
            // Rotation is ignored, so the box stays axis-aligned, and center is added unscaled
            // with localScale rather than the world scale, unlike Unity, which applies the full
            // transform to both.
            Vector3 s = Vector3.Scale(size, transform.localScale) / 2, c = transform.position + center;
            lo = c - s;
            hi = c + s;
            r = 0;
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;

        /// <summary>
        /// Always upright along y: the direction setting of Unity's CapsuleCollider and the
        /// transform's rotation are not applied here.
        /// </summary>
        internal override bool Shape(out Vector3 lo, out Vector3 hi, out float r) => Capsule(center, radius, height, out lo, out hi, out r);
    }

    public class CharacterController : Collider
    {
        public Vector3 center, velocity;
        public float radius = 0.5f, height = 2f, stepOffset = 0.3f;
        public bool isGrounded;
        public CollisionFlags collisionFlags;

        internal override bool Shape(out Vector3 lo, out Vector3 hi, out float r) => Capsule(center, radius, height, out lo, out hi, out r);

        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled) return CollisionFlags.None;
            Vector3 start = transform.position;
            Bounds(out Vector3 min, out Vector3 max);
            Vector3 a = min - start, b = max - start, p = start;
            // Only enabled, non-trigger BoxColliders on layer 9 block movement, tested one axis at
            // a time (x, z, then y) with no sliding along surfaces, whereas Unity's
            // CharacterController collides with all non-trigger colliders.
            var boxes = Physics.Live(1 << 9).FindAll(Box);
            var f = CollisionFlags.None;
            const float e = 1e-4f;
            for (int k = 0; k < 3; k++)
            {
                int i = k == 2 ? 1 : k * 2;
                float d = motion[i];
                if (d == 0) continue;
                float from = p[i], to = from + d;
                foreach (Collider c in boxes)
                {
                    c.Bounds(out Vector3 lo, out Vector3 hi);
                    Vector3 pl = p + a, ph = p + b;
                    bool over = true;
                    for (int j = 0; j < 3; j++)
                        if (j != i && (pl[j] >= hi[j] - e || ph[j] <= lo[j] + e)) over = false;
                    float lead = (d > 0 ? b : a)[i], face = (d > 0 ? lo : hi)[i], s = Math.Sign(d);
                    if (!over || (from + lead - face) * s > e || (to + lead - face) * s <= 0) continue;
                    if (i != 1 && hi.y - pl.y <= stepOffset)
                        p.y = hi.y - a.y;
                    else
                    {
                        to = face - lead;
                        f |= i != 1 ? CollisionFlags.Sides : d > 0 ? CollisionFlags.Above : CollisionFlags.Below;
                    }
                }
                p[i] = to;
            }
            transform.position = p;
            isGrounded = false;
            if (motion.y <= 0)
                foreach (Collider c in boxes)
                {
                    c.Bounds(out Vector3 lo, out Vector3 hi);
                    float h = p.y + a.y - hi.y;
                    if (h >= -e && h <= 0.01f && Flat(p + a, p + b, lo, hi)) isGrounded = true;
                }
            velocity = Time.deltaTime > 0 ? (p - start) / Time.deltaTime : Vector3.zero;
            return collisionFlags = f;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic, useGravity = true;
        public float mass = 1f;
        public Vector3 velocity;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) force /= mass;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) force *= Time.fixedDeltaTime;
            // Velocity changes at once here, whereas Unity accumulates the force and applies it at
            // the next physics step.
            velocity += force;
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.rotation * force, mode);
        public void AddRelativeForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeForce(new Vector3(x, y, z), mode);
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public const int DefaultRaycastLayers = ~4, AllLayers = -1;

        internal static List<Collider> Live(int mask) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (mask & 1 << c.gameObject.layer) != 0).ToList();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            var l = new List<Collider>();
            foreach (Collider c in Live(layerMask))
            {
                c.Shape(out Vector3 lo, out Vector3 hi, out float r);
                Vector3 q = position;
                for (int i = 0; i < 3; i++)
                    q[i] = Mathf.Clamp(q[i], lo[i], hi[i]);
                if ((position - q).magnitude <= radius + r) l.Add(c);
            }
            return l.ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(origin, direction, out RaycastHit _, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            if (d == Vector3.zero) return false;
            float best = maxDistance;
            foreach (Collider c in Live(layerMask))
            {
                bool box = c.Shape(out Vector3 lo, out Vector3 hi, out float r);
                if ((box ? RayBox(origin, d, lo, hi, out float t, out Vector3 n) : RayCapsule(origin, d, lo, hi, r, out t, out n)) && t <= best)
                {
                    best = t;
                    hitInfo = new RaycastHit { point = origin + d * t, normal = n, distance = t, collider = c };
                }
            }
            return hitInfo.collider != null;
        }

        static bool RayBox(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, out float t, out Vector3 n)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            n = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                // A ray parallel to a slab gets infinite bounds from the division by zero.
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near)
                {
                    near = t1;
                    n = Vector3.zero;
                    n[i] = -Math.Sign(d[i]);
                }
                far = Math.Min(far, t2);
            }
            t = near;
            return near >= 0 && near <= far;
        }

        static bool RayCapsule(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, float r, out float t, out Vector3 n)
        {
            t = float.PositiveInfinity;
            n = Vector3.zero;
            Vector3 axis = new Vector3(lo.x, Mathf.Clamp(o.y, lo.y, hi.y), lo.z);
            if ((o - axis).sqrMagnitude < r * r) return false;
            float qa = d.x * d.x + d.z * d.z, ox = o.x - lo.x, oz = o.z - lo.z;
            float qb = ox * d.x + oz * d.z, qc = ox * ox + oz * oz - r * r, disc = qb * qb - qa * qc;
            if (qa > 1e-12f && disc >= 0)
            {
                float s = (-qb - (float)Math.Sqrt(disc)) / qa, y = o.y + d.y * s;
                if (s >= 0 && y >= lo.y && y <= hi.y)
                {
                    t = s;
                    n = new Vector3(ox + d.x * s, 0, oz + d.z * s) / r;
                }
            }
            foreach (Vector3 c in new[] { lo, hi })
            {
                Vector3 m = o - c;
                float b = Vector3.Dot(m, d), q = b * b - m.sqrMagnitude + r * r;
                if (q < 0) continue;
                float s = -b - (float)Math.Sqrt(q);
                if (s >= 0 && s < t)
                {
                    t = s;
                    n = (m + d * s) / r;
                }
            }
            return t < float.PositiveInfinity;
        }

        internal static void Simulate(float dt)
        {
            var boxes = Live(1 << 9).FindAll(Collider.Box);
            foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
            {
                if (rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                Collider own = rb.GetComponent<Collider>();
                Vector3 p = rb.position, lo = p, hi = p;
                if (own && own.enabled) own.Bounds(out lo, out hi);
                Vector3 step = rb.velocity * dt;
                float top = float.NegativeInfinity;
                foreach (Collider c in boxes)
                {
                    c.Bounds(out Vector3 bl, out Vector3 bh);
                    if (c.gameObject != rb.gameObject && lo.y >= bh.y - 1e-4f && lo.y + step.y < bh.y && bh.y > top
                        && Collider.Flat(lo + step, hi + step, bl, bh)) top = bh.y;
                }
                if (top > float.NegativeInfinity)
                {
                    step.y = top - lo.y;
                    rb.velocity = Vector3.zero;
                }
                rb.position = p + step;
            }
        }
    }
}
