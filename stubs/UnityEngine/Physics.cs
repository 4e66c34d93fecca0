// Stand-in for the Unity engine (UnityEngine): colliders, Rigidbody2D, Ray and Physics.Raycast (no geometry: it hits what the Player points at).
namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        public float edgeRadius { get; set; }
    }

    public sealed class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; }
    }

    public struct Ray
    {
        internal Vector3 origin;
        internal Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        internal Collider hitCollider;

        public Collider collider => hitCollider;
    }

    public static class Physics
    {
        // Hits the pointed-at object's enabled collider while that object is active.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            // The ray's origin and direction are never read, unlike Unity, which tests the ray
            // against collider shapes.
            GameObject target = EngineLoop.pointerTarget;
            if (!target || !target.activeInHierarchy || target.IsAsset)
            {
                return false;
            }
            // Only a Collider on the target itself counts; colliders on its children are not
            // searched.
            foreach (Component c in target.components)
            {
                if (c is Collider collider && collider.enabled && !c.destroyed)
                {
                    hitInfo.hitCollider = collider;
                    return true;
                }
            }
            return false;
        }
    }
}
