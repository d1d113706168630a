/*
 * Scrolling credits screen that moves every Text control of its GUI upward by 30 units per second
 * of frame time. It returns to the main menu once all sections have left the top, on a mouse
 * click, or on Back. While it is shown, the ModeMenu content is hidden, and it is restored on
 * disable.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace Client.Screens
{
  public class CreditsMenu : State
  {
	  private LinkedList< Text > Sections;
	  private Single Top;

    public override void OnDisable2()
	  {
      State.GetState<ModeMenu>().SetContentEnabled(true);
      base.OnDisable2();
    }

	  public override void OnEnable2()
    {
		  this.SetGui(GuiReader.LoadGui("StateMenuCredits"));
      
      GetGui().ApplyLocalization(true);

      Control control = this.GetGui();

      if (control != null)
      {
        Sections = control.GetAllControlsByType< Text >();
        control.OnClick = this.UpdateCredits;
      }

		  // Restarting at 0 places each section at the bottom edge. With a screen height of 1080,
		  // after 10 seconds Top is 300 and each text's Top is 780.5.
		  Top = 0;

      UpdateCredits();
      
      State.GetState< ModeMenu >().SetContentEnabled(false);
    }

    public override void OnBackPressed(ref Boolean consumed)
    {
      consumed = true;
      
      this.ChangeState< MainMenu >();
    }

	  public override void OnUpdate2()
    {
      base.OnUpdate2();
      Top += Time.deltaTime * 30;
      UpdateCredits();
      if (Input.GetMouseButtonDown(0))
      {
        this.ChangeState< MainMenu >();
      }
    }

	  private void UpdateCredits()
    {
		  Boolean isUpdating = false;
      
      foreach (Text text in Sections)
      {
			  text.Top = Screen.height - Top + 0.5f;

			  // The flag stays true while any section still reaches below y = 0. Once none does,
			  // the credits end.
			  isUpdating |= text.rect.y + text.rect.height > 0;
		  }

		  if (!isUpdating)
		  {
        this.ChangeState< MainMenu >();
      }
	  }
  }
}
