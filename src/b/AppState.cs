using UnityEngine;

namespace b
{
  /// <summary>
  /// The application's state: its GUI skin.
  /// </summary>
  public class AppState : State
  {
    public GUISkin LF = GUI.skin;
    public GUISkin CanvasScene = GUI.skin;

    /// <summary>Whether a menu is over the race.</summary>
    public bool MenuActive;

    /// <summary>
    /// This is the instance GetState gives for AppState, or for the type registered for it.
    /// </summary>
    public static AppState Get()
    {
      return State.GetState<AppState>();
    }

    public static bool IsDesktopPlatform()
    {
      return AppLog.GetPlatform() == MagicPlatform.DESKTOP;
    }

    /// <summary>Starts the application again from its first scene.</summary>
    public void StartApp()
    {
      // Scene 0 is the first scene in the build; loading it this way unloads the current scene.
      Application.LoadLevel(0);
    }

    /// <summary>Ends the application.</summary>
    public void Quit()
    {
      AppLog.Exit();
    }

    /// <summary>Logs an error of the application's setup.</summary>
    public static void LogSetupError(string message)
    {
      AppLog.Error(message);
    }
  }
}
