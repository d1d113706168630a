/*
 * Runs the dress color screen: a slider whose value is pushed into ModeGameMenu on each frame it
 * changes, and a customize panel that slides in and out over 0.25 seconds. Before the inherited
 * guarded action proceeds, an unsaved appearance on a non-default profile is sent to the server
 * through the network transfer state. The action resumes when that transfer closes. Opening the
 * screen shows the skier and closing it hides it; opening also asks for the license when it has
 * not been accepted.
 */
using System;
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Game.Common.Profile;
using UnityEngine;
using Client.Screens;
using GameServer;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace SkiRacing
{
	public class DressColorState : MainMenu
	{
		public Button ButtonToggleCustomize;

		public Canvas CanvasToggleCustomize;

		public Canvas CanvasToggleCustomizeLeft;

		public Slider SliderDressColor;

		private const float ToggleDuration = 0.25f;

		/// <summary>
		/// Null while the panel is still; true while it slides open, false while it slides closed.
		/// </summary>
		private bool? toggleDirection;

		/// <summary>
		/// 0 is fully closed and 1 is fully open.
		/// </summary>
		private float toggleProgress;

		/// <summary>
		/// Continuation held while the appearance upload runs; OnChildClosed invokes and clears it.
		/// </summary>
		private Action pendingDone;

		private float dressColor;

		protected override void InvokeGuarded(Action done)
		{
			XmlProfile xmlProfile = State.GetState<ProfileController>().Config();
			if (!xmlProfile.IsDefaultProfile)
			{
				bool? onlineSaved = xmlProfile.Settings.OnlineSaved;
				// Uploads only when OnlineSaved is explicitly false; null or true go straight to
				// the base action.
				if (!(onlineSaved.GetValueOrDefault() ? true : false) && onlineSaved.HasValue)
				{
					pendingDone = done;
					StateNetworkTransfer transfer = State.GetState<StateNetworkTransfer>();
					transfer.AddCommand(new SetPropertyRequest(Property.APPEARANCE, xmlProfile.Settings.ToString()));
					transfer.IsWaitingForReconnect = true;
					AddChild(transfer);
					return;
				}
			}
			base.InvokeGuarded(done);
		}

		public override void OnChildClosed(ControlNode node)
		{
			StateNetworkTransfer transfer = node as StateNetworkTransfer;
			// Only a transfer carrying a SetPropertyRequest, with a continuation pending,
			// completes the guarded action; any other closing falls through.
			if (transfer != null && transfer.GetCommand<SetPropertyRequest>() != null && pendingDone != null)
			{
				// Records the transfer's outcome in OnlineSaved, then resumes the held action
				// once.
				State.GetState<ProfileController>().Config().Settings.OnlineSaved = !transfer.GetIsDone();
				pendingDone();
				pendingDone = null;
			}
			else if (node is GameEditionChooserState)
			{
				XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)State.GetState<UserConfigState>().Config();
				if (!xmlGameUserConfig.AcceptedLicense)
				{
					AddChild<LicenseState>();
				}
			}
			base.OnChildClosed(node);
		}

		public override void OnDisable2()
		{
			base.OnDisable2();
			State.GetState<ModeGameMenu>().SetContentEnabled(false);
		}

		public override void OnEvent(object evt, ref bool consumed)
		{
			PropertyReference reference = evt as PropertyReference;
			// A server change to the appearance property reloads the color from the profile.
			if (reference != null && reference.Kind == Property.APPEARANCE)
			{
				State.GetState<ModeGameMenu>().LoadDressColor();
			}
			base.OnEvent(evt, ref consumed);
		}

		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			XmlGameEdition xmlGameEdition = (XmlGameEdition)State.GetState<EditionSettings>().Edition;
			if (!xmlGameEdition.DressCustomization)
			{
				CanvasToggleCustomize.Visible = false;
			}
			State.GetState<ModeGameMenu>().SetContentEnabled(true);
			ButtonToggleCustomize.OnClick = OnToggleClicked;
			ContentCanvas().Refresh();
			// Layout changes recompute the panel position without advancing the slide.
			ContentCanvas().OnLayoutChanged = OnCanvasChanged;
			State.GetState<ModeGameMenu>().LoadDressColor();
			toggleProgress = 0f;
			UpdateToggle(true);
			XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)State.GetState<UserConfigState>().Config();
			if (!xmlGameUserConfig.AcceptedLicense)
			{
				AddChild<LicenseState>();
			}
		}

		public override void OnUpdate2()
		{
			bool opening = true;
			if (ContentCanvas() != null)
			{
				if (dressColor != SliderDressColor.Value)
				{
					dressColor = SliderDressColor.Value;
					State.GetState<ModeGameMenu>().ApplyDressColor(dressColor);
				}
				bool? direction = toggleDirection;
				// While the panel slides open or rests fully open, any key pressed with the mouse
				// off the panel starts it closing.
				if ((direction.GetValueOrDefault() == opening && direction.HasValue) || toggleProgress == 1f)
				{
					if (Input.anyKey && !CanvasToggleCustomize.IsMouseOver())
					{
						ToggleCustomize();
					}
				}
				UpdateToggle(false);
			}
			base.OnUpdate2();
		}

		public void SetDressColor(float color)
		{
			// Storing the value before moving the slider keeps OnUpdate2 from seeing a difference
			// and applying it back.
			dressColor = color;
			if (SliderDressColor != null)
			{
				SliderDressColor.Value = color;
			}
		}

		private void ToggleCustomize()
		{
			bool? next;
			// At rest the panel opens if it is closed and closes otherwise; mid-slide it reverses.
			if (!toggleDirection.HasValue)
			{
				next = toggleProgress == 0f;
			}
			else
			{
				bool? current = toggleDirection;
				next = ((!current.HasValue) ? default(bool?) : new bool?(!current.Value));
			}
			toggleDirection = next;
			CanvasToggleCustomizeLeft.Visible = true;
		}

		private void UpdateToggle(bool initial)
		{
			if (!toggleDirection.HasValue && !initial)
			{
				return;
			}
			if (!initial)
			{
				// Progress moves by deltaTime divided by 0.25 on each frame, about 0.067 at 60
				// frames per second, so a full slide takes 0.25 seconds; the initial pass only
				// repositions.
				toggleProgress = Mathf.Clamp01(toggleProgress + Time.deltaTime / ToggleDuration * ((!toggleDirection.Value) ? (-1) : 1));
			}
			if (toggleDirection.HasValue && (toggleProgress == 0f || toggleProgress == 1f))
			{
				toggleDirection = null;
			}
			// closedOffset leaves only the button width showing: a panel 300 wide with a button 40
			// wide sits at -260 when closed and at -130 halfway.
			float closedOffset = (0f - CanvasToggleCustomize.rect.width) + ButtonToggleCustomize.rect.width;
			float openOffset = 0f;
			if (CanvasToggleCustomize.Left.HasValue)
			{
				// Position is only driven when the panel is anchored by Left.
				CanvasToggleCustomize.Left = closedOffset * (1f - toggleProgress) + openOffset * toggleProgress;
			}
			CanvasToggleCustomizeLeft.Visible = !(toggleProgress == 0f);
		}

		private void OnToggleClicked(Button sender)
		{
			ToggleCustomize();
		}

		private void OnCanvasChanged()
		{
			UpdateToggle(true);
		}
	}
}
