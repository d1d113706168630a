/*
 * Base shape type. Its default centre is the origin for any scale, and shapeInfo is the fallback
 * contact info that a ray hit reports when the hit body has none.
 */
using UnityEngine;
//物理学相关
using Jitter;

namespace Protocols
{
    /// <summary>
    /// 碰撞体接口
    /// </summary>
    public class PhysicsShape
    {
        public ContactInfo shapeInfo = null;
        public virtual GameServer.PositionSample GetScaledCenter(float scale)
        {
            return GameServer.PositionSample.Zero;
        }
    }
}
