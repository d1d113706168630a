/*
 * Maps one track definition from XML, including its air-friction points and checkpoint list.
 */
using System.Xml;
using System.Xml.Serialization;

[XmlType("Track")]
public class XmlAppTrack
{
  [XmlArray]
  public XmlAppTrackAirfriction[] Airfrictions;
  [XmlArray, XmlArrayItem("Checkpoint")]
  public int[] Checkpoints;
  /// <summary>
  /// An empty GameId makes the track usable by any game; GetTracks prefers a matching game-specific
  /// entry of the same name.
  /// </summary>
  [XmlAttribute]
  public string GameId;
  [XmlAttribute]
  public int Id;
  [XmlAttribute]
  public string Name;
  [XmlAttribute]
  public float SplineStartPos;
}
