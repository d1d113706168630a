/*
 * Edits a copy of the race's skier settings, trading points between Speed and Turns with buttons
 * or a slider. On disable it writes the copy back to RaceGameState, saves it, and marks the ghost
 * as changed when the copy differs from the original.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Client.Screens;

namespace SkiRacing
{
    public class SkiOptions : State
    {
        public Button ButtonCarveMore;
        public Button ButtonSpeedMore;
        public Label LabelCarveValue;
        public Label LabelSpeedValue;
        public Slider SliderSki;

        /// <summary>
        /// Working copy made in OnEnable2; originalSettings is kept only for the change check.
        /// </summary>
        protected SkierSettings currentSettings;
        protected SkierSettings originalSettings;

        public override void OnDisable2()
        {
            RaceGameState raceState = State.GetState<RaceGameState>();
            // Settings whose key does not match the current track and weather are reset with
            // ApplyBeginner before being stored.
            if ((currentSettings.MatchesKey(raceState.GetTrackName(), raceState.GetWeather()) == false))
            {
                currentSettings.ApplyBeginner();
            }
            RaceOptionsState raceOptions = State.GetState<RaceOptionsState>();
            // OR-ed in, so a change flagged elsewhere stays set.
            raceOptions.GhostChanged |= (!originalSettings.Matches(currentSettings));
            raceState.SetSkierSettings(currentSettings);
            currentSettings.Save();
            base.OnDisable2();
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            RaceGameState raceState = State.GetState<RaceGameState>();
            originalSettings = raceState.GetSkierSettings();
            currentSettings = new SkierSettings(originalSettings);
            SetGui(GuiReader.LoadGui("StateGameRaceOptionsSki"));
            ButtonCarveMore.OnClick = OnMorePressed;
            ButtonSpeedMore.OnClick = OnMorePressed;
            SliderSki.ValueChanged = OnSliderChanged;

            UpdateLabels();
        }

        public override void OnBackPressed(ref bool aDisallowExit)
        {
            aDisallowExit = true;
            Close();
            RaceOptionsState raceOptions = State.GetState<RaceOptionsState>();
            raceOptions.Close();
        }

        /// <summary>
        /// Each press moves one point and keeps Speed plus Turns constant: with Speed 60 and Turns
        /// 40, the carve button gives 61 and 39, and the speed button gives 59 and 41.
        /// </summary>
        void OnMorePressed(Button aPressedButton)
        {
            if ((aPressedButton == ButtonCarveMore) && (currentSettings.Speed < 100))
            {
                currentSettings.Speed++;
                currentSettings.Turns--;
            }
            else if ((currentSettings.Turns < 100))
            {
                currentSettings.Turns++;
                currentSettings.Speed--;
            }
            UpdateLabels();
        }

        void UpdateLabels()
        {
            // The carve label shows Speed and the speed label shows Turns; each button is disabled
            // once its value reaches 100.
            LabelCarveValue.SetText((currentSettings.Speed.ToString()));
            LabelSpeedValue.SetText((currentSettings.Turns.ToString()));
            SliderSki.Value = (currentSettings.Turns);
            ButtonSpeedMore.IsActive = currentSettings.Turns < 100;
            ButtonCarveMore.IsActive = currentSettings.Speed < 100;
        }


        void OnSliderChanged(Slider slider)
        {        
            // The slider makes Turns and Speed sum to 100 and clears Jumps: a value of 30 gives
            // Turns 30 and Speed 70.
            int value = ((int)SliderSki.Value);
            int inverse = (100 - value);

            currentSettings.Speed = inverse;
            currentSettings.Jumps = 0;
            currentSettings.Turns = value;

            UpdateLabels();
        }
    }
}
