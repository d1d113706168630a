using System;
using Client.Screens;
using GameServer;
using SkiRacing;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// A race in-process: the game server stand-in on a free port, a fresh working folder with the game's config
/// pointing at it, a root with the game's services and the bundles they loaded, and a scene that holds the track,
/// its crash map and the skier model.
/// </summary>
public abstract class RaceScene : IDisposable
{
  protected readonly Server server = new Server(0);
  protected readonly State root = new GameObject("Root").AddComponent<State>();
  /// <summary>
  /// Field initializers run before the constructor body, so race is fetched before the server
  /// starts.
  /// </summary>
  protected readonly RaceGameState race = State.GetState<RaceGameState>();
  readonly GameObject[] scene;

  protected RaceScene()
  {
    server.Start();
    // The working directory is process-wide. The config loads below read this folder, which points
    // at this server.
    System.IO.Directory.SetCurrentDirectory(new PlayerRun(server.Port).Folder);
    // Instances left by an earlier test are destroyed. OnlineUpdateManager is added again below,
    // under this root.
    Object.Destroy(State.GetState<UserConfigState>().gameObject);
    Object.Destroy(State.GetState<ProfileController>().gameObject);
    Object.Destroy(State.GetState<StateNetworkTransfer>().gameObject);
    Object.Destroy(State.GetState<Persistence.OnlineUpdateManager>().gameObject);
    ConfigApp.ForceLoad();
    ConfigProject.ForceLoad();
    root.AddChild<EditionSettings>();
    // The edition is set before the bundles load.
    State.GetState<EditionSettings>().SetEdition("AT");
    scene = new[] { new GameObject("Track"), SkierTests.CrashMap(), SkierTests.SkierModel() };
    root.AddChild<Protocols.ProtocolUpdater>();
    root.AddChild<App.AssetBundles.AssetBundleManager>();
    root.AddChild<Persistence.OnlineUpdateManager>();
    LoadBundles(root);
  }

  /// <summary>The splash loads the bundles the build ships with, the track's data among them, as at the game's start.</summary>
  internal static void LoadBundles(ControlNode root)
  {
    root.AddChild<Persistence.SplashState>();
    // At most 100 frames. A splash still open after them does not fail here.
    for (int i = 0; i < 100 && State.GetState<Persistence.SplashState>().IsOpen(); i++)
      EngineLoop.Frame();
  }

  public virtual void Dispose()
  {
    server.Stop();
    root.CloseChildren();
    State.GetState<LoadingState>().Close();
    Object.Destroy(root.gameObject);
    foreach (GameObject o in scene)
      Object.Destroy(o);
  }
}
