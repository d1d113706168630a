using System.Diagnostics;
using System.IO;

/// <summary>
/// Runs the game in the player (stubs/Player) in a folder of its own that sees the project's Assets
/// (each bundle of Assets/Raw linked on its own, so that a test can take one away), feeding it
/// commands; the folder keeps what the game saved for the next run.
/// </summary>
public class PlayerRun
{
  /// <summary>A start's steps: the start screen, then the frames in which the splash loads the bundles.</summary>
  public static readonly string[] Start = { "click Start", "wait 10" };

  /// <summary>The first start's steps: the start, the edition, then the licence.</summary>
  public static readonly string[] FirstStart = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(Start, new[] { "click Austria", "click OK" }));

  /// <summary>
  /// One folder per instance, kept across its runs so that saves carry over.
  /// </summary>
  public readonly string Folder = Directory.CreateTempSubdirectory().FullName;

  /// <summary>The game's config is copied, pointing at the game server's port.</summary>
  public PlayerRun(int serverPort = 8080)
  {
    string root = Path.GetDirectoryName(typeof(PlayerRun).Assembly.Location);
    // If no parent holds Game.sln, GetDirectoryName yields null at the root and Path.Combine
    // throws.
    while (!File.Exists(Path.Combine(root, "Game.sln")))
      root = Path.GetDirectoryName(root);
    Directory.CreateDirectory(Path.Combine(Folder, "Assets", "AppConfig"));
    Directory.CreateSymbolicLink(Path.Combine(Folder, "Assets", "Resources"), Path.Combine(root, "Assets", "Resources"));
    Directory.CreateDirectory(Path.Combine(Folder, "Assets", "Raw"));
    foreach (string bundle in Directory.GetDirectories(Path.Combine(root, "Assets", "Raw")))
      Directory.CreateSymbolicLink(Path.Combine(Folder, "Assets", "Raw", Path.GetFileName(bundle)), bundle);
    foreach (string file in Directory.GetFiles(Path.Combine(root, "Assets", "AppConfig")))
      File.WriteAllText(Path.Combine(Folder, "Assets", "AppConfig", Path.GetFileName(file)), File.ReadAllText(file).Replace("127.0.0.1:8080", "127.0.0.1:" + serverPort));
  }

  /// <summary>The screens after the first start and each command.</summary>
  public string[] FromMainMenu(params object[] steps)
  {
    return After(FirstStart, steps);
  }

  /// <summary>The screens of a later start after the splash and each command.</summary>
  public string[] Restart(params object[] steps)
  {
    return After(Start, steps);
  }

  /// <summary>The screens after the first steps and each command.</summary>
  string[] After(string[] first, object[] steps)
  {
    // Screens[0] is the opening screen, so index first.Length is the screen after the last first
    // step. For FirstStart that is 4, the main menu.
    return Screens(Run(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(first, steps))))[first.Length..];
  }

  /// <summary>The screens the player printed. A step is a command, or an action run once the screens
  /// before it were printed.</summary>
  public string Run(params object[] steps)
  {
    var start = new ProcessStartInfo("dotnet", Path.Combine(Path.GetDirectoryName(typeof(PlayerRun).Assembly.Location), "Player.dll"))
    {
      WorkingDirectory = Folder,
      RedirectStandardInput = true,
      RedirectStandardOutput = true,
      RedirectStandardError = true
    };
    var output = new System.Text.StringBuilder();
    // expected starts at 1 for the opening frame, and each command adds one.
    int printed = 0, expected = 1;
    using (var player = Process.Start(start))
    {
      // stderr is read and dropped so that its pipe cannot fill and stall the player.
      player.ErrorDataReceived += (sender, e) => { };
      player.OutputDataReceived += (sender, e) =>
      {
        lock (output)
        {
          output.AppendLine(e.Data);
          // Null data marks the end of output. Adding 1000 releases every step still waiting.
          if (e.Data == null || e.Data.StartsWith("--- frame"))
            printed += e.Data == null ? 1000 : 1;
          System.Threading.Monitor.PulseAll(output);
        }
      };
      player.BeginErrorReadLine();
      player.BeginOutputReadLine();
      foreach (object step in steps)
      {
        lock (output)
          while (printed < expected)
            System.Threading.Monitor.Wait(output);
        // An action prints no frame, so expected stays as it is.
        if (step is System.Action)
          ((System.Action)step)();
        else
        {
          player.StandardInput.WriteLine(step);
          player.StandardInput.Flush();
          expected++;
        }
      }
      player.StandardInput.Close();
      player.WaitForExit();
      lock (output)
        return output.ToString().Replace("\r\n", "\n");
    }
  }

  /// <summary>The screens of the output: the start, then one a command.</summary>
  public static string[] Screens(string output)
  {
    // RemoveEmptyEntries drops an empty piece, such as the one before a marker at the very start.
    return output.Split("--- frame", System.StringSplitOptions.RemoveEmptyEntries);
  }

  public string Saved(string file)
  {
    return File.ReadAllText(Path.Combine(Folder, file));
  }
}
