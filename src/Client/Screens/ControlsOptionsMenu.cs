/*
 * Options sub-page that runs the base enable logic and then loads the controls options GUI.
 */
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace Client.Screens
{
  public class ControlsOptionsMenu : State
  {
	  public override void OnEnable2()
    {
      base.OnEnable2();
      this.SetGui(GuiReader.LoadGui("StateMenuOptionsControls"));
    }
  }
}
