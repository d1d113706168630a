/*
 * Result of a ray query. fraction is where the hit lies along start to end, 0 at start and 1 at
 * end; the struct also holds the hit point, the unit normal, the body and its contact info.
 */
using Jitter;

namespace Protocols
{
    public struct RayHit
    {
        public float fraction;
        public ContactInfo contactInfo;

        public GameServer.PositionSample normal;
        public PhysicsObject body;

        public GameServer.PositionSample position;

        public RayHit(float fraction, GameServer.PositionSample position, GameServer.PositionSample normal, PhysicsObject body, ContactInfo contactInfo)
        {
            this.fraction = fraction; this.position = position; this.normal = normal; this.body = body; this.contactInfo = contactInfo;
        }
    }

}
