/*
 * Sends the player's friend ids with either a track and weather pair or a tournament id. It fills
 * two ranking lists from the reply: position 0 goes into Friends and position 1 into
 * FriendRankings, each parsed item by item with a list reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;

namespace Client.Screens
{
    public class UpdateFriendRankingRequest : Network.Command
    {
        public List<GetRankingCommand.RankingEntry> Friends = new List<GetRankingCommand.RankingEntry>();
        public List<GetRankingCommand.RankingEntry> FriendRankings = new List<GetRankingCommand.RankingEntry>();

        public UpdateFriendRankingRequest(int track, int weather, IEnumerable<string> friends)
            : base(null, "updatefriendranking")
        {
            AddParameter("trackid", track);
            AddParameter("weatherid", weather);
            // Builds a parenthesized list: "(" followed by "a," and "b," gives "(a,b,", the
            // trailing comma is trimmed and ")" appended to give "(a,b)"; no friends gives "()".
            AddParameter("fbfriends", friends.Aggregate<string, string>("(", (f, nf) => f + nf + ",").TrimEnd(new[] { ',' }) + ")");
        }
        public UpdateFriendRankingRequest(int tournamentid, IEnumerable<string> friends)
            : base(null, "updatefriendranking")
        {
            AddParameter("tournamentid", tournamentid);
            AddParameter("fbfriends", friends.Aggregate<string, string>("(", (f, nf) => f + nf + ",").TrimEnd(new[] { ',' }) + ")");
        }
        public override bool ReadResponse()
        {
            // More than two fields are required, although only the first two are read.
            if (HasError() || GetFieldCount() <= 2)
                return false;

            var playersStr = "";
            GetPositional(0, out playersStr);
            var groupsStr = "";
            GetPositional(1, out groupsStr);
            var parser = new b.ListReader(ref playersStr);
            while (parser.HasNext())
            {
                var item = default(GetRankingCommand.RankingEntry);
                // One bad entry fails the whole response and leaves the entries already added in
                // the lists; the lists are not cleared first, so reusing a request appends.
                if (!item.Parse(parser.Next())) return false;
                Friends.Add(item);
            }
            parser = new b.ListReader(ref groupsStr);
            while (parser.HasNext())
            {
                var item = default(GetRankingCommand.RankingEntry);
                if (!item.Parse(parser.Next())) return false;
                FriendRankings.Add(item);
            }
            return true;
        }
    }
}
