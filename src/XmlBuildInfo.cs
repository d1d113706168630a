using System;
using System.Xml.Serialization;

public class XmlBuildInfo
{
  /// <summary>Identifies the build.</summary>
  public Guid BuildId;

  /// <summary>
  /// For NON backup AssetBundles all object must have the same mainBundleVersion number.
  /// Because those NON backup AssetBundles may be patched object after object and the client must know
  /// that the object for his mainBundleVersion are no longer available.
  /// </summary>
  public int MainBundleVersion = 0;

  /// <summary>
  /// Only for AssetBundle dependent builds
  /// </summary>
  [XmlIgnore]
  public string SubBuildTarget;
}
