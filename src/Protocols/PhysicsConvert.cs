/*
 * Static helpers that copy vectors and rotations between Unity types and the GameServer types
 * component by component, plus a helper for box inertia.
 */
using UnityEngine;
//物理学相关
using Jitter;

namespace Protocols
{
    /// <summary>
    /// 工具类
    /// 添加一些小功能
    /// </summary>
    public class PhysicsConvert
    {
        /// <summary>
        /// 用大小和质量创建长方形的惯性张量
        /// </summary>
        public static GameServer.PositionSample ComputeInertia(GameServer.PositionSample size, float mass)
        {
            // Inertia of a solid box about its centre: each axis gets mass times the sum of the
            // other two sides squared, over 12. Size (2, 4, 6) with mass 12 gives (52, 40, 20).
            float xx = size.X * size.X;
            float yy = size.Y * size.Y;
            float zz = size.Z * size.Z;
            return new GameServer.PositionSample((yy + zz) * mass / 12, (xx + zz) * mass / 12, (xx + yy) * mass / 12);
        }
        /// <summary>
        /// Unity世界坐标转化倒游戏世界坐标
        /// </summary>
        public static GameServer.PositionSample ToPositionSample(Vector3 vector)
        {
            return new GameServer.PositionSample(vector.x, vector.y, vector.z);
        }
        /// <summary>
        /// 游戏世界坐标到的Unity世界
        /// </summary>
        public static Vector3 ToVector3(GameServer.PositionSample position)
        {
            return new Vector3(position.X, position.Y, position.Z);
        }
        public static GameServer.Float4 ToFloat4(Quaternion rotation)
        {
            // Components keep x, y, z, w order in both directions, so no axis or handedness change
            // is made.
            return new GameServer.Float4(rotation.x, rotation.y, rotation.z, rotation.w);
        }
        public static Quaternion ToQuaternion(GameServer.Float4 rotation)
        {
            return new Quaternion(rotation.X, rotation.Y, rotation.Z, rotation.W);
        }
        public static Quaternion ToQuaternion(GameServer.Transform3D transform)
        {
            // The rotation part of the matrix is taken through Float4.FromMatrix before it is
            // copied into a Unity quaternion.
            GameServer.Float4 rotation = GameServer.Float4.FromMatrix(transform);
            return new Quaternion(rotation.X, rotation.Y, rotation.Z, rotation.W);
        }
        public static GameServer.Transform3D ToTransform3D(Quaternion rotation)
        {
            GameServer.Float4 value = new GameServer.Float4(rotation.x, rotation.y, rotation.z, rotation.w);
            return GameServer.Transform3D.FromRotation(value);
        }


    }

}
