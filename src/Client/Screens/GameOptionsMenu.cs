/*
 * Options page that only loads the game options GUI; OptionsMenu adds it as the first child page
 * when a game button exists.
 */
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace Client.Screens
{
  public class GameOptionsMenu : State
  {
	  public override void OnEnable2()
    {
      this.SetGui(GuiReader.LoadGui("StateMenuOptionsGame"));
    }
  }
}
