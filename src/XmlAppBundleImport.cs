using System;
using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// Plugin Config being imported
/// </summary>
public class XmlAppBundleImport
{
    public enum DeployType
    {
        DEFAULT, // To pickup best in case of building for device or web player
        PRECACHED, // It gets downloaded on bootstrap, this triggers downloader
        ONDEMAND, // It gets downloaded from outside and managed by the DLC popup 
    };

    [XmlText]
    public string Id;

    [XmlAttribute("DeployType")]
    public DeployType Type;


    public XmlAppBundle GetBundle(MagicBuildTarget buildTarget)
    {
        XmlAppSectionBundles tBundles = ConfigApp.Get<XmlAppSectionBundles>();
        return tBundles.GetBundle(buildTarget, Id);
    }

    public DeployType GetDeployType(MagicBuildTarget buildTarget)
    {
        if (Type != DeployType.DEFAULT)
        {
            return Type;
        }

        // To pickup best in case of building for device or web player
        if (buildTarget == MagicBuildTarget.WebPlayer || buildTarget == MagicBuildTarget.WebPlayerStreamed)
        {
            return DeployType.ONDEMAND;
        }

        return DeployType.PRECACHED;
    }

}
