/*
 * XML-serialized bundle lists: a scene bundle holds scene imports and finds one by scene id, and
 * the precached set lists bundle names and scenes.
 */
using System.Linq;
using System.Xml.Serialization;

[XmlType("SceneBundle")]
public class XmlAppSceneBundle : XmlAppBundle
{
  [XmlArray, XmlArrayItem("Scene")]
  public XmlAppSceneImport[] Scenes;

  public XmlAppSceneImport GetSceneImport(string sceneId)
  {
    // Gives the first import whose scene id matches, or null; Scenes must be set.
    return Scenes.FirstOrDefault(f => f.GetSceneId() == sceneId);
  }
}

/// <summary>
/// The bundles and scenes a build ships with.
/// </summary>
[XmlType("PrecachedBundles")]
public class XmlPrecachedBundles
{
  [XmlArray, XmlArrayItem("Bundle")]
  public string[] AssetBundles = new string[0];

  [XmlArray, XmlArrayItem("Scene")]
  public XmlAppSceneImport[] Scenes;
}
