/*
 * Modal help popup whose text is looked up for the screen that opened it, and which closes on OK.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace Client.Screens
{
    public class QuickHelp : State
    {
        public Button ButtonOk;
        public Text Text;

        public QuickHelp()
        {
        }

        public override void OnEnable2()
        {
            this.IsModal = true;
            this.SetGui(GuiReader.LoadGui("StateMenuQuickHelp"));
            this.ButtonOk.OnClick = this.OnOkClicked;
            // The key is the text's I18N id, a dot and the parent's class name, so each parent
            // screen gets its own entry.
            this.Text.SetText(global::b.Localization.Get(this.Text.GetI18NId() + "." + base.GetParent().GetType().Name));
        }

        private void OnOkClicked(Button button)
        {
            this.Close();
        }
    }
}
