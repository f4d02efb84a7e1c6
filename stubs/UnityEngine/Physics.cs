// Stand-in for the Unity engine's physics (UnityEngine): rigidbodies move by their velocity
// under gravity in the fixed steps of Engine.Frame, and sphere casts test box colliders.
// There is no collision response.
namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public sealed class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 velocity, angularVelocity;

        internal void Step(float dt)
        {
            if (isKinematic) return;
            velocity += Physics.gravity * dt;
            transform.position += velocity * dt;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public static class LayerMask
    {
        static readonly string[] s_layers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int i = System.Array.IndexOf(s_layers, n);
                if (i >= 0) mask |= 1 << i;
            }
            return mask;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        // The nearest box, on an active object in the mask, that a sphere moving from origin
        // along direction touches within maxDistance (the box grown by the radius on each side).
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default(RaycastHit);
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (!box.enabled || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
                if (box.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                Transform t = box.transform;
                Quaternion inv = Quaternion.Inverse(t.rotation);
                Vector3 o = inv * (origin - t.TransformPoint(box.center));
                Vector3 d = inv * dir;
                Vector3 half = Vector3.Scale(box.size, t.lossyScale) * 0.5f;
                // Entry starts at 0, so a box the sphere already overlaps at origin is hit at
                // distance 0, with origin as the point. Unity's SphereCast does not report
                // colliders the sphere overlaps at the start.
                float enter = 0f, exit = best;
                if (!Slab(o.x, d.x, Mathf.Abs(half.x) + radius, ref enter, ref exit)
                    || !Slab(o.y, d.y, Mathf.Abs(half.y) + radius, ref enter, ref exit)
                    || !Slab(o.z, d.z, Mathf.Abs(half.z) + radius, ref enter, ref exit)) continue;
                best = enter;
                hitInfo = new RaycastHit { point = origin + dir * enter, collider = box };
            }
            return hitInfo.collider != null;
        }

        static bool Slab(float o, float d, float half, ref float enter, ref float exit)
        {
            if (Mathf.Abs(d) < 1e-8f) return o >= -half && o <= half;
            float a = (-half - o) / d, b = (half - o) / d;
            if (a > b) { float s = a; a = b; b = s; }
            enter = Mathf.Max(enter, a);
            exit = Mathf.Min(exit, b);
            return enter <= exit;
        }
    }
}
