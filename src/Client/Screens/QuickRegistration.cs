/*
 * Submits a short registration containing only nickname, password, email and the client's own
 * details. It packs these into a RegisterData, queues it as a register command on the shared
 * StateNetworkTransfer, and opens that transfer as a child.
 */
using Magic.Gui.Unity.Controls;
using b;
using GameServer;

namespace Client.Screens {
    public class QuickRegistration : Registration {
        public QuickRegistration() {
        }

        protected override void OnSubmit() {
            base.OnSubmit();
            Magic.Game.Common.User.XmlUserConfig userConfig = State.GetState<UserConfigState>().Config();
            RegisterData registerData = new RegisterData() {
                Nick = this.TextInputNickname.Caption,
                Password = AppLog.GetStringIdentifierChecksum(this.TextInputPassword.Caption),
                Email = this.TextInputEmail.Caption,
                Location = 1,
                ClientEdition = State.GetState<EditionSettings>().Edition.Id,
                Language = userConfig.Language,
                HardwareInfo = PlatformInfo.GetHardwareInfo(),
                InstallationId = AppLog.GetInstallationId(),
                InfoMode = this.GetAcceptedIndices()
            };
            // The command is queued on the shared transfer state before that state is opened as a
            // child.
            State.GetState<StateNetworkTransfer>().AddRegisterCommand(registerData);
            this.AddChild<StateNetworkTransfer>();
        }
    }
}
