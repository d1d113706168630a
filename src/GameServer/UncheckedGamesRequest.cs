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
            Games.Clear();
            if (!HasError())
            {
                for (var i = 0; i < GetFieldCount(); i++)
                {
                    var p = "";
                    GetPositional(i, out p);
                    var pa = p.Split(new[] { ',' });
                    if (pa.Length >= 5)
                    {
                        UncheckedGame uc = null;
                        if (pa.Length >= 7)
                        {
                            uc = new UncheckedGame(pa[0], int.Parse(pa[1]), int.Parse(pa[2]), int.Parse(pa[3]), int.Parse(pa[4]), pa[5], int.Parse(pa[6]));
                        }
                        else
                        {
                            uc = new UncheckedGame(pa[0], int.Parse(pa[1]), -1, -1, int.Parse(pa[2]), pa[3], int.Parse(pa[4]));
                        }
                        Games.Add(uc);
                    }
                }
            }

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

            public UncheckedGame(string nickname, int playerID, int maxrankpos, int minrankpos, int maxlevel, string lastpecks, int credit)
            {
                this.Name = nickname;
                this.GameId = playerID;
                this.MaxRanking = maxrankpos;
                this.MinRanking = minrankpos;
                this.Level = maxlevel;
                this.Comment = lastpecks;
                this.Quantity = credit;

                this.IsChecked = false;
            }
        }
    }
}
