using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using b;
using Client.Screens;
using GameServer;
using Magic.Game.Common.User;
using Network;
using SkiRacing;
using Xunit;
using Code = Network.Command.ErrorCodes;
using Modes = GameServer.GetGhostCommand.GhostModes;

/// <summary>The competition commands of the game, answered by the game server stand-in; the parsing rules they rest on.</summary>
public class CompetitionTests
{
  const int Track = 1, Weather = 2;

  readonly Server server = new Server(0);
  readonly Dictionary<string, string> editions = new Dictionary<string, string>();

  void Register(string nick, string edition)
  {
    editions[nick] = edition;
    server.Handle("command=register&nick=" + nick + "&pass=secret");
  }

  /// <summary>Sends a command of the game, after an authorize as the player unless there is none, and reads the
  /// reply's line into it as LoginCredentials does.</summary>
  T Send<T>(string nick, T command) where T : Command
  {
    string line = "command=" + command.GetCommandName() + string.Concat(command.GetParameterNames().Select((name, i) => "&" + name + "=" + Escape(command.GetParameterValues()[i])));
    string authorize = nick == null ? string.Empty : "command=authorize&clientedition=" + editions[nick] + "&nickname=" + nick + "&password=secret&sessionid=0\n";
    foreach (string[] field in server.Handle(authorize + line).Split('\n').Last().Split('&').Select(f => f.Split('=', 2)))
      command.AddField(Unescape(field[0]), Unescape(field[1]));
    string result, text;
    command.TryGetField("result", out result);
    command.SetErrorCode((Code)int.Parse(result));
    if (command.HasError() && command.TryGetField("0", out text))
      command.SetErrorText(text);
    command.ReadResponse();
    return command;
  }

  static string Escape(string text)
  {
    return text.Replace("\\", "\\92").Replace("=", "\\61").Replace("&", "\\38").Replace("\n", "\\10").Replace(";", "\\59");
  }

  static string Unescape(string text)
  {
    return text.Replace("\\92", "\\").Replace("\\61", "=").Replace("\\38", "&").Replace("\\10", "\n").Replace("\\59", ";");
  }

  /// <summary>A run: a game from newgame (a qualifying one unless given), then sendgame with the run's data and its time, or a forged one.</summary>
  SendGameRequest Race(string nick, int time, NewGameRequest game = null, int? sentTime = null)
  {
    game = game ?? Send(nick, new NewGameRequest(null, Track, Weather));
    string data = new IRaceResult { FinalTime = time, Credit = game.GameId }.Serialize();
    return Send(nick, new SendGameRequest(null, new SendGameRequest.GameData { Credit = game.GameId, Data = data, Time = sentTime ?? time }));
  }

  void ThreeRuns()
  {
    Register("alice", "AT");
    Register("bob", "DE");
    Register("carol", "AT");
    Race("alice", 62000);
    Race("bob", 60000);
    Race("carol", 65000);
  }

  [Fact]
  public void SentRunsAreRankedByEachPlayersBestNationalThenInternational()
  {
    ThreeRuns();
    SendGameRequest slower = Race("alice", 70000);
    Assert.Equal(new List<int> { 2, 3 }, slower.ScoreValues);
    Assert.Equal(Code.ERROR_INVALIDCREDIT, Send("bob", new SendGameRequest(null, new SendGameRequest.GameData { Credit = 99, Data = "x", Time = 1 })).GetErrorCode());

    GetRankingCommand ranking = Send("carol", new GetRankingCommand(null, Track, Weather, 9));
    Assert.Equal(new[] { "alice", "carol" }, ranking.TopEntries.ConvertAll(e => e.Name));
    Assert.Equal(new[] { "bob", "alice", "carol" }, ranking.ExtraEntries.ConvertAll(e => e.Name));
    Assert.Equal(new[] { 1, 2, 3 }, ranking.ExtraEntries.ConvertAll(e => e.Id));
    Assert.Equal(new[] { 60000, 62000, 65000 }, ranking.ExtraEntries.ConvertAll(e => e.Level));
    Assert.Equal(new[] { 100f, 96f, 92f }, ranking.ExtraEntries.ConvertAll(e => e.Score));
    Assert.Equal(new[] { "DE", "AT", "AT" }, ranking.ExtraEntries.ConvertAll(e => e.Tag));
  }

  [Fact]
  public void AGhostTimeIsSentInMillisecondsFromMinutesSecondsAndTenths()
  {
    Func<string, string> sent = text => new GetGhostCommand(null, Modes.TIME, text, Track, Weather).GetParameterValues()[1];
    Assert.Equal("62500", sent("1:02.5"));
    Assert.Equal("60000", sent("01:00.0"));
    Assert.Equal("62050", sent("1:02.05"));
  }

  [Fact]
  public void AGhostIsTheStoredRunThatTheModeNamesWithItsAndThePlayersEntry()
  {
    ThreeRuns();
    Func<Modes, string, GetGhostCommand> ghost = (mode, parameter) => Send("carol", new GetGhostCommand(null, mode, parameter, Track, Weather));
    GetGhostCommand best = ghost(Modes.BEST, null);
    IRaceResult run;
    Assert.True(IRaceResult.TryLoad(best.Owner, out run));
    Assert.Equal(60000, run.FinalTime);
    Assert.Equal(new[] { "bob", "carol" }, best.Ghosts.ConvertAll(e => e.Name));
    Assert.Equal("bob", best.Ghost);
    Assert.Equal("alice", ghost(Modes.NEXT, null).Ghost);
    Assert.Equal("alice", ghost(Modes.RANK, "2").Ghost);
    Assert.Equal("bob", ghost(Modes.NAME, "BOB").Ghost);
    Assert.Equal("alice", ghost(Modes.TIME, "1:02.5").Ghost);
    Assert.Equal(string.Empty, ghost(Modes.NAME, "nobody").Owner);
  }

  [Fact]
  public void TheCheckerGetsTheUncheckedRankedRunsAndItsVerdictKeepsOrDropsThem()
  {
    Register("alice", "AT");
    Register("bob", "DE");
    Register("checker", "AT");
    Race("alice", 62000);
    Race("bob", 64000, null, 50000);
    Func<List<UncheckedGamesRequest.UncheckedGame>> games = () => Send("checker", new UncheckedGamesRequest(null, Track, Weather, 10, 1, 0, 10)).Games;

    List<UncheckedGamesRequest.UncheckedGame> waiting = games();
    Assert.Equal(new[] { "bob", "alice" }, waiting.ConvertAll(g => g.Name));
    Assert.Equal(50000, waiting[0].GameId);
    IRaceResult run;
    Assert.True(IRaceResult.TryLoad(waiting[0].Comment, out run));
    Assert.Equal(64000, run.FinalTime);

    Assert.False(Send("checker", new SetCheckedGameRequest(null, Track, Weather, "bob", 1, string.Empty, waiting[0].Level)).HasError());
    Assert.False(Send("checker", new SetCheckedGameRequest(null, Track, Weather, "alice", 0, string.Empty, waiting[1].Level)).HasError());
    Assert.Empty(games());
    Assert.Equal(new[] { "alice" }, Send("checker", new GetRankingCommand(null, Track, Weather, 9)).ExtraEntries.ConvertAll(e => e.Name));
  }

  [Fact]
  public void ATournamentIsRacedWhileItRunsByThoseWhoseQualifyingTimeIsWithinItsThreshold()
  {
    DateTime start = DateTime.Now.AddHours(-1), end = DateTime.Now.AddHours(1);
    server.Tournaments.Add(new Server.Tournament { Id = 7, Title = "Cup", Track = Track, Weather = Weather, Threshold = 63000, Start = start, End = end });
    Register("alice", "AT");
    Register("bob", "DE");
    Assert.Equal(Code.ERROR_NOTQUALIFIED, Send("alice", new NewGameRequest(null, 7, false)).GetErrorCode());

    SendGameRequest qualifying = Race("alice", 62000);
    Assert.Equal(new List<int> { 7 }, qualifying.ResultValues);
    Assert.Equal("You have qualified for Cup.", qualifying.Note);
    Assert.Empty(Race("bob", 64000).ResultValues);
    Assert.True(Send("alice", new GetRankInfoCommand(null)).RankInfos[7].IsFeatured);
    Assert.False(Send("bob", new GetRankInfoCommand(null)).RankInfos[7].IsFeatured);

    NewGameRequest game = Send("alice", new NewGameRequest(null, 7, false));
    Assert.InRange(game.Duration, 899, 900);
    Race("alice", 61000, game);
    Assert.Equal("alice", Send("bob", new GetRankingCommand(null, 7, 9)).ExtraEntries.Single().Name);
    RankInfo rank = Send("alice", new GetRankInfoCommand(null)).RankInfos[7];
    Assert.Equal((1, 61000, true), (rank.Rank, rank.Tier, rank.IsOpen));

    // read as the client reads it: Players, Level and Quantity are the players, the weather and the id
    StartTournamentModeRequest.TournamentInfo tournament = Send("bob", new StartTournamentModeRequest(null)).Result;
    Assert.Equal(("Cup", Track, false, 0, 1, Weather, 7), (tournament.Title, tournament.Track, tournament.IsNotStarted, tournament.Rank, tournament.Players, tournament.Level, tournament.Quantity));
    Assert.Equal(start.ToString("yyyyMMddHHmmss"), tournament.StartDate.ToString("yyyyMMddHHmmss"));
    Assert.Equal(end.ToString("yyyyMMddHHmmss"), tournament.EndDate.ToString("yyyyMMddHHmmss"));
  }

  [Fact]
  public void TheCalendarComesWithoutASeasonAndFacebookSignInIsRefused()
  {
    CompetitionCalendarCommand calendar = Send(null, new CompetitionCalendarCommand(null, "AT"));
    Assert.False(calendar.HasError());
    Assert.Null(calendar.Season);
    Register("alice", "AT");
    Assert.Equal(Code.ERROR_EXTERNALERROR, ((Command)Send("alice", new FacebookConnectCommand("123"))).GetErrorCode());
  }

  [Fact]
  public void AnActivationListIsDecodedWithThePublicKeyOfTheKeyPairThatSignedIt()
  {
    RSAParameters key = RSA.Create(1024).ExportParameters(true);
    BigInteger modulus = new BigInteger(key.Modulus, true, true), secret = new BigInteger(key.D, true, true);
    string xml = "<XmlTrackActivator><Tracks>"
      + "<XmlTrackActivatorEntry><Enabled>true</Enabled><Id>7</Id><IsQualifier>true</IsQualifier><StartTime>86400000</StartTime><TrackId>1</TrackId></XmlTrackActivatorEntry>"
      + "<XmlTrackActivatorEntry><Enabled>false</Enabled><Id>8</Id><TrackId>1</TrackId><WeatherId>2</WeatherId></XmlTrackActivatorEntry></Tracks></XmlTrackActivator>";
    // each block of the key's 128 bytes: non-zero padding, a zero, then a piece of the text, signed with the secret exponent
    IEnumerable<string> blocks = Encoding.UTF8.GetBytes(xml).Chunk(100).Select(piece =>
    {
      byte[] block = Enumerable.Repeat((byte)1, 127 - piece.Length).Append((byte)0).Concat(piece).ToArray();
      byte[] signed = BigInteger.ModPow(new BigInteger(block, true, true), secret, modulus).ToByteArray(true, true);
      return Convert.ToBase64String(new byte[128 - signed.Length].Concat(signed).ToArray());
    });
    var container = new XmlTrackActivatorContainer { Encoded = string.Join(",", blocks) };
    typeof(XmlTrackActivatorContainer).GetField("mMod", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(container, new BigNumber(modulus.ToString(), 10));

    XmlTrackActivatorEntry[] tracks = container.GetDecoded().Tracks;
    Assert.Equal(new[] { 7, 8 }, tracks.Select(t => t.Id));
    Assert.Equal((true, true, 1), (tracks[0].IsEnabled, tracks[0].IsQualifier, tracks[0].TrackId));
    Assert.Equal(new DateTime(1970, 1, 2).ToLocalTime(), tracks[0].LocalStartDate);
    Assert.Equal((false, 2), (tracks[1].IsEnabled, tracks[1].WeatherId));
  }
}
