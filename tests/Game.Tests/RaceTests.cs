using System;
using System.Linq;
using Client.Screens;
using GameServer;
using Magic.Game.Common.User;
using SkiRacing;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The race screens, beginning behind the track lock: the race state is opened for the track directly,
/// in a scene that holds the track, its crash map and the skier model.
/// </summary>
[Collection("working folder")]
public class RaceTests : IDisposable
{
  readonly Server server = new Server(0);
  readonly State root = new GameObject("Root").AddComponent<State>();
  readonly RaceGameState race = State.GetState<RaceGameState>();
  readonly GameObject[] scene;

  public RaceTests()
  {
    server.Start();
    System.IO.Directory.SetCurrentDirectory(new PlayerRun(server.Port).Folder);
    Object.Destroy(State.GetState<UserConfigState>().gameObject);
    Object.Destroy(State.GetState<ProfileController>().gameObject);
    ConfigApp.ForceLoad();
    root.AddChild<EditionSettings>();
    State.GetState<EditionSettings>().SetEdition("AT");
    b.Localization.BeginUpdate();
    b.Localization.SetVariable("language", User.Language = "en");
    b.Localization.EndUpdate();
    scene = new[] { new GameObject("Track"), SkierTests.CrashMap(), SkierTests.SkierModel() };
    root.AddChild<Protocols.Ec>();
  }

  public void Dispose()
  {
    server.Stop();
    Object.Destroy(root.gameObject);
    foreach (GameObject o in scene)
      Object.Destroy(o);
  }

  XmlGameUserConfig User { get { return (XmlGameUserConfig)State.GetState<UserConfigState>().Config(); } }

  string Open(RaceType type)
  {
    User.TrackName = Slope.Name;
    User.Weather = (int)Weather.SUN;
    User.RaceType = (int)type;
    root.AddChild(race);
    return Frames(1);
  }

  static string Click(string text)
  {
    var shown = EngineLoop.Screen.Last(d => d.Enabled && d.Text == text && d.Kind != "label");
    EngineLoop.Click(shown.Rect.x + shown.Rect.width / 2f, shown.Rect.y + shown.Rect.height / 2f);
    return Frames(3);
  }

  static string Key(KeyCode key)
  {
    EngineLoop.Press(key);
    return Frames(3);
  }

  /// <summary>Runs frames, with the key held; the screen after them.</summary>
  static string Frames(int count, KeyCode key = KeyCode.None)
  {
    if (key != KeyCode.None)
      EngineLoop.Hold(key, count);
    for (int i = 0; i < count; i++)
      EngineLoop.Frame();
    return string.Join("\n", EngineLoop.Screen);
  }

  /// <summary>Runs frames for the seconds, at the player's pace.</summary>
  static string Wait(double seconds)
  {
    for (var watch = System.Diagnostics.Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < seconds; System.Threading.Thread.Sleep(30))
      Frames(1);
    return Frames(1);
  }

  /// <summary>Skis down, tucked or not, until the finished screen shows the ranking.</summary>
  string RunToTheFinish(KeyCode key)
  {
    for (int i = 0; i < 1200 && State.GetState<RacePlayState>().IsOpen(); i++)
      Frames(1, key);
    return Frames(160);
  }

  [Fact]
  public void PlayFromTheMenuOpensTheRaceThroughTheLoadingScreenAndTheStartMenuGoesBackToTheMenu()
  {
    Object.Destroy(root.gameObject);
    var game = new GameObject("Game").AddComponent<Game>();
    Frames(3);
    Click("Austria");
    Assert.Contains("Play", Click("OK"));
    User.TrackName = Slope.Name;
    User.RaceType = (int)RaceType.TRAINING;
    State.GetState<ModeMenu>().StartModePlay();
    Assert.Contains("Loading", Frames(1));
    string start = Frames(10);
    Assert.Contains("Start", start);
    Assert.DoesNotContain("Play", start);
    Assert.False(State.GetState<ModeMenu>().IsOpen());

    Click("Menu");
    string menu = Frames(10);
    Assert.Contains("Play", menu);
    Assert.DoesNotContain("Start", menu);
    Assert.False(race.IsOpen());
    Object.Destroy(game.gameObject);
  }

  [Fact]
  public void ATrainingRunCountsDownShowsTimeAndSpeedAndItsBestRunIsTheGhostOfTheNext()
  {
    Assert.Contains("Start", Open(RaceType.TRAINING));
    Assert.Contains("Press a key to start", Click("Start"));
    string racing = Frames(30, KeyCode.UpArrow);
    Assert.DoesNotContain("Press a key to start", racing);
    Assert.Contains("HudTimeSingle", racing);
    Assert.Contains(" km/h", racing);
    Assert.Contains("HudRacing", Frames(70, KeyCode.UpArrow));

    string finished = RunToTheFinish(KeyCode.UpArrow);
    int best = race.CurrentTrack().PlayerSkier.RaceResult.FinalTime;
    string time = RaceGameState.FormatTime(best);
    Assert.Contains("Training", finished);
    Assert.Contains("label      (660,164 140x20)             " + time, finished);
    string ghost = User.TrainingGhosts.Single().Data;
    IRaceResult stored;
    Assert.True(IRaceResult.TryLoad(ghost, out stored));
    Assert.Equal(best, stored.FinalTime);

    Assert.Contains("DefaultUser:     " + time, Click("Restart"));
    Assert.Equal(2, race.CurrentTrack().Skiers.Count);
    Key(KeyCode.Return);
    finished = RunToTheFinish(KeyCode.None);
    Assert.True(race.CurrentTrack().PlayerSkier.RaceResult.FinalTime > best);
    Assert.Contains("label      (230,164 40x20)              1\n", finished);
    Assert.Contains("label      (660,164 140x20)             " + time, finished);
    Assert.Equal(ghost, User.TrainingGhosts.Single().Data);

    Click("Start menu");
    Click("Settings");
    Click("Ghost");
    Assert.Contains("label      (280,146 100x20)             No", Click("Show ghost"));
    Click("Replay my ghost");
    Assert.True(race.IsLocalGame());
    Assert.Equal(best, RunToTheFinish(KeyCode.None).Length > 0 ? race.CurrentTrack().PlayerSkier.RaceResult.FinalTime : 0);
    Click("Start menu");
    Click("Settings");
    Click("Ghost");
    Click("Delete");
    Assert.Empty(User.TrainingGhosts);
    Assert.False(User.ShowGhost);
  }

  [Fact]
  public void TheBackKeyPausesTheRunWhichResumesAfterACountdownRestartsOrIsReplayed()
  {
    Open(RaceType.TRAINING);
    Click("Start");
    Frames(60, KeyCode.UpArrow);
    PhysicsSkier skier = race.CurrentTrack().PlayerSkier;
    string paused = Key(KeyCode.Escape);
    Assert.Contains("Restart", paused);
    Assert.Contains("Start menu", paused);
    float position = skier.GetPosition().oH;
    Frames(30);
    Assert.Equal(position, skier.GetPosition().oH);

    Assert.Contains("label      (462,354 100x60)             3", Key(KeyCode.Escape) + Wait(0.2));
    Assert.DoesNotContain("Restart", Wait(3.2));
    Frames(10, KeyCode.UpArrow);
    Assert.True(skier.GetPosition().oH > position);

    Key(KeyCode.Escape);
    Click("Replay");
    Assert.True(race.IsLocalGame());
    Frames(90);
    Assert.True(race.CurrentTrack().PlayerSkier.GetPosition().oH > 0f);

    Key(KeyCode.Escape);
    Click("Restart");
    Assert.False(race.IsLocalGame());
    Assert.Equal(0f, race.CurrentTrack().GetRaceClock().GetTime());
    Key(KeyCode.Escape);
    Assert.Contains("Settings", Click("Start menu"));
  }

  [Fact]
  public void RaceOptionsAreKeptPerTrackAndWeatherAndUploadedAsTheStartMenuClosesWhenLoggedIn()
  {
    server.Handle("command=register&nick=alice&pass=" + b.AppLog.B("secret1") + "&email=a@mail.example&firstname=Alice&lastname=Smith&fk_country=1&male=0");
    State.GetState<ProfileController>().SelectOrAddProfile("alice", b.AppLog.B("secret1"));
    bool backToMenu = false;
    race.ChildAddedCallback = () => backToMenu = true;
    Open(RaceType.TRAINING);

    Assert.Contains("Close", Click("Settings"));
    string ski = Click("Carve +");
    Assert.Contains("label      (230,146 60x20)              " + (race.GetSkierSettings().Speed + 1), ski);
    Click("Controls");
    Assert.Contains("label      (280,146 100x20)             Off", Click("Tilt steering"));
    Click("Close");
    var profile = State.GetState<ProfileController>().Config();
    Assert.Equal("False", profile.Controls["TiltSteering"]);
    Assert.Equal(race.GetSkierSettings().Speed + "-0-" + race.GetSkierSettings().Turns, profile.Settings["SlopeSUN"]);

    Click("Menu");
    for (int i = 0; i < 100 && !backToMenu; i++)
      Wait(0.1);
    Assert.True(backToMenu);
    string properties = server.Handle("command=authorize&nickname=alice&password=" + b.AppLog.B("secret1") + "&sessionid=0\ncommand=getproperty");
    Assert.Contains("(appearance,", properties);
    Assert.Contains("(controls,", properties);
  }

  [Fact]
  public void ACrashInACompetitionRunDisqualifiesItWithTheReason()
  {
    Open(RaceType.QUALIFYING);
    race.SetGame(7, 900f);
    Click("Start");
    for (int i = 0; i < 300 && !State.GetState<RaceDisqualifiedState>().IsOpen(); i++)
    {
      EngineLoop.Hold(KeyCode.LeftArrow, 1);
      Frames(1, KeyCode.UpArrow);
    }
    string disqualified = Frames(3);
    Assert.Contains("You crashed: the run is disqualified.", disqualified);
    Assert.Contains("Settings", Click("OK"));
  }

  /// <summary>The track selection on the track, with the activation list as if the maker's signed list had been
  /// fetched before and decoded to it.</summary>
  string OpenTrackSelection(string track, params XmlTrackActivatorEntry[] activations)
  {
    User.TrackName = track;
    var hidden = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
    typeof(XmlTrackActivatorContainer).GetField("mXml", hidden).SetValue(User.TrackActivation, new XmlTrackActivator { Tracks = activations });
    typeof(TrackSelectionMenu).GetField("activations", hidden).SetValue(State.GetState<TrackSelectionMenu>(), activations);
    root.AddChild<TrackSelectionMenu>();
    return Frames(3);
  }

  static XmlTrackActivatorEntry Qualifier(int trackId, bool enabled, DateTime start)
  {
    return new XmlTrackActivatorEntry { TrackId = trackId, IsQualifier = true, Enabled = enabled, StartTime = (long)(start.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds };
  }

  [Fact]
  public void ATrackIsFreeWhileItsQualifierIsEnabledOrHasStartedAndLockedUntilItsStartOtherwise()
  {
    DateTime start = DateTime.Now.AddDays(2);
    string slope = OpenTrackSelection("Slope", Qualifier(1, true, DateTime.Now.AddDays(-1)), Qualifier(2, false, start));
    Assert.Contains("Training", slope);
    Assert.Contains("Qualifying", slope);
    Assert.DoesNotContain("Locked", slope);
    string ridge = Click(">");
    Assert.DoesNotContain("Training", ridge);
    Assert.Contains("Locked", ridge);
    Assert.Contains(start.ToString("g", b.CultureResolver.GetCultureInfo("de-AT", User.Language)), ridge);
    root.CloseChildren();

    Assert.Contains("Training", OpenTrackSelection("Ridge", Qualifier(2, false, DateTime.Now.AddMinutes(-1))));
  }

  [Fact]
  public void WithADemoTrackAnotherTracksRaceButtonsOpenTheFullVersionWhoseStoreButtonOpensItsAddress()
  {
    string packages = System.IO.Path.Combine("Assets", "AppConfig", "Packages.xml");
    System.IO.File.WriteAllText(packages, System.IO.File.ReadAllText(packages).Replace("GameId=\"SkiChallenge\"", "GameId=\"SkiChallenge\" DemoTrack=\"Slope\""));
    ConfigApp.ForceLoad();
    root.AddChild<EditionSettings>();
    State.GetState<EditionSettings>().SetEdition("AT");
    OpenTrackSelection("Ridge", Qualifier(1, true, DateTime.Now), Qualifier(2, true, DateTime.Now));

    string fullVersion = Click("Training");
    Assert.Contains("This track is part of the full version.", fullVersion);
    var opened = new System.IO.StringWriter();
    Console.SetError(opened);
    Click("Get the full version");
    Console.SetError(new System.IO.StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
    Assert.Contains("OpenURL https://www.skichallenge.example/store?platform=StandaloneLinux&id=skichallenge", opened.ToString());
    Assert.DoesNotContain("full version.", Click("Cancel"));
    Assert.Contains("Training", Click("<"));
    Assert.Null(State.GetState<FullVersionState>().GetGui());
  }

  [Fact]
  public void TimesAreFormattedAsMinutesSecondsAndThousandths()
  {
    Assert.Equal("1:01.234", RaceGameState.FormatTime(61234));
    Assert.Equal("0:00.050", RaceGameState.FormatTime(50));
    Assert.Equal("+1.500", RaceGameState.FormatTimeDifference(1500));
    Assert.Equal("-0.020", RaceGameState.FormatTimeDifference(-20));
    Assert.Equal("1:05.4", RaceGameState.FormatSeconds(65.43f));
  }
}
