/*
 * Holds the project's startup edition id and a flag for overriding the edition, both as XML
 * attributes.
 */
using System.Xml;
using System.Xml.Serialization;


[XmlType("ProjectSectionGame")]
public class XmlProjectSectionGame : XmlSection
{
  [XmlAttribute]
  public string BsStartupEdition;
  [XmlAttribute]
  public bool BsToggleOverrideEdition;
}
