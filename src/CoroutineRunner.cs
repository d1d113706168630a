using System;
using Persistence;

/// <summary>
/// Runs actions later, on the game's scheduler; the root state updates it every frame.
/// </summary>
public static class CoroutineRunner
{
  /// <summary>
  /// One scheduler serves the whole application. Actions run only when Update is called, so nothing
  /// fires before the root state starts updating.
  /// </summary>
  private static readonly Scheduler scheduler = new Scheduler();

  public static void Start(Action action, double delay)
  {
    scheduler.Schedule(action, delay);
  }

  /// <summary>Calls the action count times with its index, the first after delay seconds.</summary>
  public static void StartRepeat(Action<int> action, double delay, double interval, int count)
  {
    scheduler.ScheduleRepeated(index => action(index), delay, interval, count);
  }

  /// <summary>Drops every action not run yet.</summary>
  public static void Stop()
  {
    // This clears pending actions from every caller, not only those of one caller.
    scheduler.Clear();
  }

  public static void Update()
  {
    scheduler.Update();
  }
}
