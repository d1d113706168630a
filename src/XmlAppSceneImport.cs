using System;
using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// Set a config being imported to be compatible with the bundle manager.
/// </summary>
public class XmlAppSceneImport
{
    [XmlText]
    public string ResourcePath;

    [XmlAttribute("Id")]
    public string SceneId;


    /// <summary>
    /// Get the ID under which the resource-file would be loaded.
    /// </summary>
    public string GetResourceId()
    {
        String resourcePath = GetResourcePath();
        int lastPathSeparatorIndex = resourcePath.LastIndexOf('/');
        if (lastPathSeparatorIndex < 0)
        {
            return resourcePath;
        }

        return resourcePath.Substring(lastPathSeparatorIndex + 1);

    }

    /// <summary>
    /// Returns the relative path to resources folder that the resource-file can be found in.
    /// </summary>
    public string GetResourcePath()
    {
        return ResourcePath ?? SceneId;
    }

    /// <summary>
    /// Returns the scene ID to be registered in the main scene with.
    /// </summary>
    public string GetSceneId()
    {
        return SceneId ?? ResourcePath;
    }
}
