// Stand-in for UnityEngine's physics (BoxCollider, SphereCollider, Rigidbody, Physics.Raycast,
// trigger and collision messages): the engine can't be had here. Boxes are oriented by their
// transform; a body that is not kinematic moves by its velocity and stops on what is beneath it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }

        public float distance { get; internal set; }

        public Collider collider { get; internal set; }

        public Transform transform => collider?.transform;
    }

    public class Collision
    {
        public Vector3 impulse { get; internal set; }
    }

    public abstract class Collider : Component
    {
        internal static readonly List<Collider> All = new();

        protected Collider() => All.Add(this);

        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    if (t.GetComponent<Rigidbody>() is { } body) return body;
                }

                return null;
            }
        }

        internal bool Active => enabled && gameObject.IsLive && gameObject.activeInHierarchy;

        public abstract Vector3 ClosestPoint(Vector3 position);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!Hit(ray.origin, ray.direction, out float distance) || distance > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(distance), distance = distance, collider = this };
            return true;
        }

        /// <summary>Where a ray from outside enters this collider; a ray from inside hits nothing.</summary>
        internal abstract bool Hit(Vector3 origin, Vector3 direction, out float distance);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        internal Vector3 WorldCenter => transform.TransformPoint(center);

        internal Vector3 Half
        {
            get
            {
                Vector3 s = Vector3.Scale(transform.lossyScale, size) / 2;
                return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            }
        }

        internal Vector3[] Axes
        {
            get
            {
                Quaternion r = transform.rotation;
                return new[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward };
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 c = WorldCenter, half = Half, result = c;
            Vector3[] axes = Axes;
            for (int i = 0; i < 3; i++)
            {
                result += axes[i] * Mathf.Clamp(Vector3.Dot(position - c, axes[i]), -half[i], half[i]);
            }

            return result;
        }

        internal override bool Hit(Vector3 origin, Vector3 direction, out float distance)
        {
            Vector3 c = WorldCenter, half = Half;
            Vector3[] axes = Axes;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            distance = 0;
            for (int i = 0; i < 3; i++)
            {
                float o = Vector3.Dot(origin - c, axes[i]), d = Vector3.Dot(direction, axes[i]);
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (Mathf.Abs(o) > half[i]) return false;
                    continue;
                }

                float t1 = (-half[i] - o) / d, t2 = (half[i] - o) / d;
                enter = Mathf.Max(enter, Mathf.Min(t1, t2));
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            }

            distance = enter;
            return enter <= exit && enter >= 0;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        internal Vector3 WorldCenter => transform.TransformPoint(center);

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 offset = position - WorldCenter;
            return offset.magnitude <= WorldRadius ? position : WorldCenter + offset.normalized * WorldRadius;
        }

        internal override bool Hit(Vector3 origin, Vector3 direction, out float distance)
        {
            Vector3 offset = origin - WorldCenter;
            float b = Vector3.Dot(offset, direction), c = offset.sqrMagnitude - WorldRadius * WorldRadius;
            distance = -b - Mathf.Sqrt(Mathf.Max(0, b * b - c));
            return c > 0 && b * b - c >= 0 && distance >= 0;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }

        public float mass { get; set; } = 1f;

        public bool isKinematic { get; set; }

        public bool useGravity { get; set; } = true;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        /// <summary>
        /// Every mode changes velocity at once, and a kinematic body is changed too; Unity ignores
        /// forces on a kinematic body and applies Force and Acceleration during the next physics
        /// step instead.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
            velocity += mode switch
            {
                ForceMode.Impulse => force / mass,
                ForceMode.VelocityChange => force,
                ForceMode.Acceleration => force * Time.fixedDeltaTime,
                _ => force / mass * Time.fixedDeltaTime
            };
    }

    public static class Physics
    {
        private const float Skin = 1e-4f;
        private static HashSet<(Collider, Collider)> _contacts = new();
        private static readonly HashSet<(int, int)> IgnoredLayers = new();

        public static Vector3 gravity { get; set; } = new(0, -9.81f, 0);

        /// <summary>
        /// UseGlobal is treated as Collide here, where Unity then follows
        /// Physics.queriesHitTriggers; the direction is also passed on as given rather than
        /// normalised as Unity does.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            float best = float.PositiveInfinity;
            foreach (Collider collider in All().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 &&
                                                        !(c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)))
            {
                if (collider.Raycast(new Ray(origin, direction), out RaycastHit hit, maxDistance) && hit.distance < best)
                {
                    best = hit.distance;
                    hitInfo = hit;
                }
            }

            return hitInfo.collider != null;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>The project's layer collision matrix: these two layers neither collide nor trigger.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) IgnoredLayers.UnionWith(new[] { (layer1, layer2), (layer2, layer1) });
            else IgnoredLayers.ExceptWith(new[] { (layer1, layer2), (layer2, layer1) });
        }

        internal static void Reset()
        {
            Collider.All.Clear();
            _contacts.Clear();
        }

        private static IEnumerable<Collider> All()
        {
            Collider.All.RemoveAll(c => c.destroyed);
            return Collider.All.Where(c => c.Active).ToArray();
        }

        /// <summary>One step: bodies move, then trigger and collision messages for new and ended contacts.</summary>
        internal static void Simulate(float deltaTime)
        {
            Collider[] colliders = All().ToArray();
            var touching = new Dictionary<(Collider, Collider), Vector3>();
            foreach (Rigidbody body in colliders.Select(c => c.attachedRigidbody).Where(b => b != null && !b.isKinematic).Distinct())
            {
                body.velocity += gravity * (body.useGravity ? deltaTime : 0);
                Move(body, new Vector3(body.velocity.x, 0, body.velocity.z) * deltaTime, colliders, touching);
                Move(body, new Vector3(0, body.velocity.y, 0) * deltaTime, colliders, touching);
            }

            var now = new HashSet<(Collider, Collider)>(touching.Keys);
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (a.attachedRigidbody is { } body && body == b.attachedRigidbody ||
                        IgnoredLayers.Contains((a.gameObject.layer, b.gameObject.layer))) continue;
                    if (!now.Contains((b, a)) && Overlap(a, b)) now.Add((a, b));
                }
            }

            foreach (var (a, b) in now.Where(p => !_contacts.Contains(p) && !_contacts.Contains((p.Item2, p.Item1))).ToArray())
            {
                // Trigger messages go out even when neither collider has a Rigidbody; Unity sends
                // them only when at least one of the two has one.
                if (a.isTrigger || b.isTrigger)
                {
                    Message(a, "OnTriggerEnter", b);
                    Message(b, "OnTriggerEnter", a);
                }
                else if (a.attachedRigidbody is { isKinematic: false } || b.attachedRigidbody is { isKinematic: false })
                {
                    Vector3 relative = touching.TryGetValue((a, b), out Vector3 v) ? v : Velocity(a) - Velocity(b);
                    Message(a, "OnCollisionEnter", new Collision { impulse = relative * Mass(a, b) });
                    Message(b, "OnCollisionEnter", new Collision { impulse = -relative * Mass(a, b) });
                }
            }

            foreach (var (a, b) in _contacts.Where(p => !now.Contains(p) && !now.Contains((p.Item2, p.Item1))).ToArray())
            {
                // Ending contacts send only OnTriggerExit here; OnCollisionExit and the Stay
                // messages, which Unity sends, never go out.
                if (!a.isTrigger && !b.isTrigger) continue;
                if (a.gameObject.IsLive) Message(a, "OnTriggerExit", b);
                if (b.gameObject.IsLive) Message(b, "OnTriggerExit", a);
            }

            _contacts = now;
        }

        private static Vector3 Velocity(Collider c) => c.attachedRigidbody?.velocity ?? Vector3.zero;

        private static float Mass(Collider a, Collider b) =>
            a.attachedRigidbody is { isKinematic: false } body ? body.mass : b.attachedRigidbody.mass;

        /// <summary>A move that would sink the body into a solid collider ends where it touches, and the body stops.</summary>
        private static void Move(Rigidbody body, Vector3 step, Collider[] colliders, Dictionary<(Collider, Collider), Vector3> touching)
        {
            if (step == Vector3.zero) return;
            Collider[] own = colliders.Where(c => c.attachedRigidbody == body && !c.isTrigger).ToArray();
            // Blocking ignores IgnoreLayerCollision, so bodies on an ignored layer pair still stop
            // each other here, unlike Unity, where they pass through.
            Collider[] others = colliders.Where(c => !c.isTrigger && c.attachedRigidbody != body && !own.Any(o => Overlap(o, c))).ToArray();
            Vector3 start = body.transform.position;
            (Collider, Collider) Blocking() => own.SelectMany(o => others.Where(c => Overlap(o, c)).Select(c => (o, c))).FirstOrDefault();
            body.transform.position = start + step;
            (Collider, Collider) blocking = Blocking();
            if (blocking.Item1 == null) return;
            // The body goes as far as it can without sinking in, so it rests against what blocked it.
            float free = 0, blocked = 1;
            for (int i = 0; i < 10; i++)
            {
                body.transform.position = start + step * ((free + blocked) / 2);
                if (Blocking().Item1 == null) free = (free + blocked) / 2;
                else blocked = (free + blocked) / 2;
            }

            body.transform.position = start + step * free;
            touching[blocking] = body.velocity - Velocity(blocking.Item2);
            // Any block zeroes the whole velocity, with no bounce or sliding, where Unity's solver
            // can keep the motion along the surface.
            body.velocity = Vector3.zero;
        }

        private static void Message(Collider collider, string message, object argument)
        {
            var targets = new List<GameObject> { collider.gameObject };
            if (collider.attachedRigidbody is { } body && body.gameObject != collider.gameObject) targets.Add(body.gameObject);
            foreach (Component component in targets.SelectMany(go => go.components.ToArray()))
            {
                if (component is MonoBehaviour) PlayerLoop.Send(component, message, argument);
            }
        }

        internal static bool Overlap(Collider a, Collider b)
        {
            switch (a, b)
            {
                case (SphereCollider s, SphereCollider t):
                    return Vector3.Distance(s.WorldCenter, t.WorldCenter) < s.WorldRadius + t.WorldRadius - Skin;
                case (SphereCollider s, BoxCollider box):
                    return Vector3.Distance(box.ClosestPoint(s.WorldCenter), s.WorldCenter) < s.WorldRadius - Skin;
                case (BoxCollider, SphereCollider):
                    return Overlap(b, a);
                case (BoxCollider p, BoxCollider q):
                    return BoxesOverlap(p, q);
                default:
                    return false;
            }
        }

        /// <summary>Separating axis test of two oriented boxes: the face axes of both and their cross products.</summary>
        private static bool BoxesOverlap(BoxCollider p, BoxCollider q)
        {
            Vector3[] pa = p.Axes, qa = q.Axes;
            Vector3 ph = p.Half, qh = q.Half, d = q.WorldCenter - p.WorldCenter;
            var axes = pa.Concat(qa).Concat(pa.SelectMany(u => qa.Select(v => Vector3.Cross(u, v))));
            foreach (Vector3 axis in axes)
            {
                if (axis.sqrMagnitude < 1e-8f) continue;
                Vector3 n = axis.normalized;
                float rp = 0, rq = 0;
                for (int i = 0; i < 3; i++)
                {
                    rp += ph[i] * Mathf.Abs(Vector3.Dot(pa[i], n));
                    rq += qh[i] * Mathf.Abs(Vector3.Dot(qa[i], n));
                }

                if (Mathf.Abs(Vector3.Dot(d, n)) >= rp + rq - Skin) return false;
            }

            return true;
        }
    }
}
