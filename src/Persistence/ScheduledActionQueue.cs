/*
 * Keeps callbacks sorted by a comparable key, merging callbacks that share a key into one
 * delegate. Update runs every entry whose key is at or before the given value, in ascending order.
 */
using System.Collections.Generic;


namespace Persistence
{
	internal class ScheduledActionQueue<T0> where T0 : System.IComparable
	{
		private SortedList<T0, System.Action> mActions;

		public ScheduledActionQueue()
		{
		  mActions = new SortedList<T0, System.Action>();
		}

		public void Add(T0 key, System.Action callback)
		{
		  System.Action action;
		  if (mActions.TryGetValue(key, out action))
		  {
		    action += callback;
		    // The old entry goes first because SortedList.Add throws on a duplicate key.
		    mActions.Remove(key);
		  }
		  else
		  {
		    action = callback;
		  }
		  mActions.Add(key, action);
		}

		public void Clear()
		{
		  mActions.Clear();
		}

		public bool IsEmpty()
		{
		  return (mActions.Count <= 0);
		}

		public void Update(T0 now)
		{
		  while (mActions.Count > 0)
		  {
		    if (mActions.Keys[0].CompareTo(now) > 0)
		    {
		      break;
		    }
		    System.Action action = mActions.Values[0];
		    // Removing the entry before invoking it lets a callback add new entries without
		    // rerunning itself; any newly added due keys still run in this loop.
		    mActions.RemoveAt(0);
		    action();
		  }
		}
	}
}
