/*
 * Represents one gate as a segment between two flag positions in the horizontal X/Z plane, stored
 * with protobuf so precomputed gates can be shipped in an asset. Intersect tests the skier's
 * previous and current positions against the infinite line through the gate. Only when those two
 * positions lie on different sides does it work out where along the segment the crossing happened
 * and classify it.
 */
using ProtoBuf;
using GameServer;
using Persistence;

namespace SkiRacing
{
    [ProtoContract]
    public class FlagGate
    {
        /// <summary>
        /// Compared against the raw numerator of the crossing fraction, not a normalised distance.
        /// Its effect therefore scales with the length of the step and of the gate.
        /// </summary>
        protected const float Tolerance = 0.3f;

        [ProtoMember(1)]
        public int Index;

        [ProtoMember(2)]
        public float SplinePosition;

        /// <summary>
        /// FlagLoader orders StartPoint and EndPoint by the side of the track each flag lies on, so
        /// Behind and Ahead mean the same side for every gate.
        /// </summary>
        [ProtoMember(3)]
        protected PositionSample StartPoint;

        [ProtoMember(4)]
        protected PositionSample EndPoint;

        public FlagGate() { }

        public FlagGate(int index, PositionSample leftPos, PositionSample rightPos)
        {
            Index = index;

            StartPoint = leftPos;
            EndPoint = rightPos;
        }

        public bool Intersect(PhysicsSkier skier, out GateCrossing result)
        {
            PositionSample dir = EndPoint - StartPoint;
            Line2d normal = new Line2d(dir.Z, -dir.X);
            
			PositionSample newPos = skier.GetPosition();
            PositionSample oldPos = skier.GetPreviousPosition();
            
            PositionSample movement = newPos - oldPos;
            
            DistancePlane plane = new DistancePlane(normal, Line2d.Dot(normal, new Line2d(StartPoint.X, StartPoint.Z)));
            
            // Different signs of the plane distance mean the step from the old to the new position
            // crossed the gate's line; equal signs give NoHit.
            if( MathUtil.Sign( plane.Distance( new Line2d(oldPos.X, oldPos.Z) ) ) != MathUtil.Sign( plane.Distance( new Line2d(newPos.X, newPos.Z) ) ) )
            {
                // 2D cross products give the crossing parameter along the gate, 0 at StartPoint
                // and 1 at EndPoint. Example: gate (0,0)-(10,0), old (3,-1), new (3,1) gives
                // movement (0,2), denominator -20, numerator -6 and fraction 0.3, so Within.
                float denominator = movement.X * dir.Z - dir.X * movement.Z;
                float numerator = -((oldPos.X - StartPoint.X) * movement.Z - (oldPos.Z - StartPoint.Z) * movement.X);

                float fraction = numerator / denominator;
                float numeratorAbs = MathUtil.Abs(numerator);
                float denominatorAbs = MathUtil.Abs(denominator);
                
                // Edge takes priority over the range checks when the numerator is near 0 (crossing
                // near StartPoint) or near the denominator (fraction near 1).
                if( numeratorAbs < Tolerance || (numeratorAbs > denominatorAbs - Tolerance && numeratorAbs < denominatorAbs + Tolerance))
                {
                    result = GateCrossing.Edge;
                    return true;
                }

                if (fraction < 0)
                {
                    result = GateCrossing.Behind;

                }
                else if (fraction <= 1)
                {
                    result = GateCrossing.Within;
                }
                else
                {
                    result = GateCrossing.Ahead;
                }
                
                return true;
            }
            else
            {
                result = GateCrossing.NoHit;
                return false;
            }
        }

        public enum GateCrossing
        {
            NoHit = 0,
            Behind = 1,
            Edge = 2,
            Within = 3,
            Parallel = 4,
            Ahead = 5
        }
    }
}
