/*
 * Lets the player set ghost options before a race: whether a ghost is shown and, outside training,
 * which online ghost to fetch and with what parameter. OnEnable2 loads the layout and reads saved
 * values from XmlGameUserConfig and RaceGameState, and for training races looks for a stored ghost
 * that matches the current track and weather. A replay request either goes to the network through
 * a StateNetworkTransfer child, whose result comes back in OnChildClosed, or reads a stored
 * training ghost. Both paths end in LoadGhost, and OnDisable2 writes the choices back to the
 * config and the race state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.User;
using b;
using Client.Screens;
using GameServer;
using StartMenu;

namespace SkiRacing
{
    public class RaceGhostOptions : State
    {
        public Button ButtonDelete;
        public Button ButtonGhostType;
        public Button ButtonReplay;
        public Button ButtonReplayOwnGhost;
        public Button ButtonShowGhost;
        public Canvas CanvasOnline;
        public Canvas CanvasTraining;
        public Label LabelGhostTypeValue;
        public Label LabelShowGhostValue;
        public TextInput TextInput;

        /// <summary>
        /// Show-ghost choice being edited; it is read from the config on enable and written to the
        /// config and the race state on disable.
        /// </summary>
        bool showGhost;
        GetGhostCommand.GhostModes ghostMode;
        /// <summary>
        /// Caption seen at the last OnUpdate2, so validation runs only when the text changes; it
        /// starts as null.
        /// </summary>
        string lastInput;

        RaceGameState raceState;


        public override void OnChildClosed(ControlNode aPrevChild)
        {
            base.OnChildClosed(aPrevChild);
            StateNetworkTransfer transferState = (aPrevChild as StateNetworkTransfer);
            // Acts only when the closed child is a transfer state that GetIsDone reports as not
            // done and that holds a GetGhostCommand; the command's Owner string is passed to
            // LoadGhost as the ghost data.
            if ((transferState != null) && (!transferState.GetIsDone()))
            {
                GetGhostCommand ghostCommand = transferState.GetCommand<GetGhostCommand>();
                if ((ghostCommand != null))
                {
                    LoadGhost(ghostCommand.Owner);
                }
            }
        }

        public override void OnDisable2()
        {
            XmlGameUserConfig userConfig = State.GetState<UserConfigState>().Config() as XmlGameUserConfig;
            // If the config is not an XmlGameUserConfig, nothing is stored, not even on the race
            // state.
            if ((userConfig != null))
            {
                userConfig.ShowGhost = showGhost;
                // Mode and parameter are stored only when the online canvas is shown, so a
                // training visit keeps the earlier online settings; a hidden input stores an empty
                // parameter.
                if (CanvasOnline.Visible)
                {
                    userConfig.GhostMode = ghostMode.ToString();
                    userConfig.GhostParam = ((TextInput.Visible == false) ? (string.Empty) : (TextInput.Caption));
                    raceState.GhostMode = ghostMode;
                    raceState.GhostParam = ((TextInput.Visible == false) ? (string.Empty) : (TextInput.Caption));
                }
                raceState.ShowGhost = showGhost;
                State.GetState<UserConfigState>().Save();
            }
            base.OnDisable2();
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            State.GetState<StartMenuState>().SkipIntro = true;
            raceState = State.GetState<RaceGameState>();
            SetGui(GuiReader.LoadGui("StateGameRaceOptionsGhost"));
            ButtonShowGhost.OnClick = OnShowGhostPressed;
            ButtonGhostType.OnClick = OnGhostTypePressed;
            ButtonReplayOwnGhost.OnClick = ButtonReplay.OnClick = OnReplayPressed;
            ButtonDelete.OnClick = OnDeletePressed;
            // Own-ghost replay and delete exist only in training; the two canvases are exclusive,
            // and the online one is shown whenever training is not.
            ButtonReplayOwnGhost.Visible = ButtonDelete.Visible = (raceState.GetRaceType() == RaceType.TRAINING);
            CanvasTraining.Visible = (raceState.GetRaceType() == RaceType.TRAINING);
            CanvasOnline.Visible = (CanvasTraining.Visible == false);
            XmlGameUserConfig userConfig = ((XmlGameUserConfig)State.GetState<UserConfigState>().Config());
            showGhost = userConfig.ShowGhost;
            UpdateShowGhostLabel();
            if ((raceState.GetRaceType() != RaceType.TRAINING))
            {
                // The mode comes from the race state unless it is _invalid, then from the saved
                // config string, and falls back to NEXT when that string does not parse.
                if ((raceState.GhostMode != GetGhostCommand.GhostModes._invalid))
                {
                    ghostMode = raceState.GhostMode;
                }
                else if ((AppLog.ParseEnum<GetGhostCommand.GhostModes>(userConfig.GhostMode, ref ghostMode) == false))
                {
                    ghostMode = GetGhostCommand.GhostModes.NEXT;
                }
                LabelGhostTypeValue.SetText((Localization.Get((LabelGhostTypeValue.id + ("." + ghostMode)))));
                TextInput.SetText((userConfig.GhostParam));
                // Input is shown only for NAME, RANK and TIME; RANK accepts digits only, and TIME
                // takes 3 to 7 characters, which fits a value such as 01:00.0.
                TextInput.Visible = ((ghostMode == GetGhostCommand.GhostModes.NAME) || (ghostMode == GetGhostCommand.GhostModes.RANK) || (ghostMode == GetGhostCommand.GhostModes.TIME));
                TextInput.Constrain = ((ghostMode == GetGhostCommand.GhostModes.RANK) ? ("digits") : (string.Empty));
                TextInput.MaxChars = ((ghostMode == GetGhostCommand.GhostModes.TIME) ? (7) : (int.MaxValue));
                TextInput.MinChars = ((ghostMode == GetGhostCommand.GhostModes.TIME) ? (3) : (1));

                return;
            }

            // Only the first stored ghost with the current track and weather counts; a missing
            // entry or empty data disables show, delete and own replay.
            IEnumerable<XmlGameUserConfig.GhostDataPair> matchingGhosts = userConfig.TrainingGhosts.Where(MatchesCurrentRace);
            string ghostData = matchingGhosts.Select(GetGhostData).FirstOrDefault();

            bool hasGhost = (string.IsNullOrEmpty(ghostData) == false);

            ButtonShowGhost.IsActive = hasGhost;

            ButtonDelete.IsActive = hasGhost;
            ButtonReplayOwnGhost.IsActive = hasGhost;

        }

        public override void OnBackPressed(ref bool aDisallowExit)
        {
            // Handles back itself: it closes this state and then the parent RaceOptionsState,
            // leaving both menus at once.
            aDisallowExit = true;
            Close();
            RaceOptionsState raceOptions = State.GetState<RaceOptionsState>();
            raceOptions.Close();
        }


        public override void OnUpdate2()
        {
            base.OnUpdate2();
            // Validity is recomputed only when the caption changes; while the input is hidden, the
            // replay button stays active whatever the text.
            if ((lastInput != TextInput.Caption))
            {
                lastInput = TextInput.Caption;
                ButtonReplay.IsActive = ((TextInput.Visible == false) || (IsInputValid() == true));
            }
        }

        void CycleGhostMode()
        {
            // Steps to the next mode and wraps at both ends: a sum of modeCount, reached from
            // QUANTITY - 1, goes to the mode just after _invalid, and a sum of 0, reached from a
            // value of -1, goes to the last mode.
            const int modeCount = (int)GetGhostCommand.GhostModes.QUANTITY;
            switch (((int)ghostMode + 1))
            {
                case 0: ghostMode = ((GetGhostCommand.GhostModes)(modeCount - 1)); break;
                case modeCount: ghostMode = GetGhostCommand.GhostModes._invalid + 1; break;
                default: ghostMode = ((GetGhostCommand.GhostModes)((int)ghostMode + 1)); break;
            }
            LabelGhostTypeValue.SetText((Localization.Get((LabelGhostTypeValue.id + ("." + ghostMode)))));
            // Each cycle resets the text; TIME starts at 01:00.0, which matches the pattern in
            // IsInputValid, and other modes start empty.
            TextInput.SetText((((ghostMode == GetGhostCommand.GhostModes.TIME) ? ("01:00.0") : (string.Empty))));
            TextInput.Visible = (((ghostMode == GetGhostCommand.GhostModes.NAME) || (ghostMode == GetGhostCommand.GhostModes.RANK)) || (ghostMode == GetGhostCommand.GhostModes.TIME));
            TextInput.Constrain = ((ghostMode == GetGhostCommand.GhostModes.RANK) ? ("digits") : (string.Empty));
            TextInput.MaxChars = ((ghostMode == GetGhostCommand.GhostModes.TIME) ? (7) : (int.MaxValue));
            TextInput.MinChars = ((ghostMode == GetGhostCommand.GhostModes.TIME) ? (3) : (1));
        }

        void DeleteOwnGhost()
        {
            if ((raceState.GetRaceType() == RaceType.TRAINING))
            {
                // Removes only the first stored training ghost for this track and weather from the
                // config's list; the change is written when OnDisable2 saves the config.
                List<XmlGameUserConfig.GhostDataPair> trainingGhosts = ((XmlGameUserConfig)State.GetState<UserConfigState>().Config()).TrainingGhosts;
                XmlGameUserConfig.GhostDataPair ownGhost = trainingGhosts.FirstOrDefault(MatchesCurrentRaceForDelete);
                trainingGhosts.Remove(ownGhost);

                bool enabled = false;
                ButtonDelete.IsActive = enabled;
                ButtonShowGhost.IsActive = enabled;
                ButtonReplayOwnGhost.IsActive = enabled;
            }

        }


        
        void OnReplayPressed(Button aPressedButton)
        {
            if ((aPressedButton == ButtonReplay))
            {
                // The request carries mode, caption, track id and weather as an int; it is queued
                // before the transfer child is added, and the answer comes back through
                // OnChildClosed.
                State.GetState<StateNetworkTransfer>().AddCommand(new GetGhostCommand(null, ghostMode, TextInput.Caption, raceState.TrackId, (int)raceState.GetWeather()));
                AddChild<StateNetworkTransfer>();

                return;
            }

            if ((aPressedButton == ButtonReplayOwnGhost))
            {
                XmlGameUserConfig userConfig = ((XmlGameUserConfig)State.GetState<UserConfigState>().Config());
                // Own replay uses the first stored ghost for this track and weather, the same one
                // OnEnable2 checked.
                IEnumerable<XmlGameUserConfig.GhostDataPair> matchingGhosts = userConfig.TrainingGhosts.Where(MatchesCurrentRaceForReplay);
                string ghostData = matchingGhosts.Select(GetReplayGhostData).FirstOrDefault();
                LoadGhost(ghostData);
                return;
            }
        }

        void ToggleShowGhost()
        {
            showGhost = (showGhost == false);
            UpdateShowGhostLabel();
        }

        void LoadGhost(string data)
        {
            RaceEntryState raceEntry = State.GetState<RaceEntryState>();
            // TryLoad fills RaceEntryState.RaceOptions directly; on failure a message child
            // reports an invalid ghost and the race state is left unchanged.
            if ((IRaceResult.TryLoad(data, out raceEntry.RaceOptions) == false))
            {
                AddChild<MessageState>();
                State.GetState<MessageState>().Text.SetText(Localization.Get("StateGameRaceOptionsGhost.InvalidGhost"));

                return;
            }

            // Marked as a replay before it is added to the race state, whose children are closed
            // first.
            raceEntry.IsReplay = true;
            raceState.CloseChildren();
            raceState.AddChild(raceEntry);
        }

        bool IsInputValid()
        {
            // For TIME the caption must also be up to two digits, a colon, up to two digits, a dot
            // and at most one digit: 01:00.0 and 1:5. pass, while 01:00 fails for lack of the dot.
            return TextInput.IsValid() && ((ghostMode != GetGhostCommand.GhostModes.TIME) || (Regex.IsMatch(TextInput.Caption, "^\\d{0,2}:\\d{0,2}\\.\\d{0,1}$")));
        }

        void UpdateShowGhostLabel()
        {
            LabelShowGhostValue.SetText((Localization.Get((!showGhost ? ("No") : ("Yes")))));
        }


        void OnShowGhostPressed(Button pressedButton)
        {
            ToggleShowGhost();
        }
        void OnGhostTypePressed(Button pressedButton)
        {
            CycleGhostMode();
        }
        void OnDeletePressed(Button pressedButton)
        {
            DeleteOwnGhost();
        }
        /// <summary>
        /// True when the ghost's track name and weather both equal the current race's; the delete
        /// and replay predicates below apply the same test.
        /// </summary>
        bool MatchesCurrentRace(XmlGameUserConfig.GhostDataPair p)
        {
            return ((p.Track == raceState.GetTrackName()) && (p.Weather == raceState.GetWeather()));
        }
        private static string GetGhostData(XmlGameUserConfig.GhostDataPair p)
        {
            return p.Data;
        }
        bool MatchesCurrentRaceForDelete(XmlGameUserConfig.GhostDataPair p)
        {
            return ((p.Track == raceState.GetTrackName()) && (p.Weather == raceState.GetWeather()));
        }
        bool MatchesCurrentRaceForReplay(XmlGameUserConfig.GhostDataPair p)
        {
            return ((p.Track == raceState.GetTrackName()) && (p.Weather == raceState.GetWeather()));
        }
        private static string GetReplayGhostData(XmlGameUserConfig.GhostDataPair p)
        {
            return p.Data;
        }
    }
}
