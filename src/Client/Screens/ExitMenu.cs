/*
 * Exit confirmation screen. Back and the back key close this state, and the exit button calls
 * AppLog.Exit.
 */
using System;

using b;
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace Client.Screens
{
  public class ExitMenu : State
  {
    public Button ButtonBack;
    public Button ButtonExit;

    public override void OnEnable2()
    {
      base.OnEnable2();
      base.SetGui(GuiReader.LoadGui("StateMenuExit"));
      this.ButtonBack.OnClick = this.ShowConnecting;
      this.ButtonExit.OnClick = this.Exit;
      this.UpdateCommadQueueState = true;
    }

    public override void OnBackPressed(ref Boolean consumed)
    {
      consumed = true;
      this.Close();
    }

    private void ShowConnecting(Button obj)
    {
      this.Close();
    }

    private void Exit(Button obj)
    {
      AppLog.Exit();
    }
  }
}
