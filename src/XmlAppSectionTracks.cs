/*
 * Holds the full set of track definitions that editions select from by name.
 */
using System.Xml.Serialization;

[XmlType("AppSectionTracks")]
public class XmlAppSectionTracks : XmlSection
{
  [XmlArray]
  public XmlAppTrack[] Tracks;
}
