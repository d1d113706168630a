using b;
using Client.Screens;

namespace Network
{
  /// <summary>
  /// Keeps the user's settings: saves them and applies the language they name to every open layout.
  /// </summary>
  public class PersistenceState : State
  {
    public void Save()
    {
      // The config is read before saving, so the language applied below is the one just saved.
      var user = State.GetState<UserConfigState>().Config();
      State.GetState<UserConfigState>().Save();
      Localization.BeginUpdate();
      Localization.SetVariable("language", user.Language);
      Localization.EndUpdate();
      // Layouts are relocalized only after the language variable is set.
      Relocalize(root);
    }

    /// <summary>
    /// Walks the tree depth first. Each state with a layout applies localization, then its children
    /// are visited.
    /// </summary>
    private static void Relocalize(ControlNode node)
    {
      var state = node as State;
      if (state != null && state.GetGui() != null)
        state.GetGui().ApplyLocalization(true);
      node.ForEachChild(Relocalize);
    }
  }
}
