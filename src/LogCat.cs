/// <summary>
/// Categories of the log.
/// </summary>
public enum LogCat
{
  GUI,
  HUD,
  NETWORK,
  NETWORK_RAW,
  PERFORMANCE,
  PHYSICS,
  STREAMING,
  TRACKACTIVATION
}
