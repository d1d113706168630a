/*
 * Edition settings serialized under the element name GameEdition, adding one boolean,
 * DressCustomization, to the inherited fields.
 */
using System.Xml.Serialization;

[XmlTypeAttribute("GameEdition")]
[XmlDynamicType]
public class XmlGameEdition : XmlAppEdition
{
	public bool DressCustomization;
}
