// Stand-in for the Unity engine: box physics. Every collider is a world axis-aligned box around its
// object's position (rotation ignored) and every object is on the Default layer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotation = 112, FreezeAll = 126
    }

    public class Collider : Component
    {
        public bool isTrigger;
        internal virtual Vector3 Center => transform.position;
        internal virtual Vector3 Extents => Vector3.zero;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);
        internal override Vector3 Center => transform.position + center;
        internal override Vector3 Extents => size / 2;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider.transform;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public RigidbodyConstraints constraints;

        /// Casts the body's box along the direction.
        public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float maxDistance, QueryTriggerInteraction queryTriggerInteraction)
        {
            Collider box = GetComponent<Collider>();
            return Physics.Cast(box.Center, direction, maxDistance, box.Extents, queryTriggerInteraction, gameObject, out hitInfo);
        }
    }

    public static class Physics
    {
        const float Eps = 1e-4f;
        internal static readonly HashSet<(Collider body, Collider trigger)> touching = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            return (layerMask & 1) != 0 && Cast(origin, direction, maxDistance, Vector3.zero, queryTriggerInteraction, null, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        /// The nearest box (grown by the extents) that the ray enters within the distance; a ray
        /// that starts inside a box does not hit it.
        internal static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, Vector3 extents, QueryTriggerInteraction query, GameObject skip, out RaycastHit hit)
        {
            hit = default;
            Vector3 d = Vector3.Normalize(direction);
            if (d == Vector3.zero) return false;
            hit.distance = float.MaxValue;
            foreach (Collider c in Host.Live<Collider>())
            {
                // UseGlobal skips triggers here, just as Ignore does, unlike Unity, where
                // UseGlobal follows Physics.queriesHitTriggers, which is true by default.
                if (c.gameObject == skip || (c.isTrigger && query != QueryTriggerInteraction.Collide)) continue;
                Vector3 min = c.Center - c.Extents - extents, max = c.Center + c.Extents + extents;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                int axis = -1;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    if (Math.Abs(d[i]) < 1e-9f) { miss = origin[i] < min[i] || origin[i] > max[i]; continue; }
                    float t1 = (min[i] - origin[i]) / d[i], t2 = (max[i] - origin[i]) / d[i];
                    if (Math.Min(t1, t2) > enter) { enter = Math.Min(t1, t2); axis = i; }
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (miss || axis < 0 || enter < -Eps || enter > exit || enter > maxDistance || enter >= hit.distance) continue;
                hit.distance = Math.Max(enter, 0);
                hit.point = origin + d * hit.distance;
                hit.normal = Vector3.zero;
                hit.normal[axis] = -Math.Sign(d[axis]);
                hit.collider = c;
            }
            return hit.collider != null;
        }

        static bool Overlap(Vector3 aMin, Vector3 aMax, Vector3 bMin, Vector3 bMax, int skipAxis)
        {
            for (int i = 0; i < 3; i++)
                if (i != skipAxis && (aMax[i] - bMin[i] <= Eps || bMax[i] - aMin[i] <= Eps)) return false;
            return true;
        }

        /// Moves each body by its velocity, axis by axis, stopping it against the first solid box in
        /// its way; then sends the trigger messages for overlaps that began or ended.
        internal static void Step(float dt)
        {
            touching.RemoveWhere(p => p.body == null || p.trigger == null || !p.trigger.gameObject.activeInHierarchy);
            Collider[] solids = Host.Live<Collider>().Where(c => !c.isTrigger).ToArray();
            // No gravity or drag is applied here, unlike Unity, whose rigidbodies fall under
            // gravity unless useGravity is off; only the stored velocity moves a body.
            foreach (Rigidbody rb in Host.Live<Rigidbody>().ToArray())
            {
                Collider box = rb.GetComponent<Collider>();
                if (box == null) continue;
                Vector3 v = rb.velocity;
                for (int a = 0; a < 3; a++)
                {
                    float move = v[a] * dt;
                    if (move == 0 || (rb.constraints & (RigidbodyConstraints)(2 << a)) != 0) continue;
                    Vector3 min = box.Center - box.Extents, max = box.Center + box.Extents;
                    bool hit = false;
                    foreach (Collider c in solids)
                    {
                        Vector3 cMin = c.Center - c.Extents, cMax = c.Center + c.Extents;
                        if (c.gameObject == rb.gameObject || !Overlap(min, max, cMin, cMax, a)) continue;
                        float gap = move > 0 ? cMin[a] - max[a] : cMax[a] - min[a];
                        if (move > 0 ? gap >= -Eps && gap < move : gap <= Eps && gap > move)
                        {
                            move = move > 0 ? Math.Max(gap, 0) : Math.Min(gap, 0);
                            hit = true;
                        }
                    }
                    Vector3 p = rb.transform.position;
                    p[a] += move;
                    rb.transform.position = p;
                    if (hit) v[a] = 0;
                }
                rb.velocity = v;
                Triggers(box);
            }
        }

        /// <summary>
        /// Only enter and exit messages are sent, unlike Unity, which also sends OnTriggerStay on
        /// each physics step while the overlap lasts.
        /// </summary>
        static void Triggers(Collider body)
        {
            Vector3 min = body.Center - body.Extents, max = body.Center + body.Extents;
            var now = Host.Live<Collider>().Where(c => c.isTrigger && c.gameObject != body.gameObject
                && Overlap(min, max, c.Center - c.Extents, c.Center + c.Extents, -1)).ToList();
            foreach (var pair in touching.Where(p => p.body == body && !now.Contains(p.trigger)).ToArray())
            {
                touching.Remove(pair);
                Tell(body, pair.trigger, "OnTriggerExit");
            }
            foreach (Collider t in now)
                if (touching.Add((body, t))) Tell(body, t, "OnTriggerEnter");
        }

        /// Trigger messages reach every behaviour on both objects, disabled ones too, as in Unity.
        static void Tell(Collider body, Collider trigger, string message)
        {
            foreach (MonoBehaviour b in trigger.gameObject.components.OfType<MonoBehaviour>().ToArray()) Host.Send(b, message, body);
            foreach (MonoBehaviour b in body.gameObject.components.OfType<MonoBehaviour>().ToArray()) Host.Send(b, message, trigger);
        }
    }
}
