// The Unity player's part: creates the game object with the game's start component (Game, the root
// state), runs the engine's frame loop at 30 frames a second and reads commands from standard input,
// one a line, printing the screen after each:
//   screen | click <text shown on a button> | click <x> <y> | type <text> (\b erases) | key <KeyCode>
//   hold <KeyCode> <frames> | wait <frames> | quit
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Player
{
  const int SettleFrames = 3;

  public static void Main()
  {
    new GameObject("Game").AddComponent<Game>();
    Run(SettleFrames);
    Print();
    string line;
    while (!Application.HasQuit && (line = Console.ReadLine()) != null)
    {
      string[] words = line.Trim().Split(' ', 2);
      string argument = words.Length > 1 ? words[1].Trim() : string.Empty;
      switch (words[0])
      {
        case "screen":
          break;
        case "click":
          Click(argument);
          break;
        case "type":
          EngineLoop.Type(argument.Replace("\\b", "\b"));
          break;
        case "key":
          EngineLoop.Press(Key(argument));
          break;
        case "hold":
          string[] hold = argument.Split(' ');
          EngineLoop.Hold(Key(hold[0]), int.Parse(hold[1]));
          Run(int.Parse(hold[1]));
          break;
        case "wait":
          Run(int.Parse(argument));
          break;
        case "quit":
          Application.Quit();
          break;
        case "":
          continue;
        default:
          Console.WriteLine("unknown command: " + words[0]);
          continue;
      }
      if (!Application.HasQuit)
        Run(SettleFrames);
      Print();
    }
    EngineLoop.Quit();
  }

  static KeyCode Key(string name)
  {
    return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
  }

  /// <summary>Clicks the centre of the topmost enabled control showing the text, or at x y.</summary>
  static void Click(string target)
  {
    string[] xy = target.Split(' ');
    float x, y;
    if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
    {
      EngineLoop.Click(x, y);
      return;
    }
    var shown = EngineLoop.Screen.LastOrDefault(d => d.Enabled && d.Text == target && d.Kind != "label") ?? EngineLoop.Screen.LastOrDefault(d => d.Text == target);
    if (shown == null)
      Console.WriteLine("nothing shows \"" + target + "\"");
    else
      EngineLoop.Click(shown.Rect.x + shown.Rect.width / 2f, shown.Rect.y + shown.Rect.height / 2f);
  }

  /// <summary>Runs frames at the player's pace.</summary>
  static void Run(int frames)
  {
    for (int i = 0; i < frames && !Application.HasQuit; i++)
    {
      var watch = Stopwatch.StartNew();
      EngineLoop.Frame();
      int left = (int)(Time.FrameStep * 1000f - watch.ElapsedMilliseconds);
      if (left > 0)
        Thread.Sleep(left);
    }
  }

  static void Print()
  {
    Console.WriteLine("--- frame " + Time.frameCount + (Application.HasQuit ? " (quit)" : string.Empty) + " ---");
    foreach (var drawn in EngineLoop.Screen)
      Console.WriteLine(drawn);
    Console.Out.Flush();
  }
}
