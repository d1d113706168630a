/*
 * Maps XML bundle entries with an Id and an optional platform list; the asset-bundle subtype adds
 * directories listed under Files.
 */
using System;
using System.Xml.Serialization;
using System.IO;


public abstract class XmlAppBundle
{
    [XmlAttribute]
    public string Id;

    [XmlArray]
    [XmlArrayItem("Platform")]
    public MagicBuildTarget[] Platforms;


    public bool IsPlatformSupported(MagicBuildTarget buildTarget)
    {
        // Null here means no Platforms element was given, so every platform matches.
        if (Platforms == null)
        {
            return true;
        }

        return Array.IndexOf(Platforms, buildTarget) >= 0; 
    }
}

[XmlType("AssetBundle")]
public class XmlAppAssetBundle : XmlAppBundle
{
    [XmlArray("Files")]
    [XmlArrayItem("Directory")]
    public string[] Directories;
}
