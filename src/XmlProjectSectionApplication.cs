using System.Xml.Serialization;

[XmlType("ProjectSectionApplication")]
public class XmlProjectSectionApplication : XmlSection
{
  /// <summary>Check the version and the bundles with the update server.</summary>
  [XmlAttribute]
  public bool GsEnableUpdateManager;
  /// <summary>Delay a developer's build adds to each download (ms).</summary>
  [XmlAttribute]
  public int GsSimulateLoadDelay;
}
