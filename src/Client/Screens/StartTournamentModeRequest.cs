/*
 * Asks the server to start tournament mode and, when no error is reported, copies the numbered
 * response fields "0" to "10" into a new TournamentInfo stored in Result. The raw state code
 * becomes the IsNotStarted flag, and the two timestamp strings become DateTime values. Description
 * is never filled here.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Client.Screens
{
    public class StartTournamentModeRequest : Network.Command
    {
        public TournamentInfo Result;

        public StartTournamentModeRequest(State state)
            : base(state, "starttournamentmode")
        {
        }
        public override bool ReadResponse()
        {
            if (!HasError())
            {
                int tournamentState;
                var tournamentsStartTime = "";
                var tournamentsEndTime = "";
                var info = new TournamentInfo();

                TryGetField("0", out info.Title);
                TryGetField("1", out info.Track);
                TryGetField("2", out info.Host);
                // Kept as a raw int and only compared with NOTSTARTED below.
                TryGetField("3", out tournamentState);
                TryGetField("4", out info.Rank);
                TryGetField("5", out info.Name);
                TryGetField("6", out info.Players);
                TryGetField("7", out info.Level);
                TryGetField("8", out info.Quantity);
                TryGetField("9", out tournamentsStartTime);
                TryGetField("10", out tournamentsEndTime);

                info.IsNotStarted = tournamentState == (int)TournamentState.NOTSTARTED;
                // Uses an exact 14-digit year-to-second format in the invariant culture; a missing
                // or malformed string makes TryParseExact leave DateTime.MinValue.
                DateTime.TryParseExact(tournamentsStartTime, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out info.StartDate);
                DateTime.TryParseExact(tournamentsEndTime, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out info.EndDate);
                // Result stays unchanged when the server reports an error.
                Result = info;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Numeric codes of field "3"; only NOTSTARTED is used in this class.
        /// </summary>
        public enum TournamentState
        {
            ISRUNNING = 0,
            NOTSTARTED = 1,
            ISOVER = 2
        }

        public class TournamentInfo
        {
            public int Quantity;
            public bool IsNotStarted;
            public string Name;
            public string Host;
            public int Track;
            public string Title;
            public DateTime StartDate;
            public int Rank;
            public int Players;
            public int Level;
            public DateTime EndDate;
            public string Description;

            public TournamentInfo() { }
        }
    }
}
