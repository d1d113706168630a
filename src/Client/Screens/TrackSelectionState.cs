/*
 * Loads the "StateMenuTrackSelection" GUI in OnLateEnable after the base step runs, and wires the
 * Back button to change state to MainMenu.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System;
using UnityEngine;

namespace Client.Screens {
    public class TrackSelectionState : State {
        public Button ButtonBack;

        public TrackSelectionState() {
        }

        protected override void OnLateEnable() {
            base.OnLateEnable();
            this.SetGui(GuiReader.LoadGui("StateMenuTrackSelection"));
            this.ButtonBack.OnClick = this.OnBackClicked;
        }

        private void OnBackClicked(Button button) {
            this.ChangeState<MainMenu>();
        }
    }
}
