/*
 * Config section listing dependency strings, each serialized as a Dependency element inside
 * Dependencies.
 */
using UnityEngine;

[System.Xml.Serialization.XmlType("AppSectionDependencies")]
public class XmlAppSectionDependencies : XmlSection
{
    [System.Xml.Serialization.XmlArray]
    [System.Xml.Serialization.XmlArrayItem("Dependency")]
    public string[] Dependencies;
}
