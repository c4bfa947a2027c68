using System.Collections.Generic;
using UnityEngine;

namespace Chiji.Game.Player
{
    /// <summary>
    /// The host actor's input as the battle UI feeds it: the movement of the move joystick and the named
    /// buttons/axes the actor listens to, and the ramp that turns a held button into a smooth axis value. It is the
    /// input source of the host's ootii actors (a Titan walks by it).
    /// </summary>
    public class ActorEntityInputSource : com.ootii.Input.IInputSource
    {
        /// <summary>Units per second an axis moves towards a held direction.</summary>
        public const float c_sensitivity = 3f;
        /// <summary>Units per second an axis falls back to zero when released.</summary>
        public const float c_gravity = 3f;

        private readonly Dictionary<string, float> m_axes = new Dictionary<string, float>();
        private Vector2 m_movement;

        /// <summary>Registers a named axis (or button) with the value zero.</summary>
        public void RegAxis(string name)
        {
            if (!m_axes.ContainsKey(name))
            {
                m_axes.Add(name, 0f);
            }
        }

        public float MovementX { get { return m_movement.x; } }

        public float MovementY { get { return m_movement.y; } }

        /// <summary>Sets the movement input (x right, y forward).</summary>
        public void SetMovementXY(Vector2 movement)
        {
            m_movement = movement;
        }

        /// <summary>
        /// Moves an axis value for one frame: towards 1 while positive is held, towards -1 while negative is
        /// held (snapping through zero when the direction flips), back towards 0 when neither is held.
        /// </summary>
        public static void DoValue(bool positive, bool negative, float deltaTime, ref float value)
        {
            if (positive && !negative)
            {
                if (value < 0f)
                {
                    value = 0f;
                }
                value = Mathf.MoveTowards(value, 1f, c_sensitivity * deltaTime);
            }
            else if (negative && !positive)
            {
                if (value > 0f)
                {
                    value = 0f;
                }
                value = Mathf.MoveTowards(value, -1f, c_sensitivity * deltaTime);
            }
            else
            {
                value = Mathf.MoveTowards(value, 0f, c_gravity * deltaTime);
            }
        }
    }
}
