using Magic.Game.Common.User;

namespace SkiRacing
{
    /// <summary>
    /// The developer's test data: the track and weather of a race that was started without a track.
    /// </summary>
    public class DebugDataState : State
    {
        public string TestTrackName;
        public Weather TestWeather;
    }
}
