// Stand-in for Unity's Rigidbody (UnityEngine): holds mass, velocity and settings; forces change the velocity; there is no simulation that moves it.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public Vector3 velocity { get; set; }

        public void MovePosition(Vector3 position) => transform.position = position;
        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            float dt = Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.Force: velocity += force * dt / Math.Max(mass, 1e-6f); break;
                case ForceMode.Acceleration: velocity += force * dt; break;
                case ForceMode.Impulse: velocity += force / Math.Max(mass, 1e-6f); break;
                default: velocity += force; break;
            }
        }
    }
}
