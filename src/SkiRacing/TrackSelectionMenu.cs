using System;
using System.Linq;
using b;
using Client.Screens;
using GameServer;
using Gui = Magic.Gui.Unity.Controls;

namespace SkiRacing {
	using Game = Magic.Game.Common;
	/// <summary>
	/// Track selection dialog.
	/// </summary>
	public class TrackSelectionMenu : TrackSelectionState {
		
		/// <summary>
		/// The track image.
		/// </summary>
		public Gui.Image ImageTrack;

		/// <summary>
		/// Prev track button.
		/// </summary>
		public Gui.Button ButtonPrevTrack;
		
		/// <summary>
		/// Next track button.
		/// </summary>
		public Gui.Button ButtonNextTrack;
		//--------------------------------------

		/// <summary>
		/// The track label.
		/// </summary>
		public Gui.Label LabelTrackName;

		/// <summary>
		/// The training button.
		/// </summary>
		public Gui.Button ButtonTraining;

		/// <summary>
		/// The qualification button.
		/// </summary>
		public Gui.Button ButtonQualification;

		/// <summary>
		/// The Qualification time label.
		/// </summary>
		public Gui.Label LabelQualificationTimeValue;

		/// <summary>
		/// The weather change button.
		/// </summary>
		public Gui.Button ButtonWeather;

		/// <summary>
		/// The weather label.
		/// </summary>
		public Gui.Label LabelWeatherValue;

		/// <summary>
		/// Ranking button.
		/// </summary>
		public Gui.Button ButtonRanking;
		//--------------------------------------

		/// <summary>
		/// The locked image.
		/// </summary>
		public Gui.Image ImageLocked;

		/// <summary>
		/// The track label when the track image is locked.
		/// </summary>
		public Gui.Label LabelTrackNameLocked;

		/// <summary>
		/// The activation label.
		/// </summary>
		public Gui.Label LabelActivation;

		/// <summary>
		/// The tournament button.
		/// </summary>
		public Gui.Button ButtonTournament;

		/// <summary>
		/// The tournament information text control.
		/// </summary>
		public Gui.Text TextTournamentInfo;

		/// <summary>
		/// The canvas displayed when tournament has not started yet.
		/// </summary>
		public Gui.Canvas CanvasTournamentNotStarted;

		/// <summary>
		/// The canvas displayed when tournament is closed.
		/// </summary>
		public Gui.Canvas CanvasTournamentClosed;

		/// <summary>
		/// The canvas displayed when tournament is running.
		/// </summary>
		public Gui.Canvas CanvasTournamentRunning;

		//--------------------------------------

		/// <summary>
		/// List of current activations
		/// </summary>
		private XmlTrackActivatorEntry[] activations;

		/// <summary>
		/// The cuttent track Name.
		/// </summary>
		private string currentTrackName;

		/// <summary>
		/// Should display the track as locked.
		/// </summary>
		private bool toBeLocked;

		/// <summary>
		/// Clicked button
		/// </summary>
		private Gui.Button clickedButton;

		/// <summary>
		/// The qualification activation.
		/// </summary>
		private XmlTrackActivatorEntry qualificationActivation;

		/// <summary>
		/// The tournament data.
		/// </summary>
		private StartTournamentModeRequest.TournamentInfo tournament;

		/// <summary>
		/// True when tournamnet is running.
		/// </summary>
		private bool isTournamentRunning;

		/// <summary>
		/// The tournament activation.
		/// </summary>
		private XmlTrackActivatorEntry tournamentActivation;

		/// <summary>
		/// The tournament information.
		/// </summary>
		private RankInfo currentUserRank;

		/// <summary>
		/// The weather IDs.
		/// </summary>
		private Game.User.Weather[] weatherIds = { Game.User.Weather.SUN, Game.User.Weather.SNOW, Game.User.Weather.ICE };

		/// <summary>
		/// The index of the current weather ID.
		/// </summary>
		private int currentWeatherIdIndex;

		
		/// <summary>
		/// On Chile Closed.
		/// </summary>
		/// <param name='subWindow'>
		/// Sub window.
		/// </param>
		public override void OnChildClosed(ControlNode subWindow) {
			//Super
			base.OnChildClosed(subWindow);
			
			//Acknowledge popup
			if (subWindow is LoginMenu || subWindow is Registration) {
				//Take the first activation we can
				if (this.clickedButton != null) {
					// Login or registration resumes the pending race only if a race button was
					// clicked. Online continues through the update check; offline drops the
					// choice.
					if (State.GetState<ProfileController>().Config().IsOnline) {
						//Try online activation
						this.showUpdateCheck();

					} else {
						//Clear selection
						this.clickedButton = null;
					}

					// Returning here keeps a login window from being handled by the network
					// branches below.
					return;
				}
			}

			//2. Load Activations

			//2.1 Grab commands
			var dgrab = subWindow as StateNetworkTransfer;
			// GetCommand returns null for any request type that was not queued in this transfer,
			// so each branch checks its own command.
			if (dgrab != null) {
				//Grab commands
				var trackActivationCommand = dgrab.GetCommand<CompetitionCalendarCommand>();
				var rankingsCommand = dgrab.GetCommand<GetRankInfoCommand>();
				var motdCommand = dgrab.GetCommand<StartQualifyingModeRequest>();
				var tournamentIdCommand = dgrab.GetCommand<StartTournamentModeRequest>();

				//Overwrite online activations?
				if (trackActivationCommand != null) {
					// The calendar is persisted only on success with a non-null season, together
					// with the offset and timestamp.
					if (trackActivationCommand.HasError() == false && dgrab.GetIsDone() == false && trackActivationCommand.Season != null) {
						State.GetState<UserConfigState>().Config().TrackActivation.Encoded = trackActivationCommand.Season;
						State.GetState<UserConfigState>().Config().TrackActivation.UpdateXml();

						State.GetState<UserConfigState>().Save();

						//Update ranking data
						State.GetState<TrackActivationState>().lastCalendarTime = trackActivationCommand.Offset;
						State.GetState<TrackActivationState>().serverTime = trackActivationCommand.Timestamp;
					}

					//Update activation with local/memory data
					this.activations = State.GetState<UserConfigState>().Config().TrackActivation.GetDecoded().Tracks;
					this.onTrackChange(null);
				}

				//Ranking command
				if (rankingsCommand != null) {
					// Rankings are keyed by tournament activation id; updateTracks reads them for
					// the current track.
					if (rankingsCommand.HasError() == false && dgrab.GetIsDone() == false) {
						//Grab rankings
						State.GetState<ModeGameMenu>().CompetitionRanks = rankingsCommand.RankInfos;

						//Init current rank
						this.updateTracks(this.currentTrackName);
					}
				}

				//MessageOfTheDay
				if (motdCommand != null && !motdCommand.HasError() && !dgrab.GetIsDone()) {
					// Show message only once
					if (!string.IsNullOrEmpty(motdCommand.Status) && !State.GetState<ModeGameMenu>().MessageOfTheDay.Equals(motdCommand.Status)) {
						// Save for later
						State.GetState<ModeGameMenu>().MessageOfTheDay = motdCommand.Status;

						// Show notification
						this.AddChild<MessageState>();
						// The message is shown once per distinct text. While it is open, the race
						// start waits until the MessageState closes.
						State.GetState<MessageState>().Text.SetText(motdCommand.Status);
					}
					// Fire QualificationTime
					else
						this.fireQualification();
				}

				// With no tournament result, or an error, the tournament button is hidden.
				if (dgrab.GetIsDone() == false && tournamentIdCommand != null) {
					// 2 Cases => 1) Tournament found 2) No tournament
					if (!tournamentIdCommand.HasError() && tournamentIdCommand.Result != null) {
						//We save the data for notification later.
						this.tournament = tournamentIdCommand.Result;
						//We set the tournament id so we can process it later.
						State.GetState<UserConfigState>().Config().TournamentId = tournamentIdCommand.Result.Quantity;
						//Check if the tournament contains a message
						if (!string.IsNullOrEmpty(tournamentIdCommand.Result.Name)) {
							//We have a message to display so we show this first.
							this.AddChild<MessageState>();
							State.GetState<MessageState>().Text.SetText(tournamentIdCommand.Result.Name);
						} else {
							//Otherwise we proceed to show.
							this.fireQualification();
						}
					} else
						this.ButtonTournament.setVisible(false);
				}

				// A transfer window is fully handled here; none of the later checks apply to it.
				return;
			}

			//2.2 Online activations without errors
			var dactivate = subWindow as TrackActivationState;
			if (dactivate != null) {
				// Other activation results change nothing. Only an active result goes on to send
				// the race request.
				if (dactivate.result == TrackActivationState.ActivationResult.RESULT_TRACK_ACTIVE || dactivate.result == TrackActivationState.ActivationResult.RESULT_TRACK_INACTIVE) {
					//Update activation with local/memory data
					this.activations = State.GetState<UserConfigState>().Config().TrackActivation.GetDecoded().Tracks;
					this.updateTracks(this.currentTrackName);

					//Send the race request
					if (dactivate.result == TrackActivationState.ActivationResult.RESULT_TRACK_ACTIVE)
						this.activationListener();
					return;
				}
			}

			// Annoucement of motd
			if (subWindow is MessageState) {
				// After a message closes, qualification always starts. A tournament starts only if
				// its data is still present, Rank is 0 and it has not started.
				if (this.ButtonQualification == this.clickedButton)
					this.fireQualification();

				//Carful, race might have not been setup
				else if (this.ButtonTournament == this.clickedButton && this.tournament != null && this.tournament.Rank == 0 && this.tournament.IsNotStarted)//Fire happy case
					this.fireQualification();

				return;
			}

			if (subWindow is UpdateCheckMenu) {
				if ((subWindow as UpdateCheckMenu).UpdateSkipped) { 

					// A locked track goes through online activation first; its result comes back
					// in the TrackActivationState branch.
					if (this.toBeLocked) {
						State.GetState<TrackActivationState>().trackName = this.currentTrackName;

						// Load activation
						this.AddChild<TrackActivationState>();
					}else
						this.activationListener();
				}
			}
		}

		/// <summary>
		/// On state destruction.
		/// </summary>
		public override void OnDisable2() {
			//Lock track change
			if (this.ImageLocked.Visible)
				State.GetState<UserConfigState>().Config().TrackName = string.Empty;
			
			//Save state
			State.GetState<UserConfigState>().Save();

			//Super
			base.OnDisable2();
		}

		/// <summary>
		/// On state creation.
		/// </summary>
		protected override void OnLateEnable() {
			//Super
			base.OnLateEnable();

			//Init buttons
			this.ButtonNextTrack.OnClick = this.ButtonPrevTrack.OnClick = this.onTrackChange;
			// The race buttons share one handler and are told apart by reference in
			// fireQualification and activationListener.
			this.ButtonTraining.OnClick = this.onRaceTypeChange;
			this.ButtonQualification.OnClick = this.onRaceTypeChange;
			this.ButtonTournament.OnClick = this.onRaceTypeChange;
			this.ButtonWeather.OnClick = this.onWeatherChange;
			//Init state variables
			this.clickedButton = null;

			//Update weather
			var user = State.GetState<UserConfigState>().Config();

			// Indices follow weatherIds {SUN, SNOW, ICE}. An unknown stored value is reset to SUN.
			switch (user.Weather) {
				case (int)Game.User.Weather.SUN:
					this.currentWeatherIdIndex = 0;
					break;
				case (int)Game.User.Weather.ICE:
					this.currentWeatherIdIndex = 2;
					break;
				case (int)Game.User.Weather.SNOW:
					this.currentWeatherIdIndex = 1;
					break;
				default:
					user.Weather = (int)Game.User.Weather.SUN;
					this.currentWeatherIdIndex = 0;
					break;
			}

			this.updateWeather();

			//Find current track name
			var knockDown = State.GetState<UserConfigState>().Config().TrackActivation.HasXml == false;
			// Rankings are fetched only once per ModeMenu and never for the default profile.
			var knockDownRanks = State.GetState<ModeMenu>().CompetitionRanks == null;
			var activeApp = State.GetState<EditionSettings>().Edition.Id;

			var commandsPing = false;

			//4. Load user activation
			if (knockDown) {
				var restCommand = new CompetitionCalendarCommand(null, activeApp);

				//Default player
				if (State.GetState<ProfileController>().Config().IsDefaultProfile)
					State.GetState<StateNetworkTransfer>().AddOfflineCommand(restCommand);
				else
					State.GetState<StateNetworkTransfer>().AddCommand(restCommand);
				
				commandsPing = true;
			}
			
			//7. Load competition rankings
			if (knockDownRanks && !State.GetState<ProfileController>().Config().IsDefaultProfile) {
				State.GetState<StateNetworkTransfer>().AddCommand(new GetRankInfoCommand(null));
				
				commandsPing = true;
			}

			// If anything was queued, the track is chosen when the transfer window closes;
			// otherwise it is chosen now.
			if (commandsPing) {
				//Show request to sync time
				State.GetState<StateNetworkTransfer>().IsWaitingForReconnect = true;
				State.GetState<StateNetworkTransfer>().CustomErrorText = Localization.Get("StateMenuTrackSelection.MessageRaceCalendar");
				this.AddChild<StateNetworkTransfer>();
			} else {
				//Update current track
				this.onTrackChange(null);
			}
		}

		/// <summary>
		/// Updates the running tournament timer.
		/// </summary>
		public override void OnUpdate2() {
			//Super
			base.OnUpdate2();
			
			if (this.isTournamentRunning) {

				// When the end time passes, updateTracks re-evaluates the track, which clears
				// isTournamentRunning and swaps canvases.
				var residual = this.tournamentActivation.LocalEndDate - DateTime.Now;
				// Check for state transition
				if (residual.TotalSeconds < 0d) {
					this.updateTracks(State.GetState<EditionSettings>().GetTrackName(this.tournamentActivation.TrackId));
					return;
				}

				// Update timer
				var defaultValue = Localization.Get(this.TextTournamentInfo.getText() + ".Running");
				// Example: 3725 seconds left shows as "1:02:05" in place of [time].
				var text = defaultValue.Replace("[time]", this.formatRemainingTime(residual));
				TextTournamentInfo.SetText(text);
				return;
			}
		}

		/// <summary>
		/// Callback on button event.
		/// </summary>
		/// <param name='button'>
		/// Widget.
		/// </param>
		private void onTrackChange(Gui.Button button) {
			//Get track names
			var user = (XmlGameUserConfig) State.GetState<UserConfigState>().Config();
			var trackNames = State.GetState<EditionSettings>().Edition.GetTracks();

			//1) Automatic track change for new tracks that unlock due to date

			//Has the cyle just ended? (No user track update)
			if (button == null && string.IsNullOrEmpty(user.LastActivatedTrack) == false) {
				//Find new activated track
				var activatedTrack = this.searchCurrentTrackName();
				
				//Is this a different track than the last one?
				if (string.IsNullOrEmpty(activatedTrack) == false && activatedTrack.Equals(user.LastActivatedTrack) == false && activatedTrack.Equals(user.TrackName) == false) {

					//Save track preference
					user.LastActivatedTrack = activatedTrack;
					user.TrackName = activatedTrack;
					
					//Show new track
					this.updateTracks(activatedTrack);

					//Stash race
					this.clickedButton = null;

					//Show possible popup announcement
					this.AddChild<MessageState>();
					// Clearing clickedButton means closing this message starts no race.
					var notification = Localization.Get("StateMessage.NewTrackMessage");

					notification = notification.Replace("[track]", Localization.Get(activatedTrack));
					State.GetState<MessageState>().Text.SetText(notification);

					return;
				}
			}
			
			//2) Knockdown algorithm - As soon as a new track is available, success activates immediately this track
			for (var i = 0; i < trackNames.Count; ++i) {
				//Last track is always available
				if (i == trackNames.Count - 1 && user.TrackName != trackNames[i].Name) {
					// Fallback order: demo track, then the most recent activation, then the first
					// track. LastActivatedTrack is set only when the first track is not used.
					var demoTrack = ((XmlGameSettings) State.GetState<EditionSettings>().Settings).DemoTrack;

					if (!String.IsNullOrEmpty(demoTrack)) {
						user.TrackName = demoTrack;
					}
					else {
						user.TrackName = this.searchCurrentTrackName();
					}

					if (String.IsNullOrEmpty(user.TrackName)) {
						user.TrackName = trackNames.First().Name;
					}
					else{
						user.LastActivatedTrack = user.TrackName;
					}

					this.updateTracks(user.TrackName);
					break;
				}

				//Find next logical track
				if (user.TrackName == trackNames[i].Name) {
					// Bounds rely on updateTracks hiding Prev on the first track and Next on the
					// last.
					i = button == this.ButtonPrevTrack ? i - 1 : button == this.ButtonNextTrack ? i + 1 : i;

					this.updateTracks(trackNames[i].Name);
					break;
				}
			}
		}
		
		/// <summary>
		/// Callback on activation mode change.
		/// </summary>
		/// <param name='button'>
		/// Widget.
		/// </param>
		private void onRaceTypeChange(Gui.Button button) {
			//Pick mode
			this.clickedButton = button;

			//Demo?
			var demoTrack = ((XmlGameSettings) State.GetState<EditionSettings>().Settings).DemoTrack;

			// A demo edition allows races only on its demo track. clickedButton stays set while
			// the full-version window is open.
			if (!string.IsNullOrEmpty(demoTrack) && !this.currentTrackName.Equals(demoTrack)) {
				this.AddChild<FullVersionState>();
				return;
			}

			//Offline mode
			if (this.clickedButton == this.ButtonTraining) {
				// Training needs no network or account.
				this.fireQualification();
				return;
			}

			//Choice mode
			var profile = State.GetState<ProfileController>().Config();
			// Registered users pass the update check first; the request is sent when
			// UpdateCheckMenu closes with the update skipped.
			if (profile.IsDefaultProfile) {
				//Try signup
				this.AddChild<SignupMenuState>();
			} else
				this.showUpdateCheck();
		}

		/// <summary>
		/// Callback on weather change.
		/// </summary>
		/// <param name='button'>
		/// Widget.
		/// </param>
		private void onWeatherChange(Gui.Button button) {
			var user = State.GetState<UserConfigState>().Config();

			// Cycles SUN, SNOW, ICE and back to SUN.
			this.currentWeatherIdIndex++;
			if (this.currentWeatherIdIndex >= this.weatherIds.Length)
				this.currentWeatherIdIndex = 0;

			user.Weather = (int)this.weatherIds[this.currentWeatherIdIndex];
			this.updateWeather();
		}

		/// <summary>
		/// Shows the update check.
		/// </summary>
		private void showUpdateCheck() {
			this.AddChild<UpdateCheckMenu>();
		}

		/// <summary>
		/// Gets the date in the user's culture.
		/// </summary>
		/// <returns>The current time format.</returns>
		private string getCurrentTimeFormat(DateTime date) {
			var language = State.GetState<UserConfigState>().Config().Language;
			var culture = State.GetState<EditionSettings>().Edition.Culture;
			var cultureInfo = CultureResolver.GetCultureInfo(culture, language);
		
			// "g" is the culture's short date plus short time.
			return date.ToString("g", cultureInfo);
		}
		
		/// <summary>
		/// Sends the request for the selected race mode.
		/// </summary>
		private void activationListener() {
			// Training never reaches this method; only the network race modes send a request.
			if (this.clickedButton == this.ButtonQualification) {
				//Go to Qualification
				State.GetState<StateNetworkTransfer>().AddCommand(new StartQualifyingModeRequest(null));
				this.AddChild<StateNetworkTransfer>();
			} else if (this.clickedButton == this.ButtonTournament) {
				//Go To Tournament
				State.GetState<StateNetworkTransfer>().AddCommand(new StartTournamentModeRequest(null));
				this.AddChild<StateNetworkTransfer>();
			}
		}

		/// <summary>
		/// Search an activation
		/// </summary>
		/// <returns>The current track name.</returns>
		private string searchCurrentTrackName() {
			// Walks backwards and keeps the latest LocalStartDate. On equal dates the highest
			// index wins, because only a strictly later date replaces it.
			var mostRecentStart = -1;
			
			//Find most recent activation
			for (var i = this.activations.Length - 1; i >= 0; --i) {
				var activation = this.activations[i];
				
				if (this.isTrackInRotation(activation.TrackId) == false)
					//This track doesn't belong to the app
					continue;
				
				// Disabled entries still count once their start date has passed.
				if (activation.IsEnabled == false && DateTime.Now <= activation.LocalStartDate)
					//This track is not triggered yet
					continue;
				
				if (mostRecentStart < 0) {
					//First one
					mostRecentStart = i;

				} else if (activation.LocalStartDate > this.activations[mostRecentStart].LocalStartDate) {
					//Replace one
					mostRecentStart = i;
				}
			}
			
			// Returns an empty string when no activation qualifies or the list is empty.
			if (mostRecentStart >= 0)
				return State.GetState<EditionSettings>().GetTrackName(this.activations[mostRecentStart].TrackId);
			else
				//No activation found
				return string.Empty;
		}

		/// <summary>
		/// Search an activation by App track id and qualification status.
		/// </summary>
		/// <returns>The XmlTrackActivatorEntry or null.</returns>
		/// <param name="trackId">Track id.</param>
		/// <param name="qualifier">Qualifier value.</param>
		private XmlTrackActivatorEntry searchTrackActivationBy(int trackId, bool qualifier) {
			// A qualifier entry is the qualification activation; a non-qualifier entry is the
			// tournament one.
			return this.activations.FirstOrDefault(x => x.TrackId == trackId && x.IsQualifier == qualifier);
		}
		
		/// <summary>
		/// Starts the race for the selected mode.
		/// </summary>
		private void fireQualification() {
			if (this.clickedButton == null)
				return;
			
			var settings = State.GetState<UserConfigState>().Config();

			if (this.clickedButton == this.ButtonTraining) {
				settings.RaceType = (int) Game.User.RaceType.TRAINING;
			} else if (this.clickedButton == this.ButtonQualification) {
				settings.RaceType = (int) Game.User.RaceType.QUALIFYING;
			} else if (this.clickedButton == this.ButtonTournament) {
				// Update values
				settings.RaceType = (int) Game.User.RaceType.TOURNAMENT;
				// For a tournament, weather and track come from the tournament data, not the
				// user's choices.
				settings.Weather = this.tournament.Level;
				settings.TrackName = State.GetState<EditionSettings>().GetTrackName(this.tournament.Track);

				// Clear
				this.tournament = null;
			}

			// The data is cleared above, so a later MessageState close cannot start this
			// tournament again.
			State.GetState<ModeMenu>().StartModePlay();
		}
		
		/// <summary>
		/// Determines whether this app has a particular track in rotation or not.
		/// </summary>
		/// <returns><c>true</c> if this app has tracks the specified trackId; otherwise, <c>false</c>.</returns>
		/// <param name="trackId">App track identifier.</param>
		private bool isTrackInRotation(int trackId) {
			var tracks = State.GetState<EditionSettings>().Edition.GetTracks();
			return tracks.Any(track => track.Id == trackId);
		}
		
		/// <summary>
		/// Locks out track display provided lock parameter is set to <c>true</c>.
		/// </summary>
		private void lockOut() {
			//Lock out
			this.toBeLocked = true;

			//Find activation
			if (this.qualificationActivation != null) {
				//Try to update its remaining time
				var time = this.qualificationActivation.LocalStartDate;

				//Free the button when time is reached
				if (DateTime.Now > time) {
					// Once the start time has passed, the track shows as free; otherwise the label
					// shows the start time.
					displayFree();
					return;
				}

				//Refresh
				this.LabelActivation.SetText(this.getCurrentTimeFormat(time));
			}
			ImageLocked.Visible = true;
			ButtonTournament.setVisible(false);
			ButtonQualification.setVisible(false);
			ButtonTraining.setVisible(false);
			LabelTrackNameLocked.Visible = true;
			LabelTrackName.Visible = false;
		}

		/// <summary>
		/// Formats a remaining time span as h:mm:ss.
		/// </summary>
		/// <returns>The formatted time.</returns>
		/// <param name="span">Remaining time.</param>
		private string formatRemainingTime(TimeSpan span) {
			// Example: 3725.9 seconds gives 1 h, 2 min, 5 s, shown as "1:02:05". Hours do not
			// wrap, so 90000 seconds shows "25:00:00".
			var seconds = (int)span.TotalSeconds;
			var minutes = seconds / 60;
			var hours = minutes / 60;
			minutes -= hours * 60;
			seconds -= hours * 3600 + minutes * 60;
			return hours + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
		}

		/// <summary>
		/// Displays the free.
		/// </summary>
		private void displayFree() {
			ImageLocked.Visible = false;
			LabelTrackNameLocked.Visible = false;
			LabelTrackName.Visible = true;
			// Qualification is offered only when this track has a qualification activation.
			ButtonQualification.setVisible(this.qualificationActivation != null);
			ButtonTraining.setVisible(true);
			ButtonTournament.setVisible(false);

			//Update looks according to current tournament state
			if(this.tournamentActivation != null){
				var activeTrackId = State.GetState<EditionSettings>().GetTrackId(this.currentTrackName);
				// Both bounds are strict, so the button is hidden at the exact start and end
				// instants.
				var isLocalTournament = DateTime.Now > this.tournamentActivation.LocalStartDate && DateTime.Now < this.tournamentActivation.LocalEndDate;
				var isQualified = this.currentUserRank != null && this.currentUserRank.IsFeatured;
				var isSameTrack = activeTrackId == this.tournamentActivation.TrackId;

				// "The button is visible only if it's tournament currently running, user is qualified and the track is the same as in tournament."
				if (isLocalTournament && isQualified && isSameTrack)
					ButtonTournament.setVisible(true);
			}
		}
		
		/// <summary>
		/// Update the displayed track.
		/// </summary>
		/// <param name='trackname'>
		/// Track name.
		/// </param>
		private void updateTracks(string trackname) {
			// The displayed track is always written back to the config.
			State.GetState<UserConfigState>().Config().TrackName = trackname;
			this.currentTrackName = trackname;

			//Search for this track in rotation
			var appTracks = State.GetState<EditionSettings>().Edition.GetTracks();
			this.ButtonNextTrack.setVisible(false);
			this.ButtonPrevTrack.setVisible(false);
			// Stays -1 when the name is not in this edition's track list.
			var appTrackId = -1;
			
			for (var i = 0; i < appTracks.Count; ++i) {
				if (trackname == appTracks[i].Name) {
					appTrackId = appTracks[i].Id;
					
					//Allow prev/next selection?
					this.ButtonPrevTrack.setVisible(i - 1 >= 0);
					this.ButtonNextTrack.setVisible(i + 1 < appTracks.Count);
					break;
				}
			}
			
			//No Lock
			this.toBeLocked = false;
			// Set back to true only when a running tournament finds the user qualified.
			this.isTournamentRunning = false;
			
			//Search activation status of this track
			this.qualificationActivation = this.searchTrackActivationBy(appTrackId, true);
			this.tournamentActivation = this.searchTrackActivationBy(appTrackId, false);
	      
			//Search user ranking applying to current tournament
			this.currentUserRank = null;
			var tournamentIsQualified = false;
			if (this.tournamentActivation != null && State.GetState<ModeGameMenu>().CompetitionRanks != null) {
	          // Ranks are looked up by the tournament activation's Id.
	          State.GetState<ModeGameMenu>().CompetitionRanks.TryGetValue(this.tournamentActivation.Id, out this.currentUserRank);
	          if (this.currentUserRank != null)
	            tournamentIsQualified = this.currentUserRank.IsFeatured;
	        }
	      
			//Update labels
			this.LabelTrackName.SetText(Localization.Get(trackname));
			this.LabelTrackNameLocked.SetText(Localization.Get(trackname));
			this.LabelActivation.SetText(string.Empty);
			this.LabelQualificationTimeValue.SetText("--:--.---");
			//Update image
			this.ImageTrack.Texture = global::App.AssetBundles.AssetBundleManager.FindAsset(@"Gui/Textures/Map" + trackname + @".jpg") as UnityEngine.Texture2D;
			
			//No activation for any track
			if (AppLog.AllowAllTracksAndNoLockOut || (this.qualificationActivation != null && this.qualificationActivation.IsEnabled) || (this.tournamentActivation != null && this.tournamentActivation.IsEnabled)) {
			  this.displayFree();
			} else {
				this.lockOut();
			}
	      
			if (this.tournamentActivation != null) {
				var threshold = this.tournamentActivation.QualificationThreshold;
				this.LabelQualificationTimeValue.SetText(RaceGameState.FormatTime(threshold));
				DateTime startDate = this.tournamentActivation.LocalStartDate;
				DateTime endDate = this.tournamentActivation.LocalEndDate;

				// The three canvases are mutually exclusive, decided by now against the start and
				// end dates.
				this.CanvasTournamentNotStarted.Visible = DateTime.Now < startDate;
				this.CanvasTournamentRunning.Visible = DateTime.Now >= startDate && DateTime.Now < endDate;
				this.CanvasTournamentClosed.Visible = DateTime.Now >= endDate;

				// The start, end, time and weather labels are read from whichever canvas is
				// visible.
				Gui.Canvas canvas = this.CanvasTournamentNotStarted;
				if (this.CanvasTournamentNotStarted.Visible) {
					if (ImageLocked.Visible) {
						this.TextTournamentInfo.SetText(string.Empty);
					}
					else if (tournamentIsQualified) {
						// The control's current text is used as a localization key prefix.
						this.TextTournamentInfo.SetText(Localization.Get(this.TextTournamentInfo.getText() + ".Qualified"));
					}
					else {
						this.TextTournamentInfo.SetText(Localization.Get(this.TextTournamentInfo.getText() + ".NotQualified"));
					}
				}

				if (this.CanvasTournamentRunning.Visible) {
					canvas = this.CanvasTournamentRunning;
					string text = string.Empty;
					if (!tournamentIsQualified) {
						text = Localization.Get(this.TextTournamentInfo.getText() + ".NotQualified");
					}
					else {
						// Running and qualified leaves the text empty; OnUpdate2 fills in the
						// countdown.
						this.isTournamentRunning = true;
					}
					this.TextTournamentInfo.SetText(text);
				}
				if (this.CanvasTournamentClosed.Visible) {
				  canvas = this.CanvasTournamentClosed;
				  this.TextTournamentInfo.SetText(Localization.Get(this.TextTournamentInfo.getText() + ".Over"));
				}
				Gui.Label labelStart = canvas.GetControlById<Gui.Label>("LabelTournamentStartValue");
				if (labelStart != null)
					labelStart.SetText(this.getCurrentTimeFormat(startDate));
				Gui.Label labelEnd = canvas.GetControlById<Gui.Label>("LabelTournamentEndValue");
				if (labelEnd != null)
					labelEnd.SetText(this.getCurrentTimeFormat(endDate));
				Gui.Label labelUserTime = canvas.GetControlById<Gui.Label>("LabelTimeValue");
				if (labelUserTime != null){
					// Tier is in milliseconds. Example: 83456 with rank 5 shows "1:23.456 (5.)".
					if (this.currentUserRank != null && this.currentUserRank.Tier > 0 && this.currentUserRank.Rank > 0){
						int intTime = this.currentUserRank.Tier;
						float time = intTime / 1000f;
						var minutes = (int)(time / 60f);
						time -= minutes * 60;
						string timeStr = minutes + ":" + time.ToString("00.000");
						string rankStr = "(" + this.currentUserRank.Rank + ".)";
					
						labelUserTime.SetText(timeStr + " " + rankStr);
					}else{
						labelUserTime.SetText("-:--.---");
					}
				} 
				Gui.Label labelWthr = canvas.GetControlById<Gui.Label>("LabelTournamentWeatherValue");
				if (labelWthr != null) {
				  // Any weather id other than snow or ice is labelled as sun.
				  Game.User.Weather weather = (Game.User.Weather)this.tournamentActivation.WeatherId;
				  string weatherLabel = "LabelSun";
				  if (weather == Game.User.Weather.SNOW)
					weatherLabel = "LabelSnow";
				  else if (weather == Game.User.Weather.ICE)
					weatherLabel = "LabelIce";
				  labelWthr.SetText(Localization.Get(weatherLabel));
				}
			} else {
				this.CanvasTournamentNotStarted.Visible = this.CanvasTournamentRunning.Visible = this.CanvasTournamentClosed.Visible = false;
			}
	      
			//8. Load competition ranking data
			var rankingUrl = Localization.Get("EditionRankingUrl", string.Empty);
			// An empty ranking URL hides the ranking button.
			if (string.IsNullOrEmpty(rankingUrl)) {
				this.ButtonRanking.setVisible(false);
			} else {
				var nickName = string.Empty;
				var editionId = string.Empty;
				// For the default profile, [nick] and [id] are replaced with empty strings.
				if (!State.GetState<ProfileController>().Config().IsDefaultProfile) {
					nickName = State.GetState<ProfileController>().Config().Player.Nickname;
					//we use the tournament activation id while it runs, but fallback to the qualification activation id otherwise
					if (this.CanvasTournamentRunning.Visible && this.tournamentActivation != null) {
						editionId = this.tournamentActivation.Id.ToString();
					}
					else if (this.qualificationActivation != null) {
						editionId = this.qualificationActivation.Id.ToString();
					}
				}
				rankingUrl = rankingUrl.Replace("[nick]", nickName);
				rankingUrl = rankingUrl.Replace("[id]", editionId);

				this.ButtonRanking.setVisible(true);
				// Each updateTracks call replaces the handler, so it opens the URL built for the
				// track shown.
				this.ButtonRanking.OnClick = (b => {
					UnityEngine.Application.OpenURL(rankingUrl);
				});
			}
		}
		
		/// <summary>
		/// Update the displayed weather.
		/// </summary>
		private void updateWeather() {
			switch (this.weatherIds[this.currentWeatherIdIndex]) {
				case Game.User.Weather.SUN:
					this.LabelWeatherValue.SetText(Localization.Get("LabelSun"));
					break;
				case Game.User.Weather.ICE:
					this.LabelWeatherValue.SetText(Localization.Get("LabelIce"));
					break;
				case Game.User.Weather.SNOW:
					this.LabelWeatherValue.SetText(Localization.Get("LabelSnow"));
					break;
			}
		}
	}
}
