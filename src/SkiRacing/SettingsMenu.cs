using b;
using Client.Screens;
using Persistence;
using Gui = Magic.Gui.Unity.Controls;

namespace SkiRacing {
	/// <summary>
	/// Options controller.
	/// </summary>
	public class SettingsMenu : GameOptionsMenu {

		/// <summary>
		/// Language change button.
		/// </summary>
		public Gui.Button ButtonLanguage;

		/// <summary>
		/// Vibration change button.
		/// </summary>
		public Gui.Button ButtonVibration;

		/// <summary>
		/// Music change button.
		/// </summary>
		public Gui.Button ButtonMusic;

		/// <summary>
		/// Sound change button.
		/// </summary>
		public Gui.Button ButtonSound;
		//--------------------------------------

		/// <summary>
		/// Language value label.
		/// </summary>
		public Gui.Label LabelLanguageValue;

		/// <summary>
		/// Vibration value label.
		/// </summary>
		public Gui.Label LabelVibrationValue;

		/// <summary>
		/// Music value label.
		/// </summary>
		public Gui.Label LabelMusicValue;

		/// <summary>
		/// Sound value label.
		/// </summary>
		public Gui.Label LabelSoundValue;
		//--------------------------------------

		/// <summary>
		/// Language index.
		/// </summary>
		private int currentLanguageIndex;

		/// <summary>
		/// Available languages.
		/// </summary>
		private string[] languages = State.GetState<GameServer.EditionSettings>().Edition.Languages;

		/// <summary>
		/// On state destruction.
		/// </summary>
		public override void OnDisable2() {
			//Save state
			State.GetState<UserConfigState>().Save();

			//Super
			base.OnDisable2();
		}

		/// <summary>
		/// Init parameters.
		/// </summary>
		public override void OnEnable2() {
			//Super
			base.OnEnable2();

			//Init buttons
			this.ButtonLanguage.OnClick = this.ButtonOnClick;
			// All four buttons share one handler, which tells them apart by reference.
			this.ButtonVibration.OnClick = this.ButtonOnClick;
			this.ButtonMusic.OnClick = this.ButtonOnClick;
			this.ButtonSound.OnClick = this.ButtonOnClick;
			// Runs after the handlers are wired so the labels and the language index start from
			// the saved config.
			this.UpdateLabels();
		}

		/// <summary>
		/// Processes the back input.
		/// </summary>
		/// <param name='hide'>
		/// If set to <c>true</c> hide.
		/// </param>
		public override void OnBackPressed(ref bool hide) {
			//Parse
			State.GetState<OptionsMenu>().OnBackPressed(ref hide);
		}

		/// <summary>
		/// Callback on button event.
		/// </summary>
		/// <param name='button'>
		/// Widget.
		/// </param>
		private void ButtonOnClick(Gui.Button button) {
			//Grab user
			var user = (XmlGameUserConfig) State.GetState<UserConfigState>().Config();

			//1) Language
			if (button == this.ButtonLanguage) {
				//Update index
				this.currentLanguageIndex = (this.currentLanguageIndex + 1) % this.languages.Length;
				//Update user
				user.Language = this.languages[this.currentLanguageIndex];
				//Use
				State.GetState<Network.PersistenceState>().Save();

				//Update transfer
				if (State.GetState<StateNetworkTransfer>().GetTransfer() != null)
					State.GetState<StateNetworkTransfer>().GetTransfer().Language = user.Language;

				//Update
				this.UpdateLabels();
			}

			//2) Vibration
			else if (button == this.ButtonVibration) {
				//Update user
				user.Vibration = user.Vibration == false;
				//Update label
				this.LabelVibrationValue.SetText(user.Vibration == false ? Localization.Get("Off") : Localization.Get("On"));

			} else if (button == this.ButtonMusic) {
				// Music and sound toggle the same way: read the current state, invert it, store it
				// and refresh the label.
				var sgroup = SoundManager.SoundGroup.MUSIC;

				//Get value
				var switched = switchedOn(sgroup);
				
				//Switch off
				switched = switched == false;
				
				// Save
				saveSoundGroup(sgroup, switched);
				
				// UI
				this.LabelMusicValue.SetText(switched == false ? Localization.Get("Off") : Localization.Get("On"));
				
			} else if (button == this.ButtonSound) {
				//Get value
				var sgroup = SoundManager.SoundGroup.AMBIENCE;

				//Get value
				var switched = switchedOn(sgroup);
				
				//Switch off
				switched = switched == false;
				
				// Save
				saveSoundGroup(sgroup, switched);
				
				// UI
				this.LabelSoundValue.SetText(switched == false ? Localization.Get("Off") : Localization.Get("On"));
			}
		}

		/// <summary>
		/// A group with no saved entry counts as on, and only a stored value of exactly 1 counts as
		/// on. Any other stored volume, such as 0.5, reads as off, and the next toggle writes 1.
		/// </summary>
		private bool switchedOn(SoundManager.SoundGroup soundGroup) {
			//Grab user
			var user = (XmlGameUserConfig) State.GetState<UserConfigState>().Config();
			//Find preference
			var saved = user.SoundVolumes.Find(x => x.Id == soundGroup.ToString());
			//Return default when not found or not allowed
			return saved == null || saved.Value == 1f;
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		private void UpdateLabels() {
			//Update panel
			var user = (XmlGameUserConfig) State.GetState<UserConfigState>().Config();
			
			// Search current index
			for (var i = 0; i < this.languages.Length; ++i) {
				// If the saved language is not in the list, the index keeps its previous value, so
				// the next click moves on from there.
				if (user.Language != this.languages[i])
					continue;
				
				this.currentLanguageIndex = i;
				break;
			}

			//Update labels
			this.LabelLanguageValue.SetText(Localization.Get("Lang-" + user.Language));
			this.LabelVibrationValue.SetText(Localization.Get(user.Vibration == false ? "Off" : "On"));
			this.LabelMusicValue.SetText(Localization.Get(switchedOn(SoundManager.SoundGroup.MUSIC) == false ? "Off" : "On"));
			this.LabelSoundValue.SetText(Localization.Get(switchedOn(SoundManager.SoundGroup.AMBIENCE) == false ? "Off" : "On"));
		}

		/// <summary>
		/// Saves a sound preference.
		/// </summary>
		/// <param name="soundGroup">
		/// Sound group.
		/// </param>
		/// <param name="on">
		/// Muting device - If set to <c>true</c> sound is on.
		/// </param>
		private void saveSoundGroup(SoundManager.SoundGroup soundGroup, bool on) {
			// Only the in-memory config changes here; it is written to storage in OnDisable2.
			var user = (XmlGameUserConfig) State.GetState<UserConfigState>().Config();

			var soundGroupId = soundGroup.ToString();
			var saved = user.SoundVolumes.Find(x => x.Id == soundGroupId);
			// Volume is stored as 0 or 1 only, so the exact-1 check in switchedOn keeps working.
			var sVolume = on == false ? 0f : 1f;

			// An existing entry for the group is updated; otherwise exactly one entry is appended.
			if (saved != null) {
				saved.Value = sVolume;
			} else {
				user.SoundVolumes.Add(new Magic.Game.Common.User.SoundGroupPair() {
					Id = soundGroupId,
					Value = sVolume
				});
			}

			// Applied at once, so the change is audible before the menu closes.
			State.GetState<SoundManager>().SetVolume(soundGroup, sVolume);
		}
	}
}
