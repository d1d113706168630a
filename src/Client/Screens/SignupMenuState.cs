/*
 * Shows a modal signup menu from the "StateMenuSignup" GUI. Back closes it, Register switches to
 * ConsentMenu, and Login switches to LoginMenu.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System;

namespace Client.Screens {
    public class SignupMenuState : State {
        public Button ButtonBack;
        public Button ButtonLogin;
        public Button ButtonRegister;

        public SignupMenuState() {
        }

        public override void OnEnable2() {
            this.IsModal = true;
            this.SetGui(GuiReader.LoadGui("StateMenuSignup"));
            this.ButtonBack.OnClick = this.OnBackClicked;
            this.ButtonRegister.OnClick = this.OnRegisterClicked;
            this.ButtonLogin.OnClick = this.OnLoginClicked;
        }

        private void OnBackClicked(Button button) {
            this.Close();
        }

        private void OnRegisterClicked(Button button) {
            // Registration starts at ConsentMenu rather than going straight to a registration
            // form.
            this.ChangeState<ConsentMenu>();
        }

        private void OnLoginClicked(Button button) {
            this.ChangeState<LoginMenu>();
        }
    }
}
