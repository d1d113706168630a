/*
 * Asks the player to confirm deleting the current profile, with the player's nickname filled into
 * the prompt. Delete removes the profile, queues a login for the player that Config() then
 * reports, and opens a network transfer child. When that child closes, the online flag is set from
 * its result and this screen closes.
 */
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace Client.Screens
{
    public class ProfileDelete : State
    {
        public Button ButtonCancel;
        public Button ButtonDelete;
        public Text Text;

        public ProfileDelete()
        {
        }

        public override void OnChildClosed(ControlNode child)
        {
            StateNetworkTransfer transfer = child as StateNetworkTransfer;
            if (transfer != null)
            {
                // Online is set to the inverse of GetIsDone. Only a transfer child closes this
                // screen; any other child just reaches the base handler.
                State.GetState<ProfileController>().Config().IsOnline = !transfer.GetIsDone();
                this.Close();
            }
            base.OnChildClosed(child);
        }

        public override void OnEnable2()
        {
            this.IsModal = true;
            this.SetGui(GuiReader.LoadGui("StateMenuProfileDelete"));
            this.Text.SetText(string.Format(this.Text.Caption, State.GetState<ProfileController>().Config().Player.Nickname));
            this.ButtonCancel.OnClick = this.OnCancelClicked;
            this.ButtonDelete.OnClick = this.OnDeleteClicked;
        }

        private void OnDeleteClicked(Button button)
        {
            State.GetState<ProfileController>().DeleteCurrentProfile();
            XmlPlayer player = State.GetState<ProfileController>().Config().Player;
            State.GetState<StateNetworkTransfer>().AddCredentialsLogin(player.Nickname, player.Password);
            this.AddChild<StateNetworkTransfer>();
        }

        private void OnCancelClicked(Button button)
        {
            this.Close();
        }
    }
}
