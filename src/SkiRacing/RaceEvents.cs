/*
 * Plain event objects for checkpoints, crashes, and missed or passed flags. Each derives from
 * TrackCurveDefaults and only holds the values given to its constructor.
 */
namespace SkiRacing
{
    public class CheckpointEvent : TrackCurveDefaults
    {
        public int Checkpoint;
        public bool IsAnnouncement;
        public int Time;

        public CheckpointEvent(int checkpoint, int time, bool announcement)
        {
            Checkpoint = checkpoint;
            Time = time;
            IsAnnouncement = announcement;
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
        public int Flag;
        public bool Behind;

        public FlagMissedEvent(int flag, bool behind)
        {
            Flag = flag;
            Behind = behind;
        }
    }

    public class FlagPassedEvent : TrackCurveDefaults
    {
        public bool InAir;
        public float Distance;

        public FlagPassedEvent(bool inAir, float distance)
        {
            InAir = inAir;
            Distance = distance;
        }
    }
}
