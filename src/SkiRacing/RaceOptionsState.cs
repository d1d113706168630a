/*
 * Hosts the race options screen, with three category buttons and one child options state. Enabling
 * the screen clears both change flags, opens SkiOptions as the child and highlights its tab. A
 * category press swaps the child through ChangeState and moves the highlight to the matching
 * image. Children such as ControlOptionsState set the public change flags, and disabling the
 * screen closes the child.
 */
using System;
using Magic.Gui.Unity.Controls;
using U = global::StartMenu;

namespace SkiRacing
{
	public class RaceOptionsState : State
	{
		public Magic.Gui.Unity.Controls.Button ButtonCatControls;
		public Magic.Gui.Unity.Controls.Button ButtonCatGhost;
		public Magic.Gui.Unity.Controls.Button ButtonCatSki;
		public System.Boolean ControlsChanged;
		public Magic.Gui.Unity.Controls.Image ImageControlsSelected;
		public Magic.Gui.Unity.Controls.Image ImageGhostSelected;
		public Magic.Gui.Unity.Controls.Image ImageSkiSelected;
		public System.Boolean GhostChanged;
		private Magic.Gui.Unity.Controls.Button selectedButton;

		public RaceOptionsState() : base()
		{
		}

		public override void OnDisable2()
		{
			((ControlNode)this).CloseChildren();
			// Children are closed before the base disable runs.
			base.OnDisable2();
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			this.ControlsChanged = (this.GhostChanged = false);
			this.SetGui((global::b.ConsoleState)Magic.Gui.Unity.Reader.GuiReader.LoadGui("StateGameRaceOptions"));
			this.ButtonCatControls.OnClick = new System.Action<Magic.Gui.Unity.Controls.Button>(this.OnCategoryPressed);
			this.ButtonCatGhost.OnClick = new System.Action<Magic.Gui.Unity.Controls.Button>(this.OnCategoryPressed);
			this.ButtonCatSki.OnClick = new System.Action<Magic.Gui.Unity.Controls.Button>(this.OnCategoryPressed);
			this.AddChild<SkiOptions>();
			this.ImageSkiSelected.Visible = true;
			this.selectedButton = this.ButtonCatSki;
		}

		private void OnCategoryPressed(Magic.Gui.Unity.Controls.Button button)
		{
			// Pressing the already selected category does nothing.
			if (this.selectedButton == button)
			{
				return;
			}
			this.selectedButton = button;
			this.ImageSkiSelected.Visible = (this.ImageControlsSelected.Visible = (this.ImageGhostSelected.Visible = false));
			if (this.selectedButton == this.ButtonCatControls)
			{
				this.ChangeChildState<global::SkiRacing.ControlOptionsState>();
				this.ImageControlsSelected.Visible = true;
				return;
			}
			if (this.selectedButton == this.ButtonCatGhost)
			{
				this.ChangeChildState<RaceGhostOptions>();
				this.ImageGhostSelected.Visible = true;
				return;
			}
			if (this.selectedButton == this.ButtonCatSki)
			{
				this.ChangeChildState<SkiOptions>();
				this.ImageSkiSelected.Visible = true;
			}
		}

		private void ChangeChildState<TType>() where TType : State
		{
			// Only the first child is considered; nothing changes when there is no child state or
			// when it is already of the requested type.
			State state = ((ControlNode)this).GetChild(0) as State;
			if (state != null && !(state is TType))
			{
				state.ChangeState(State.GetState<TType>());
			}
		}
	}
}
