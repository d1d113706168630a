/*
 * Drives the pre-race start menu. When enabled, it builds the menu GUI, stops any running race and
 * parents the race camera rig under an animated StartMenuCam, deferring this until the loading
 * screen has closed. Disabling puts the rig back under its old parent and resumes its follow
 * component. The three buttons leave to the main menu, toggle RaceOptionsState or begin a race,
 * and the leave and begin paths first save changed ghost and control settings. Saving stores the
 * follow-up step in pendingAction and sends the settings through a StateNetworkTransfer child;
 * OnChildClosed runs that step once the transfer closes.
 */
using b;
using Network;
using Client.Screens;
using System;
using System.Xml.Serialization;
using UnityEngine;
using System.IO;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Tuning;
using Magic.Game.Common.Profile;
using System.Text;
using Magic.Game.Common.User;
using System.Xml;
using Magic.Game.Common;
using SkiRacing;

namespace StartMenu
{
	public class StartMenuState : State
	{
		public Button ButtonMenu;
		public Button ButtonSettings;
		public Button ButtonStart;
        public bool SkipIntro;

		private GameObject cameraRig;
		/// <summary>
		/// Step to run after the settings upload finishes. SaveSettings sets it, and OnChildClosed
		/// runs it and then clears it.
		/// </summary>
		private Action pendingAction;
		/// <summary>
		/// Original parent of the camera rig, restored in OnDisable2.
		/// </summary>
		private Transform cameraParent;
		private GameObject startMenuCam;

        public override void OnChildClosed(ControlNode child)
		{
			StateNetworkTransfer transfer = child as StateNetworkTransfer;
			// Only a closing transfer that carried a SetPropertyRequest triggers the stored step,
			// so other transfers leave it waiting.
			if (transfer != null && transfer.GetCommand<SetPropertyRequest>() != null && pendingAction != null)
			{
				pendingAction();
				pendingAction = null;
			}
			// Restores the settings button label that ToggleSettings replaced with the close
			// label.
			if (child is RaceOptionsState)
			{
				ButtonSettings.SetText(Localization.Get(ButtonSettings.GetI18NId()));
			}
			base.OnChildClosed(child);
		}

		public override void OnDisable2()
		{
			base.OnDisable2();
			this.SkipIntro = false;
			// The camera restore runs only if InitScene found StartMenuCam and moved the rig. The
			// follow component paused there is resumed and snapped to its target.
			if (this.startMenuCam != null)
			{
				this.startMenuCam.animation.Stop();
				this.cameraRig.transform.parent = this.cameraParent;
				this.cameraRig.transform.localPosition = Vector3.zero;
				this.cameraRig.transform.localRotation = Quaternion.identity;
				this.cameraRig.transform.localScale = Vector3.one;
				SmoothFollowGame cameraFollow = this.cameraRig.GetComponent<SmoothFollowGame>();
				cameraFollow.Pause = false;
				cameraFollow.SnapToTarget();
				cameraFollow.ApplySmoothedPose(0f);
			}
			this.cameraRig = null;
			this.pendingAction = null;
			this.cameraParent = null;
			this.startMenuCam = null;
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			LoadingState loadingState = State.GetState<LoadingState>();
            // While the loading screen is open, scene setup is queued to run after loading instead
            // of now.
            if (loadingState.IsOpen())
			{
				State.GetState<RaceGameState>().QueueTask("InitScene", new PostLoadingAction(this.InitScene));
			}
			else
			{
				this.InitScene();
			}
		}

		public override void OnBackPressed(ref bool handled)
		{
			handled = true;
			this.LeaveMenu();
		}

		private void LeaveMenu()
		{
			CloseChildren();
			this.SaveSettings(new Action(this.ShowMainMenu));
		}

		private void ToggleSettings()
		{
			RaceOptionsState options = State.GetState<RaceOptionsState>();
			if (options.IsOpen())
			{
				this.CloseChild(options);
			}
			else
			{
				ButtonSettings.SetText(Localization.Get("ButtonClose"));
				AddChild(options);
			}
		}

		private void SaveSettings(Action onComplete)
		{
			RaceOptionsState options = State.GetState<RaceOptionsState>();
			XmlProfile xmlProfile = State.GetState<ProfileController>().Config();

			// Default profiles and unchanged settings skip the upload and run onComplete at once.
			if (xmlProfile.IsDefaultProfile == false)
			{
				if (options.GhostChanged || options.ControlsChanged)
				{
					// Example: if only the controls changed, one CONTROLS request is queued; if
					// both changed, two requests go out through a single transfer child.
					this.pendingAction = onComplete;
					try
					{
						string appearance = string.Empty;
						string controls = string.Empty;
						if (options.GhostChanged)
						{
							StringBuilder stringBuilder = new StringBuilder();
							using (StringWriter textWriter = new StringWriter(stringBuilder))
							{
								XmlSerializer xmlSerializer = new XmlSerializer(typeof(XmlDictionary));
								xmlSerializer.Serialize(textWriter, State.GetState<ProfileController>().Config().Settings);
							}
							appearance = stringBuilder.ToString();
							if (!string.IsNullOrEmpty(appearance))
							{
								State.GetState<StateNetworkTransfer>().AddCommand(new SetPropertyRequest(Property.APPEARANCE, appearance));
							}
						}
						if (options.ControlsChanged)
						{
							StringBuilder stringBuilder2 = new StringBuilder();
							using (StringWriter textWriter2 = new StringWriter(stringBuilder2))
							{
								XmlSerializer xmlSerializer2 = new XmlSerializer(typeof(XmlDictionary));
								xmlSerializer2.Serialize(textWriter2, State.GetState<ProfileController>().Config().Controls);
							}
							controls = stringBuilder2.ToString();
							if (!string.IsNullOrEmpty(controls))
							{
								State.GetState<StateNetworkTransfer>().AddCommand(new SetPropertyRequest(Property.CONTROLS, controls));
							}
						}
						// The change flags are cleared before the transfer opens, so a later save
						// does not resend these values.
						options.ControlsChanged = (options.GhostChanged = false);
						if (!string.IsNullOrEmpty(controls) || !string.IsNullOrEmpty(appearance))
						{
							State.GetState<StateNetworkTransfer>().IsWaitingForReconnect = true;
							this.AddChild<StateNetworkTransfer>();
						}
					}
					catch (Exception ex)
					{
						AppLog.Error("StateGameRaceStartMenu: failed to serialize player settings", ex.InnerException ?? ex, null);
					}
					return;
				}
			}
            onComplete();
		}

		private void ShowMainMenu()
		{
			if (!State.GetState<LoadingState>().IsOpen())
			{
				State.GetState<ChildHostState>().EnsureChildOpen();
			}
		}

		private void BeginRace()
		{
			// Competitions with no retries left, or with SkipIntro set, go to RaceCommandState
			// without starting. Other runs start the race and go to RacePlayState, the same split
			// RaceLoadState makes.
			RaceGameState raceState = State.GetState<RaceGameState>();
			CloseChildren();
			/* Start button in a competition? */
			if (raceState.GetRaceType() != RaceType.TRAINING && (!raceState.HasRetries() || this.SkipIntro == true))
			{
				this.SaveSettings(new Action(ChangeState<RaceCommandState>));
			}
			else
			{
				raceState.StartRace();
				this.SaveSettings(new Action(ChangeState<RacePlayState>));
			}
		}

		/// <summary>
		/// Always returns true, matching the PostLoadingAction delegate it is queued as in
		/// OnEnable2.
		/// </summary>
		private bool InitScene()
		{
			base.SetGui((ConsoleState)GuiReader.LoadGui("StateGameRaceStartMenu"));
			
			this.ButtonMenu.OnClick = new Action<Button>(this.OnMenuClicked);
			this.ButtonSettings.OnClick = new Action<Button>(this.OnSettingsClicked);
			this.ButtonStart.OnClick = new Action<Button>(this.OnStartClicked);
			this.GetTransition().Play();
            
			RaceGameState raceState = State.GetState<RaceGameState>();
			// Any race left over is stopped and replay mode cleared before the menu shows.
			raceState.StopRace();
			raceState.SetReplayMode(false);
			raceState.Controls.Reset();

			this.startMenuCam = GameObject.Find("StartMenuCam");
            
			if (this.startMenuCam != null)
			{
				this.cameraRig = raceState.CurrentTrack().CameraObject;
				this.cameraParent = this.cameraRig.transform.parent;
				// The rig is moved under the animated menu camera and reset to its local origin,
				// so the animation carries it directly. Its follow component stays paused until
				// OnDisable2.
				this.cameraRig.transform.parent = this.startMenuCam.transform;
				this.cameraRig.transform.localPosition = Vector3.zero;
				this.cameraRig.transform.localRotation = Quaternion.identity;
				this.cameraRig.transform.localScale = Vector3.one;
                SmoothFollowGame smoothFollowGame = this.cameraRig.GetComponent<SmoothFollowGame>();
				smoothFollowGame.Pause = true;
				this.startMenuCam.animation.Play();
			}
            
            return true;
		}

		private void OnMenuClicked(Button entry)
		{
			this.LeaveMenu();
		}

		private void OnSettingsClicked(Button entry)
		{
			this.ToggleSettings();
		}

		private void OnStartClicked(Button entry)
		{
			this.BeginRace();
		}
	}
}
