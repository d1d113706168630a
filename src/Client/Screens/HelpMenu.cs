/*
 * Help screen that hides the ModeMenu help button while open and shows it again on disable. Its
 * Back button returns to the main menu.
 */
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace Client.Screens
{
  public class HelpMenu : State
  {
    public Button ButtonBack;

    public override void OnDisable2()
	  {
      State.GetState< ModeMenu >().SetHelpEnabled(true);
      base.OnDisable2();
	  }

    public override void OnEnable2()
	  {
      base.OnEnable2();

      this.SetGui(GuiReader.LoadGui("StateMenuHelp"));
      this.ButtonBack.OnClick = this.ShowConnecting;

      State.GetState< ModeMenu >().SetHelpEnabled(false);
    }

    private void ShowConnecting(Button obj)
    {
      this.ChangeState< MainMenu >();
    }
  }
}
