/*
 * A modal message box that loads the "StateMessage" GUI; its OK button closes it, while the back
 * button is consumed and ignored, so only OK dismisses it.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using b;

namespace Client.Screens
{
    public class MessageState : State
    {
        public Button ButtonOk;
        public Text Text;

        public MessageState()
        {
        }

        public override void OnEnable2()
        {
            IsModal = true;
            SetGui(GuiReader.LoadGui("StateMessage"));
            ButtonOk.OnClick = OnButtonClicked;
            base.OnEnable2();
        }

        public override void OnBackPressed(ref bool consumed)
        {
            consumed = true;
        }

        private void OnButtonClicked(Button button)
        {
            Close();
        }
    }
}
