/// <summary>
/// Platforms a build is made for.
/// </summary>
public enum MagicBuildTarget
{
  WebPlayer,
  WebPlayerStreamed,
  iPhone,
  Android,
  StandaloneLinux
}
