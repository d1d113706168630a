/*
 * XML section of app packages, each with its template, product id, scenes, bundles, game settings
 * and servers; the section finds a package by id.
 */
using System.Linq;
using System.Xml.Serialization;

[XmlType("AppSectionPackages")]
public class XmlAppSectionPackages : XmlSection
{
  [XmlArray]
  public XmlAppPackage[] Packages;

  public XmlAppPackage GetPackageTemplate(MagicBuildTarget buildTarget, string packageId)
  {
    // Gives the first package whose GameSettings.PackageId equals packageId, or null; a package
    // without GameSettings throws.
    return Packages.FirstOrDefault(f => f.GameSettings.PackageId == packageId);
  }
}

[XmlType("Package")]
public class XmlAppPackage
{
  [XmlAttribute]
  public string TemplateId;

  [XmlAttribute]
  public string ProductIdentifier;

  /// <summary>
  /// Initialized empty, so a package whose XML lacks this list keeps an empty array, not null.
  /// </summary>
  [XmlArray, XmlArrayItem("Scene")]
  public XmlAppSceneImport[] Scenes = new XmlAppSceneImport[0];

  [XmlArray, XmlArrayItem("Bundle")]
  public XmlAppBundleImport[] Bundles = new XmlAppBundleImport[0];

  public XmlGameSettingsBase GameSettings;

  [XmlArray, XmlArrayItem("Server")]
  public XmlAppServer[] Servers = new XmlAppServer[0];
}
