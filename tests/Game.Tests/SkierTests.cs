/*
 * Builds a generated test track and runs the skier physics through scripted engine frames to check
 * finishes, crashes, missed gates, replays, raycasts, gate crossings, result serialization, curve
 * lengths and skier settings. Slope.Write produces the track's three protobuf data files:
 * collision grid, curve and gates. The SkierTests constructor enters the player's working folder,
 * loads config and bundles, builds the scene objects a race expects and adds the race state, and
 * Dispose tears it all down. Race drives frames through EngineLoop, holding keys and ending the
 * race the way the race screen does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Client.Screens;
using GameServer;
using Magic.Game.Common.User;
using ProtoBuf;
using Protocols;
using SkiRacing;
using Jitter;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The track "Slope" (Physic/Slope in the bundle Assets/Raw/PhysicSlope.unity3d): a straight 15° slope, 30 m wide,
/// from z = -20 to 260 m, its curve down the middle from z = 0 to 200 m and four gates 8 m wide at z = 40, 80, 120
/// and 160 m. The track "Ridge" (in PhysicRidge.unity3d) is written the same way, 20° steep, its gates 1 m to the
/// right and left in turn.
/// </summary>
public static class Slope
{
  public const string Name = "Slope";

  /// <summary>
  /// Ground height falls as z grows, by the tangent of the slope angle: at 15°, tan ≈ 0.268, so z =
  /// 50 gives about -13.4 m.
  /// </summary>
  public static float Height(float z, float degrees = 15) { return -z * (float)Math.Tan(degrees * Math.PI / 180); }

  /// <summary>Writes the track's data files, as the editor does, with the project's types and protobuf: the slope
  /// so steep, its gates shifted by the offset to the right and left in turn.</summary>
  public static void Write(string folder, float degrees = 15, float offset = 0)
  {
    // Places a point on the slope at the requested angle, so the mesh, curve nodes and gate poles
    // all lie on the same surface.
    Vector3 Ground(float x, float z) { return new Vector3(x, Height(z, degrees), z); }
    // Two triangles, 0-1-2 and 0-2-3, split the 30 m by 280 m rectangle from corner (-15, -20) to
    // (15, 260) along its diagonal.
    var mesh = new Mesh { vertices = new[] { Ground(-15, -20), Ground(-15, 260), Ground(15, 260), Ground(15, -20) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };
    // The physics world's own shape factory turns the mesh into a grid body, and Build must run
    // before its engineShape is read and saved.
    var grid = (MeshBodyBuilder)new UnityPhysicsWorld().shapeFactory.CreateBodyMeshShape(mesh, null);
    grid.Build();
    Save(folder, "PhysicTrack.bytes", new Dictionary<string, List<GridData>> { { TrackPhysics.TRACK_COLL_NAME, new List<GridData> { (GridData)grid.engineShape } } });

    // Two nodes at z = 0 and 200 on the centre line give a straight curve down the slope.
    var spline = new GameObject("TrackCurve").AddComponent<DSplineController>();
    foreach (float z in new[] { 0f, 200f })
    {
      Transform node = new GameObject("Node").transform;
      node.parent = spline.transform;
      node.position = Ground(0, z);
    }
    // Start runs on the controller before TrackCurve is built from it; only the curve is kept, and
    // the game object is destroyed once it has been read.
    spline.Start();
    var curve = new TrackCurve(spline, 1f, false);
    Object.Destroy(spline.gameObject);
    Save(folder, "PhysicTrackCurve.bytes", curve);

    var gates = new List<FlagGate>();
    for (int i = 0; i < 4; i++)
    {
      // Gate i sits at z = 40, 80, 120, 160, with its centre shifted to +offset for even i and
      // -offset for odd i; with offset 1 the centres are 1, -1, 1, -1.
      float z = 40 + 40 * i, x = i % 2 == 0 ? offset : -offset;
      // Poles sit 4 m either side of the centre. SplinePosition is the curve length at the
      // centre-line point of the same z; for gate 1 that is 80 / cos 15° ≈ 82.8 m, which rounds to
      // 83.
      gates.Add(new FlagGate(i, new PositionSample(Ground(x + 4, z)), new PositionSample(Ground(x - 4, z))) { SplinePosition = curve.LengthFromPosition(new PositionSample(Ground(0, z))) });
    }
    Save(folder, "PhysicFlags.bytes", gates);
  }

  static void Save<T>(string folder, string file, T data)
  {
    // File.Create overwrites any existing file; the using block closes the stream once protobuf
    // has written it.
    using (var stream = File.Create(Path.Combine(folder, file)))
      Serializer.Serialize(stream, data);
  }
}

/// <summary>
/// xUnit never runs tests of one collection in parallel, and these tests change the process-wide
/// current directory.
/// </summary>
[Collection("working folder")]
public class SkierTests : IDisposable
{
  /// <summary>A skier whose last move the test sets.</summary>
  class Probe : PhysicsSkier
  {
    public Probe(PhysicManager track, IRaceResult result) : base("Probe", "SkierModel", track.PhysicsWorld, result, Weather.SUN, track, false, null)
    {
    }

    /// <summary>
    /// Both points lie at height 0, so a gate check sees only the horizontal segment from (x0, z0)
    /// to (x1, z1).
    /// </summary>
    public void Move(float x0, float z0, float x1, float z1)
    {
      PreviousPosition = new PositionSample(x0, 0, z0);
      Position = new PositionSample(x1, 0, z1);
    }
  }

  /// <summary>
  /// Parent of the settings, bundle, update and race states; Dispose closes them through it.
  /// </summary>
  readonly ControlNode root = new GameObject("Root").AddComponent<ControlNode>();
  readonly RaceGameState race = State.GetState<RaceGameState>();
  readonly GameObject[] scene;

  /// <summary>The race on the slope in sunshine, with what the track's and the skier's scenes would hold.</summary>
  public SkierTests()
  {
    // Every later load resolves against the player's folder from here on.
    Directory.SetCurrentDirectory(new PlayerRun().Folder);
    ConfigApp.Load();
    root.AddChild<EditionSettings>();
    State.GetState<EditionSettings>().SetEdition("AT");
    root.AddChild<App.AssetBundles.AssetBundleManager>();
    root.AddChild<Persistence.OnlineUpdateManager>();
    // The bundles are loaded before the scene objects and the race state are created.
    RaceScene.LoadBundles(root);
    // Kept so Dispose can destroy the track placeholder, crash map and skier model.
    scene = new[] { new GameObject("Track"), CrashMap(), SkierModel() };
    // The user config names the track, weather and race type before the race state is added and
    // the first frame runs.
    var user = State.GetState<UserConfigState>().Config();
    user.TrackName = Slope.Name;
    user.Weather = (int)Weather.SUN;
    user.RaceType = (int)RaceType.TRAINING;
    root.AddChild(race);
    EngineLoop.Frame();
  }

  public void Dispose()
  {
    // Children are closed first, then the scene objects, then the root itself.
    root.CloseChildren();
    foreach (GameObject o in scene)
      Object.Destroy(o);
    Object.Destroy(root.gameObject);
  }

  /// <summary>The crash map: the slope is white (piste) all over.</summary>
  internal static GameObject CrashMap()
  {
    // The map stays inactive while its components are attached and is activated only once the
    // FeatureMap has its bitmap.
    var map = new GameObject("posMap0") { active = false };
    // The two vertices span the slope's x range (-15 to 15) and z range (-20 to 260) at height 0.
    map.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(-15, 0, -20), new Vector3(15, 0, 260) } };
    var bitmap = new Texture2D(2, 2);
    // Four white pixels, so every point in the 2×2 bitmap reads the same.
    bitmap.SetPixels(new[] { Color.white, Color.white, Color.white, Color.white });
    map.AddComponent<FeatureMap>().Bitmap = bitmap;
    map.active = true;
    return map;
  }

  /// <summary>The skier model: the camera target and the sound sources of its base setup.</summary>
  internal static GameObject SkierModel()
  {
    var model = new GameObject("SkierModel");
    var setup = model.AddComponent<SkierBaseSetup>();
    setup.CamTarget = Part(model, "CamTarget");
    setup.SoundSki = Part(model, "SoundSki");
    setup.SoundLanding = Part(model, "SoundLanding");
    setup.SoundCrashing = Part(model, "SoundCrashing");
    Part(model, "Skier").gameObject.AddComponent<Animation>();
    return model;
  }

  /// <summary>
  /// Every part, CamTarget included, gets an AudioSource and is parented under the model.
  /// </summary>
  static Transform Part(GameObject model, string name)
  {
    var part = new GameObject(name);
    part.AddComponent<AudioSource>();
    part.transform.parent = model.transform;
    return part.transform;
  }

  static IRaceResult NewResult(int credit)
  {
    // Beginner settings for Slope in sunshine; the credit given here is read back by the
    // serialization test.
    var settings = new SkierSettings { TrackName = Slope.Name, Weather = Weather.SUN };
    settings.ApplyBeginner();
    return new IRaceResult(RaceData.DataType.DATATYPE_TRAINING, credit, new TrackInfo { Name = "Tester" }, new SpeedInfo(), settings);
  }

  /// <summary>
  /// Runs the race's skier from the start for the given frames, live (recording the keys held all along)
  /// or replaying the result. The race ends as the race screen ends it: at the finish, a crash or a missed gate.
  /// </summary>
  PhysicsSkier Race(IRaceResult result, bool live, int frames, params KeyCode[] keys)
  {
    PhysicManager track = race.CurrentTrack();
    // Replay mode is set before Prepare, so the same result is either recorded into or played
    // back.
    race.SetReplayMode(!live);
    race.Prepare(result);
    race.InitGhostRecording();
    track.StartRace();
    // Each key is held for the whole run; keys held beforehand, as in the missed-gate test, add to
    // these.
    foreach (KeyCode key in keys)
      EngineLoop.Hold(key, frames);
    for (int i = 0; i < frames; i++)
    {
      EngineLoop.Frame();
      PhysicsSkier skier = track.PlayerSkier;
      // The end check applies only once the track has started. A finish, a crash or a stop each
      // end the race on the frame they are seen.
      if (track.IsStarted && (skier.HasFinished() || skier.Status == Skier.SkierStatus.CRASHING || skier.IsStopped()))
        track.FinishRace();
    }
    // One more frame runs after the loop before the skier is returned.
    EngineLoop.Frame();
    return track.PlayerSkier;
  }

  [Fact]
  public void StraightDownTheSkierPassesTheGatesAndFinishesWithItsTimes()
  {
    IRaceResult result = NewResult(17);
    // 600 frames of UpArrow alone, with no steering.
    PhysicsSkier skier = Race(result, true, 600, KeyCode.UpArrow);

    Assert.Equal(Skier.SkierStatus.FINISHED, skier.Status);
    Assert.False(skier.IsStopped());
    Assert.Equal(0, result.Penalties);
    Assert.Empty(skier.Events.OfType<FlagMissedEvent>());
    Assert.Equal(3, result.CheckpointTimes.Count);
    Assert.True(result.CheckpointTimes[0] > 3000 && result.CheckpointTimes[0] < result.CheckpointTimes[1] && result.CheckpointTimes[1] < result.CheckpointTimes[2]);
    Assert.Equal(result.CheckpointTimes[2], result.FinalTime);
    // Without steering, the skier ends within 1 m of the centre line.
    Assert.InRange(skier.GetPosition().X, -1f, 1f);
  }

  [Fact]
  public void SteeredOffTheLineTheSkierLeavesThePisteBeforeTheFirstGateAndCrashes()
  {
    IRaceResult result = NewResult(17);
    // Holding LeftArrow with UpArrow takes the skier past the piste edge at x = -15 before the
    // first gate at z = 40.
    PhysicsSkier skier = Race(result, true, 600, KeyCode.UpArrow, KeyCode.LeftArrow);

    Assert.Equal(Skier.SkierStatus.CRASHING, skier.Status);
    Assert.Single(skier.Events.OfType<CrashEvent>());
    Assert.Equal(1, result.Penalties);
    Assert.Equal(0f, skier.GetSpeed());
    Assert.True(skier.GetPosition().X < -15f && skier.GetPosition().Z < 40f);
    Assert.Empty(result.CheckpointTimes);
    Assert.Equal(0, result.FinalTime);
  }

  [Fact]
  public void ARunSteeredPastAGateIsReplayedFromItsResultMissingTheSameGateAtTheSameTimeAndPlace()
  {
    IRaceResult result = NewResult(5);
    // RightArrow is held for only the first 150 frames, while Race holds UpArrow for all 600.
    EngineLoop.Hold(KeyCode.RightArrow, 150);
    FlagMissedEvent missed = Race(result, true, 600, KeyCode.UpArrow).Events.OfType<FlagMissedEvent>().Single();
    // Time and position are read right after the live run, before the replay resets them.
    float time = race.CurrentTrack().PhysicsWorld.GetElapsedTime();
    PositionSample position = race.CurrentTrack().PlayerSkier.GetPosition();

    // No keys are held; the replay moves only from what the live run recorded in the result.
    PhysicsSkier replay = Race(result, false, 600);

    Assert.Equal((missed.Flag, missed.Behind), replay.Events.OfType<FlagMissedEvent>().Select(e => (e.Flag, e.Behind)).Single());
    Assert.Equal(time, race.CurrentTrack().PhysicsWorld.GetElapsedTime());
    Assert.Equal(position, replay.GetPosition());
  }

  [Fact]
  public void RayCastFromAboveHitsTheTrackMeshOnTheSlope()
  {
    PhysicManager track = race.CurrentTrack();
    track.Reset();

    // At x = 3 the ray lies inside the 30 m width and should meet the ground at Slope.Height(50) ≈
    // -13.4; at x = 20 it lies outside ±15 and should hit nothing.
    Assert.True(track.PhysicsWorld.Raycast(out RayHit hit, new PositionSample(3, 100, 50), new PositionSample(3, -100, 50)));
    Assert.Equal(Slope.Height(50), hit.position.Y, 3);
    Assert.Equal(0, hit.contactInfo.contactCount);
    Assert.Same(track.TrackPhysics.Collections["trackColl"][0], hit.body);
    Assert.False(track.PhysicsWorld.Raycast(out hit, new PositionSample(20, 100, 50), new PositionSample(20, -100, 50)));
  }

  [Fact]
  public void AGateIsPassedBetweenItsPolesMissedBesideThemAndHitAtThem()
  {
    var loader = new TrackCurveLoader(Slope.Name);
    Assert.True(loader.Load());
    var flags = new FlagLoader(Slope.Name, loader.Curve);
    Assert.True(flags.Load());
    FlagGate gate = flags.Flags[1];
    var probe = new Probe(race.CurrentTrack(), NewResult(1));
    FlagGate.GateCrossing crossing;

    // Gate 1 lies at z = 80 with its poles at x = 4 and -4. Stepping from z = 79 to 81 at x = 0.5
    // passes between them; x = 6 passes beyond the +4 pole (Behind), x = -6 beyond the -4 pole
    // (Ahead), and x = 3.9 within 0.1 m of a pole (Edge).
    probe.Move(0, 79, 0.5f, 81);
    Assert.True(gate.Intersect(probe, out crossing));
    Assert.Equal(FlagGate.GateCrossing.Within, crossing);
    probe.Move(6, 79, 6, 81);
    Assert.True(gate.Intersect(probe, out crossing));
    Assert.Equal(FlagGate.GateCrossing.Behind, crossing);
    probe.Move(-6, 79, -6, 81);
    Assert.True(gate.Intersect(probe, out crossing));
    Assert.Equal(FlagGate.GateCrossing.Ahead, crossing);
    probe.Move(3.9f, 79, 3.9f, 81);
    Assert.True(gate.Intersect(probe, out crossing));
    Assert.Equal(FlagGate.GateCrossing.Edge, crossing);
    // The step from z = 70 to 79 stops short of z = 80, so it meets no gate.
    probe.Move(0, 70, 0, 79);
    Assert.False(gate.Intersect(probe, out crossing));
    Assert.Equal(83f, gate.SplinePosition, 0);
    probe.Release();
  }

  [Fact]
  public void ARaceResultReadsBackFromItsProtobufText()
  {
    IRaceResult result = NewResult(42);
    // One steering event at 12 and one position state at 300 are recorded; both are read back
    // after loading.
    result.KeyEvents.AddEvent(12, (int)VehicleInput.Controls.STEERING, -1f);
    result.KeyEvents.AddState(300, new PositionSample(1, 2, 3));
    result.CheckpointTimes.AddRange(new[] { 4100, 8200 });
    result.FinalTime = 8200;

    Assert.True(IRaceResult.TryLoad(result.Serialize(), out IRaceResult read));
    Assert.Equal(42, read.Credit);
    Assert.Equal(8200, read.FinalTime);
    Assert.Equal(new[] { 4100, 8200 }, read.CheckpointTimes);
    Assert.True(read.GetSettings().Matches(result.GetSettings()));
    Assert.Equal(-1f, read.KeyEvents.GetEvent(0).Value);
    Assert.True(read.KeyEvents.ReadState(300, out PositionSample state));
    Assert.Equal(new PositionSample(1, 2, 3), state);
    // Text that is not a serialized result fails to load.
    Assert.False(IRaceResult.TryLoad("not a race", out read));

    var qualifying = new IRaceResult(RaceData.DataType.DATATYPE_QUALIFYING, 1, new TrackInfo(), new SpeedInfo(), result.GetSettings());
    qualifying.SetTopJump(80);
    // ResetFields clears the top jump set on a qualifying result.
    qualifying.ResetFields();
    Assert.Equal(0, qualifying.GetTopJump());
  }

  [Fact]
  public void ALengthOnTheTrackCurvesLastMetreIsFoundAgainFromItsFraction()
  {
    var loader = new TrackCurveLoader(Slope.Name);
    Assert.True(loader.Load());
    // 0.1 m short of the curve's end, about 207 m for the straight 15° curve; the length must come
    // back to 0 decimals through its fraction.
    float length = loader.Curve.TotalLength() - 0.1f;
    Assert.Equal(length, loader.Curve.ArcLengthAt(loader.Curve.FractionAtLength(length)), 0);
  }

  [Fact]
  public void SkierSettingsFromTheProfileAreKeptWhenValidAndOtherwiseBeginners()
  {
    XmlDictionary settings = State.GetState<ProfileController>().Config().Settings;
    // Profile values are keyed by track name plus weather and read as speed-jumps-turns.
    settings[Slope.Name + Weather.SUN] = "60-0-40";
    settings[Slope.Name + Weather.ICE] = "60-10-30";

    var valid = new SkierSettings(Slope.Name, Weather.SUN);
    var invalid = new SkierSettings(Slope.Name, Weather.ICE);
    var none = new SkierSettings(Slope.Name, Weather.SNOW);

    Assert.Equal((60, 0, 40), (valid.Speed, valid.Jumps, valid.Turns));
    Assert.True(valid.MatchesKey(Slope.Name, Weather.SUN));
    Assert.False(valid.MatchesKey(Slope.Name, Weather.ICE));
    // The ICE value, though it also sums to 100, falls back to the beginner split 75-0-25, as does
    // SNOW with no entry.
    Assert.Equal((75, 0, 25), (invalid.Speed, invalid.Jumps, invalid.Turns));
    Assert.Equal((75, 0, 25), (none.Speed, none.Jumps, none.Turns));
  }
}
