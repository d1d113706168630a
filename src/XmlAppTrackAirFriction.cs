/*
 * Maps one air-friction value, read from element text, at the position given by its attribute.
 */
using System.Xml;
using System.Xml.Serialization;

[XmlType("Airfriction")]
public class XmlAppTrackAirfriction
{
  [XmlText]
  public float Friction;
  [XmlAttribute]
  public int Position;
}
