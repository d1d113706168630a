/// <summary>
/// Kinds of platform the game runs on.
/// </summary>
public enum MagicPlatform
{
  DESKTOP,
  WEBPLAYER,
  MOBILE
}
