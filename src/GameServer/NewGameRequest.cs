/*
 * Starts a game on the server for a track and weather pair or for a tournament, and reads back the
 * new game id and a duration.
 */
namespace GameServer
{
    public class NewGameRequest : Network.Command
    {
        public int GameId;
        public float Duration;

        public NewGameRequest(State state, int track, int weather)
            : base(state, "newgame")
        {
            AddParameter("track", track);
            AddParameter("weather", weather);
        }
        public NewGameRequest(State state, int tournamentID, bool isPrivate)
            : base(state, "newgame")
        {
            // Private tournaments use a different parameter name for the same id.
            if (isPrivate)
                AddParameter("privatetournamentid", tournamentID);
            else
                AddParameter("tournamentid", tournamentID);
        }
        public override bool ReadResponse()
        {
            if (!HasError())
            {
                TryGetField("0", out GameId);
                int milliseconds;
                TryGetField("1", out milliseconds);
                // Field "1" holds milliseconds: 2500 becomes 2.5 seconds.
                this.Duration = milliseconds / 1000f;
                return true;
            }
            return false;
        }
    }
}
