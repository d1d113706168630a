using System;
using System.Xml.Serialization;

/// <summary>
/// Tells the XML editor that this class is extended by other XML classes
/// and generates the necessery XmlIncludes with a custom attribute.
/// </summary>
public class XmlDynamicTypeAttribute : Attribute
{
}
