using System.Xml.Schema;
using System.Xml.Serialization;

/// <summary>
/// Base class of the config sections; holds the schema location attribute
/// of the XML document.
/// </summary>
[XmlType("Section")]
public class XmlSection
{
    [XmlAttribute("noNamespaceSchemaLocation", Namespace = XmlSchema.InstanceNamespace)]
    public string IgnoreThisSchemaLocation;
}
