using Magic.Game.Common.User;

namespace Client.Screens
{
    /// <summary>
    /// The race that the race screens and the track's physics run in.
    /// </summary>
    public interface IRaceContext
    {
        string GetTrackName();

        Weather GetWeather();
    }
}
