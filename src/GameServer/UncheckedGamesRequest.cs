/*
 * Fetches games waiting to be checked, filtered by tournament or by track and weather, plus
 * ranking, level and quantity limits, and turns each positional reply field into an UncheckedGame.
 * Each field is a comma-separated record whose layout depends on its length: records of seven or
 * more parts carry ranking bounds, five or six parts do not, and shorter records are skipped.
 */
using System;
using System.Collections.Generic;

namespace GameServer
{
    public class UncheckedGamesRequest : Network.Command
    {
        public List<UncheckedGame> Games = new List<UncheckedGame>();

        public UncheckedGamesRequest(State state, int tournamentID, int maxrankpos, int minrankpos, int maxlevel, int maxquantity)
            : base(state, "getuncheckedgames")
        {
            AddParameter("tournamentid", tournamentID);
            AddParameter("minrankingpos", minrankpos);
            AddParameter("maxrankingpos", maxrankpos);
            AddParameter("maxlevel", maxlevel);
            AddParameter("maxquantity", maxquantity);
        }
        public UncheckedGamesRequest(State state, int track, int weather, int maxrankpos, int minrankpos, int maxlevel, int maxquantity)
            : base(state, "getuncheckedgames")
        {
            AddParameter("track", track);
            AddParameter("weather", weather);
            AddParameter("minrankingpos", minrankpos);
            AddParameter("maxrankingpos", maxrankpos);
            AddParameter("maxlevel", maxlevel);
            AddParameter("maxquantity", maxquantity);
        }
        public override bool ReadResponse()
        {
            // Cleared first, so a repeated read replaces the games rather than appending.
            Games.Clear();
            if (!HasError())
            {
                for (var i = 0; i < GetFieldCount(); i++)
                {
                    var field = "";
                    GetPositional(i, out field);
                    var parts = field.Split(new[] { ',' });
                    if (parts.Length >= 5)
                    {
                        UncheckedGame game = null;
                        if (parts.Length >= 7)
                        {
                            // For example, "nick,42,1,10,3,ok,5" gives GameId 42, MaxRanking 1,
                            // MinRanking 10, Level 3, Comment "ok" and Quantity 5; int.Parse
                            // throws FormatException on a non-numeric part.
                            game = new UncheckedGame(parts[0], int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]), int.Parse(parts[4]), parts[5], int.Parse(parts[6]));
                        }
                        else
                        {
                            // Short form without rankings: "nick,42,3,ok,5" gives Level 3, Comment
                            // "ok", Quantity 5 and -1 for both ranking bounds.
                            game = new UncheckedGame(parts[0], int.Parse(parts[1]), -1, -1, int.Parse(parts[2]), parts[3], int.Parse(parts[4]));
                        }
                        Games.Add(game);
                    }
                }
            }

            // Succeeds on any error-free reply, even one that yielded no games.
            return !HasError();
        }
        public class UncheckedGame{
            public string Name;
            public int GameId;
            public int MaxRanking;
            public int MinRanking;
            public int Level;
            public string Comment;
            public int Quantity;
            public bool IsChecked;

            public UncheckedGame(string nickname, int gameId, int maxRanking, int minRanking, int level, string comment, int quantity)
            {
                this.Name = nickname;
                this.GameId = gameId;
                this.MaxRanking = maxRanking;
                this.MinRanking = minRanking;
                this.Level = level;
                this.Comment = comment;
                this.Quantity = quantity;

                // Every parsed game starts unchecked.
                this.IsChecked = false;
            }
        }
    }
}
