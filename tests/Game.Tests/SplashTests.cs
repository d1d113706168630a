/*
 * Drives the game's boot through EngineLoop frames and clicks, reading each drawn item as a text
 * line. The first test runs the boot in-process from the start screen through the splash and
 * edition chooser. The other tests use PlayerRun scripts, in which each screens entry is the
 * screen after a step: they take away the Fonts bundle to reach the download failed dialog, or
 * mark packages on-demand so the splash has nothing to load.
 */
using System;
using System.IO;
using System.Linq;
using App.AssetBundles;
using Persistence;
using UnityEngine;
using Xunit;

/// <summary>The game's start: the start screen, then the splash that loads the bundles the build ships with
/// (Assets/Raw) before the edition chooser, and the download failed dialog when one of them is missing.</summary>
[Collection("working folder")]
public class SplashTests
{
  static string Shown()
  {
    // Each drawn item becomes one line, so assertions match its kind, rectangle and text together.
    return string.Join("\n", EngineLoop.Screen);
  }

  static void Click(string text)
  {
    // The last matching button is clicked one pixel inside its top-left corner, then one frame
    // runs so the click takes effect.
    EngineLoop.Drawn button = EngineLoop.Screen.Last(d => d.Kind == "button" && d.Text == text);
    EngineLoop.Click(button.Rect.x + 1, button.Rect.y + 1);
    EngineLoop.Frame();
  }

  [Fact]
  public void StartShowsTheSplashWhileTheShippedBundlesLoadThenTheBootGoesOn()
  {
    Directory.SetCurrentDirectory(new PlayerRun().Folder);
    ConfigApp.ForceLoad();
    ConfigProject.ForceLoad();
    var game = new GameObject("Game").AddComponent<Game>();
    EngineLoop.Frame();
    Assert.Contains("button     (0,0 1024x768)               Start", Shown());

    Click("Start");
    EngineLoop.Frame();
    Assert.DoesNotContain("Start", Shown());
    Assert.Contains("texture    (0,0 1024x768)               SplashLoading", Shown());
    Assert.Contains("0.0 / 0.0 MB", Shown());
    // Runs at most 100 frames while the splash is open, then one more so the next screen is drawn.
    for (int i = 0; i < 100 && State.GetState<SplashState>().IsOpen(); i++)
      EngineLoop.Frame();
    EngineLoop.Frame();
    Assert.Contains("Choose your edition", Shown());
    Assert.Contains("Fonts/Ubuntu21Bold.ttf", State.GetState<AssetBundleManager>().GetBundleContent("Fonts"));
    Assert.NotNull(AssetBundleManager.FindAsset("Physic/Slope/PhysicTrack.bytes"));

    Click("Austria");
    EngineLoop.Frame();
    Click("OK");
    EngineLoop.Frame();
    Assert.Contains("Play", Shown());
    game.CloseChildren();
    UnityEngine.Object.Destroy(game.gameObject);
  }

  [Fact]
  public void AMissingBundleOpensDownloadFailedWhereRetryLoadsAgainAndCancelEndsTheGame()
  {
    var player = new PlayerRun();
    string fonts = Path.Combine(player.Folder, "Assets", "Raw", "Fonts.unity3d");
    // With Fonts moved away the splash fails; the script's action moves it back before Retry, so
    // the second load succeeds.
    Directory.Move(fonts, fonts + ".away");
    string[] screens = PlayerRun.Screens(player.Run("click Start", "wait 10", (Action)(() => Directory.Move(fonts + ".away", fonts)), "click Retry", "wait 10"));
    Assert.Contains("SplashLoading", screens[2]);
    Assert.Contains("Download failed", screens[2]);
    Assert.Contains("Choose your edition", screens[4]);

    Directory.Move(fonts, fonts + ".away");
    screens = PlayerRun.Screens(player.Run("click Start", "wait 10", "click Cancel"));
    Assert.Contains("Download failed", screens[2]);
    Assert.Contains("(quit)", screens[3]);
  }

  [Fact]
  public void APackageThatShipsNoBundlesClosesTheSplashAtOnce()
  {
    var player = new PlayerRun();
    string packages = Path.Combine(player.Folder, "Assets", "AppConfig", "Packages.xml");
    // Every PRECACHED package becomes ONDEMAND, leaving the splash no shipped bundle to load.
    File.WriteAllText(packages, File.ReadAllText(packages).Replace("PRECACHED", "ONDEMAND"));
    string[] screens = PlayerRun.Screens(player.Run(PlayerRun.Start));
    Assert.Contains("Choose your edition", screens[2]);
  }
}
