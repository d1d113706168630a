/*
 * Edits four driving settings for a race: automatic throttle, tilt steering, tilt camera and tilt
 * sensitivity. When the state is enabled, it reads the current values from the race's input object
 * into working fields and keeps a second copy as the starting point. Button presses flip the
 * working booleans and redraw the labels and preview image, and the slider writes the working
 * sensitivity. When the state is disabled, it writes all four values as strings into the profile's
 * control settings, reports any difference from the starting copy to RaceOptionsState, and asks
 * the race input to reload.
 */
using System;
using Magic.Gui.Unity.Controls;
using C = global::GameServer;
using U = global::StartMenu;

namespace SkiRacing
{
	public class ControlOptionsState : State
	{
		public Magic.Gui.Unity.Controls.Button ButtonAutoAccel;
		public Magic.Gui.Unity.Controls.Button ButtonCamTilt;
		public Magic.Gui.Unity.Controls.Button ButtonTilt;
		public Magic.Gui.Unity.Controls.Canvas CanvasTiltSettings;
		public Magic.Gui.Unity.Controls.Image ImageControls;
		public Magic.Gui.Unity.Controls.Label LabelAutoAccelValue;
		public Magic.Gui.Unity.Controls.Label LabelCamTiltValue;
		public Magic.Gui.Unity.Controls.Label LabelTiltValue;
		public Magic.Gui.Unity.Controls.Slider SliderSensitivity;
		private System.Boolean autoAccel;
		private System.Boolean camTilt;
		private System.Single initialSensitivity;
		private System.Single sensitivity;
		private System.Boolean tiltSteering;
		private System.Boolean initialAutoAccel;
		private System.Boolean initialCamTilt;
		private System.Boolean initialTiltSteering;
		/// <summary>
		/// Taken from the profile configuration when this state object is constructed, so every
		/// later write goes into that same dictionary.
		/// </summary>
		private XmlDictionary controls = State.GetState<global::Client.Screens.ProfileController>().Config().Controls;

		public ControlOptionsState() : base()
		{
		}

		public override void OnDisable2()
		{
			// Values are stored with ToString, so the booleans become True or False text and the
			// sensitivity becomes the float's default string form.
			this.controls[VehicleInput.AutoThrottleKey] = this.autoAccel.ToString();
			this.controls[VehicleInput.TiltSteeringKey] = this.tiltSteering.ToString();
			this.controls[VehicleInput.TiltCameraKey] = this.camTilt.ToString();
			this.controls[VehicleInput.TiltSensitivityKey] = this.sensitivity.ToString();
			// OR-assigned so that a change made on an earlier visit is not cleared by a later
			// visit that changed nothing; RaceOptionsState resets the flag to false each time it
			// is enabled. Sensitivity is compared as an exact float, so any slider movement that
			// ends on a different value counts as a change.
			State.GetState<global::SkiRacing.RaceOptionsState>().ControlsChanged |= (this.initialAutoAccel != this.autoAccel || this.initialTiltSteering != this.tiltSteering || this.initialCamTilt != this.camTilt || this.initialSensitivity != this.sensitivity);
			// Reloading lets the input object pick up the values just written; it is skipped when
			// the race has no input object.
			if (State.GetState<RaceGameState>().GetInput() != null)
			{
				State.GetState<RaceGameState>().GetInput().LoadSettings();
			}
			base.OnDisable2();
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			this.SetGui((global::b.ConsoleState)Magic.Gui.Unity.Reader.GuiReader.LoadGui("StateGameRaceOptionsControls"));
			RaceGameState race = State.GetState<RaceGameState>();
			// The working fields start from the live input values rather than from the dictionary,
			// so the screen shows what the input currently uses.
			this.autoAccel = race.GetInput().GetAutoThrottle();
			this.tiltSteering = race.GetInput().GetTiltSteering();
			this.camTilt = race.GetInput().GetTiltCamera();
			this.sensitivity = race.GetInput().GetSensitivity();
			this.initialAutoAccel = this.autoAccel;
			this.initialTiltSteering = this.tiltSteering;
			this.initialCamTilt = this.camTilt;
			this.initialSensitivity = this.sensitivity;
			this.ButtonTilt.OnClick = new System.Action<Magic.Gui.Unity.Controls.Button>(this.OnTiltPressed);
			this.ButtonAutoAccel.OnClick = new System.Action<Magic.Gui.Unity.Controls.Button>(this.OnAutoAccelPressed);
			this.ButtonCamTilt.OnClick = new System.Action<Magic.Gui.Unity.Controls.Button>(this.OnCamTiltPressed);
			this.SliderSensitivity.ValueChanged = new System.Action<Magic.Gui.Unity.Controls.Slider>(this.OnSensitivityChanged);
			this.SliderSensitivity.Value = this.sensitivity;
			this.RefreshControls();
		}

		/// <summary>
		/// Back leaves the options entirely: both this screen and the parent RaceOptionsState are
		/// closed, and handled reports that the press was consumed.
		/// </summary>
		public override void OnBackPressed(ref System.Boolean handled)
		{
			handled = true;
			this.Close();
			State.GetState<global::SkiRacing.RaceOptionsState>().Close();
		}

		private void ToggleAutoAccel()
		{
			this.autoAccel = !this.autoAccel;
			this.RefreshControls();
		}

		private void ToggleCamTilt()
		{
			this.camTilt = !this.camTilt;
			this.RefreshControls();
		}

		private void ReadSensitivity()
		{
			this.sensitivity = this.SliderSensitivity.Value;
		}

		private void ToggleTilt()
		{
			this.tiltSteering = !this.tiltSteering;
			this.RefreshControls();
		}

		private void RefreshControls()
		{
			this.LabelTiltValue.SetText(global::b.Localization.Get((!this.tiltSteering) ? "Off" : "On"));
			this.LabelAutoAccelValue.SetText(global::b.Localization.Get((!this.autoAccel) ? "Off" : "On"));
			this.LabelCamTiltValue.SetText(global::b.Localization.Get((!this.camTilt) ? "Off" : "On"));
			// Picks one of four images from the two flags: tilt plus auto gives Steer_Tiltauto,
			// tilt alone gives Steer_Tiltmanual, auto alone gives Steer_Padauto, and neither gives
			// Steer_Padmanual.
			this.ImageControls.Texture = (!this.tiltSteering || !this.autoAccel) ? ((!this.tiltSteering || this.autoAccel) ? ((this.tiltSteering || !this.autoAccel) ? (global::App.AssetBundles.AssetBundleManager.FindAsset("Gui/Textures/Steer_Padmanual.png") as UnityEngine.Texture2D) : (global::App.AssetBundles.AssetBundleManager.FindAsset("Gui/Textures/Steer_Padauto.png") as UnityEngine.Texture2D)) : (global::App.AssetBundles.AssetBundleManager.FindAsset("Gui/Textures/Steer_Tiltmanual.png") as UnityEngine.Texture2D)) : (global::App.AssetBundles.AssetBundleManager.FindAsset("Gui/Textures/Steer_Tiltauto.png") as UnityEngine.Texture2D);
			// The sensitivity panel is visible only while tilt steering is on.
			this.CanvasTiltSettings.Visible = this.tiltSteering;
		}

		private void OnTiltPressed(Magic.Gui.Unity.Controls.Button button)
		{
			this.ToggleTilt();
		}

		private void OnAutoAccelPressed(Magic.Gui.Unity.Controls.Button button)
		{
			this.ToggleAutoAccel();
		}

		private void OnCamTiltPressed(Magic.Gui.Unity.Controls.Button button)
		{
			this.ToggleCamTilt();
		}

		private void OnSensitivityChanged(Magic.Gui.Unity.Controls.Slider slider)
		{
			this.ReadSensitivity();
		}
	}
}
