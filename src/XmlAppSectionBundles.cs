/*
 * XML section of asset and scene bundles; a lookup gives the first bundle with the id that
 * supports the build target, or null.
 */
using System.Linq;
using System.Xml.Serialization;

[XmlType("AppSectionBundles")]
public class XmlAppSectionBundles : XmlSection
{
  [XmlArray, XmlArrayItem(typeof(XmlAppAssetBundle)), XmlArrayItem(typeof(XmlAppSceneBundle))]
  public XmlAppBundle[] Bundles;

  public XmlAppBundle GetBundle(MagicBuildTarget buildTarget, string bundleId)
  {
    return Bundles.FirstOrDefault(f => f.Id == bundleId && f.IsPlatformSupported(buildTarget));
  }
}
