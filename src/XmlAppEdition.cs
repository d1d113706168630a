/*
 * Describes one edition loaded from XML and resolves its comma-separated Tracks attribute into
 * track definitions from the app's tracks section. GetTracks builds the list once and caches it in
 * mTracks; GetTrack uses that cache and returns null when no track has the given name.
 */
using Magic.Game.Common.User;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System;

using App.AssetBundles;
using b;

[XmlType("Edition")]
public class XmlAppEdition
{
  public enum CountryCode
  {
    INTERNATIONAL
  }


  [XmlAttribute]
  public int Country;
  [XmlAttribute]
  public string Id;
  [XmlArray, XmlArrayItem("Language")]
  public string[] Languages;
  [XmlAttribute]
  public string Culture;
  [XmlAttribute]
  public string Tracks;
  public XmlTrackActivatorContainer TrackActivation;

  //------------//
  //--[public]--//
  //------------//

  private List<XmlAppTrack> mTracks = null;

  public XmlAppTrack GetTrack(string trackName)
  {
    // The name is matched exactly here, without the trimming GetTracks applies.
    if (mTracks == null)
      mTracks = GetTracks();

    return mTracks.Where(f => f.Name.Equals(trackName)).FirstOrDefault();
  }

  public List<XmlAppTrack> GetTracks()
  {
    if (mTracks != null)
    {
      return mTracks;
    }

    mTracks = new List<XmlAppTrack>();

    if (!string.IsNullOrEmpty(Tracks))
    {
      XmlAppSectionTracks Ts = ConfigApp.Get<XmlAppSectionTracks>();
      var trackGameId = State.GetState<GameInfoState>().GameId;

      foreach (var trackName in Tracks.Split(','))
      {
        // Candidates match the trimmed name and either have no GameId or the current game's id.
        var tracks = Ts.Tracks.Where(f => f.Name == trackName.Trim()).Where(f => string.IsNullOrEmpty(f.GameId) || f.GameId == trackGameId).ToList();

        int i = 0;
        // Skips entries without a GameId to prefer a game-specific one, but never moves past the
        // last candidate: with two generic entries i stops at 1 and the last is used; with no
        // candidates i is 0 and the name is skipped.
        for (; i < tracks.Count - 1 && string.IsNullOrEmpty(tracks[i].GameId); i++) { }

        if (i < tracks.Count)
        {
          mTracks.Add(tracks[i]);
        }
      }
    }
    else
    {
      // The empty list is still cached, so later calls return it without warning again.
      AppLog.Warning("No tracks configured in Editions.xml");
    }

    return mTracks;
  }
}
