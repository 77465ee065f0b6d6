// Stand-in for the Unity engine's 2D physics: bodies that move by their velocity and colliders that
// are circles of half their object's scale. Not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyConstraints2D { None, FreezePosition }

    public enum ForceMode2D { Force, Impulse }

    /// <summary>
    /// Each frame the body moves by its velocity and turns by its angular velocity (degrees a second).
    /// </summary>
    public class Rigidbody2D : Component
    {
        public float mass = 1f;
        public Vector2 velocity;
        public float angularVelocity;
        public RigidbodyConstraints2D constraints;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            velocity += force * ((mode == ForceMode2D.Force ? Time.deltaTime : 1f) / mass);
        }

        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force)
        {
            AddForce(transform.rotation * relativeForce, mode);
        }

        public void AddTorque(float torque)
        {
            angularVelocity += torque * Time.deltaTime / mass;
        }
    }

    public class Collider2D : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class EdgeCollider2D : Collider2D
    {
    }

    public class Collision2D
    {
        public GameObject gameObject { get; internal set; }
    }

    public static class Physics2D
    {
        internal static HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            ignored.Add((collider1, collider2));
            ignored.Add((collider2, collider1));
        }
    }
}
