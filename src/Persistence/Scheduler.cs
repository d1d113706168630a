/*
 * Keeps actions in two queues: one keyed by Unity frame number and one keyed by b.AppLog.GetTime()
 * time. Each relative delay becomes an absolute key when it is scheduled. Update passes the
 * current time and frame to the queues, so nothing fires without it.
 */
using UnityEngine;


namespace Persistence
{
	public class Scheduler
	{
		public delegate void IndexedAction(int index);

		private ScheduledActionQueue<int> mFrameQueue;
		private ScheduledActionQueue<double> mTimeQueue;

		public Scheduler()
		{
		  mFrameQueue = new ScheduledActionQueue<int>();
		  mTimeQueue = new ScheduledActionQueue<double>();
		}

		public void Schedule(System.Action action, int frameDelay)
		{
		  // At frame 100, a frameDelay of 3 gives a key of 103.
		  mFrameQueue.Add(UnityEngine.Time.frameCount + frameDelay, action);
		}

		public void Schedule(System.Action action, double delay)
		{
		  mTimeQueue.Add(b.AppLog.GetTime() + delay, action);
		}

		public void ScheduleRepeated(Scheduler.IndexedAction callback, double delay, double interval, int count)
		{
		  int j;

		  for (j = 0; j < count; j = (j + 1))
		  {
		    // Each closure captures its own copy, so each call gets its own index.
		    int index = j;
		    // With delay 1, interval 0.5 and count 3, the keys are now+1, now+1.5 and now+2, with
		    // indices 0, 1 and 2. A count of zero or less adds nothing.
		    mTimeQueue.Add((b.AppLog.GetTime() + delay) + (interval * ((double) index)), () => callback(index));
		  }
		}

		public void Clear()
		{
		  mTimeQueue.Clear();
		  mFrameQueue.Clear();
		}

		public bool IsEmpty()
		{
		  return (mTimeQueue.IsEmpty() && mFrameQueue.IsEmpty());
		}

		public void Update()
		{
		  mTimeQueue.Update(b.AppLog.GetTime());
		  mFrameQueue.Update(UnityEngine.Time.frameCount);
		}
	}
}
