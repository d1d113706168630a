/// <summary>
/// Kinds of server the application talks to.
/// </summary>
public enum ServerType
{
  GAME
}
