/*
 * A modal yes/no dialog: OnEnable2 loads the "StateConfirm" GUI and sends both buttons to one
 * handler, which records whether OK was pressed and closes the state; callers then read the answer
 * through IsConfirmed.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using b;

namespace Client.Screens
{
    public class ConfirmState : State
    {
        public Button ButtonCancel;
        public Button ButtonOk;
        public Text Text;

        /// <summary>
        /// Not reset on enable, so it keeps the last answer until a button is clicked.
        /// </summary>
        private bool confirmed;

        public ConfirmState()
        {
        }

        public bool IsConfirmed()
        {
            return confirmed;
        }

        private void SetConfirmed(bool value)
        {
            confirmed = value;
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            SetGui(GuiReader.LoadGui("StateConfirm"));
            ButtonOk.OnClick = OnButtonClicked;
            ButtonCancel.OnClick = OnButtonClicked;
            IsModal = true;
        }

        private void OnButtonClicked(Button button)
        {
            SetConfirmed(button == ButtonOk);
            Close();
        }
    }
}
