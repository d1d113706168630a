using System;
using UnityEngine;
using System.Xml.Serialization;
using System.IO;

[XmlType("FileMapping")]
public class XmlAppFileMapping
{
    public enum EStage
    {
        BEFORE_BUILD_PLAYER,
        AFTER_BUILD_PLAYER
    };

    public enum FileMappingType
    {
        // File system operations that include cleaning up in case files already exist.
        COPY_AND_CLEAN,

        // Non-clean operations not using intermediate directories.
        OVERWRITE_EXISTING,
        PATCH
    };

    [XmlArray]
    [XmlArrayItem("Platform")]
    public MagicBuildTarget[] Platforms;

    [XmlAttribute]
    public string Reference;

    [XmlAttribute]
    public string Source;

    [XmlAttribute]
    public EStage Stage;

    [XmlAttribute]
    public string Target;

    [XmlAttribute]
    public FileMappingType Type;
}
