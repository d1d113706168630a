/*
 * Base settings type carrying a PackageId read from an XML attribute.
 */
using System.Xml.Serialization;
using UnityEngine;

public class XmlGameSettingsBase
{
    [XmlAttribute]
    public string PackageId;
}
