using Client.Screens;
using Magic.Game.Common.User;
using UnityEngine;

namespace SkiRacing
{
    /// <summary>
    /// The race: the track and weather it is run on, and the track's physics, loaded when the race opens.
    /// </summary>
    public class RaceGameState : State, IRaceContext
    {
        public string TrackName;
        public Weather Weather;
        public SkierQualityType Quality = SkierQualityType.HIGH;

        private PhysicManager m_track;

        public override void OnEnable2()
        {
            base.OnEnable2();
            m_track = new PhysicManager(GameObject.Find("Track"), TrackName);
        }

        public PhysicManager CurrentTrack()
        {
            return m_track;
        }

        /// <summary>The track's data could not be loaded: the race closes.</summary>
        public void OnTrackError()
        {
            Close();
        }

        public string GetTrackName()
        {
            return TrackName;
        }

        public Weather GetWeather()
        {
            return Weather;
        }
    }
}
