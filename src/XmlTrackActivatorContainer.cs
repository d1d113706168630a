/*
 * Defines the entries of the active-track list, each tying a track and weather to a time window
 * given in milliseconds since the Unix epoch.
 */
using System;
using System.Xml.Serialization;

using b;

public class XmlTrackActivatorEntry
{
  public bool Enabled;
  public long EndTime;
  public int Id;
  public bool IsQualifier;
  public int QualificationThreshold;
  public long StartTime;
  public int TrackId;
  public int WeatherId;

  [XmlIgnore]
  public static bool EnableDeveloperTracks = true;

  public bool IsEnabled
  {
    get
    {
      // In dev builds with EnableDeveloperTracks (true by default) every entry counts as enabled,
      // whatever Enabled holds.
      if (AppLog.UseDev && EnableDeveloperTracks)
      {
        return true;
      }

      return Enabled;
    }
  }

  [XmlIgnore]
  public DateTime LocalEndDate
  {
    get
    {
      // The epoch has Unspecified kind, which ToLocalTime treats as UTC: EndTime 60000 becomes one
      // minute past the epoch, shifted to local time.
      return _Epoch.AddMilliseconds(EndTime).ToLocalTime();
    }
  }

  [XmlIgnore]
  public DateTime LocalStartDate
  {
    get
    {
      return _Epoch.AddMilliseconds(StartTime).ToLocalTime();
    }
  }

  private readonly DateTime _Epoch = new DateTime(1970, 01, 01, 00, 00, 00, 000);
}

public class XmlTrackActivator
{
  [XmlArray]
  public XmlTrackActivatorEntry[] Tracks;
}
