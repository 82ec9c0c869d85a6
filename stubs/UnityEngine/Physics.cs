// Stand-in for UnityEngine's physics, only as far as the game needs: 2D bodies moved by velocity,
// circle and box colliders, OnCollisionEnter2D with a contact normal, Physics2D.CircleCast, and 3D
// Physics.Raycast against box colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public bool isKinematic;
        internal override void OnEngineAwake() { Physics2D.Hook(); }
        public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
        /// <summary>On a body of mass 1 (there is no gravity or drag here).</summary>
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (!isKinematic) velocity += mode == ForceMode2D.Impulse ? force : force * Time.fixedDeltaTime;
        }
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
    }

    public class Collider2D : Component
    {
        public bool enabled = true;
        internal Vector2 centre { get { return transform.position; } }
    }
    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal float worldRadius { get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
    }
    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal Vector2 half { get { var s = transform.lossyScale; return new Vector2(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y)) * 0.5f; } }
    }

    public struct ContactPoint2D
    {
        public Vector2 normal;
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public ContactPoint2D[] contacts { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Vector2 point;
        public float distance;
        public Collider2D collider;
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        static bool hooked;
        internal static void Hook() { if (!hooked) { hooked = true; Engine.fixedStep += Step; } }
        internal static void Unhook() { hooked = false; }

        static IEnumerable<Collider2D> Colliders()
        {
            return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled);
        }

        /// <summary>One fixed step: each moving body advances by velocity in short sub-steps (no tunnelling through a bobble or wall);
        /// a circle that touches a collider while closing on it sends OnCollisionEnter2D to both. Placing (kinematic) stops it.</summary>
        static void Step()
        {
            foreach (var body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                if (body.isKinematic || body.velocity == Vector2.zero) continue;
                var circle = body.GetComponent<CircleCollider2D>();
                int steps = circle == null ? 1 : Math.Max(1, (int)Math.Ceiling(body.velocity.magnitude * Time.fixedDeltaTime / (circle.worldRadius * 0.5f)));
                for (int s = 0; s < steps && body && !body.isKinematic; s++)
                {
                    body.position += body.velocity * (Time.fixedDeltaTime / steps);
                    if (circle != null && circle.enabled) Contacts(body, circle);
                }
            }
        }

        /// <summary>
        /// Only bodies carrying a CircleCollider2D are tested, so a moving box never reports
        /// contacts, and no velocity or position changes on contact, so bodies overlap or pass
        /// through unless a script reacts. Unity instead separates colliding bodies and sends
        /// OnCollisionEnter2D once when a contact begins, not on every sub-step while they close.
        /// </summary>
        static void Contacts(Rigidbody2D body, CircleCollider2D circle)
        {
            foreach (var other in Colliders().ToList())
            {
                if (!body || body.isKinematic || !circle || !circle.enabled) return;
                Vector2 normal;
                if (other.gameObject == body.gameObject || !other || !other.enabled || !Touching(circle, other, out normal)) continue;
                var otherBody = other.GetComponent<Rigidbody2D>();
                var relative = body.velocity - (otherBody != null && !otherBody.isKinematic ? otherBody.velocity : Vector2.zero);
                if (Vector2.Dot(relative, normal) >= 0) continue;
                Send(body.gameObject, other, normal);
                Send(other.gameObject, circle, -normal);
            }
        }

        static void Send(GameObject to, Collider2D other, Vector2 normal)
        {
            if (!to) return;
            var collision = new Collision2D { collider = other, contacts = new[] { new ContactPoint2D { normal = normal } } };
            // As in Unity, disabled scripts get collision messages too.
            foreach (var mb in to.GetComponents<MonoBehaviour>()) if (to.activeInHierarchy) Engine.Message(mb, "OnCollisionEnter2D", collision);
        }

        /// <summary>Whether the circle overlaps other; normal points from other towards the circle.</summary>
        static bool Touching(CircleCollider2D circle, Collider2D other, out Vector2 normal)
        {
            normal = Vector2.zero;
            var c = circle.centre;
            float r = circle.worldRadius;
            var oc = other as CircleCollider2D;
            if (oc != null)
            {
                var d = c - oc.centre;
                if (d.magnitude >= r + oc.worldRadius) return false;
                normal = d.normalized;
                return true;
            }
            var box = other as BoxCollider2D;
            if (box == null) return false;
            var h = box.half;
            var b = box.centre;
            var closest = new Vector2(Mathf.Clamp(c.x, b.x - h.x, b.x + h.x), Mathf.Clamp(c.y, b.y - h.y, b.y + h.y));
            var diff = c - closest;
            if (diff.magnitude >= r) return false;
            normal = diff.sqrMagnitude > 1e-8f ? diff.normalized : (Math.Abs(c.x - b.x) / h.x > Math.Abs(c.y - b.y) / h.y ? new Vector2(Math.Sign(c.x - b.x), 0) : new Vector2(0, Math.Sign(c.y - b.y)));
            return true;
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity)
        {
            direction = direction.normalized;
            var best = new RaycastHit2D { distance = float.PositiveInfinity };
            foreach (var col in Colliders())
            {
                var oc = col as CircleCollider2D;
                var box = col as BoxCollider2D;
                float t = float.PositiveInfinity;
                Vector2 normal = Vector2.zero;
                if (oc != null)
                {
                    float R = radius + oc.worldRadius;
                    var m = origin - oc.centre;
                    float bq = Vector2.Dot(m, direction), cq = m.sqrMagnitude - R * R, disc = bq * bq - cq;
                    if (cq > 0 && bq > 0 || disc < 0) continue;
                    t = Math.Max(0, -bq - Mathf.Sqrt(disc));
                    normal = (origin + direction * t - oc.centre).normalized;
                }
                else if (box != null)
                {
                    var h = box.half + new Vector2(radius, radius);
                    var b = box.centre;
                    float tmin = 0, tmax = float.PositiveInfinity; int axis = -1;
                    for (int i = 0; i < 2; i++)
                    {
                        float o = i == 0 ? origin.x : origin.y, d = i == 0 ? direction.x : direction.y, lo = (i == 0 ? b.x - h.x : b.y - h.y), hi = (i == 0 ? b.x + h.x : b.y + h.y);
                        if (Math.Abs(d) < 1e-8f) { if (o < lo || o > hi) { tmin = float.PositiveInfinity; break; } continue; }
                        float t1 = (lo - o) / d, t2 = (hi - o) / d;
                        if (t1 > t2) { var s = t1; t1 = t2; t2 = s; }
                        if (t1 > tmin) { tmin = t1; axis = i; }
                        tmax = Math.Min(tmax, t2);
                    }
                    if (tmin > tmax) continue;
                    t = tmin;
                    normal = axis == 0 ? new Vector2(-Math.Sign(direction.x), 0) : axis == 1 ? new Vector2(0, -Math.Sign(direction.y)) : -direction;
                }
                if (t <= distance && t < best.distance)
                    best = new RaycastHit2D { collider = col, distance = t, point = origin + direction * t - normal * radius };
            }
            return best;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }
    public sealed class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        /// <summary>
        /// Tests only BoxColliders, treated as axis-aligned: rotation is ignored and center is
        /// added in world units without scale, unlike Unity. A ray starting inside a box hits it at
        /// distance 0, whereas Unity's Raycast skips colliders containing the origin, and
        /// hit.normal stays zero where Unity gives the surface normal.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = float.PositiveInfinity)
        {
            hit = new RaycastHit { distance = float.PositiveInfinity };
            foreach (var box in Object.FindObjectsOfType<BoxCollider>().Where(b => b.enabled))
            {
                var s = box.transform.lossyScale;
                var half = new Vector3(Math.Abs(box.size.x * s.x), Math.Abs(box.size.y * s.y), Math.Abs(box.size.z * s.z)) * 0.5f;
                var c = box.transform.position + box.center;
                float tmin = 0, tmax = maxDistance;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    float o = i == 0 ? ray.origin.x : i == 1 ? ray.origin.y : ray.origin.z;
                    float d = i == 0 ? ray.direction.x : i == 1 ? ray.direction.y : ray.direction.z;
                    float lo = (i == 0 ? c.x - half.x : i == 1 ? c.y - half.y : c.z - half.z), hi = (i == 0 ? c.x + half.x : i == 1 ? c.y + half.y : c.z + half.z);
                    if (Math.Abs(d) < 1e-8f) { miss = o < lo || o > hi; continue; }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    tmin = Math.Max(tmin, Math.Min(t1, t2)); tmax = Math.Min(tmax, Math.Max(t1, t2));
                    miss = tmin > tmax;
                }
                if (!miss && tmin < hit.distance) hit = new RaycastHit { collider = box, distance = tmin, point = ray.GetPoint(tmin) };
            }
            return hit.collider != null;
        }
    }
}
