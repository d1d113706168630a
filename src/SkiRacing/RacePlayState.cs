/*
 * Runs a single race run frame by frame. Entering builds the racing HUD, clamps the deadline,
 * loads a training ghost and starts ghost recording; leaving sends run statistics and clears the
 * shared race references. Each OnUpdate2 handles pause and restart taps, waits for start input,
 * drains the player skier's event queue, redraws the HUD and, one second after the skier finishes,
 * moves on to results. All countdowns advance by frameDelta, which is zero while the race is
 * paused, so pausing freezes them. Crashes, missed flags and timeouts can leave through
 * RaceDisqualifiedState, and restarts go through RaceLoadState.
 */
using System;
using b;
using UnityEngine;
using Magic.Gui.Unity.Controls;
using Persistence;
using Client.Screens;
using System.Linq;
using Network;
using GameServer;

namespace SkiRacing
{
    public class RacePlayState : State
    {
        /// <summary>
        /// Seconds of start countdown before the HUD switches to RACING; copied into CountdownTimer
        /// on every enable.
        /// </summary>
        protected const float CountdownSeconds = 3f;
        /// <summary>
        /// Seconds a flag distance passed on the ground stays under the speed readout, set in
        /// HandleFlagPassed.
        /// </summary>
        protected const float FlagDisplaySeconds = 2.5f;
        protected const float LabelFadeSeconds = 0.5f;
        protected const float ReadyMessageSeconds = 3f;
        /// <summary>
        /// Set before enabling to run a replay: true skips the ghost simulation and leaves
        /// GhostRaceData null; OnDisable2 resets it to false.
        /// </summary>
        public bool ReplayMode;
        protected GameObject CarObject;
        /// <summary>
        /// Seconds the checkpoint split stays on the player label; while positive, UpdateTimerLabel
        /// does not overwrite it with the running time.
        /// </summary>
        protected float CheckpointMessageTimer;
        /// <summary>
        /// Time step used by every countdown in this state; zero while paused.
        /// </summary>
        private float frameDelta;
        protected PhysicsSkier PlayerSkier;
        /// <summary>
        /// Ghost result raced against, or null in replay mode; many HUD calls pass whether it is
        /// set.
        /// </summary>
        protected IRaceResult GhostRaceData;
        protected float FlagMessageTimer;
        protected RaceGameState RaceSession;
        /// <summary>
        /// Seconds between the skier reaching FINISHED and FinishRace; reset to 1 in OnDisable2 so
        /// the next run waits again.
        /// </summary>
        protected float FinishDelayTimer = 1f;
        private string timePadding = "     ";
        /// <summary>
        /// Flag distance in whole metres shown below the speed, or -1 when none is shown.
        /// </summary>
        private int lastDistance = -1;
        private string wideTimePadding = "          ";
        protected float CountdownTimer;
        /// <summary>
        /// Absolute deadline on the AppLog.GetTime clock after which an online race ends by
        /// timeout.
        /// </summary>
        private float timeoutUTC;
        /// <summary>
        /// Pause tap zone. With Unity's bottom-left mouse origin, this is the right half of the top
        /// fifth of the screen, sized once from the screen size when the object is created.
        /// </summary>
        private Rect pauseTapArea = new Rect(Screen.width * 0.5f, Screen.height * 0.8f, Screen.width * 0.5f, Screen.height * 0.2f);
        /// <summary>
        /// Restart tap zone: the left fifth of the top fifth of the screen, checked only while the
        /// restart panel is active.
        /// </summary>
        private Rect restartTapArea = new Rect(0f, Screen.height * 0.8f, Screen.width * 0.2f, Screen.height * 0.2f);

        public float RemainingTime
        {
            get { return timeoutUTC; }
        }

        public override void OnChildClosed(ControlNode child)
        {
            base.OnChildClosed(child);
            // Closing either the pause menu or the control hint resumes play and clears
            // MenuActive, undoing what OpenPauseMenu set.
            if (child is RacePauseMenu || child is TrainingHintState)
            { // resume the race
                SetRunning(true);
                State.GetState<AppState>().MenuActive = false;
            }

        }

        public override void OnDisable2()
        {
            base.OnDisable2();
            // Statistics are sent first because they read PlayerSkier and RaceSession, which are
            // cleared further down.
            OutputStats();

            // Switches off the tilt camera that OnEnable2 may have enabled, checking each link on
            // the way to it.
            if (RaceSession.CurrentTrack() != null && RaceSession.CurrentTrack().CameraObject != null)
            {
                MobileTiltCam mobileTiltCam = RaceSession.CurrentTrack().CameraObject.GetComponentInChildren<MobileTiltCam>();
                if (mobileTiltCam != null)
                { // cam might already be deleted...
                    mobileTiltCam.Enabled = false;
                }
            }

            ReplayMode = false;
            FinishDelayTimer = 1f;
            PlayerSkier = null;
            GhostRaceData = null;
            if (RaceSession.StartMenuQuick != null)
            {
                RaceSession.StartMenuQuick.quickDisable();
            }
            RaceSession.Controls.SetPadVisible(false);
            // ProcessEvents and OnUpdate2 check RaceSession for null, so they stop if this has run
            // during event handling.
            RaceSession = null;
            State.GetState<AppState>().MenuActive = true;
        }

        public override void OnEnable2()
        {
            base.OnEnable2();

            SetRunning(true);
            base.SetGui((ConsoleState)Magic.Gui.Unity.Reader.GuiReader.LoadGui("StateGameRaceRacing"));

            RaceSession = State.GetState<RaceGameState>();
            // The tilt camera is switched on only when the touch pad exists, is enabled and uses
            // tilt steering, and the game is not local.
            if (RaceSession.GetTouchPad() != null && RaceSession.GetTouchPad().IsEnabled && RaceSession.GetTouchPad().GetTiltSteering())
            { // enable the tilt camera
                MobileTiltCam mobileTiltCam = RaceSession.CurrentTrack().CameraObject.GetComponentInChildren<MobileTiltCam>();
                if (mobileTiltCam != null && RaceSession.IsLocalGame() == false)
                {
                    mobileTiltCam.Enabled = true;
                }
            }
            CheckpointMessageTimer = 0f;
            FlagMessageTimer = 0f;
            lastDistance = -1;
            CountdownTimer = CountdownSeconds;

            // Example: a deadline of 500 with now at 100 and 300 s of remaining timeout gives 500
            // > 400, so the deadline is pulled in to 400. A nearer deadline is kept as it is.
            timeoutUTC = RaceSession.EndOfLifeTimestamp();
            float now = AppLog.GetTime();
            if (timeoutUTC > now + RaceSession.RemainingTimeout())
            { // in the case the timeout is bigger than our remaining time of play (ok case, but better have it here)
                timeoutUTC = now + RaceSession.RemainingTimeout();
            }

            /* set ghost for training if needed */
            XmlGameUserConfig user = (XmlGameUserConfig)State.GetState<UserConfigState>().Config();
            // For online training, any previous ghost is dropped and the first stored training
            // ghost matching this track and weather is loaded. The race is then started, without a
            // ghost if no match was found.
            if (RaceSession.GetRaceType() == Magic.Game.Common.User.RaceType.TRAINING && RaceSession.IsLocalGame() == false)
            { // cleanup old data
                RaceSession.AddGhost(null);
                var ghosts = from pair in user.TrainingGhosts where (pair.Track == RaceSession.GetTrackName() && pair.Weather == RaceSession.GetWeather()) select pair.Data;
                string ghost = ghosts.FirstOrDefault();
                if (!String.IsNullOrEmpty(ghost))
                {
                    RaceSession.AddGhost(ghost);
                }
                /* start the race with the ghost */
                RaceSession.StartRace();
            }
            /* Show simulation ghost if needed */
            if (ReplayMode == false && RaceSession.IsGhostReplay)
            {
                RaceSession.InitGhostSimulation();
            }
            // Ghost recording starts for every run, including replays and local games.
            RaceSession.InitGhostRecording();
            PlayerSkier = RaceSession.CurrentTrack().PlayerSkier;
            GhostRaceData = !ReplayMode ? RaceSession.GhostGroup : null;
            // RefreshRaceInfo reads PlayerSkier and GhostRaceData, so it must follow the two
            // assignments above.
            RefreshRaceInfo();
            RaceSession.Controls.SetPadVisible(false);
            if (RaceSession.StartMenuQuick != null)
            {
                RaceSession.StartMenuQuick.quickEnable();
            }

            // The hint opens only while the user setting is on. HandleStartTap turns that setting
            // off for online games, so the hint shows until the first start.
            if (user.ShowControlHint && RaceSession.IsLocalGame() == false)
                AddChild<TrainingHintState>();
        }

        public override void OnBackPressed(ref bool handled)
        {
            // The back key is always consumed here. While paused it does nothing; otherwise it
            // opens the pause menu.
            handled = true;
            if (RaceSession.IsPaused())
            {
                return;
            }
            OpenPauseMenu();
        }

        public override void OnUpdate2()
        {
            base.OnUpdate2();
            // Every timer below subtracts frameDelta, so a paused race keeps its countdowns where
            // they are.
            frameDelta = RaceSession.IsPaused() ? 0f : Time.deltaTime;
            // A tap in the pause zone opens the menu and lets the rest of the frame run, unlike a
            // restart tap, which returns at once.
            if (Input.GetMouseButtonDown(0) && !RaceSession.IsPaused() && pauseTapArea.Contains(Input.mousePosition))
            { // did we tap in the pause area?
                OpenPauseMenu();
            }
            else if (RaceSession.IsLocalGame() == false && RaceSession.IsPaused() == false && RaceSession.Controls.RestartPanel.active && Input.GetMouseButtonDown(0) && restartTapArea.Contains(Input.mousePosition))
            { // did we tap in the restart button
                Reload();
                return;
            }
            if (!RaceSession.CurrentTrack().IsStarted)
            {
                // Before the track starts, online runs wait for any held key or touch, while local
                // games start straight away. A paused race waits either way.
                if (RaceSession.IsPaused() || (!Input.anyKey && !RaceSession.IsLocalGame()))
                {
                    return;
                }
                HandleStartTap();
            }
            // In the editor, the HUD scale is refreshed every frame and R restarts an online run,
            // like the restart tap.
            if (Application.isEditor)
            {
                RaceSession.Controls.UpdateScale();
                if (RaceSession.IsLocalGame() == false && Input.GetKeyDown(KeyCode.R))
                {
                    Reload();
                    return;
                }
            }
            UpdateTouchPad();
            // Events are drained before the HUD update, so checkpoint and flag timers set this
            // frame are drawn in the same frame.
            ProcessEvents();
            // Ends the frame when RaceSession has been cleared, as OnDisable2 does.
            if (RaceSession == null)
            {
                return;
            }
            UpdateHud();
            if (PlayerSkier != null)
            {
                Skier.SkierStatus skierStatus = PlayerSkier.Status;
                // After finishing, the HUD shows FINISHED for FinishDelayTimer seconds (one
                // second, frozen while paused) before FinishRace moves to results.
                if (skierStatus == Skier.SkierStatus.FINISHED)
                {
                    RaceSession.Controls.SetState(HudController.HudState.FINISHED, GhostRaceData != null, true);
                    FinishDelayTimer -= frameDelta;
                    if (FinishDelayTimer <= 0f)
                    {
                        FinishRace();
                    }
                }
            }
        }

        public void RefreshRaceInfo()
        {
            // Picks the player and ghost times for the pre-start labels. Training reads the
            // skier's final time and the ghost's, and local games read only the skier's. Other
            // online races take the Level fields of the first two ranking entries, the first as
            // ghost and the second as player; with fewer than two entries both stay 0.
            int playerTime = 0;
            int ghostTime = 0;
            if (RaceSession.GetRaceType() == Magic.Game.Common.User.RaceType.TRAINING)
            {
                playerTime = PlayerSkier.RaceResult.FinalTime;
                if (GhostRaceData != null)
                {
                    ghostTime = GhostRaceData.FinalTime;
                }
                if ( ghostTime > 0)
                {
                    playerTime = ghostTime;
                }
            }
            else if (RaceSession.IsLocalGame())
            {
                playerTime = PlayerSkier.RaceResult.FinalTime;
            }
            else if (RaceSession.RankingEntries != null && RaceSession.RankingEntries.Count >= 2)
            {
                GetRankingCommand.RankingEntry rankingEntry = RaceSession.RankingEntries[0];
                ghostTime = rankingEntry.Level;
                playerTime = RaceSession.RankingEntries[1].Level;
            }
            // Also puts the HUD in BEFORE_STARTING; the ghost label is written only when a ghost
            // exists.
            RaceSession.Controls.SetState(HudController.HudState.BEFORE_STARTING, GhostRaceData != null, true);
            RaceSession.Controls.PlayerText.text = PlayerSkier.RaceResult.Track.Name + ":" + timePadding + RaceGameState.FormatTime(playerTime);
            if (GhostRaceData != null)
            {
                RaceSession.Controls.GhostText.text = GhostRaceData.Track.Name + ":" + timePadding + RaceGameState.FormatTime(ghostTime);
            }
        }

        protected void Disqualify(RaceDisqualifiedState.DisqualifiedReason reason)
        {
            // The reason is stored on the target state before the switch, so it is already set
            // when that state opens.
            State.GetState<RaceDisqualifiedState>().Reason = reason;
            ChangeState<RaceDisqualifiedState>();
        }

        protected virtual void GoToResults()
        {
            // The ghost result is handed to the results state first. Online competitions then go
            // to RaceSetupState instead, while training and local games show RaceFinishedState.
            State.GetState<RaceFinishedState>().PreviousResult = GhostRaceData;
            if (RaceSession.GetRaceType() != Magic.Game.Common.User.RaceType.TRAINING && RaceSession.IsLocalGame() == false)
            {
                ChangeState<RaceSetupState>();
                return;
            }
            ChangeState<RaceFinishedState>();
        }

        protected virtual void OpenPauseMenu()
        {
            // Stops the run; OnChildClosed resumes it when the pause menu closes.
            SetRunning(false);
            if (FindChild((ControlNode node) => node is TrainingHintState) != null)
            { // hide control hint
                CloseChild(State.GetState<TrainingHintState>());
            }
            State.GetState<AppState>().MenuActive = true;
            AddChild<RacePauseMenu>();
        }


        /** Measure and output runtime statistics */
        private void OutputStats()
        {
            // Nothing is sent when the run never began (the skier is still BEFORE_START) or the
            // session objects are gone.
            if (PlayerSkier == null
                || RaceSession == null
                || RaceSession.CurrentTrack() == null
                || PlayerSkier.Status == Skier.SkierStatus.BEFORE_START)
            {
                return;
            }
            IRaceResult raceResult = PlayerSkier.RaceResult;
            int trackID = RaceSession.TrackId;
            int tournamentID = RaceSession.GetTournamentId();
            int weatherID = (int)RaceSession.GetWeather();
            Magic.Game.Common.User.RaceType type = RaceSession.GetRaceType();
            float runTime = RaceSession.CurrentTrack().PhysicsWorld.GetElapsedTime();
            // Without a final time the physics clock is used, so 42.5 s elapsed becomes 42500 ms.
            int result = raceResult.FinalTime <= 0 ? (int)(runTime * 1000.0f) : raceResult.FinalTime; // time in miliseconds 
            int distance = raceResult.Distance;
            int isFinish = 1;
            // 1 when a ghost result was raced against, otherwise 0.
            int hasGhost = GhostRaceData == null ? 0 : 1;
            int isDisqualified = 0;
            int penalties = raceResult.Penalties;
            int topSpeed = raceResult.GetTopSpeed();
            int topJump = raceResult.GetTopJump();
            State.GetState<AdTextureCache>().GetServices().Analytics().TrackRace(trackID,
                                            tournamentID,
                                            weatherID,
                                            type,
                                            result,
                                            distance,
                                            isFinish,
                                            hasGhost,
                                            isDisqualified,
                                            topSpeed,
                                            topJump,
                                            penalties);
        }

        public void OnApplicationPause()
        { // if player pressed the home button, open the pause menu
            // Ignored while already paused, so a second pause menu is not opened.
            if (RaceSession.IsPaused())
            {
                return;
            }
            OpenPauseMenu();
        }

        /* Handle a checkpoint trigger event */
        protected void ShowCheckpointSplit(CheckpointEvent ev)
        {
            if (!RaceSession.Controls.IsVisible)
            {
                return;
            }
            // An announcement arrives before the checkpoint and shows the ghost's split for it.
            // The crossing itself shows the player's split and, with a ghost, the difference.
            // Checkpoints beyond the ghost's recorded list get no ghost text.
            if (ev.IsAnnouncement)
            {
                RaceSession.Controls.SetState(HudController.HudState.PRE_CHECKPOINT, GhostRaceData != null, true);
                if (GhostRaceData != null && ev.Checkpoint < GhostRaceData.CheckpointTimes.Count)
                {
                    int ghostTime = GhostRaceData.CheckpointTimes[ev.Checkpoint];
                    RaceSession.Controls.GhostText.text = GhostRaceData.Track.Name + ":" + timePadding + RaceGameState.FormatTime(ghostTime);
                }
            }
            else
            {
                string time = RaceGameState.FormatTime(ev.Time);
                
                RaceSession.Controls.PlayerText.text = PlayerSkier.RaceResult.Track.Name + ":" + timePadding + time;
                // Holds the split on screen for 3 s before UpdateTimerLabel returns the HUD to
                // RACING.
                CheckpointMessageTimer = 3f;
                if (GhostRaceData != null && ev.Checkpoint < GhostRaceData.CheckpointTimes.Count)
                {
                    GUIText ghostText = RaceSession.Controls.GhostText;
                    if (ghostText)
                    {
                        ghostText.text = string.Empty;
                        int ghostTime = GhostRaceData.CheckpointTimes[ev.Checkpoint];
                        // Example: a player time of 61200 ms against a ghost time of 60000 ms
                        // gives +1200. Any difference of 0 or more passes true as the last
                        // SetState argument; a lead passes false.
                        int difference = ev.Time - ghostTime;
                        ghostText.text += RaceGameState.FormatTimeDifference(difference);
                        RaceSession.Controls.SetState(HudController.HudState.CHECKPOINT, true, difference >= 0);
                    }
                }
            }
        }

        /* Handle a collision event */
        protected void HandleCrash()
        { // received collision event
            XmlGameUserConfig user = (XmlGameUserConfig)State.GetState<UserConfigState>().Config();
            if (user.Vibration)
            {
                EditorAssets.Vibrate();
            }
            bool isQualifying = RaceSession.GetRaceType() == Magic.Game.Common.User.RaceType.QUALIFYING;
            bool isTournament = RaceSession.GetRaceType() == Magic.Game.Common.User.RaceType.TOURNAMENT;
            // A crash disqualifies only in qualifying and tournament races, and only when the
            // parent is a State; otherwise it only vibrates, if that setting is on.
            if ((isQualifying || isTournament) && (GetParent() as State) != null)
            { // in online games we disqualifiy on crash
                Disqualify(RaceDisqualifiedState.DisqualifiedReason.REASON_CRASH);
            }
        }

        /* Finish the race and then go to the results */
        protected void FinishRace()
        {
            // Reached once FinishDelayTimer has run out after the skier finished.
            RaceSession.CurrentTrack().FinishRace();
            GoToResults();
        }

        /* Handle a flag missed event */
        protected void HandleFlagMissed(FlagMissedEvent ev)
        { // received flag missed event
            bool isQualifying = RaceSession.GetRaceType() == Magic.Game.Common.User.RaceType.QUALIFYING;
            bool isTournament = RaceSession.GetRaceType() == Magic.Game.Common.User.RaceType.TOURNAMENT;
            // Same rule as a crash: a missed flag disqualifies only qualifying and tournament runs
            // whose parent is a State.
            if ((isQualifying || isTournament) && (GetParent() as State) != null)
            { // in online games we disqualifiy on a missed flag
                Disqualify(RaceDisqualifiedState.DisqualifiedReason.REASON_FLAGMISSED);
            }
        }

        protected void HandleFlagPassed(FlagPassedEvent ev)
        {
            if (!RaceSession.Controls.IsVisible)
            {
                return;
            }
            // A flag passed in the air stores its distance and clears the timer, so
            // UpdateFlagDistance then writes the live distance each frame. A flag passed on the
            // ground freezes the last shown distance for FlagDisplaySeconds.
            if (ev.InAir)
            {
                lastDistance = (int)ev.Distance;
                FlagMessageTimer = 0f;
            }
            else
            {
                FlagMessageTimer = FlagDisplaySeconds;
            }
        }

        /* Check and transfer events from racer */
        protected void ProcessEvents()
        {
            PhysicsSkier skier = RaceSession.CurrentTrack().PlayerSkier;
            // Events are taken from the front in arrival order, and event types with no handler
            // are dropped. The loop also stops if a handler caused RaceSession to be cleared.
            while (RaceSession != null && skier.Events.Count > 0)
            {
                TrackCurveDefaults ev = skier.Events[0];
                skier.Events.RemoveAt(0);
                if (ev is CheckpointEvent)
                { // received checkpoint trigger event then add text
                    ShowCheckpointSplit(ev as CheckpointEvent);
                }
                else if (ev is FlagMissedEvent)
                { // received flag missed event
                    HandleFlagMissed(ev as FlagMissedEvent);
                }
                else if (ev is FlagPassedEvent)
                { // received new flag distance
                    HandleFlagPassed(ev as FlagPassedEvent);
                }
                else if (ev is CrashEvent)
                { // received collision event
                    HandleCrash();
                }
            }
        }

        protected void HandleStartTap()
        { // user touched, start the race
            // Starting an online run counts as having seen the control hint, so the user setting
            // is turned off.
            if (RaceSession.IsLocalGame() == false)
            {
                XmlGameUserConfig user = (XmlGameUserConfig)State.GetState<UserConfigState>().Config();
                user.ShowControlHint = false;
            }
            if (FindChild((ControlNode node) => node is TrainingHintState) != null)
            { // hide control hint
                CloseChild(State.GetState<TrainingHintState>());
            }
            RaceSession.Controls.SetState(HudController.HudState.STARTTAP, GhostRaceData != null, true);
            RaceSession.CurrentTrack().StartRace();
        }

        /* Update the hud of the current frame */
        protected void UpdateHud()
        {
            if (!RaceSession.Controls.IsVisible)
            {
                return;
            }
            // Order matters: UpdateSpeedometer rewrites the speed text, and UpdateFlagDistance
            // then appends the distance line to it.
            UpdateTimerLabel();
            UpdateCountdown();
            UpdateSpeedometer();
            UpdateFlagDistance();
            UpdateFinishCountDown();
        }

        protected void UpdateCountdown()
        {
            // With a ghost, each countdown frame keeps the HUD in STARTING and shows the ghost's
            // final time.
            if (GhostRaceData != null && CountdownTimer > 0f)
            {
                RaceSession.Controls.SetState(HudController.HudState.STARTING, true, true);
                int ghostTime = GhostRaceData.FinalTime;
                GUIText ghostText = RaceSession.Controls.GhostText;
                if (ghostText != null)
                {
                    ghostText.text = GhostRaceData.Track.Name + ":" + timePadding + RaceGameState.FormatTime(ghostTime);
                }
            }
            // After CountdownSeconds of unpaused time the HUD switches to RACING, with or without
            // a ghost.
            if (CountdownTimer > 0f)
            {
                CountdownTimer -= frameDelta;
                if (CountdownTimer <= 0f)
                {
                    RaceSession.Controls.SetState(HudController.HudState.RACING, true, true);
                }
            }
        }

        private void UpdateFinishCountDown()
        { // check if we reached our timeout
            // Training and local games have no time limit.
            if (RaceSession.GetRaceType() == Magic.Game.Common.User.RaceType.TRAINING || RaceSession.IsLocalGame())
            {
                return;
            }
            float remaining = timeoutUTC - AppLog.GetTime();
            if (remaining < 0f)
            { // the time limit is over
                // A timeout disqualifies only when the parent is a State.
                State state = GetParent() as State;
                if (state != null)
                {
                    State.GetState<RaceDisqualifiedState>().Reason = RaceDisqualifiedState.DisqualifiedReason.REASON_TIMEOUT;
                    ChangeState<RaceDisqualifiedState>();
                }
            }
            else if (remaining <= 180f)
            { // otherwise display counter
                RaceSession.Controls.OnlineTimePanel.SetActiveRecursively(true);
                int minutes = (int)remaining / 60;
                int seconds = (int)(remaining - minutes * 60);
                GUIText timeLeft = RaceSession.Controls.OnlineTimeText;
                if (timeLeft)
                {
                    timeLeft.text = minutes + ":" + seconds.ToString("00");
                }
            }
        }

        protected void UpdateFlagDistance()
        {
            // Nothing is shown while the speed panel is hidden or no flag distance is set.
            if (!RaceSession.Controls.SpeedPanel.active || lastDistance < 0)
            {
                return;
            }
            // A running timer shows the frozen distance until it expires, then clears it with -1.
            // With no timer, the skier's live distance is written each frame.
            if (FlagMessageTimer > 0.0f)
            {
                FlagMessageTimer -= frameDelta;
                if (FlagMessageTimer <= 0f)
                {
                    lastDistance = -1;
                }
                else
                {
                    GUIText speedText = RaceSession.Controls.SpeedText;
                    string speed = speedText.text;
                    speedText.text = speed + "\n" + lastDistance + " m";
                }
            }
            else if (RaceSession.Controls.SpeedPanel.active)
            {
                lastDistance = (int)PlayerSkier.GetDistance();
                GUIText speedText = RaceSession.Controls.SpeedText;
                string speed = speedText.text;
                speedText.text = speed + "\n" + lastDistance + " m";
            }
        }

        protected void UpdateSpeedometer()
        {
            if (RaceSession.Controls.SpeedPanel.active)
            {
                // Multiplying by 3.6 turns metres per second into km/h, so 10 m/s shows 36 km/h.
                int speedometer = (int)(PlayerSkier.GetSpeed() * 3.6f);
                RaceSession.Controls.SpeedText.text = speedometer + " km/h";
            }
        }

        protected void UpdateTimerLabel()
        {
            // While a checkpoint split is showing, the label is left alone and only the timer
            // counts down; when it ends the HUD returns to RACING.
            if (CheckpointMessageTimer > 0f)
            {
                CheckpointMessageTimer -= frameDelta;
                if (CheckpointMessageTimer <= 0f)
                {
                    RaceSession.Controls.SetState(HudController.HudState.RACING, GhostRaceData != null, true);
                }
            }
            else
            {
                GUIText playerText = RaceSession.Controls.PlayerText;
                if (playerText != null)
                {
                    float raceTime = RaceSession.CurrentTrack().PhysicsWorld.GetElapsedTime();
                    // Negative physics time before the start is shown as zero.
                    raceTime = Mathf.Max(raceTime, 0f);
                    string time = RaceGameState.FormatSeconds(raceTime);
                    playerText.text = string.Empty;
                    // Outside the RACING state, the track name is put before the time.
                    if (RaceSession.Controls.CurrentState != HudController.HudState.RACING)
                    {
                        playerText.text = playerText.text + PlayerSkier.RaceResult.Track.Name + ":" + wideTimePadding;
                    }
                    playerText.text = playerText.text + time;
                }
            }
        }

        private void Reload()
        {
            // RaceLoadState stops the race and either restarts it straight back into this state or
            // sends the player to RaceCommandState.
            ChangeState<RaceLoadState>();
        }

        private void UpdateTouchPad()
        { // update the steering pad if it is used

            if (RaceSession.GetTouchPad() == null)
            { // nothing specified
                return;
            }
            // With tilt steering there is no pad to draw; otherwise the current touch start and
            // position are forwarded to the HUD pad.
            if (!RaceSession.GetTouchPad().GetTiltSteering())
            {
                bool pressed = RaceSession.GetTouchPad().IsSteering;
                Vector2 touchStart = RaceSession.GetTouchPad().steerStartPosition;
                Vector2 touchPosition = RaceSession.GetTouchPad().steerPosition;
                RaceSession.Controls.UpdatePad(pressed, touchStart, touchPosition);
            }
        }
        
    }
}
