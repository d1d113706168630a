using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using App.AssetBundles;
using Client.Screens;
using GameServer;
using Magic.Game.Common.User;
using SkiRacing;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The result checker (RaceGame_client), started as the player starts it (Player.Checker): against the game server
/// stand-in, with the scene of the track and the skier, as the race has them.
/// </summary>
[Collection("working folder")]
public class CheckerTests : RaceScene
{
  State checkerRoot;

  public CheckerTests()
  {
    foreach (string nick in new[] { "alice", "bob", "checker" })
      server.Handle("command=register&nick=" + nick + "&pass=" + b.AppLog.GetStringIdentifierChecksum(nick + "1"));
  }

  public override void Dispose()
  {
    // Restored even when a test fails before CheckTwoRuns checks the time scale.
    Time.timeScale = 1f;
    Object.Destroy(State.GetState<RaceGame_client>().gameObject);
    if (checkerRoot)
    {
      checkerRoot.CloseChildren();
      Object.Destroy(checkerRoot.gameObject);
    }
    base.Dispose();
  }

  /// <summary>Sends the game's command as the player, in the lines that LoginCredentials writes; the command's reply line.</summary>
  string Send(string nick, Network.Command command)
  {
    // An "=" in a value is written as "\61" (61 is the code of "="), so a value cannot split a
    // name=value pair.
    string line = "command=" + command.GetCommandName() + string.Concat(command.GetParameterNames().Select((name, i) => "&" + name + "=" + command.GetParameterValues()[i].Replace("=", "\\61")));
    // The authorize line goes first and the command second, so the second reply line belongs to
    // the command.
    return server.Handle("command=authorize&nickname=" + nick + "&password=" + b.AppLog.GetStringIdentifierChecksum(nick + "1") + "&sessionid=0\n" + line).Split('\n')[1];
  }

  /// <summary>A qualifying run of the player on the game that newgame opened, tucked down to the finish, sent with
  /// its time changed by the forgery (ms).</summary>
  void Run(string nick, int forgery)
  {
    // The new game's id is the "&0=" value of the newgame reply.
    string game = Regex.Match(Send(nick, new NewGameRequest(null, race.TrackId, (int)Weather.SUN)), "&0=(\\d+)").Groups[1].Value;
    race.SetGame(int.Parse(game), 900f);
    race.StartRace();
    race.InitGhostRecording();
    PhysicManager track = race.CurrentTrack();
    track.StartRace();
    // Holds the up arrow for at most 600 frames. The assertion below fails if the skier has not
    // finished by then.
    for (int i = 0; i < 600 && !track.PlayerSkier.HasFinished(); i++)
    {
      EngineLoop.Hold(KeyCode.UpArrow, 1);
      EngineLoop.Frame();
    }
    track.FinishRace();
    IRaceResult result = track.PlayerSkier.RaceResult;
    Assert.Equal(Skier.SkierStatus.FINISHED, track.PlayerSkier.Status);
    // The forgery is added to the final time in ms, so -1500 reports Bob 1.5 s faster.
    Send(nick, new SendGameRequest(null, new SendGameRequest.GameData { Credit = int.Parse(game), Data = result.Serialize(), Time = result.FinalTime + forgery }));
  }

  /// <summary>Alice's run and Bob's, sent 1.5 s faster than he skied it, which ranks him first; then the checker of
  /// the qualifying, started as the player starts it, in the mode given, until it closes.</summary>
  RaceGame_client CheckTwoRuns(bool onlyLookForThePlace)
  {
    var user = (XmlGameUserConfig)State.GetState<UserConfigState>().Config();
    user.TrackName = Slope.Name;
    user.Weather = (int)Weather.SUN;
    user.RaceType = (int)RaceType.QUALIFYING;
    root.AddChild(race);
    EngineLoop.Frame();
    Run("alice", 0);
    Run("bob", -1500);
    race.Close();
    Assert.Matches("\\(1,bob,.*\\(2,alice,", Ranking());

    RaceGame_client checker = Player.Checker(new[] { "checker", Slope.Name, "Sun", "checker", "checker1" });
    checkerRoot = (State)checker.GetParent();
    checker.SF = onlyLookForThePlace;
    // Frames run in real time, up to 60 s, with a 1 ms sleep between them.
    for (var watch = Stopwatch.StartNew(); checker.IsOpen() && watch.Elapsed.TotalSeconds < 60; System.Threading.Thread.Sleep(1))
      EngineLoop.Frame();
    Assert.False(checker.IsOpen());
    Assert.Equal(1f, Time.timeScale);
    return checker;
  }

  string Ranking()
  {
    return Send("checker", new GetRankingCommand(null, race.TrackId, (int)Weather.SUN, 9));
  }

  string UncheckedGames()
  {
    return Send("checker", new UncheckedGamesRequest(null, race.TrackId, (int)Weather.SUN, 10, 1, 0, 10));
  }

  [Fact]
  public void TheCheckerReSimulatesTheUncheckedRunsKeepsTheHonestOneAndDropsTheOneWithAForgedTime()
  {
    CheckTwoRuns(false);

    string ranking = Ranking();
    Assert.Contains("(1,alice,", ranking);
    Assert.DoesNotContain("bob", ranking);
    // No unchecked games remain listed. Compare the "&0=" entries in the other test.
    Assert.Equal("command=getuncheckedgames&result=0", UncheckedGames());
  }

  [Fact]
  public void LookingOnlyForThePlaceToContinueFromTheCheckerWalksPastEachRunAndSubmitsNothing()
  {
    Assert.Equal(3, CheckTwoRuns(true).SH);

    Assert.Matches("\\(1,bob,.*\\(2,alice,", Ranking());
    Assert.Matches("&0=bob,.*&1=alice,", UncheckedGames());
  }
}
