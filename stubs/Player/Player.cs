// The Unity player's part: creates the game object with the game's start component (Game, the root
// state), runs the engine's frame loop at 30 frames a second and reads commands from standard input,
// one a line, printing the screen after each:
//   screen | click <text shown on a button> | click <x> <y> | type <text> (\b erases) | key <KeyCode>
//   hold <KeyCode> <frames> | wait <frames> | quit
// Started as `checker <track> <Weather> <nick> <password> [tournament id]`, it plays the result checker's scene
// instead: the checker (RaceGame_client) with those fields and the game's services that it calls, running the
// frames until the checker is done (commands are still read) and printing the screen then.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GameServer;
using Magic.Game.Common.User;
using SkiRacing;
using UnityEngine;

public static class Player
{
  const int SettleFrames = 3;

  public static void Main(string[] args)
  {
    if (args.Length > 0 && args[0] == "checker")
    {
      Check(Checker(args));
      return;
    }
    new GameObject("Game").AddComponent<Game>();
    Run(SettleFrames);
    Print();
    string line;
    while (!Application.HasQuit && (line = Console.ReadLine()) != null)
      Command(line);
    EngineLoop.Quit();
  }

  /// <summary>Carries out a command and prints the screen after it; an empty or unknown one prints nothing.</summary>
  static void Command(string line)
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
        return;
      default:
        Console.WriteLine("unknown command: " + words[0]);
        return;
    }
    Run(SettleFrames);
    Print();
  }

  /// <summary>Runs the frames until the checker is done; a command typed meanwhile (such as the click that closes
  /// the network dialog) is carried out between two frames.</summary>
  static void Check(RaceGame_client checker)
  {
    var line = Task.Run(Console.ReadLine);
    while (checker.IsOpen() && !Application.HasQuit)
    {
      if (line.IsCompleted && line.Result != null)
      {
        Command(line.Result);
        line = Task.Run(Console.ReadLine);
      }
      Run(1);
    }
    Print();
    EngineLoop.Quit();
  }

  /// <summary>The checker's scene: a root with the services that the checker calls, opened as the game's root opens
  /// them, and the checker, opened on the track, in the weather and with the account and tournament given.</summary>
  public static RaceGame_client Checker(string[] args)
  {
    ConfigApp.Load();
    var root = new GameObject("Checker").AddComponent<State>();
    root.AddChild<Protocols.ProtocolUpdater>();
    root.AddChild<App.AssetBundles.AssetBundleManager>();
    root.AddChild<Persistence.OnlineUpdateManager>();
    root.AddChild<EditionSettings>();
    State.GetState<EditionSettings>().SetEdition(((XmlGameSettings)State.GetState<EditionSettings>().GameSettings).Editions[0]);
    b.Localization.SetVariable("language", State.GetState<EditionSettings>().Edition.Languages[0]);
    b.Localization.EndUpdate();
    var checker = State.GetState<RaceGame_client>();
    checker.Sd = args[1];
    checker.SE = (Weather)Enum.Parse(typeof(Weather), args[2], true);
    checker.Sc = args[3];
    checker.SC = args[4];
    if (args.Length > 5)
      checker.SD = int.Parse(args[5]);
    root.AddChild(checker);
    return checker;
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
