// Stands in for the game server: the mux, a packet connection over HTTP long polls (the game's
// Network.ScriptConnectionWww). Every request is a GET of /mux?<command>&<arguments>:
//   open&<index>&<nonce>                 -> "open<session>"
//   send&<session>&<sequence>&*<payload> -> "ok" (payload: 6 bits a character, 0-9 A-Z a-z . -)
//   receive&<session>&<sequence>&<wait>&<retry> -> "data" then [length lo][length hi][packet]...
//                                           from that sequence on, waiting for one; "close" once closed
//   close&<session>                      -> "ok"
// A packet is a request of the game's protocol (as the body of a POST); its answer comes back as a packet.
// An empty packet is a ping. Anything else (the crypto variant "cryptoopen" too) is answered "close".
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

public partial class Server
{
  class MuxSession
  {
    public int Received;
    public int Acknowledged;
    public bool Closed;
    public readonly List<byte[]> Packets = new List<byte[]>();
  }

  const string MuxAlphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz.-";
  const int MuxWaitMilliseconds = 20000;

  readonly Dictionary<long, MuxSession> muxSessions = new Dictionary<long, MuxSession>();

  /// <summary>The answer to a mux request, or null when the request is not one.</summary>
  byte[] Mux(string header)
  {
    string target = header.Split("\r\n")[0].Split(' ')[1];
    int query = target.IndexOf("/mux?");
    if (query < 0)
      return null;
    string[] words = target.Substring(query + "/mux?".Length).Split('&');
    MuxSession session;
    lock (muxSessions)
    {
      if (words[0] == "open")
      {
        long id = muxSessions.Count + 1;
        muxSessions[id] = new MuxSession();
        return Encoding.ASCII.GetBytes("open" + id);
      }
      if (words.Length < 2 || !muxSessions.TryGetValue(long.Parse(words[1]), out session) || session.Closed)
        return Encoding.ASCII.GetBytes("close");
      switch (words[0])
      {
        case "send":
          if (int.Parse(words[2]) == session.Received)
          {
            session.Received++;
            byte[] packet = MuxDecode(words[3].Substring(1));
            if (packet.Length > 0)
              lock (sync)
                session.Packets.Add(Encoding.UTF8.GetBytes(Handle(Encoding.UTF8.GetString(packet))));
            Monitor.PulseAll(muxSessions);
          }
          return Encoding.ASCII.GetBytes("ok");
        case "receive":
          int sequence = int.Parse(words[2]);
          session.Packets.RemoveRange(0, sequence - session.Acknowledged);
          session.Acknowledged = sequence;
          if (words[3] == "1" && session.Packets.Count == 0 && !session.Closed)
            Monitor.Wait(muxSessions, MuxWaitMilliseconds);
          if (session.Closed)
            return Encoding.ASCII.GetBytes("close");
          var data = new MemoryStream();
          data.Write(Encoding.ASCII.GetBytes("data"));
          foreach (byte[] packet in session.Packets.ToList())
          {
            data.WriteByte((byte)(packet.Length & 255));
            data.WriteByte((byte)(packet.Length >> 8));
            data.Write(packet);
          }
          return data.ToArray();
        case "close":
          session.Closed = true;
          Monitor.PulseAll(muxSessions);
          return Encoding.ASCII.GetBytes("ok");
        default:
          return Encoding.ASCII.GetBytes("close");
      }
    }
  }

  /// <summary>The bytes of a payload: four characters are three bytes, a last two or three one or two.</summary>
  static byte[] MuxDecode(string payload)
  {
    var bytes = new List<byte>();
    int bits = 0, count = 0;
    foreach (char c in payload)
    {
      bits = bits << 6 | MuxAlphabet.IndexOf(c);
      count += 6;
      if (count >= 8)
      {
        count -= 8;
        bytes.Add((byte)(bits >> count));
      }
    }
    return bytes.ToArray();
  }
}
