using Magic.Game.Common.User;

namespace Client.Screens
{
    /// <summary>
    /// The race that the race screens and the track's physics run in.
    /// </summary>
    public interface IRaceContext
    {
        RaceType GetRaceType();

        Weather GetWeather();

        /// <summary>The track's name, also its text key.</summary>
        string GetTrackName();

        int GetTournamentId();

        bool HasRetries();

        float EndOfLifeTimestamp();
    }
}
