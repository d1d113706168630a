/*
 * Main menu state that loads its GUI in late enable and routes every button click through
 * InvokeGuarded, which here just runs the action and can be overridden. The back key and the exit
 * button add ExitMenu as a child. Play adds a loading state to this menu and TrackSelectionState
 * to the parent.
 */
using UnityEngine;

using System;

using b;
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace Client.Screens
{
  public class MainMenu : State
  {
    public Button ButtonCredits;
    /// <summary>
    /// The platform list is empty and the field may be null, which is why OnLateEnable checks it.
    /// </summary>
    [PlatformAttribute(new MagicPlatform[] { })]
    public Button ButtonExit;
    public Button ButtonHelp;
    public Button ButtonOptions;
    public Button ButtonPlay;

    public override void OnBackPressed(ref Boolean consumed)
    {
      consumed = true;
      this.AddChild< ExitMenu >();
    }

	  protected override void OnLateEnable()
    {
		  base.OnLateEnable();
		  this.SetGui(GuiReader.LoadGui("StateMenuMain"));
		  this.ButtonOptions.OnClick = delegate { this.InvokeGuarded(delegate { this.ChangeState< OptionsMenu >(); }); };
		  this.ButtonHelp.OnClick = delegate { this.InvokeGuarded(delegate { this.ChangeState< HelpMenu >(); }); };
		  this.ButtonCredits.OnClick = delegate { this.InvokeGuarded(delegate { this.ChangeState< CreditsMenu >(); }); };
		  this.ButtonPlay.OnClick = delegate { this.InvokeGuarded(this.OnPlayButton); };

		  if (this.ButtonExit != null)
      {
			  this.ButtonExit.OnClick = delegate { this.InvokeGuarded(delegate { this.AddChild< ExitMenu >(); }); };
      }
	  }

	  protected virtual void InvokeGuarded(Action action)
    {
		  action.Invoke();
	  }

	  private void OnPlayButton()
    {
      this.AddChild< LoadingState >();
      // Track selection is added to the parent, next to this menu rather than inside it.
      this.GetParent().AddChild(State.GetState< TrackSelectionState >());
	  }
  }
}
