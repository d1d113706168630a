using ProtoBuf;
using GameServer;
using Persistence;

namespace SkiRacing
{
    [ProtoContract]
    public class FlagGate
    {
        protected const float Tolerance = 0.3f;

        [ProtoMember(1)]
        public int Index;

        [ProtoMember(2)]
        public float SplinePosition;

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

        public bool Intersect(PhysicsSkier pos, out GateCrossing result)
        {
            PositionSample dir = EndPoint - StartPoint;
            Line2d normal = new Line2d(dir.oH, -dir.oG);
            
			PositionSample newPos = pos.GetPosition();
            PositionSample oldPos = pos.GetPreviousPosition();
            
            PositionSample newOldDir = newPos - oldPos;
            
            DistancePlane line = new DistancePlane(normal, Line2d.B(normal, new Line2d(StartPoint.oG, StartPoint.oH)));
            
            if( MathUtil.Sign( line.Distance( new Line2d(oldPos.oG, oldPos.oH) ) ) != MathUtil.Sign( line.Distance( new Line2d(newPos.oG, newPos.oH) ) ) )
            {
                float denominator = newOldDir.oG * dir.oH - dir.oG * newOldDir.oH;
                float countor = -((oldPos.oG - StartPoint.oG) * newOldDir.oH - (oldPos.oH - StartPoint.oH) * newOldDir.oG);

                float result_1 = countor / denominator;
                float denomAbs = MathUtil.Abs(countor);
                float contorAbs = MathUtil.Abs(denominator);
                
                if( denomAbs < Tolerance || (denomAbs > contorAbs - Tolerance && denomAbs < contorAbs + Tolerance))
                {
                    result = GateCrossing.Edge;
                    return true;
                }

                if (result_1 < 0)
                {
                    result = GateCrossing.Behind;

                }
                else if (result_1 <= 1)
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
