/*
 * Runs an AssetBundleManager in a temporary Game folder laid out like an installed game. The
 * constructor copies the project's AppConfig, adds scenes and a Common dependency, writes a
 * precached list and three asset sources (a Resources file, a bundle under Assets/Raw, one in the
 * bundles folder beside Game), reloads the configs and hangs the manager under a Root state. Each
 * test queues loads whose callbacks append to reported, runs frames until the expected reports
 * arrive, then checks their order, the assets found by path and the loading phases. xUnit runs the
 * tests of one collection one at a time, which these need because each changes the process's
 * current directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using App.AssetBundles;
using Persistence;
using UnityEngine;
using Xunit;

/// <summary>The asset bundle manager in a player: a bundle the build ships with (named in its precached list,
/// in the data folder), one in the bundles folder beside the game, and the game's config with a scene and a
/// dependency folder added.</summary>
[Collection("working folder")]
public class BundleTests : IDisposable
{
  /// <summary>
  /// A bare State that only serves as parent of the states under test.
  /// </summary>
  class Root : State
  {
  }

  readonly Root root = new GameObject("Root").AddComponent<Root>();
  readonly AssetBundleManager bundles;
  readonly List<string> reported = new List<string>();

  public BundleTests()
  {
    // Walks up from the test assembly to the folder holding Game.sln, whose AppConfig is copied.
    string project = Path.GetDirectoryName(typeof(BundleTests).Assembly.Location);
    while (!File.Exists(Path.Combine(project, "Game.sln")))
      project = Path.GetDirectoryName(project);
    // A new temporary folder per test with a Game subfolder as current directory, so the relative
    // paths below land there and ../skichallenge.Bundles is a sibling of Game.
    Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Directory.CreateTempSubdirectory().FullName, "Game")).FullName);
    Directory.CreateDirectory("Assets/AppConfig");
    foreach (string file in Directory.GetFiles(Path.Combine(project, "Assets", "AppConfig")))
      File.Copy(file, Path.Combine("Assets/AppConfig", Path.GetFileName(file)));
    // Inserts Scenes with Finish and Start in front of GameSettings in the copied Packages.xml.
    Write("Assets/AppConfig/Packages.xml", File.ReadAllText("Assets/AppConfig/Packages.xml")
      .Replace("<GameSettings ", "<Scenes><Scene Id=\"Finish\">Scenes/Finish</Scene><Scene Id=\"Start\">Scenes/Start</Scene></Scenes><GameSettings "));
    Write("Assets/AppConfig/Dependencies.xml", "<AppSectionDependencies><Dependencies><Dependency>Common</Dependency></Dependencies></AppSectionDependencies>");
    // The update manager is off here; the last test turns it on.
    Write(ConfigProject.ProjectFilePath, "<ProjectOptions><ProjectSectionApplication GsEnableUpdateManager=\"false\" /></ProjectOptions>");
    // Only Textures and the Finish scene are named as shipped with the build.
    Write(AssetBundleManager.PrecachedBundlesPath, "<PrecachedBundles><AssetBundles><Bundle>Textures</Bundle></AssetBundles>"
      + "<Scenes><Scene Id=\"Finish\">Scenes/Finish</Scene></Scenes></PrecachedBundles>");
    // Under the Common dependency folder; the first test finds it as Gui/Hint.txt.
    Write("Assets/Resources/Gui/Common/Hint.txt", "from the common folder");
    Bundle("Assets/Raw/Textures.unity3d", "Gui/Note.txt", "from the bundle");
    Bundle("../skichallenge.Bundles/Snow.unity3d", "Physic/Snow/Flakes.txt", "from the bundles folder");
    ConfigProject.ForceLoad();
    ConfigApp.ForceLoad();
    // Destroys the manager that existed before the configs were rewritten and asks GetState again
    // for the one the tests use.
    UnityEngine.Object.Destroy(State.GetState<AssetBundleManager>().gameObject);
    bundles = State.GetState<AssetBundleManager>();
    // One frame gives the live behaviours their Start, which EngineLoop sends once to each
    // behaviour not yet started.
    EngineLoop.Frame();
    root.AddChild<GameInfoState>();
    root.AddChild<OnlineUpdateManager>();
    root.AddChild(bundles);
  }

  public void Dispose()
  {
    root.Close();
    UnityEngine.Object.Destroy(root.gameObject);
  }

  static void Write(string file, string text)
  {
    Directory.CreateDirectory(Path.GetDirectoryName(file));
    File.WriteAllText(file, text);
  }

  /// <summary>A bundle: its folder with the index and one plain asset.</summary>
  static void Bundle(string folder, string asset, string text)
  {
    // The index names the one asset, whose text lies under the BundledAssetPrefix folder inside
    // the bundle folder.
    Write(Path.Combine(folder, "__INDEX__.xml"), "<AssetBundleContent><Names><Name>" + asset + "</Name></Names></AssetBundleContent>");
    Write(Path.Combine(folder, AssetBundleManager.BundledAssetPrefix, asset), text);
  }

  Action Report(string text)
  {
    return () => reported.Add(text);
  }

  /// <summary>Runs frames until the condition holds, giving the reads time; the loading phase after each.</summary>
  List<LoadingPhase> Frames(Func<bool> until)
  {
    // Records the phase before the first frame and after each. At most 200 frames with 5 ms sleeps
    // give background reads time; the loop then ends quietly and the asserts catch a timeout.
    var phases = new List<LoadingPhase> { root.GetLoadingPhase() };
    for (int i = 0; i < 200 && !until(); i++)
    {
      EngineLoop.Frame();
      phases.Add(root.GetLoadingPhase());
      Thread.Sleep(5);
    }
    return phases;
  }

  static string Text(string path)
  {
    var asset = AssetBundleManager.FindAsset(path) as TextAsset;
    return asset == null ? null : asset.text;
  }

  [Fact]
  public void ABundleNamedInTheConfigIsLoadedAndAMissingOneReportsItsError()
  {
    // Textures is in the precached list and Ice is in no source, so Ice's failure callback runs
    // and the log names version=-1. Until frames run, nothing from the bundle is found.
    bundles.LoadBundle(root, "Textures", Report("Textures loaded"), Report("Textures failed"));
    bundles.LoadBundle(root, "Ice", Report("Ice loaded"), Report("Ice failed"));
    Assert.Null(Text("Gui/Note.txt"));
    Frames(() => reported.Count == 2);

    Assert.Equal(new[] { "Textures loaded", "Ice failed" }, reported);
    Assert.Contains("could not download asset Ice, version=-1", Network.ConsoleLog.GetLogTail(false));
    Assert.Equal(new[] { "Gui/Note.txt" }, bundles.GetBundleContent("Textures"));
    Assert.Equal("from the bundle", Text("Gui/Note.txt"));
    Assert.Equal("from the common folder", Text("Gui/Hint.txt"));

    // Unloading takes the bundle's assets out of FindAsset.
    bundles.UnloadBundle("Textures");
    Assert.Null(Text("Gui/Note.txt"));
  }

  [Fact]
  public void ScenesAndPostLoadActionsFollowTheDownloadsWhoseProgressIsReported()
  {
    // Finish is requested twice, but only the first request's success is reported. The dropped
    // action and Later are cancelled before any frame, so their callbacks come first.
    bundles.LoadBundle(root, "Snow", Report("Snow loaded"), Report("Snow failed"));
    bundles.LoadScene(root, "Finish", Report("Finish loaded"), Report("Finish failed"), false);
    bundles.LoadScene(root, "Finish", Report("second Finish loaded"), Report("second Finish failed"), false);
    bundles.QueuePostLoadingAction(root, "Finish", () => { reported.Add("post-load action"); return true; }, Report("post-load done"), Report("post-load failed"));
    PostLoadingAction dropped = () => true;
    bundles.QueuePostLoadingAction(root, "Finish", dropped, Report("dropped done"), Report("dropped cancelled"));
    bundles.CancelPostLoadingAction(dropped);
    bundles.LoadBundle(root, "Later", Report("Later loaded"), Report("Later cancelled"));
    bundles.CancelBundleLoad(root, "Later");
    int downloaded, toBeDownloaded, done, loading;
    bundles.GetLoadingStatistics(out downloaded, out toBeDownloaded, out done, out loading);
    // Before any frame: nothing downloaded, 10485760 (10 × 1024 × 1024) to be downloaded, nothing
    // done and 3 loads pending.
    Assert.Equal(new[] { 0, 10485760, 0, 3 }, new[] { downloaded, toBeDownloaded, done, loading });

    List<LoadingPhase> phases = Frames(() => reported.Contains("post-load done") && root.GetLoadingPhase() == LoadingPhase.FINISHED);
    // Distinct keeps first-seen order, so the phases must run BUNDLES, POSTACTIONS, FINISHED and
    // nothing else.
    Assert.Equal(new[] { LoadingPhase.BUNDLES, LoadingPhase.POSTACTIONS, LoadingPhase.FINISHED }, phases.Distinct());
    Assert.Equal(new[] { "dropped cancelled", "Later cancelled", "Snow loaded", "Finish loaded", "post-load action", "post-load done" }, reported);
    Assert.Equal("from the bundles folder", Text("Physic/Snow/Flakes.txt"));
    Assert.Equal(1f, bundles.GetLoadingProgress(new[] { "Snow" }));
  }

  [Fact]
  public void ASceneThatNoSourceHoldsIsCancelledAndTheNextSceneStillLoads()
  {
    // With the update manager on, Start is in neither the precached list nor a bundle, so its load
    // fails, while Finish, in the precached list, still loads after it.
    Write(ConfigProject.ProjectFilePath, "<ProjectOptions><ProjectSectionApplication GsEnableUpdateManager=\"true\" /></ProjectOptions>");
    ConfigProject.ForceLoad();
    bundles.LoadScene(root, "Start", Report("Start loaded"), Report("Start failed"), false);
    bundles.LoadScene(root, "Finish", Report("Finish loaded"), Report("Finish failed"), false);
    Frames(() => reported.Count == 2);

    Assert.Equal(new[] { "Start failed", "Finish loaded" }, reported);
  }
}
