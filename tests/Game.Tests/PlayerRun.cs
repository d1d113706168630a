using System.Diagnostics;
using System.IO;

/// <summary>
/// Runs the game in the player (stubs/Player) in a folder of its own that sees the project's Assets,
/// feeding it commands; the folder keeps what the game saved for the next run.
/// </summary>
public class PlayerRun
{
  /// <summary>The first start's steps: the edition, then the licence.</summary>
  public static readonly string[] FirstStart = { "click Austria", "click OK" };

  public readonly string Folder = Directory.CreateTempSubdirectory().FullName;

  public PlayerRun()
  {
    string root = Path.GetDirectoryName(typeof(PlayerRun).Assembly.Location);
    while (!File.Exists(Path.Combine(root, "Game.sln")))
      root = Path.GetDirectoryName(root);
    Directory.CreateSymbolicLink(Path.Combine(Folder, "Assets"), Path.Combine(root, "Assets"));
  }

  /// <summary>The screens after the first start and each command.</summary>
  public string[] FromMainMenu(params string[] commands)
  {
    string[] screens = Screens(Run(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(FirstStart, commands))));
    return screens[FirstStart.Length..];
  }

  /// <summary>The screens the player printed.</summary>
  public string Run(params string[] commands)
  {
    var start = new ProcessStartInfo("dotnet", Path.Combine(Path.GetDirectoryName(typeof(PlayerRun).Assembly.Location), "Player.dll"))
    {
      WorkingDirectory = Folder,
      RedirectStandardInput = true,
      RedirectStandardOutput = true,
      RedirectStandardError = true
    };
    using (var player = Process.Start(start))
    {
      player.ErrorDataReceived += (sender, e) => { };
      player.BeginErrorReadLine();
      player.StandardInput.Write(string.Join("\n", commands) + "\n");
      player.StandardInput.Close();
      string output = player.StandardOutput.ReadToEnd();
      player.WaitForExit();
      return output;
    }
  }

  /// <summary>The screens of the output: the start, then one a command.</summary>
  public static string[] Screens(string output)
  {
    return output.Split("--- frame", System.StringSplitOptions.RemoveEmptyEntries);
  }

  public string Saved(string file)
  {
    return File.ReadAllText(Path.Combine(Folder, file));
  }
}
