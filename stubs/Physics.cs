// Stand-in for Unity: colliders as axis-aligned boxes, the character controller, casts and
// trigger events, for the game scripts in src/ to run here. No collision response: walls block
// sight, not walking.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool isTrigger { get; set; }

        internal abstract void GetBox(out Vector3 min, out Vector3 max);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        internal override void GetBox(out Vector3 min, out Vector3 max)
        {
            // center is added in world axes, without the object's rotation or scale, unlike Unity,
            // where center is in local space.
            Vector3 middle = transform.position + center;
            min = middle - size / 2f;
            max = middle + size / 2f;
        }
    }

    public class CharacterController : Collider
    {
        internal HashSet<Collider> touching = new HashSet<Collider>();

        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        public bool isGrounded { get; private set; }

        /// <summary>Moves the object; the ground is the plane y = 0, which it cannot go below.</summary>
        public void Move(Vector3 motion)
        {
            Vector3 next = transform.position + motion;
            isGrounded = next.y <= 0f;
            if (isGrounded) next.y = 0f;
            transform.position = next;
        }

        internal override void GetBox(out Vector3 min, out Vector3 max)
        {
            Vector3 middle = transform.position + center;
            Vector3 half = new Vector3(radius, height / 2f, radius);
            min = middle - half;
            max = middle + half;
        }
    }

    public struct LayerMask
    {
        private int mask;

        public static implicit operator int(LayerMask layerMask) { return layerMask.mask; }
        public static implicit operator LayerMask(int mask) { return new LayerMask { mask = mask }; }
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; }
        public Vector3 direction { get; }
    }

    public struct RaycastHit
    {
        /// <summary>
        /// Only collider is filled in; Unity's RaycastHit also gives point, normal and distance.
        /// </summary>
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>The nearest collider on any layer that the ray enters within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            // The mask here is every layer, ~0, while Unity's overload without a mask uses the
            // default raycast layers, which leave out Ignore Raycast.
            return Cast(ray.origin, ray.direction, maxDistance, ~0, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return Cast(origin, direction, maxDistance, layerMask, out _);
        }

        /// <summary>The colliders on the mask's layers whose box reaches into the sphere.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider collider in Colliders(layerMask))
            {
                collider.GetBox(out Vector3 min, out Vector3 max);
                Vector3 nearest = new Vector3(
                    Math.Clamp(position.x, min.x, max.x),
                    Math.Clamp(position.y, min.y, max.y),
                    Math.Clamp(position.z, min.z, max.z));
                if ((nearest - position).sqrMagnitude <= radius * radius) found.Add(collider);
            }
            return found.ToArray();
        }

        /// <summary>
        /// The physics step: a character controller whose box starts to overlap a trigger sends
        /// OnTriggerEnter(trigger) to the behaviours on its object.
        /// </summary>
        internal static void Step()
        {
            List<Collider> colliders = Colliders(~0);
            foreach (CharacterController controller in colliders.OfType<CharacterController>())
            {
                controller.GetBox(out Vector3 min, out Vector3 max);
                HashSet<Collider> touching = new HashSet<Collider>(colliders.Where(c => c.isTrigger && Overlaps(c, min, max)));
                foreach (Collider trigger in touching.Where(t => !controller.touching.Contains(t)).ToList())
                {
                    // Only the controller's object is told, and there is no OnTriggerStay or
                    // OnTriggerExit; Unity also sends OnTriggerEnter to the trigger's own object.
                    controller.gameObject.Send("OnTriggerEnter", trigger);
                }
                controller.touching = touching;
            }
        }

        private static bool Overlaps(Collider collider, Vector3 min, Vector3 max)
        {
            collider.GetBox(out Vector3 otherMin, out Vector3 otherMax);
            return min.x < otherMax.x && otherMin.x < max.x
                && min.y < otherMax.y && otherMin.y < max.y
                && min.z < otherMax.z && otherMin.z < max.z;
        }

        private static List<Collider> Colliders(int layerMask)
        {
            return Engine.Components().OfType<Collider>().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0).ToList();
        }

        private static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Vector3 step = direction.normalized;
            float nearest = maxDistance;
            foreach (Collider collider in Colliders(layerMask))
            {
                collider.GetBox(out Vector3 min, out Vector3 max);
                float enter = float.NegativeInfinity;
                float exit = float.PositiveInfinity;
                for (int axis = 0; axis < 3; axis++)
                {
                    float from = Axis(origin, axis);
                    float along = Axis(step, axis);
                    if (along == 0f)
                    {
                        if (from < Axis(min, axis) || from > Axis(max, axis)) exit = float.NegativeInfinity;
                        continue;
                    }
                    float t1 = (Axis(min, axis) - from) / along;
                    float t2 = (Axis(max, axis) - from) / along;
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                // A ray that starts inside a box (enter below 0) does not hit it.
                if (enter >= 0f && enter <= exit && enter <= nearest)
                {
                    nearest = enter;
                    hit.collider = collider;
                }
            }
            return hit.collider != null;
        }

        private static float Axis(Vector3 v, int axis)
        {
            return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        }
    }
}
