/*
 * Builds a "setcheckedgame" command for either a tournament or a track and weather pair, carrying
 * the nickname, level, comment and credit amount; the response counts as successful whenever the
 * server reports no error.
 */
namespace Client.Screens
{
    public class SetCheckedGameRequest : Network.Command
    {
        public SetCheckedGameRequest(State state, int tournamentID, string player, int level, string comment, int credits)
            : base(state, "setcheckedgame")
        {
            AddParameter("tournamentid", tournamentID);
            AddParameter("nick", player);
            AddParameter("level", level);
            AddParameter("comment", comment);
            AddParameter("credit", credits);
        }
        /// <summary>
        /// Track and weather take the place of the tournament id; all other parameters match.
        /// </summary>
        public SetCheckedGameRequest(State state, int track, int weather, string player, int level, string comment, int credits)
            : base(state, "setcheckedgame")
        {
            AddParameter("track", track);
            AddParameter("weather", weather);
            AddParameter("nick", player);
            AddParameter("level", level);
            AddParameter("comment", comment);
            AddParameter("credit", credits);
        }
        public override bool ReadResponse()
        {
            return !HasError();
        }
    }
}
