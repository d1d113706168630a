namespace b
{
  /// <summary>
  /// Signal to every state that loading was cancelled.
  /// </summary>
  public class LoadingCancelledEvent
  {
  }
}
