/*
 * Options screen whose tab buttons each get a click handler when present. The first present of the
 * game, graphics, sound and controls tabs decides which page is added as the initial child. Tab
 * clicks replace that child page through ChangeChildState. The ModeMenu help button is hidden
 * while this screen is open and shown again on disable.
 */
using System;

using b;
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace Client.Screens
{
  public class OptionsMenu : State
  {
    public Button ButtonBack;
    /// <summary>
    /// All four tab buttons may be null, so each is checked, and the later tabs only add a page
    /// when every earlier tab is missing.
    /// </summary>
    [PlatformAttribute(new MagicPlatform[] { })]
    public Button ButtonControls;
    [PlatformAttribute(new MagicPlatform[] { })]
    public Button ButtonGame;
    [PlatformAttribute(new MagicPlatform[] { })]
    public Button ButtonGraphics;
    [PlatformAttribute(new MagicPlatform[] { })]
    public Button ButtonSound;

    public override void OnDisable2()
	  {
      State.GetState< ModeMenu >().SetHelpEnabled(true);
      base.OnDisable2();
	  }

	  public override void OnEnable2()
	  {
      base.OnEnable2();
      base.SetGui(GuiReader.LoadGui("StateMenuOptions"));
      this.ButtonBack.OnClick = this.ShowConnecting;
		  if (this.ButtonGame != null)
      {
			  this.ButtonGame.OnClick = this.OnGameButton;
			  this.AddChild< GameOptionsMenu >();
		  }

		  if (this.ButtonGraphics != null)
      {
			  this.ButtonGraphics.OnClick = this.OnGraphicsButton;
        
        // Example: with no game button and a graphics button, ResolutionOptions becomes the first
        // page and the sound and controls tabs add none.
        if (this.ButtonGame == null)
        {
          this.AddChild< ResolutionOptions >();
        }
		  }

		  if (this.ButtonSound != null)
      {
			  this.ButtonSound.OnClick = this.OnSoundButton;
        
        if (this.ButtonGame == null
          && this.ButtonGraphics == null)
        {
          this.AddChild< SoundOptions >();
        }
		  }

		  if (this.ButtonControls != null)
      {
			  this.ButtonControls.OnClick = this.OnControlsButton;
        
        if (this.ButtonGame == null
          && this.ButtonGraphics == null
          && this.ButtonSound == null)
        {
          this.AddChild< ControlsOptionsMenu >();
        }
		  }

      State.GetState< ModeMenu >().SetHelpEnabled(false);
    }

    public override void OnBackPressed(ref Boolean consumed)
    {
      // The back key is handled only when the Back button is visible and active; otherwise
      // consumed is left as it was passed in.
      if (this.ButtonBack != null && this.ButtonBack.Visible && this.ButtonBack.IsActive)
      {
        consumed = true;
        this.ChangeState< MainMenu >();
      }
    }

    private void ChangeChildState< TType >() where TType : State
    {
      // Only child 0 is examined. Nothing happens when there is no child or when the page is
      // already of type TType; otherwise that page changes into the TType state.
      State childState = this.GetChild(0) as State;
      if (childState != null && !(childState is TType))
      {
        childState.ChangeState(State.GetState< TType >());
      }
    }

    private void ShowConnecting(Button obj)
    {
      this.ChangeState< MainMenu >();
    }

    private void OnGameButton(Button obj)
    {
      this.ChangeChildState< GameOptionsMenu >();
    }

    private void OnGraphicsButton(Button obj)
    {
      this.ChangeChildState< ResolutionOptions >();
    }

    private void OnSoundButton(Button obj)
    {
      this.ChangeChildState< SoundOptions >();
    }

    private void OnControlsButton(Button obj)
    {
      this.ChangeChildState< ControlsOptionsMenu >();
    }
  }
}
