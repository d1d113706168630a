using System.Collections.Generic;
using System.Xml.Serialization;
using Magic.Game.Common.User;

/// <summary>
/// The user's settings of this game.
/// </summary>
[XmlType("GameUserConfig")]
public class XmlGameUserConfig : XmlUserConfig
{
  [XmlAttribute]
  public bool AcceptedLicense;
  [XmlAttribute]
  public string Edition;
  [XmlAttribute]
  public bool ShowGhost;
  [XmlAttribute]
  public string GhostMode;
  [XmlAttribute]
  public string GhostParam;
  [XmlAttribute]
  public bool Vibration;
  [XmlAttribute]
  public bool ShowControlHint;
  [XmlAttribute]
  public string LastActivatedTrack;

  public List<GhostDataPair> TrainingGhosts = new List<GhostDataPair>();

  /// <summary>The best training run of a track and weather.</summary>
  public class GhostDataPair
  {
    [XmlAttribute]
    public string Track;
    [XmlAttribute]
    public Weather Weather;
    public string Data;
  }
}
