/*
 * Uploads the statistics of a played game and parses the server's verdict. The reply is
 * positional: a result code, a warning count n, n warning strings, then an optional note, score
 * list and result list, each read only while fields remain. A reply with fewer than two fields
 * counts as failure.
 */
using System;
using System.Collections.Generic;

using b;

namespace GameServer
{
    public class SendGameRequest : Network.Command
    {
        public string ResultCode;

        /// <summary>
        /// These lists fill during ReadResponse and are not cleared there, so reading twice
        /// appends.
        /// </summary>
        public List<string> Warnings = new List<string>();
        public string Note;

        public List<int> ScoreValues = new List<int>();
        public List<int> ResultValues = new List<int>();

        public SendGameRequest(State state, GameData game)
            : base(state, "sendgame")
        {
            AddParameter("credit", game.Credit);
            AddParameter("data", game.Data);
            AddParameter("time", game.Time + ((AppLog.kc) ? 3600000 : 0));
            AddParameter("fuel", game.Fuel);
            AddParameter("efficiency", game.Efficiency);
            AddParameter("fps_sum", game.FpsSum);
            AddParameter("fps_sum2", game.FpsSum2);
            AddParameter("fps_count", game.FpsCount);
            AddParameter("phys_sum", game.PhysSum);
            AddParameter("phys_sum2", game.PhysSum2);
            AddParameter("phys_count", game.PhysCount);
        }
        public override bool ReadResponse()
        {
            if (!HasError())
            {
                var count = GetFieldCount();
                // At least the result code and the warning count must be present.
                if (count > 1)
                {
                    TryGetField("0", out ResultCode);

                    int warningCount;

                    TryGetField("1", out warningCount);
                    // Warnings start right after the count; afterwards position points at the
                    // first optional field.
                    var position = 2;
                    for (int i = 0; i < warningCount; i++)
                    {
                        string warning;
                        GetPositional(position++, out warning);
                        // Empty warnings still use up their position but are not stored.
                        if (warning.Length > 0)
                        {
                            Warnings.Add(warning);
                        }
                    }
                    if (position < count)
                    {
                        string note;
                        GetPositional(position++, out note);
                        if (note.Length > 0)
                        {
                            Note = note;
                        }
                    }
                    if (position < count)
                    {
                        string data;
                        GetPositional(position++, out data);
                        // The list arrives with one wrapping character on each side, which
                        // Substring strips: for example, "(5,7)" becomes "5,7" and yields 5 and 7.
                        // A bare "()" still adds one entry parsed from an empty string, and a
                        // single character is ignored.
                        if (data.Length > 1)
                        {
                            data = data.Substring(1, data.Length - 2);
                            var scores = data.Split(new[] { ',' });
                            foreach (var score in scores)
                            {
                                ScoreValues.Add(AppLog.ParseInt(score, -1, 10));
                            }
                        }
                    }
                    if (position < count)
                    {
                        string data;
                        // This is the last optional field, so position is not advanced.
                        GetPositional(position, out data);
                        if (data.Length > 1)
                        {
                            data = data.Substring(1, data.Length - 2);
                            var results = data.Split(new[] { ',' });
                            foreach (var result in results)
                            {
                                ResultValues.Add(AppLog.ParseInt(result, -1, 10));
                            }
                        }
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Raw values copied one-to-one into the "sendgame" parameters.
        /// </summary>
        public struct GameData
        {
            public int Credit; // Verdientes Guthaben
            public string Data;

            public int FpsCount;
            public int Efficiency;
            public int FpsSum2;
            public int FpsSum;
            public int PhysCount;
            public int Fuel;
            public int PhysSum2;
            public int PhysSum;
            public int Time;
        }
    }
}
