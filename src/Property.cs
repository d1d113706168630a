/// <summary>
/// Profile properties kept on the game server.
/// </summary>
public enum Property
{
  APPEARANCE,
  CONTROLS
}
