using System;

/// <summary>
/// Marks a control field that is not bound from the layout on the platforms listed.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class PlatformAttribute : Attribute
{
  public readonly MagicPlatform[] Platforms;

  public PlatformAttribute(params MagicPlatform[] platforms)
  {
    Platforms = platforms;
  }
}
