using System;
using System.Collections.Generic;

using b;

namespace GameServer
{
    public class SendGameRequest : Network.Command
    {
        public string ResultCode;

        public List<string> Warnings = new List<string>();
        public string Note;

        public List<int> ScoreValues = new List<int>();
        public List<int> ResultValues = new List<int>();

        public SendGameRequest(State state, GameData la)
            : base(state, "sendgame")
        {
            AddParameter("credit", la.Credit);
            AddParameter("data", la.Data);
            AddParameter("time", la.Time + ((AppLog.kc) ? 3600000 : 0));
            AddParameter("fuel", la.Fuel);
            AddParameter("efficiency", la.Efficiency);
            AddParameter("fps_sum", la.FpsSum);
            AddParameter("fps_sum2", la.FpsSum2);
            AddParameter("fps_count", la.FpsCount);
            AddParameter("phys_sum", la.PhysSum);
            AddParameter("phys_sum2", la.PhysSum2);
            AddParameter("phys_count", la.PhysCount);
        }
        public override bool ReadResponse()
        {
            if (!HasError())
            {
                var count = GetFieldCount();
                if (count > 1)
                {
                    TryGetField("0", out ResultCode);

                    int num;

                    TryGetField("1", out num);
                    var iterator = 2;
                    for (int i = 0; i < num; i++)
                    {
                        string str;
                        GetPositional(iterator++, out str);
                        if (str.Length > 0)
                        {
                            Warnings.Add(str);
                        }
                    }
                    if (iterator < count)
                    {
                        string str;
                        GetPositional(iterator++, out str);
                        if (str.Length > 0)
                        {
                            Note = str;
                        }
                    }
                    if (iterator < count)
                    {
                        string data;
                        GetPositional(iterator++, out data);
                        if (data.Length > 1)
                        {
                            data = data.Substring(1, data.Length - 2);
                            var leftover = data.Split(new[] { ',' });
                            foreach (var leftoverSplit in leftover)
                            {
                                ScoreValues.Add(AppLog.ParseInt(leftoverSplit, -1, 10));
                            }
                        }
                    }
                    if (iterator < count)
                    {
                        string data;
                        GetPositional(iterator, out data);
                        if (data.Length > 1)
                        {
                            data = data.Substring(1, data.Length - 2);
                            var stringArray = data.Split(new[] { ',' });
                            foreach (var ar in stringArray)
                            {
                                ResultValues.Add(AppLog.ParseInt(ar, -1, 10));
                            }
                        }
                    }
                    return true;
                }
            }
            return false;
        }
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
