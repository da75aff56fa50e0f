// Stand-in for the Unity engine's Rigidbody and Joint, so the game's scripts run outside the engine; bodies keep their settings and velocities, but no physics scene moves them.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        const float kSleepEnergy = 0.005f;

        Vector3 m_Velocity, m_AngularVelocity;
        bool m_Sleeping;

        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public float sleepThreshold { get; set; } = kSleepEnergy;
        public Vector3 centerOfMass { get; set; }
        public Vector3 worldCenterOfMass => transform != null ? transform.TransformPoint(centerOfMass) : centerOfMass;

        public Vector3 velocity
        {
            get => m_Velocity;
            set { m_Velocity = Constrain(value, false); if (value.sqrMagnitude > 0f) m_Sleeping = false; }
        }

        public Vector3 angularVelocity
        {
            get => m_AngularVelocity;
            set { m_AngularVelocity = Constrain(value, true); if (value.sqrMagnitude > 0f) m_Sleeping = false; }
        }

        Vector3 Constrain(Vector3 v, bool rotational)
        {
            int c = (int)constraints >> (rotational ? 4 : 1);
            if ((c & 1) != 0) v.x = 0f;
            if ((c & 2) != 0) v.y = 0f;
            if ((c & 4) != 0) v.z = 0f;
            return v;
        }

        // The change of velocity a force gives over one physics step, by the force's mode.
        Vector3 DeltaV(Vector3 force, ForceMode mode)
        {
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Impulse: return force / m;
                case ForceMode.VelocityChange: return force;
                case ForceMode.Acceleration: return force * Time.fixedDeltaTime;
                default: return force / m * Time.fixedDeltaTime;
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            velocity = m_Velocity + DeltaV(force, mode);
            m_Sleeping = false;
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            angularVelocity = m_AngularVelocity + DeltaV(torque, mode);
            m_Sleeping = false;
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            AddForce(force, mode);
            Vector3 arm = position - worldCenterOfMass;
            AddTorque(Vector3.Cross(arm, force), mode);
        }




        // A body rests when put to sleep, when kinematic (nothing moves it), or when it has no motion
        // and nothing pulls on it. A dynamic body under gravity never comes to rest: the world has no
        // ground to land on.
        public bool IsSleeping()
        {
            if (m_Sleeping || isKinematic) return true;
            if (useGravity && gravity.sqrMagnitude > 0f) return false;
            float energy = 0.5f * (m_Velocity.sqrMagnitude + m_AngularVelocity.sqrMagnitude);
            return energy < sleepThreshold;
        }

        static Vector3 gravity => Physics.gravity;
    }

    public class Joint : Component
    {
    }
}
