namespace SkiRacing
{
    public class CheckpointEvent : TrackCurveDefaults
    {
        public int Flag;
        public bool Success;
        public int Time;

        public CheckpointEvent(int flag, int time, bool success)
        {
            Flag = flag;
            Time = time;
            Success = success;
        }
    }

    public class CrashEvent : TrackCurveDefaults
    {
        public CrashEvent()
        {
        }
    }

    public class FlagMissedEvent : TrackCurveDefaults
    {
        public int Checkpoint;
        public bool Passed;

        public FlagMissedEvent(int checkpoint, bool passed)
        {
            Checkpoint = checkpoint;
            Passed = passed;
        }
    }

    public class FlagPassedEvent : TrackCurveDefaults
    {
        public bool Reverse;
        public float Distance;

        public FlagPassedEvent(bool reverse, float distance)
        {
            Reverse = reverse;
            Distance = distance;
        }
    }
}
