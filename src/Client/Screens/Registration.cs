/*
 * Drives a modal registration form with nickname, password, confirmation and email inputs, plus
 * optional agreement rows read from localization. ValidateInputs colours each label red or green
 * and enables Next only when every required check passes. Next calls OnSubmit, a virtual hook that
 * does nothing here. When a network transfer child closes without being done, a registration
 * request starts a follow-up login. Once the command queue is empty, the returned credentials are
 * stored in a profile and the form closes.
 */
using System;
using System.Collections.Generic;
using b;
using Protocols;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace Client.Screens
{
    public class Registration : State
    {
        /// <summary>
        /// Label colours used by ValidateInputs: red for a failing field, green for a passing one.
        /// </summary>
        protected static Color errorColor = new Color(1f, 0f, 0f);
        protected static Color validColor = new Color(0f, 1f, 0f);
        public Button ButtonBack;
        public Button ButtonNext;
        [Platform(new MagicPlatform[] {
            MagicPlatform.MOBILE
        })]
        public Canvas CanvasInputInvisible;
        [Platform(new MagicPlatform[] {
            MagicPlatform.MOBILE
        })]
        public Canvas CanvasInputVisible;
        public Label LabelConfirmD;
        public Label LabelEmailD;
        public Label LabelNicknameD;
        public Label LabelPasswordD;
        public bool isSaveMode;
        public TextInput TextInputConfirm;
        public TextInput TextInputEmail;
        public TextInput TextInputNickname;
        public TextInput TextInputPassword;
        /// <summary>
        /// Holds one entry per agreement row that has text, true when accepted. It is filled in
        /// OnEnable2 and toggled in OnInfoClicked.
        /// </summary>
        private List<bool> acceptedInfos;

        public Registration()
        {
        }

        public override void OnChildClosed(ControlNode child)
        {
            LoginCredentials credentials;
            XmlProfile currentProfile;
            XmlProfile profile;
            base.OnChildClosed(child);
            StateNetworkTransfer transfer = child as StateNetworkTransfer;
            if (transfer != null && !transfer.GetIsDone())
            {
                // After a registration request, this logs in with the same nickname and the
                // checksum of the typed password through a second transfer child. Returning here
                // keeps the form open until that child closes.
                if (transfer.HasRegisterCommand() || transfer.GetCommand<SetRegisterDataRequest>() != null)
                {
                    State.GetState<StateNetworkTransfer>().AddCredentialsLogin(this.TextInputNickname.Caption, AppLog.GetStringIdentifierChecksum(this.TextInputPassword.Caption));
                    this.AddChild<StateNetworkTransfer>();
                    return;
                }
                // The result is read only when no commands are left; otherwise the form stays
                // open.
                if (transfer.IsCommandQueueEmpty())
                {
                    credentials = State.GetState<StateNetworkTransfer>().GetTransfer();
                    AppLog.Assert(transfer.GetIsDone() || credentials != null);
                    if (!transfer.GetIsDone() && credentials != null)
                    {
                        currentProfile = State.GetState<ProfileController>().Config();
                        // A default profile is overwritten in place and marked as not yet saved
                        // online. Otherwise the credentials are selected or added as another
                        // profile. A non-empty SocialId picks the social variant, with Facebook as
                        // the network.
                        if (currentProfile.IsDefaultProfile)
                        {
                            profile = ((credentials.SocialId != null) && (credentials.SocialId.Length > 0)) ? State.GetState<ProfileController>().UpdateCurrentSocialProfile(credentials.Nickname, credentials.SocialId, SocialNetworkType.FACEBOOK) : State.GetState<ProfileController>().UpdateCurrentProfile(credentials.Nickname, credentials.Password);
                            profile.Settings.OnlineSaved = false;
                        }
                        else
                        {
                            profile = ((credentials.SocialId != null) && (credentials.SocialId.Length > 0)) ? State.GetState<ProfileController>().SelectOrAddSocialProfile(credentials.Nickname, credentials.SocialId, SocialNetworkType.FACEBOOK) : State.GetState<ProfileController>().SelectOrAddProfile(credentials.Nickname, credentials.Password);
                        }
                        profile.IsOnline = true;
                        State.GetState<ProfileController>().Save();
                    }
                    // The form closes once the queue is empty, whether or not credentials came
                    // back.
                    this.Close();
                }
            }
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            this.IsModal = true;
            this.SetGui(GuiReader.LoadGui("StateMenuRegister"));
            this.ButtonBack.OnClick = this.OnBackClicked;
            this.ButtonNext.SetText(global::b.Localization.Get(this.ButtonNext.GetI18NId() + (this.isSaveMode ? ".Register" : ".Save")));
            this.ButtonNext.OnClick = this.OnNextClicked;
            // Next starts inactive and is enabled only by ValidateInputs.
            this.ButtonNext.IsActive = false;
            this.acceptedInfos = new List<bool>();
            // Rows are numbered from 1 and probed as CanvasInfo1, CanvasInfo2 and so on until an
            // id is not found, so the loaded layout decides how many rows exist.
            int infoNumber = 1;
            while (true)
            {
                Canvas canvasInfo = this.GetGui().GetControlById<Canvas>("CanvasInfo" + infoNumber);
                if (canvasInfo == null)
                {
                    break;
                }
                string infoText = global::b.Localization.Get("RegistrationInfoText" + infoNumber, string.Empty);
                // A row with empty localized text is hidden and gets no acceptedInfos entry.
                bool hasInfo = !string.IsNullOrEmpty(infoText);
                canvasInfo.Visible = hasInfo;
                if (hasInfo)
                {
                    // Text starting with "[+]" starts accepted. Both "[+]" and "[-]" markers are
                    // stripped before display, so "[-] Newsletter" shows "Newsletter" unticked.
                    bool accepted = infoText.StartsWith("[+]");
                    this.acceptedInfos.Add(accepted);
                    infoText = infoText.Replace("[+]", string.Empty).Replace("[-]", string.Empty).Trim();
                    Image imageAccepted = canvasInfo.GetControlById<Image>("ImageAccepted");
                    Image imageDeclined = canvasInfo.GetControlById<Image>("ImageDeclined");
                    Button button = canvasInfo.GetControlById<Button>("ButtonInfo");
                    Text text = canvasInfo.GetControlById<Text>("TextInfo");
                    AppLog.Assert((imageAccepted != null) && (imageDeclined != null) && (button != null) && (text != null));
                    imageAccepted.Visible = accepted;
                    imageDeclined.Visible = !accepted;
                    button.OnClick = this.OnInfoClicked;
                    text.SetText(infoText);
                }
                infoNumber++;
            }
        }

        public override void ValidateInputs()
        {
            bool passwordValid;
            base.ValidateInputs();
            bool nicknameValid = this.TextInputNickname.IsValid();
            this.LabelNicknameD.SetTextColor(!nicknameValid ? errorColor : validColor);
            bool passwordInputValid = this.TextInputPassword.IsValid();
            this.LabelPasswordD.SetTextColor(!passwordInputValid ? errorColor : validColor);
            // Confirm passes only if its own check passes and its caption equals the password
            // caption exactly.
            bool confirmValid = this.TextInputConfirm.IsValid() && (this.TextInputPassword.Caption == this.TextInputConfirm.Caption);
            this.LabelConfirmD.SetTextColor(!confirmValid ? errorColor : validColor);
            bool emailValid = this.TextInputEmail.IsValid();
            this.LabelEmailD.SetTextColor(!emailValid ? errorColor : validColor);
            // The password field's own check counts only when CanvasInputVisible exists and is
            // shown; otherwise only the confirmation check gates the password.
            if ((this.CanvasInputVisible != null) && this.CanvasInputVisible.Visible)
            {
                passwordValid = passwordInputValid;
            }
            else
            {
                passwordValid = true;
            }
            bool passwordsValid = passwordValid && confirmValid;
            this.ButtonNext.IsActive = nicknameValid && (passwordsValid && emailValid);
        }

        protected virtual void OnSubmit()
        {
        }

        /// <summary>
        /// Builds a comma list of zero-based indices of accepted rows. For example, [true, false,
        /// true] gives "0,2", and with none accepted it returns an empty string.
        /// </summary>
        protected string GetAcceptedIndices()
        {
            string indices = string.Empty;
            for (int i = 0; i < this.acceptedInfos.Count; i++)
            {
                if (this.acceptedInfos[i])
                {
                    indices = indices + ((indices.Length > 0) ? "," : string.Empty) + i;
                }
            }
            return indices;
        }

        public virtual void OnInfoToggledIndex(int index)
        {
        }

        private void OnInfoClicked(Button button)
        {
            // Both images are looked up in the clicked button's parent canvas. Flipping both keeps
            // exactly one visible if exactly one was visible before.
            Canvas canvas = button.parent as Canvas;
            Image imageAccepted = button.parent.GetControlById<Image>("ImageAccepted");
            Image imageDeclined = button.parent.GetControlById<Image>("ImageDeclined");
            AppLog.Assert((canvas != null) && (imageAccepted != null) && (imageDeclined != null));
            imageAccepted.Visible = !imageAccepted.Visible;
            imageDeclined.Visible = !imageDeclined.Visible;
            // The row number comes from the canvas id: "CanvasInfo3" gives 3, which updates slot
            // 2.
            int infoNumber = Convert.ToInt32(canvas.id.Replace("CanvasInfo", string.Empty));
            this.acceptedInfos[infoNumber - 1] = imageAccepted.Visible;
        }

        private void OnBackClicked(Button button)
        {
            // Back switches to LastState rather than closing this screen.
            this.ChangeState(this.LastState);
        }

        private void OnNextClicked(Button button)
        {
            this.OnSubmit();
        }
    }
}
