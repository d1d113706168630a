/*
 * Adds edition ids, a game id and a demo track name to the base game settings read from XML.
 */
using System.Xml;
using System.Xml.Serialization;

using Magic.Game.Common.User;

[XmlType("GameSettings")]
[XmlDynamicType]
public class XmlGameSettings : XmlGameSettingsBase
{
  [XmlArray, XmlArrayItem("Edition")]
  public string[] Editions;

  [XmlAttribute]
  public string GameId;

  [XmlAttribute]
  public string DemoTrack;
}
