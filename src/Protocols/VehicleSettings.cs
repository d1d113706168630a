/*
 * Plain tuning values for a vehicle's wheels, suspension, mass distribution and steering, with
 * defaults set where they are declared.
 */
using Persistence;
using Jitter;
namespace Protocols
{
    /// <summary>
    /// 车轮限制
    /// </summary>
    public class VehicleSettings
    {
        public float wheelRadius = 6.0f;
        public float suspensionRest = 0.3f;
        public float suspensionStiffness = 0.1f;//强度
        public float suspensionDamping = -0.2f;

        public GameServer.PositionSample centerOfMass = GameServer.PositionSample.Zero;
        public GameServer.PositionSample inertia = GameServer.PositionSample.Zero;

        public float maxSteer = 1.8f;

        public VehicleSettings() { }
    }
}
