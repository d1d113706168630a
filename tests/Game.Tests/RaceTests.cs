/*
 * Drives the race screens in-process on top of RaceScene's server, working folder and root. It
 * clicks on-screen elements found by their text, presses or holds keys, and runs engine frames,
 * asserting on the screen dump and on state objects. The helpers run frames either by count or in
 * real time, because the network and countdowns answer in wall-clock time. The tests cover
 * training runs and ghosts, pausing, settings upload, disqualification, track locks, the demo
 * edition, online qualifying and tournaments, and update checks. The "working folder" collection
 * keeps these tests from running in parallel, since each one changes the process's current
 * directory.
 */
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
/// The race screens, beginning behind the track lock: the race state is opened for the track directly.
/// </summary>
[Collection("working folder")]
public class RaceTests : RaceScene
{
  public RaceTests()
  {
    // The language variable is set between BeginUpdate and EndUpdate and stored on the user
    // config, so screen text is English and the expected strings match.
    b.Localization.BeginUpdate();
    b.Localization.SetVariable("language", User.Language = "en");
    b.Localization.EndUpdate();
    State.Register<ModeMenu, ModeGameMenu>();
    // With ranks cleared, OpenTrackSelection supplies an empty dictionary unless a test has set
    // ranks of its own.
    State.GetState<ModeMenu>().CompetitionRanks = null;
  }

  /// <summary>
  /// Each access reads the config again from UserConfigState, so writes made through it reach the
  /// live config.
  /// </summary>
  XmlGameUserConfig User { get { return (XmlGameUserConfig)State.GetState<UserConfigState>().Config(); } }

  /// <summary>
  /// Track, sunny weather and race type are written before the race state is added to the root. The
  /// screen is returned after one frame.
  /// </summary>
  string Open(RaceType type, string track = Slope.Name)
  {
    User.TrackName = track;
    User.Weather = (int)Weather.SUN;
    User.RaceType = (int)type;
    root.AddChild(race);
    return Frames(1);
  }

  static string Click(string text, int frames = 3)
  {
    // Labels and disabled elements are skipped. When several elements match, the last one listed
    // is clicked.
    var shown = EngineLoop.Screen.Last(d => d.Enabled && d.Text == text && d.Kind != "label");
    // Clicks the rectangle's centre: a rect at (100, 200) sized 80 × 20 is clicked at (140, 210).
    EngineLoop.Click(shown.Rect.x + shown.Rect.width / 2f, shown.Rect.y + shown.Rect.height / 2f);
    return Frames(frames);
  }

  static string Key(KeyCode key)
  {
    EngineLoop.Press(key);
    return Frames(3);
  }

  /// <summary>Runs frames, with the key held; the screen after them.</summary>
  static string Frames(int count, KeyCode key = KeyCode.None)
  {
    // The key is held for exactly the frames about to run.
    if (key != KeyCode.None)
      EngineLoop.Hold(key, count);
    for (int i = 0; i < count; i++)
      EngineLoop.Frame();
    // One element per line, so an assertion ending in "\n" matches a whole element's text.
    return string.Join("\n", EngineLoop.Screen);
  }

  /// <summary>Runs frames for the seconds, at the player's pace.</summary>
  static string Wait(double seconds)
  {
    // Paced by a stopwatch with 30 ms sleeps, so 0.2 s gives about six or seven frames. One more
    // frame then produces the returned screen.
    for (var watch = System.Diagnostics.Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < seconds; System.Threading.Thread.Sleep(30))
      Frames(1);
    return Frames(1);
  }

  /// <summary>Skis down, tucked or not, until the finished screen shows the ranking.</summary>
  string RunToTheFinish(KeyCode key)
  {
    // Runs at most 1200 frames while the play state is open, then 160 more so the finished screen
    // can show its ranking.
    for (int i = 0; i < 1200 && State.GetState<RacePlayState>().IsOpen(); i++)
      Frames(1, key);
    return Frames(160);
  }

  [Fact]
  public void PlayFromTheMenuOpensTheRaceThroughTheLoadingScreenAndTheStartMenuGoesBackToTheMenu()
  {
    // The base root is destroyed so a full Game starts from its own start screen, edition choice
    // and licence.
    Object.Destroy(root.gameObject);
    var game = new GameObject("Game").AddComponent<Game>();
    Frames(3);
    Click("Start");
    Frames(10);
    Click("Austria");
    Assert.Contains("Play", Click("OK"));
    User.TrackName = Slope.Name;
    User.RaceType = (int)RaceType.TRAINING;
    State.GetState<ModeMenu>().StartModePlay();
    // StartModePlay goes through the loading state, which must be open straight away. After ten
    // frames the race's start menu replaces the main menu.
    Assert.True(State.GetState<LoadingState>().IsOpen());
    string start = Frames(10);
    Assert.Contains("Start", start);
    Assert.DoesNotContain("Play", start);
    Assert.False(State.GetState<ModeMenu>().IsOpen());

    Click("Menu");
    string menu = Frames(10);
    Assert.Contains("Play", menu);
    Assert.DoesNotContain("Start", menu);
    Assert.False(race.IsOpen());
    game.CloseChildren();
    Object.Destroy(game.gameObject);
  }

  [Fact]
  public void ATrainingRunCountsDownShowsTimeAndSpeedAndItsBestRunIsTheGhostOfTheNext()
  {
    Assert.Contains("Start", Open(RaceType.TRAINING));
    Assert.Contains("Press a key to start", Click("Start"));
    // Holding the up key for 30 frames gets past the countdown, so the racing HUD with time and
    // speed shows.
    string racing = Frames(30, KeyCode.UpArrow);
    Assert.DoesNotContain("Press a key to start", racing);
    Assert.Contains("HudTimeSingle", racing);
    Assert.Contains(" km/h", racing);
    Assert.Contains("HudRacing", Frames(70, KeyCode.UpArrow));

    string finished = RunToTheFinish(KeyCode.UpArrow);
    Assert.Equal(Vector3.one, race.CurrentTrack().CameraObject.transform.localScale);
    int best = race.CurrentTrack().PlayerSkier.RaceResult.FinalTime;
    string time = RaceGameState.FormatTime(best);
    Assert.Contains("Training", finished);
    // The finished screen shows the best time in the label at (660, 164).
    Assert.Contains("label      (660,164 140x20)             " + time, finished);
    string ghost = User.TrainingGhosts.Single().Data;
    IRaceResult stored;
    // The stored training ghost loads back as a race result with the same final time.
    Assert.True(IRaceResult.TryLoad(ghost, out stored));
    Assert.Equal(best, stored.FinalTime);

    Assert.Contains("DefaultUser:     " + time, Click("Restart"));
    // After Restart the track holds the player and the ghost.
    Assert.Equal(2, race.CurrentTrack().Skiers.Count);
    Key(KeyCode.Return);
    // Running without the up key held is slower, so the new time is above the best. The ghost's
    // data must stay unchanged, and the old best keeps rank 1.
    finished = RunToTheFinish(KeyCode.None);
    Assert.True(race.CurrentTrack().PlayerSkier.RaceResult.FinalTime > best);
    Assert.Contains("label      (230,164 40x20)              1\n", finished);
    Assert.Contains("label      (230,194 40x20)              2\n", finished);
    Assert.Contains("label      (660,164 140x20)             " + time, finished);
    Assert.Equal(ghost, User.TrainingGhosts.Single().Data);

    Click("Start menu");
    Click("Settings");
    Click("Ghost");
    // Show ghost toggles to "No".
    Assert.Contains("label      (280,146 100x20)             No", Click("Show ghost"));
    Click("Replay my ghost");
    Assert.True(race.IsLocalGame());
    // Replaying the ghost must end with the best run's final time.
    Assert.Equal(best, RunToTheFinish(KeyCode.None).Length > 0 ? race.CurrentTrack().PlayerSkier.RaceResult.FinalTime : 0);
    Click("Start menu");
    Click("Settings");
    Click("Ghost");
    Click("Delete");
    // Delete removes the stored ghost and also turns ShowGhost off.
    Assert.Empty(User.TrainingGhosts);
    Assert.False(User.ShowGhost);
  }

  [Fact]
  public void ATrainingRunOnRidgeFinishesWithATimeOfItsOwn()
  {
    Open(RaceType.TRAINING, "Ridge");
    Click("Start");
    string finished = RunToTheFinish(KeyCode.UpArrow);
    IRaceResult result = race.CurrentTrack().PlayerSkier.RaceResult;
    // The Ridge track records three checkpoint times. Its ghost is stored under "Ridge".
    Assert.Equal(3, result.CheckpointTimes.Count);
    Assert.Contains("label      (660,164 140x20)             " + RaceGameState.FormatTime(result.FinalTime), finished);
    Assert.Equal("Ridge", User.TrainingGhosts.Single().Track);
  }

  [Fact]
  public void TheBackKeyPausesTheRunWhichResumesAfterACountdownRestartsOrIsReplayed()
  {
    Open(RaceType.TRAINING);
    Click("Start");
    Frames(60, KeyCode.UpArrow);
    PhysicsSkier skier = race.CurrentTrack().PlayerSkier;
    // Escape opens the pause menu. The skier's Z must not change over the next 30 frames.
    string paused = Key(KeyCode.Escape);
    Assert.Contains("Restart", paused);
    Assert.Contains("Start menu", paused);
    float position = skier.GetPosition().Z;
    Frames(30);
    Assert.Equal(position, skier.GetPosition().Z);

    // A second Escape resumes with a countdown whose first label reads "3" at 0.2 s. By 3.2 s
    // later the pause menu is gone and the skier moves again.
    Assert.Contains("label      (462,354 100x60)             3", Key(KeyCode.Escape) + Wait(0.2));
    Assert.DoesNotContain("Restart", Wait(3.2));
    Frames(10, KeyCode.UpArrow);
    Assert.True(skier.GetPosition().Z > position);

    Key(KeyCode.Escape);
    // Replay turns the run into a local game whose skier still advances.
    Click("Replay");
    Assert.True(race.IsLocalGame());
    Frames(90);
    Assert.True(race.CurrentTrack().PlayerSkier.GetPosition().Z > 0f);

    Key(KeyCode.Escape);
    Click("Restart");
    // Restart leaves local play and resets the physics clock to zero.
    Assert.False(race.IsLocalGame());
    Assert.Equal(0f, race.CurrentTrack().PhysicsWorld.GetElapsedTime());
    Key(KeyCode.Escape);
    Assert.Contains("Settings", Click("Start menu"));
  }

  /// <summary>What the engine reported as exceptions while the action ran.</summary>
  static string Errors(Action action)
  {
    var errors = new System.IO.StringWriter();
    // Engine exceptions are read from standard error, so it is redirected into a StringWriter
    // while the action runs and reopened with AutoFlush afterwards.
    Console.SetError(errors);
    action();
    Console.SetError(new System.IO.StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
    return errors.ToString();
  }

  [Fact]
  public void TappingTheRestartCornerDuringARunStartsItAgain()
  {
    Open(RaceType.TRAINING);
    Click("Start");
    Frames(100, KeyCode.UpArrow);
    // (50, 30) is the restart corner. Tapping it must raise no exception, reset the physics clock
    // and show a zero time.
    Assert.DoesNotContain("EXCEPTION", Errors(() => { EngineLoop.Click(50, 30); Frames(3); }));
    Assert.Equal(0f, race.CurrentTrack().PhysicsWorld.GetElapsedTime());
    Assert.Contains("DefaultUser:     0:00.000", Frames(3));
  }

  [Fact]
  public void RaceOptionsAreKeptPerTrackAndWeatherAndUploadedAsTheStartMenuClosesWhenLoggedIn()
  {
    server.Handle("command=register&nick=alice&pass=" + b.AppLog.GetStringIdentifierChecksum("secret1") + "&email=a@mail.example&firstname=Alice&lastname=Smith&fk_country=1&male=0");
    State.GetState<ProfileController>().SelectOrAddProfile("alice", b.AppLog.GetStringIdentifierChecksum("secret1"));
    bool backToMenu = false;
    // The flag is set once the race adds a child, which marks the way back to the menu.
    race.ChildAddedCallback = () => backToMenu = true;
    Open(RaceType.TRAINING);

    Assert.Contains("Close", Click("Settings"));
    string ski = Click("Carve +");
    // The label at (230, 146) must read one above the settings' Speed.
    Assert.Contains("label      (230,146 60x20)              " + (race.GetSkierSettings().Speed + 1), ski);
    Click("Controls");
    Assert.Contains("label      (280,146 100x20)             Off", Click("Tilt steering"));
    Click("Close");
    var profile = State.GetState<ProfileController>().Config();
    Assert.Equal("False", profile.Controls["TiltSteering"]);
    // Settings are keyed by track plus weather: Slope in sunny weather gives "SlopeSUN", holding
    // "speed-0-turns".
    Assert.Equal(race.GetSkierSettings().Speed + "-0-" + race.GetSkierSettings().Turns, profile.Settings["SlopeSUN"]);

    Click("Menu");
    // Waits up to 100 × 0.1 s in real time, since the upload goes over the network.
    for (int i = 0; i < 100 && !backToMenu; i++)
      Wait(0.1);
    Assert.True(backToMenu);
    // The server's stored properties must include the appearance and the controls.
    string properties = server.Handle("command=authorize&nickname=alice&password=" + b.AppLog.GetStringIdentifierChecksum("secret1") + "&sessionid=0\ncommand=getproperty");
    Assert.Contains("(appearance,", properties);
    Assert.Contains("(controls,", properties);
  }

  [Fact]
  public void ACrashInACompetitionRunDisqualifiesItWithTheReason()
  {
    Open(RaceType.QUALIFYING);
    race.SetGame(7, 900f);
    Click("Start");
    // Holds left and up together for up to 300 frames, until the disqualified state opens.
    for (int i = 0; i < 300 && !State.GetState<RaceDisqualifiedState>().IsOpen(); i++)
    {
      EngineLoop.Hold(KeyCode.LeftArrow, 1);
      Frames(1, KeyCode.UpArrow);
    }
    string disqualified = Frames(3);
    Assert.Contains("You crashed: the run is disqualified.", disqualified);
    Assert.Contains("Settings", Click("OK"));
  }

  [Fact]
  public void AMissedGateDisqualifiesACompetitionRunThoughAGatePassedInTheSameFrame()
  {
    Open(RaceType.QUALIFYING);
    race.SetGame(7, 900f);
    Click("Start");
    Frames(30, KeyCode.UpArrow);
    // A missed gate and a passed gate are queued for the same frame. The frame must raise no
    // exception, and the missed gate still disqualifies.
    race.CurrentTrack().PlayerSkier.Events.AddRange(new TrackCurveDefaults[] { new FlagMissedEvent(0, false), new FlagPassedEvent(false, 80f) });
    Assert.DoesNotContain("EXCEPTION", Errors(() => Frames(1)));
    Assert.Contains("You missed a gate: the run is disqualified.", Frames(3));
  }

  /// <summary>The track selection on the track, with the activation list as if the maker's signed list had been
  /// fetched before and decoded to it, and the player's tournament ranks as fetched at the login.</summary>
  string OpenTrackSelection(string track, params XmlTrackActivatorEntry[] activations)
  {
    User.TrackName = track;
    var hidden = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
    // Both fields are private. The user's container and the menu get the same list, so the
    // selection needs no fetch.
    typeof(XmlTrackActivatorContainer).GetField("mXml", hidden).SetValue(User.TrackActivation, new XmlTrackActivator { Tracks = activations });
    typeof(TrackSelectionMenu).GetField("activations", hidden).SetValue(State.GetState<TrackSelectionMenu>(), activations);
    if (State.GetState<ModeMenu>().CompetitionRanks == null)
      State.GetState<ModeMenu>().CompetitionRanks = new System.Collections.Generic.Dictionary<int, RankInfo>();
    root.AddChild<TrackSelectionMenu>();
    return Frames(3);
  }

  static XmlTrackActivatorEntry Qualifier(int trackId, bool enabled, DateTime start)
  {
    // StartTime is milliseconds since the Unix epoch in UTC: one second after it is 1000.
    return new XmlTrackActivatorEntry { TrackId = trackId, IsQualifier = true, Enabled = enabled, StartTime = (long)(start.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds };
  }

  [Fact]
  public void ATrackIsFreeWhileItsQualifierIsEnabledOrHasStartedAndLockedUntilItsStartOtherwise()
  {
    DateTime start = DateTime.Now.AddDays(2);
    // Track 1's qualifier is enabled and started yesterday, so it is free. Track 2's is disabled
    // and starts in two days, so it is locked.
    string slope = OpenTrackSelection("Slope", Qualifier(1, true, DateTime.Now.AddDays(-1)), Qualifier(2, false, start));
    Assert.Contains("Training", slope);
    Assert.Contains("Qualifying", slope);
    Assert.DoesNotContain("Locked", slope);
    string ridge = Click(">");
    Assert.DoesNotContain("Training", ridge);
    Assert.Contains("Locked", ridge);
    // The locked screen shows the qualifier's start in the "g" format of the culture resolved for
    // de-AT and the user's language.
    Assert.Contains(start.ToString("g", b.CultureResolver.GetCultureInfo("de-AT", User.Language)), ridge);
    root.CloseChildren();

    // A disabled qualifier whose start has already passed leaves the track free.
    Assert.Contains("Training", OpenTrackSelection("Ridge", Qualifier(2, false, DateTime.Now.AddMinutes(-1))));
  }

  [Fact]
  public void BeforeAnyQualifierStartsTheTrackLastActivatedStaysChosenAndNoNewTrackIsAnnounced()
  {
    User.LastActivatedTrack = Slope.Name;
    // The only qualifier has not started, so no new track is announced and the chosen track stays
    // the last activated one.
    string selection = OpenTrackSelection(Slope.Name, Qualifier(2, false, DateTime.Now.AddDays(2)));
    Assert.DoesNotContain("A new track is open", selection);
    Assert.Equal(Slope.Name, User.TrackName);
  }

  [Fact]
  public void WithADemoTrackAnotherTracksRaceButtonsOpenTheFullVersionWhoseStoreButtonOpensItsAddress()
  {
    string packages = System.IO.Path.Combine("Assets", "AppConfig", "Packages.xml");
    // Marks Slope as the demo track in the working folder's Packages.xml. The config is then
    // reloaded and the edition set again so the change takes effect.
    System.IO.File.WriteAllText(packages, System.IO.File.ReadAllText(packages).Replace("GameId=\"SkiChallenge\"", "GameId=\"SkiChallenge\" DemoTrack=\"Slope\""));
    ConfigApp.ForceLoad();
    root.AddChild<EditionSettings>();
    State.GetState<EditionSettings>().SetEdition("AT");
    OpenTrackSelection("Ridge", Qualifier(1, true, DateTime.Now), Qualifier(2, true, DateTime.Now));

    string fullVersion = Click("Training");
    Assert.Contains("This track is part of the full version.", fullVersion);
    var opened = new System.IO.StringWriter();
    // The store button's opened address is logged to standard error, so the log is captured around
    // the click.
    Console.SetError(opened);
    Click("Get the full version");
    Console.SetError(new System.IO.StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
    Assert.Contains("OpenURL https://www.skichallenge.example/store?platform=StandaloneLinux&id=skichallenge", opened.ToString());
    Assert.DoesNotContain("full version.", Click("Cancel"));
    Assert.Contains("Training", Click("<"));
    // After Cancel and going back, the full-version state has no GUI.
    Assert.Null(State.GetState<FullVersionState>().GetGui());
  }

  // online competition

  void LogIn(string nick)
  {
    server.Handle("command=register&nick=" + nick + "&pass=" + b.AppLog.GetStringIdentifierChecksum("secret1") + "&email=" + nick + "@mail.example&firstname=A&lastname=B&fk_country=1&male=0");
    State.GetState<ProfileController>().SelectOrAddProfile(nick, b.AppLog.GetStringIdentifierChecksum("secret1"));
  }

  string ServerAnswer(string nick, string commands)
  {
    // An authorize line comes first, newline-separated, so the following commands run as that
    // user.
    return server.Handle("command=authorize&nickname=" + nick + "&password=" + b.AppLog.GetStringIdentifierChecksum("secret1") + "&sessionid=0\n" + commands);
  }

  /// <summary>Runs frames at the player's pace until the condition holds (the network answers in real time).</summary>
  static string WaitFor(Func<bool> done)
  {
    // Waits up to 300 × about 0.02 s in real time before rendering three frames.
    for (int i = 0; i < 300 && !done(); i++)
      Wait(0.02);
    return Frames(3);
  }

  static string Finished()
  {
    // Done only when the finished state is open and its ranking is visible, which comes after the
    // server answers.
    return WaitFor(() => State.GetState<RaceFinishedState>().IsOpen() && State.GetState<RaceFinishedState>().CanvasRankingRoot.Visible);
  }

  [Fact]
  public void AQualifyingRunRacesAServerGameThatIsSentAndRankedAndItsGhostRacesBesideTheNext()
  {
    string log = Errors(() =>
    {
      LogIn("alice");
      Open(RaceType.QUALIFYING);
      Click("Start");
      WaitFor(() => State.GetState<RacePlayState>().IsOpen());
    });
    // The login is logged with the password masked, and the checksum must not appear in the log.
    Assert.Contains("command=login&nick=alice&password=***", log);
    Assert.DoesNotContain(b.AppLog.GetStringIdentifierChecksum("secret1"), log);
    // The first qualifying run has no ghost, so one skier is on the track.
    Assert.Single(race.CurrentTrack().Skiers);
    RunToTheFinish(KeyCode.UpArrow);
    string finished = Finished();
    string time = RaceGameState.FormatTime(race.CurrentTrack().PlayerSkier.RaceResult.FinalTime);
    Assert.Contains("Qualifying", finished);
    Assert.Contains("label      (320,164 240x20)             alice", finished);
    Assert.Contains("label      (660,164 140x20)             " + time, finished);
    // The server's ranking must hold the run under rank 1 with its final time.
    Assert.Contains("(1,alice," + race.CurrentTrack().PlayerSkier.RaceResult.FinalTime + ",", ServerAnswer("alice", "command=getranking&track=1&weather=0&maxquantity=9"));

    Click("Restart");
    WaitFor(() => State.GetState<RacePlayState>().IsOpen());
    // On restart, the run just sent races beside the player as a ghost.
    Assert.Equal(2, race.CurrentTrack().Skiers.Count);
  }

  [Fact]
  public void AFinishedQualifyingRunShowsTheBonusCodeBeforeTheRanking()
  {
    LogIn("alice");
    server.BonusCode = "SKI-7731";
    Open(RaceType.QUALIFYING);
    Click("Start");
    WaitFor(() => State.GetState<RacePlayState>().IsOpen());
    RunToTheFinish(KeyCode.UpArrow);
    Assert.Contains("Your bonus code: SKI-7731", WaitFor(() => State.GetState<MessageState>().IsOpen()));
    // The bonus-code message comes first, and the ranking stays hidden until OK.
    Assert.False(State.GetState<RaceFinishedState>().CanvasRankingRoot.Visible);
    Click("OK");
    Assert.Contains("label      (320,164 240x20)             alice", Finished());
  }

  [Fact]
  public void AnOnlineGhostIsPickedByItsModeAndReplayedAndAnUnknownOneIsRefused()
  {
    LogIn("alice");
    Open(RaceType.QUALIFYING);
    Click("Start");
    WaitFor(() => State.GetState<RacePlayState>().IsOpen());
    RunToTheFinish(KeyCode.UpArrow);
    Finished();
    Click("Start menu");

    Click("Settings");
    Assert.Contains("The next better", Click("Ghost"));
    // Each click on "Ghost type" moves to the next mode: the next better, the best, by rank, by
    // name.
    Assert.Contains("The best", Click("Ghost type"));
    Assert.Contains("By rank", Click("Ghost type"));
    Assert.Contains("By name", Click("Ghost type"));
    // Clicks into the name field that the by-name mode shows.
    EngineLoop.Click(160, 251);
    EngineLoop.Type("nobody");
    Frames(3);
    Click("Replay");
    Assert.Contains("There is no such ghost.", WaitFor(() => State.GetState<MessageState>().IsOpen()));
    Click("OK");

    // Six backspaces erase "nobody" before the real nick is typed.
    EngineLoop.Type("\b\b\b\b\b\balice");
    Frames(3);
    Click("Replay");
    WaitFor(() => State.GetState<RacePlayState>().IsOpen());
    Assert.True(race.IsLocalGame());
    // The replayed ghost is the one stored under the typed nick.
    Assert.Equal("alice", race.CurrentTrack().PlayerSkier.RaceResult.Track.Name);
  }

  [Fact]
  public void TheCalendarHasNoSeasonSoTheTracksStayLockedAndAnOnlineRaceIsToldThereIsNoCompetition()
  {
    LogIn("alice");
    User.TrackName = Slope.Name;
    root.AddChild<TrackSelectionMenu>();
    Frames(3);
    string locked = WaitFor(() => !State.GetState<StateNetworkTransfer>().IsOpen());
    Assert.Contains("Locked", locked);
    Assert.DoesNotContain("Qualifying", locked);

    var menu = State.GetState<TrackSelectionMenu>();
    menu.ButtonQualification.OnClick(menu.ButtonQualification);
    Assert.Contains("There is no competition on Slope.", WaitFor(() => State.GetState<MessageState>().IsOpen()));
    Assert.Contains("Locked", Click("OK"));
  }

  [Fact]
  public void ATournamentShowsItsDatesAndStandingAndItsRaceIsSentUnderItsId()
  {
    LogIn("alice");
    // Reads the game id from the newgame answer and sends a 20000 ms run under it, so the player
    // has a result before the tournament.
    string game = System.Text.RegularExpressions.Regex.Match(ServerAnswer("alice", "command=newgame&track=1&weather=1"), "newgame&result=0&0=(\\d+)").Groups[1].Value;
    ServerAnswer("alice", "command=sendgame&credit=" + game + "&data=none&time=20000");
    DateTime start = DateTime.Now.AddHours(-1), end = DateTime.Now.AddHours(1);
    // The tournament runs from one hour ago to one hour ahead. Its threshold of 30000 ms is shown
    // as 0:30.000.
    server.Tournaments.Add(new Server.Tournament { Id = 5, Title = "Cup", Track = 1, Weather = (int)Weather.SNOW, Threshold = 30000, Start = start, End = end });
    var tournament = Qualifier(1, true, start);
    tournament.Id = 5;
    tournament.IsQualifier = false;
    tournament.WeatherId = (int)Weather.SNOW;
    // 7200000 ms is the two hours between the start and the end.
    tournament.EndTime = tournament.StartTime + 7200000;
    tournament.QualificationThreshold = 30000;
    // Choosing a race mode adds the race state directly.
    State.GetState<ModeMenu>().GotoModePlayAction = () => root.AddChild(race);

    var ranks = new GetRankInfoCommand(null);
    State.GetState<StateNetworkTransfer>().AddCommand(ranks);
    root.AddChild<StateNetworkTransfer>();
    WaitFor(() => !State.GetState<StateNetworkTransfer>().IsOpen());
    // Ranks are fetched through the network transfer state first, so the selection shows the
    // player's tournament standing.
    State.GetState<ModeMenu>().CompetitionRanks = ranks.RankInfos;
    string selection = OpenTrackSelection("Slope", Qualifier(1, true, start), tournament);
    IFormatProvider culture = b.CultureResolver.GetCultureInfo("de-AT", "en");
    Assert.Contains("label      (600,190 360x20)             " + end.ToString("g", culture), selection);
    Assert.Contains("label      (290,490 160x20)             0:30.000", selection);
    // About an hour is left, so the countdown reads 0:59 and some seconds.
    Assert.Contains("The tournament ends in 0:59:", selection);
    Click("Tournament");
    WaitFor(() => race.IsOpen());
    Assert.Equal(RaceType.TOURNAMENT, race.RaceType);
    // The race carries the tournament's id and weather, so the run is sent under that id.
    Assert.Equal(5, race.TournamentId);
    Assert.Equal(Weather.SNOW, race.Weather);
    State.GetState<TrackSelectionMenu>().Close();
    WaitFor(() => !State.GetState<LoadingState>().IsOpen());
    Click("Start");
    WaitFor(() => State.GetState<RacePlayState>().IsOpen());
    RunToTheFinish(KeyCode.UpArrow);
    Assert.Contains("Tournament", Finished());
    Assert.Contains("(1,alice," + race.CurrentTrack().PlayerSkier.RaceResult.FinalTime + ",", ServerAnswer("alice", "command=getranking&tournamentid=5&maxquantity=9"));
  }

  [Fact]
  public void TheMessageOfTheDayShowsAtTheFirstQualifyingOnlyAndItsOkGoesOnToTheRace()
  {
    LogIn("alice");
    server.MessageOfTheDay = "The season opens on Friday.";
    int plays = 0;
    // Counts mode starts, so the test can see that none happens before the message is confirmed.
    State.GetState<ModeMenu>().GotoModePlayAction = () => plays++;
    OpenTrackSelection("Slope", Qualifier(1, true, DateTime.Now.AddDays(-1)));
    Click("Qualifying");
    Assert.Contains("The season opens on Friday.", WaitFor(() => State.GetState<MessageState>().IsOpen()));
    Assert.Equal(0, plays);
    Click("OK");
    Assert.Equal(1, plays);
    Assert.Equal((int)RaceType.QUALIFYING, User.RaceType);

    Click("Qualifying");
    // The second Qualifying click starts the race without showing the message again.
    Assert.DoesNotContain("The season opens on Friday.", WaitFor(() => plays == 2));
  }

  [Fact]
  public void WithTheUpdateCheckOnACurrentVersionGoesOnToTheRaceAndAnOutdatedOneIsToldToUpdate()
  {
    LogIn("alice");
    bool play = false;
    State.GetState<ModeMenu>().GotoModePlayAction = () => play = true;
    OpenTrackSelection("Slope", Qualifier(1, true, DateTime.Now.AddDays(-1)));
    Click("Qualifying");
    WaitFor(() => play);
    Assert.Equal((int)RaceType.QUALIFYING, User.RaceType);

    play = false;
    // The server now reports a newer main bundle, so the next check must ask the player to update.
    server.MainBundleVersion = 2;
    Object.Destroy(State.GetState<Persistence.OnlineUpdateManager>().gameObject);
    Click("Qualifying");
    Assert.Contains("A new version of Ski Challenge is out", WaitFor(() => State.GetState<UpdateCheckMenu>().GetGui() != null && State.GetState<UpdateCheckMenu>().Text.Caption.Length > 40));
    Click("Cancel");
    Assert.False(State.GetState<UpdateCheckMenu>().IsOpen());
    Assert.False(play);

    // answered after the waiting dialog showed
    Object.Destroy(State.GetState<Persistence.OnlineUpdateManager>().gameObject);
    // Only one frame runs after the click. The 700 ms sleep lets the answer arrive while the
    // waiting dialog shows, and the update dialog must then offer Retry.
    Click("Qualifying", 1);
    System.Threading.Thread.Sleep(700);
    Assert.Contains("A new version of Ski Challenge is out", WaitFor(() => State.GetState<UpdateCheckMenu>().GetGui() != null && State.GetState<UpdateCheckMenu>().Text.Caption.Length > 40));
    Assert.Contains(EngineLoop.Screen, d => d.Kind == "button" && d.Text == "Retry");
  }

  [Fact]
  public void TheNetworkDialogOfCommandsQueuedWithoutALoginClosesOnCancel()
  {
    // A command is queued with no profile logged in. Cancel on the network dialog must close the
    // transfer state.
    State.GetState<StateNetworkTransfer>().AddCommand(new GetRankInfoCommand(null));
    root.AddChild<StateNetworkTransfer>();
    WaitFor(() => State.GetState<StateNetworkTransfer>().GetGui() != null);
    Click("Cancel");
    Assert.False(State.GetState<StateNetworkTransfer>().IsOpen());
  }
}
