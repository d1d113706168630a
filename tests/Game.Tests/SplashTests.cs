using System;
using System.IO;
using System.Linq;
using Persistence;
using UnityEngine;
using Xunit;

/// <summary>The start screen and the download failed dialog, which nothing in the game opens: the test opens
/// them under a root state.</summary>
[Collection("working folder")]
public class SplashTests : IDisposable
{
  class Root : State
  {
  }

  readonly Root root = new GameObject("Root").AddComponent<Root>();

  public SplashTests()
  {
    Directory.SetCurrentDirectory(new PlayerRun().Folder);
    ConfigApp.Load();
    EngineLoop.Frame();
  }

  public void Dispose()
  {
    root.Close();
    UnityEngine.Object.Destroy(root.gameObject);
  }

  static string Shown()
  {
    return string.Join("\n", EngineLoop.Screen);
  }

  static void Click(string text)
  {
    EngineLoop.Drawn button = EngineLoop.Screen.Last(d => d.Kind == "button" && d.Text == text);
    EngineLoop.Click(button.Rect.x + 1, button.Rect.y + 1);
    EngineLoop.Frame();
  }

  [Fact]
  public void TheStartButtonOpensTheSplashAndCloses()
  {
    var start = root.AddChild<StartScreenState>();
    EngineLoop.Frame();
    Assert.Contains("button     (0,0 1024x768)               Start", Shown());

    Click("Start");
    Assert.False(start.IsOpen());
    Assert.Same(root, State.GetState<Cp>().GetParent());
  }

  [Fact]
  public void DownloadFailedRetriesByClosingAndCancelEndsTheGame()
  {
    var failed = root.AddChild<DownloadFailedState>();
    EngineLoop.Frame();
    Assert.Contains(EngineLoop.Screen, d => d.Kind == "label" && d.Text == "Download failed" && d.Rect.y == 648);

    Click("Retry");
    Assert.False(failed.IsOpen());
    Assert.False(Application.HasQuit);

    root.AddChild(failed);
    EngineLoop.Frame();
    Click("Cancel");
    Assert.True(Application.HasQuit);
  }
}
