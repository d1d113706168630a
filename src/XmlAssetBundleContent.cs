using System.Xml.Serialization;

/// <summary>
/// The index of an asset bundle: the names of its assets.
/// </summary>
[XmlType("AssetBundleContent")]
public class XmlAssetBundleContent
{
  /// <summary>
  /// Serialized as a Names element holding one Name element per entry.
  /// </summary>
  [XmlArray, XmlArrayItem("Name")]
  public string[] Names;
}
