/*
 * Consent screen that loads its GUI, sends Back to the signup menu and Next to registration, and
 * starts with Next inactive; nothing in this class turns Next back on.
 */
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace Client.Screens
{
  public class ConsentMenu : State
  {
    public Button ButtonBack;
    public Button ButtonNext;

    public override void OnEnable2()
    {
      this.UpdateCommadQueueState = true;
      base.SetGui(GuiReader.LoadGui("StateMenuAgb"));
      this.ButtonBack.OnClick = this.ShowProfileSelection;
      this.ButtonNext.OnClick = this.ShowRegistration;
      this.ButtonNext.IsActive = false;
    }

    private void ShowProfileSelection(Button obj)
    {
      this.ChangeState< SignupMenuState >();
    }

    private void ShowRegistration(Button obj)
    {
      // Save mode is set on the Registration state before the switch. LoginMenu clears the same
      // flag when it moves to registration after a login.
      State.GetState< Registration >().isSaveMode = true;
      this.ChangeState< Registration >();
    }
  }
}
