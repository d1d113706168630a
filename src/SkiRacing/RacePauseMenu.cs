/*
 * Pauses the race while shown: on enable it pauses RaceGameState and hides the HUD, and on disable
 * it restores control visibility and the HUD and unpauses, so any Close ends the pause. The player
 * resumes with back or a tap in resumeArea, which starts a ResumeSeconds countdown that ends in
 * FinishResume closing the menu. Back during the countdown cancels it. Menu buttons replace the
 * parent state with a restart, the start menu or a replay entry.
 */
using System;
using UnityEngine;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using StartMenu;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace SkiRacing
{
    public class RacePauseMenu : State
    {
        const int ResumeSeconds = 3;

        public Button ButtonReplay;
        public Button ButtonRestart;
        public Button ButtonStartMenu;
        public Canvas CanvasMenu;
        public Canvas CanvasResume;
        public Label LabelResumeCountdown;

        bool isResuming;
        /// <summary>
        /// Set by a mouse release after enabling, so a press already held when the menu opened
        /// cannot start a resume.
        /// </summary>
        bool mouseReleased;

        /// <summary>
        /// Computed once from the screen size at creation. Against Input.mousePosition, whose
        /// origin is bottom-left, it covers the right half and top fifth: on 1920x1080, x runs from
        /// 960 to 1920 and y from 864 to 1080.
        /// </summary>
        Rect resumeArea = new Rect(Screen.width * 0.5f, Screen.height * 0.8f, Screen.width * 0.5f, Screen.height * 0.2f);

        public override void OnDisable2()
        {
            base.OnDisable2();
            RaceGameState raceState = State.GetState<RaceGameState>();
            raceState.Controls.RestoreVisibility();
            raceState.Controls.ShowHud();
            raceState.SetPaused(false);
        }

        public override void OnEnable2()
        {
            isResuming = (mouseReleased = (false));
            base.OnEnable2();
            RaceGameState raceState = State.GetState<RaceGameState>();
            raceState.SetPaused(true);
            raceState.Controls.SaveVisibility();
            raceState.Controls.HideHud();
            raceState.Controls.ResumePanel.SetActiveRecursively(true);
            SetGui(GuiReader.LoadGui("StateGameRacePaused"));
            CanvasResume.Visible = false;
            ButtonRestart.OnClick = OnRestartPressed;
            ButtonStartMenu.OnClick = OnStartMenuPressed;
            ButtonReplay.OnClick = OnReplayPressed;
            // Replay is offered only when the current track reports data.
            ButtonReplay.IsActive = raceState.CurrentTrack().HasData();
        }

        public override void OnBackPressed(ref bool aDisallowExit)
        {
            aDisallowExit = true;
            // Back toggles: it starts the countdown from the menu and cancels it during one; the
            // resume panel is active only while not resuming.
            SetResuming((isResuming == false));
            State.GetState<RaceGameState>().Controls.ResumePanel.SetActiveRecursively(isResuming == false);
        }

        public override void OnUpdate2()
        {
            base.OnUpdate2();
            if (Input.GetMouseButtonUp(0))
            {
                mouseReleased = true;
            }
        
            if ((mouseReleased && (isResuming == false) && Input.GetMouseButtonDown(0) && resumeArea.Contains(Input.mousePosition)))
            {
                StartResume();
            }
        }

        void StartResume()
        {
            SetResuming(true);
            State.GetState<RaceGameState>().Controls.ResumePanel.SetActiveRecursively(false);
        }

        void GoToStartMenu()
        {
            // This and the other navigation methods do nothing unless the parent is a State.
            if ((GetParent() is State))
            {
                State parentState = (GetParent() as State);
                parentState.ChangeState<StartMenuState>();
            }
        }

        void StartReplay()
        {
            if ((GetParent() is State))
            {
                RaceGameState raceState = State.GetState<RaceGameState>();
                // The race is finished before the player's RaceResult is read, and that result
                // becomes the entry state's RaceOptions.
                raceState.CurrentTrack().FinishRace();
                {
                    RaceEntryState raceEntry = (State.GetState<RaceEntryState>());
                    raceEntry.RaceOptions = raceState.CurrentTrack().PlayerSkier.RaceResult;
                    State parentState = (GetParent() as State);
                    parentState.ChangeState<RaceEntryState>();
                }
            }
        }

        void Restart()
        {
            if ((GetParent() is State))
            {
                State parentState = (GetParent() as State);
                parentState.ChangeState<RaceLoadState>();
            }
        }

        void FinishResume()
        {
            Close();
        }

        void SetResuming(bool aResuming)
        {
            // Starting schedules FinishResume after ResumeSeconds and a repeating countdown, and
            // hides the menu; stopping calls CoroutineRunner.Stop, hides the countdown and shows
            // the menu again.
            if ((aResuming == true))
            {
                CoroutineRunner.Start(FinishResume, ResumeSeconds);
                CoroutineRunner.StartRepeat(ShowCountdown, 0, 1.0, ResumeSeconds);
                CanvasMenu.Visible = (false);
            }
            else
            {
                CoroutineRunner.Stop();
                CanvasResume.Visible = (false);
                CanvasMenu.Visible = (true);
            }
            isResuming = aResuming;
        }

        void ShowCountdown(int tick)
        {
            // Shows the seconds left: tick 0 shows 3, tick 2 shows 1.
            LabelResumeCountdown.SetText(((ResumeSeconds - tick).ToString()));
            CanvasResume.Visible = true;
        }


        void OnRestartPressed(Button pressedButton)
        {
            Restart();
        }
        void OnStartMenuPressed(Button pressedButton)
        {
            GoToStartMenu();
        }
        void OnReplayPressed(Button pressedButton)
        {
            StartReplay();
        }
    }
}
