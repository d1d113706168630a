// Stands in for the game server: a plain HTTP server on 127.0.0.1 that answers the commands the game
// sends, in the envelope of the game's own protocol (Protocols.LoginCredentials): a request has a line a
// command, "command=name&param=value...", values escaped; the reply has a line a command,
// "command=name&result=code" then its fields ("0", "1", ... or named; on an error, field 0 is the text).
// It keeps accounts, sessions and properties in memory and computes each answer from what it was sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Network;
using Code = Network.Command.ErrorCodes;

public partial class Server
{
  class Account
  {
    public string Nick, Password, FacebookId, Email, FirstName, LastName, Birthday, Country, Street, StreetNumber, Place, ZipCode, Language, Edition;
    public bool Male;
    public readonly Dictionary<string, string> Properties = new Dictionary<string, string>();
  }

  /// <summary>A command's answer: its result code and fields.</summary>
  class Reply
  {
    public Code Result;
    public readonly List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();

    public Reply Add(string value) { return Add(Fields.Count.ToString(), value); }

    public Reply Add(string name, string value)
    {
      Fields.Add(new KeyValuePair<string, string>(name, value ?? string.Empty));
      return this;
    }

    public static Reply Error(Code code, string text) { return new Reply { Result = code }.Add(text); }
  }

  /// <summary>The game's current main bundle version: an older client is told to update.</summary>
  public int MainBundleVersion = 1;

  TcpListener listener;
  int port;
  readonly object sync = new object();
  readonly List<Account> accounts = new List<Account>();
  readonly Dictionary<int, Account> sessions = new Dictionary<int, Account>();

  public Server(int port)
  {
    this.port = port;
  }

  public int Port { get { return port; } }

  public static void Main(string[] args)
  {
    var server = new Server(args.Length > 0 ? int.Parse(args[0]) : 8080);
    server.Start();
    Console.WriteLine("game server stand-in listening on http://127.0.0.1:" + server.Port + "/");
    Thread.Sleep(Timeout.Infinite);
  }

  /// <summary>Listens, again on the same port after a stop.</summary>
  public void Start()
  {
    listener = new TcpListener(IPAddress.Loopback, port);
    listener.Start();
    port = ((IPEndPoint)listener.LocalEndpoint).Port;
    new Thread(() =>
    {
      try
      {
        while (true)
        {
          TcpClient client = listener.AcceptTcpClient();
          new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
      }
      catch (SocketException)
      {
      }
    }) { IsBackground = true }.Start();
  }

  public void Stop()
  {
    listener.Stop();
  }

  /// <summary>Reads one HTTP request, answers it and closes the connection.</summary>
  void Serve(TcpClient client)
  {
    using (client)
    {
      NetworkStream stream = client.GetStream();
      var request = new List<byte>();
      int headerEnd;
      while ((headerEnd = IndexOf(request, "\r\n\r\n")) < 0 && Read(stream, request))
      {
      }
      if (headerEnd < 0)
        return;
      string header = Encoding.ASCII.GetString(request.ToArray(), 0, headerEnd);
      string lengthLine = header.Split("\r\n").FirstOrDefault(l => l.StartsWith("Content-Length: "));
      int length = lengthLine == null ? 0 : int.Parse(lengthLine.Substring("Content-Length: ".Length));
      while (request.Count < headerEnd + 4 + length && Read(stream, request))
      {
      }
      string body = Encoding.UTF8.GetString(request.ToArray(), headerEnd + 4, length);
      byte[] answer = Mux(header);
      if (answer == null)
        lock (sync)
          answer = Encoding.UTF8.GetBytes(Handle(body));
      byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + answer.Length + "\r\n\r\n");
      stream.Write(head, 0, head.Length);
      stream.Write(answer, 0, answer.Length);
    }
  }

  static bool Read(NetworkStream stream, List<byte> into)
  {
    var buffer = new byte[8192];
    int read = stream.Read(buffer, 0, buffer.Length);
    into.AddRange(buffer.Take(read));
    return read > 0;
  }

  static int IndexOf(List<byte> data, string pattern)
  {
    for (int i = 0; i + pattern.Length <= data.Count; i++)
      if (Enumerable.Range(0, pattern.Length).All(k => data[i + k] == pattern[k]))
        return i;
    return -1;
  }

  static string Escape(string text)
  {
    return text.Replace("\\", "\\92").Replace("=", "\\61").Replace("&", "\\38").Replace("\n", "\\10").Replace(";", "\\59");
  }

  static string Unescape(string text)
  {
    return text.Replace("\\92", "\\").Replace("\\61", "=").Replace("\\38", "&").Replace("\\10", "\n").Replace("\\59", ";");
  }

  /// <summary>Answers a request: each command in turn, after an authorize command as the player it names.</summary>
  public string Handle(string body)
  {
    Account player = null;
    var lines = new List<string>();
    foreach (string line in body.Split('\n'))
    {
      var parameters = line.Split('&').Select(p => p.Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => Unescape(p[0]), p => Unescape(p[1]));
      string command;
      parameters.TryGetValue("command", out command);
      Reply reply = Answer(command, parameters, ref player);
      lines.Add("command=" + Escape(command ?? string.Empty) + "&result=" + (int)reply.Result + string.Concat(reply.Fields.Select(f => "&" + Escape(f.Key) + "=" + Escape(f.Value))));
    }
    return string.Join("\n", lines);
  }

  Reply Answer(string command, Dictionary<string, string> p, ref Account player)
  {
    if (command == "authorize")
      return Authorize(p, ref player);
    if (command == "register")
      return Register(p);
    if (command == "getcompetitioncalendar")
      return AnswerCompetition(command, p, player);
    if (command == "getversion")
      return new Reply().Add("mainbundleversion", MainBundleVersion.ToString());
    if (player == null)
      return Reply.Error(Code.ERROR_NOTLOGGEDIN, "Not logged in");
    switch (command)
    {
      case "login":
        return new Reply().Add("message", "Welcome, " + player.Nick).Add("showagb", "0").Add("nickname", player.Nick).Add("xmppid", "0");
      case "getregisterdata":
        return new Reply().Add(player.Email).Add(player.Male ? "1" : "0").Add(player.FirstName).Add(player.LastName).Add(player.Language).Add(player.Country)
          .Add(player.ZipCode).Add(string.Empty).Add(string.Empty).Add(player.Birthday).Add(string.Empty).Add(player.Street).Add(player.StreetNumber).Add(player.Place);
      case "setregisterdata":
        Store(player, p);
        return new Reply();
      case "getproperty":
        var reply = new Reply();
        foreach (var property in player.Properties.Where(f => !p.ContainsKey("name") || f.Key == p["name"]))
          reply.Add("(" + property.Key + "," + property.Value + ")");
        return reply;
      case "setproperty":
        player.Properties[Get(p, "name")] = Get(p, "value");
        return new Reply();
      default:
        return AnswerCompetition(command, p, player);
    }
  }

  /// <summary>Logs in by session, nickname and password, or social id; a new login gets a new session.</summary>
  Reply Authorize(Dictionary<string, string> p, ref Account player)
  {
    int session = int.Parse(Get(p, "sessionid") ?? "0");
    if (session != 0)
    {
      if (!sessions.TryGetValue(session, out player))
        return Reply.Error(Code.ERROR_NOTAUTHORIZED, "Session expired");
    }
    else
    {
      string nick = Get(p, "nickname"), fbid = Get(p, "fbid");
      player = accounts.FirstOrDefault(a => fbid != null ? a.FacebookId == fbid : string.Equals(a.Nick, nick, StringComparison.OrdinalIgnoreCase));
      if (player == null)
        return Reply.Error(Code.ERROR_PLAYERNOTFOUND, "Unknown player");
      if (fbid == null && player.Password != Get(p, "password"))
      {
        player = null;
        return Reply.Error(Code.ERROR_WRONGPASSWORD, "Wrong password");
      }
      session = sessions.Count + 1;
      sessions[session] = player;
    }
    player.Edition = Get(p, "clientedition");
    return new Reply().Add("1").Add(session.ToString()).Add(string.Empty);
  }

  Reply Register(Dictionary<string, string> p)
  {
    string nick = Get(p, "nick");
    if (string.IsNullOrEmpty(nick))
      return Reply.Error(Code.ERROR_REG_NICK, "Nickname missing");
    if (string.IsNullOrEmpty(Get(p, "pass")))
      return Reply.Error(Code.ERROR_REG_PASSWORD, "Password missing");
    if (accounts.Any(a => string.Equals(a.Nick, nick, StringComparison.OrdinalIgnoreCase)))
      return Reply.Error(Code.ERROR_REG_NICKNAMEEXISTS, "Nickname " + nick + " is already taken");
    var account = new Account { Nick = nick, FacebookId = Get(p, "fbid") };
    Store(account, p);
    accounts.Add(account);
    return new Reply();
  }

  static void Store(Account account, Dictionary<string, string> p)
  {
    account.Password = Get(p, "pass") ?? account.Password;
    account.Email = Get(p, "email");
    account.FirstName = Get(p, "firstname");
    account.LastName = Get(p, "lastname");
    account.Birthday = Get(p, "birthday");
    account.Country = Get(p, "fk_country");
    account.Street = Get(p, "street");
    account.StreetNumber = Get(p, "streetnumber");
    account.Place = Get(p, "place");
    account.ZipCode = Get(p, "zipcode");
    account.Male = Get(p, "male") == "1";
    account.Language = Get(p, "language");
  }

  static string Get(Dictionary<string, string> p, string name)
  {
    string value;
    return p.TryGetValue(name, out value) ? value : null;
  }
}
