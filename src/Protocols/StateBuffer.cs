/*
 * Holds a body's pose for the current step and, when interpolating, the pose from the step before,
 * so rendering can blend between the last two physics steps. SetState is called with each new
 * simulated pose and alternates which slot is current. SetPosition and SetRotation are for edits
 * from outside. They overwrite both slots and set dirty flags that PhysicsObject.ApplyState reads
 * and clears.
 */
using UnityEngine;
using Persistence;

namespace Protocols
{
    public class StateBuffer
    {
        //位置
        private bool interpolate = true;
        private GameServer.PositionSample[] positions = null;
        /// <summary>
        /// Index of the newest slot. Without interpolation it is set to 0, so the one-slot array is
        /// never read at index 1.
        /// </summary>
        private uint current = 1;
        private uint previous = 0;

        //方向
        private GameServer.Float4[] rotations = null;
        private bool rotationDirty = false;
        private bool positionDirty = false;

        public bool IsPositionDirty() { return positionDirty; }
        private void SetPositionDirty(bool value) { positionDirty = value; }
        public bool IsRotationDirty() { return rotationDirty; }
        private void SetRotationDirty(bool value) { rotationDirty = value; }

        public StateBuffer(bool useInterpolation)
        {
            interpolate = useInterpolation;

            int size = 1;
            if (interpolate)
                size = 2;

            positions = new GameServer.PositionSample[size];
            rotations = new GameServer.Float4[size];

            for (int i = 0; i < size; i++)
            {
                positions[i] = GameServer.PositionSample.Zero;
                rotations[i] = new GameServer.Float4();
            }

            if (!interpolate)
                current = 0;
        }

        public void ClearDirty()
        {
            SetPositionDirty(false);
            SetRotationDirty(false);
        }
        public GameServer.PositionSample GetCurrentPosition()
        {
            return positions[current];
        }
        public GameServer.PositionSample GetInterpolatedPosition(float t)
        {
            if (!interpolate)
                return positions[current];
            t = Mathf.Max(t, 0);
            t = Mathf.Min(t, 1);
            // Linear blend with t clamped to 0..1; for example, t = 0.25 between x = 0 and x = 8
            // gives x = 2.
            return positions[previous] * (1f - t) + positions[current] * t;
        }
        public GameServer.Float4 GetCurrentRotation()
        {
            return rotations[current];
        }

        public GameServer.Float4 GetInterpolatedRotation(float t)
        {
            if (!interpolate)
                return rotations[current];
            t = Mathf.Max(t, 0);
            t = Mathf.Min(t, 1);

            // Rotations use spherical interpolation between the two slots.
            return GameServer.Float4.Slerp(rotations[previous], rotations[current], t);
        }
        public void GetState(out GameServer.PositionSample position, out GameServer.Float4 rotation)
        {
            position = GetCurrentPosition();
            rotation = GetCurrentRotation();
        }
        public void GetInterpolatedState(out GameServer.PositionSample position, out GameServer.Float4 rotation, float t)
        {
            position = GetInterpolatedPosition(t);
            rotation = GetInterpolatedRotation(t);
        }
        public void SetState(GameServer.PositionSample position, GameServer.Float4 rotation)
        {
            // Swaps the slots before writing, so the old current becomes previous. Starting from
            // current 1 and previous 0, the first call writes slot 0, the next writes slot 1, and
            // so on.
            if (interpolate)
            {
                if (previous == 0)
                {
                    current = 0;
                    previous = 1;
                }
                else
                {
                    current = 1;
                    previous = 0;
                }
            }
            positions[current] = position;
            rotations[current] = rotation;
        }

        public void SetPosition(GameServer.PositionSample position)
        {
            // Both slots are written so that interpolation does not blend from the old pose to the
            // newly set one.
            positions[current] = position;
            if (interpolate)
                positions[previous] = position;
            SetPositionDirty(true);
        }
        public void SetRotation(GameServer.Float4 rotation)
        {
            rotations[current] = rotation;
            if (interpolate)
                rotations[previous] = rotation;
            SetRotationDirty(true);
        }
        public void SetPositionAndRotation(GameServer.PositionSample position, GameServer.Float4 rotation)
        {
            SetPosition(position);
            SetRotation(rotation);
        }

    }
}
