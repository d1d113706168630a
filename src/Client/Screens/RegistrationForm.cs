/*
 * Provides the full registration form, extending Registration with name, birth date, gender,
 * address and country. In save mode, submitting queues a register command. Otherwise the form
 * edits existing data: the nickname is locked, the title switches to its ".Change" text, and a
 * GetRegisterDataCommand is fetched whose results fill the inputs in OnChildClosed. The country is
 * kept as an index into a localized list of "CountryN" texts; the prev/next buttons,
 * CountrySelectState and fetched data all change it. ValidateInputs colours each label and can
 * only deactivate ButtonNext.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using b;
using GameServer;

namespace Client.Screens {
    public class RegistrationForm : Registration {

        /// <summary>
        /// Holds pairs of a localization key such as "Country12" and its display text. The list is
        /// filled and sorted in OnEnable2.
        /// </summary>
        private List<KeyValuePair<string, string>> countryList;
        /// <summary>
        /// This is a position in the sorted countryList, not a country id; OnSubmit turns the key
        /// at this position back into the id.
        /// </summary>
        private int selectedCountryIndex;
        public Button ButtonChangePwd;
        public Button ButtonChooseCountry;
        public Button ButtonCountryNext;
        public Button ButtonCountryPrev;
        public Button ButtonDevFill;
        public Label LabelBirthDate;
        public Label LabelGender;
        public Label LabelLastNameD;
        public Label LabelNameD;
        public Label LabelNrD;
        public Label LabelPlaceD;
        public Label LabelPostcodeD;
        public Label LabelSelCountry;
        public Label LabelStreetD;
        public Label LabelTitel;
        public RadioButton RadioButtonGenderF;
        public RadioButton RadioButtonGenderM;
        public Text TextHint;
        public TextInput TextInputBirthDay;
        public TextInput TextInputBirthMonth;
        public TextInput TextInputBirthYear;
        public TextInput TextInputLastName;
        public TextInput TextInputName;
        public TextInput TextInputNr;
        public TextInput TextInputPlace;
        public TextInput TextInputPostcode;
        public TextInput TextInputStreet;
        /// <summary>
        /// A fixed culture is used so that the "d.M.yyyy" birth date parses the same way whatever
        /// the device culture is.
        /// </summary>
        private static CultureInfo birthDateCulture;
        /// <summary>
        /// This is an exclusive lower bound: 1.1.1900 itself fails validation.
        /// </summary>
        private static DateTime minBirthDate;

        static RegistrationForm() {
            RegistrationForm.birthDateCulture = new CultureInfo("de-DE");
            RegistrationForm.minBirthDate = new DateTime(1900, 1, 1);
        }

        public RegistrationForm() {
        }

        /// <summary>
        /// The country id is taken from the selected key by stripping "Country", so "Country12"
        /// sends 12. Like QuickRegistration, the form sends a password checksum and a fixed
        /// Location of 1.
        /// </summary>
        protected override void OnSubmit() {
            base.OnSubmit();
            Magic.Game.Common.User.XmlUserConfig userConfig = State.GetState<UserConfigState>().Config();
            RegisterData registerData = new RegisterData() {
                Nick = this.TextInputNickname.Caption,
                Password = AppLog.GetStringIdentifierChecksum(this.TextInputPassword.Caption),
                Email = this.TextInputEmail.Caption,
                FirstName = this.TextInputName.Caption,
                LastName = this.TextInputLastName.Caption,
                Day = this.TextInputBirthDay.Caption,
                Month = this.TextInputBirthMonth.Caption,
                Year = this.TextInputBirthYear.Caption,
                CountryId = Convert.ToInt32(this.countryList[this.selectedCountryIndex].Key.Replace("Country", string.Empty)),
                Street = this.TextInputStreet.Caption,
                StreetNumber = this.TextInputNr.Caption,
                Place = this.TextInputPlace.Caption,
                ZipCode = this.TextInputPostcode.Caption,
                Male = this.RadioButtonGenderM.Selected,
                Location = 1,
                ClientEdition = State.GetState<EditionSettings>().Edition.Id,
                Language = userConfig.Language,
                HardwareInfo = PlatformInfo.GetHardwareInfo(),
                InstallationId = AppLog.GetInstallationId(),
                InfoMode = base.GetAcceptedIndices()
            };
            // Save mode queues a new registration; edit mode sends the same data as a
            // SetRegisterDataRequest. Both then open the shared transfer state.
            if (this.isSaveMode) {
                State.GetState<StateNetworkTransfer>().AddRegisterCommand(registerData);
            } else {
                State.GetState<StateNetworkTransfer>().AddCommand(new SetRegisterDataRequest(null, registerData));
            }
            this.AddChild<StateNetworkTransfer>();
        }

        /// <summary>
        /// Acts only when the closed child is a StateNetworkTransfer whose GetIsDone() is false and
        /// which holds a GetRegisterDataCommand; every other close is left to the base class.
        /// </summary>
        public override void OnChildClosed(ControlNode childNode) {
            base.OnChildClosed(childNode);
            StateNetworkTransfer transfer = childNode as StateNetworkTransfer;
            if (transfer && !transfer.GetIsDone()) {
                GetRegisterDataCommand command = transfer.GetCommand<GetRegisterDataCommand>();
                if (command != null) {
                    this.TextInputName.SetText(command.Email);
                    this.TextInputLastName.SetText(command.Country);
                    this.TextInputEmail.SetText(command.Code);
                    // Both radio buttons are set from one bool, so exactly one ends up selected.
                    this.RadioButtonGenderM.Selected = command.IsReturning;
                    this.RadioButtonGenderF.Selected = !command.IsReturning;
                    // RegisterDate parts are written as plain numbers, so day 5 becomes "5", which
                    // the "d.M.yyyy" check accepts.
                    this.TextInputBirthDay.SetText(command.RegisterDate.Day.ToString());
                    this.TextInputBirthMonth.SetText(command.RegisterDate.Month.ToString());
                    this.TextInputBirthYear.SetText(command.RegisterDate.Year.ToString());
                    this.TextInputStreet.SetText(command.PostalCode);
                    this.TextInputNr.SetText(command.Newsletter);
                    this.TextInputPlace.SetText(command.Consent);
                    this.TextInputPostcode.SetText(command.Gender);
                    // The password input is refilled from the LoginMenu state's password input.
                    this.TextInputPassword.SetText(State.GetState<LoginMenu>().TextInputPassword.Caption);
                    // The country is matched by key "Country" + command.Name, and the method
                    // returns at the first match. If nothing matches, the selection made in
                    // OnEnable2 stays.
                    for (int i = 0; i < this.countryList.Count; i++) {
                        KeyValuePair<string, string> entry = this.countryList[i];
                        if (entry.Key == "Country" + command.Name) {
                            this.selectedCountryIndex = i;
                            this.LabelSelCountry.SetText(this.countryList[this.selectedCountryIndex].Value);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The pattern matches keys like "Country7" exactly, not longer keys that merely start that
        /// way. "Country1" is preselected when present; otherwise the index keeps its previous
        /// value.
        /// </summary>
        public override void OnEnable2() {
            base.OnEnable2();
            this.countryList = Localization.FindTexts("^Country\\d+$");
            this.countryList.Sort(RegistrationForm.CompareCountries);
            for (int i = 0; i < this.countryList.Count; i++) {
                KeyValuePair<string, string> entry = this.countryList[i];
                if (entry.Key == "Country1") {
                    this.selectedCountryIndex = i;
                    this.LabelSelCountry.SetText(this.countryList[this.selectedCountryIndex].Value);
                    break;
                }
            }
            this.ButtonCountryPrev.OnClick = this.OnCountryPrevClicked;
            this.ButtonCountryNext.OnClick = this.OnCountryNextClicked;
            this.ButtonChooseCountry.OnClick = this.OnChooseCountryClicked;
            this.CanvasInputVisible.Visible = this.isSaveMode;
            this.CanvasInputInvisible.Visible = !this.isSaveMode;
            this.ButtonChangePwd.OnClick = this.OnChangePasswordClicked;
            // The dev fill button and its hint are shown only when AppLog.kc is set, which is the
            // same flag that enables the '#' shortcut in ValidateInputs.
            this.ButtonDevFill.Visible = this.TextHint.Visible = AppLog.kc;
            this.TextHint.SetText("Dev-Mode: press '#' or use button below to fill inputs.");
            this.ButtonDevFill.OnClick = this.OnDevFillClicked;
            // In edit mode the nickname comes from the profile and cannot be changed. The fetch is
            // queued before the transfer is opened, and its result is applied in OnChildClosed.
            if (!this.isSaveMode) {
                this.TextInputNickname.SetText(State.GetState<ProfileController>().Config().Player.Nickname);
                this.TextInputNickname.IsActive = false;
                this.LabelNicknameD.Visible = false;
                this.LabelTitel.SetText(Localization.Get(this.LabelTitel.GetI18NId() + ".Change"));
                State.GetState<StateNetworkTransfer>().AddCommand(new GetRegisterDataCommand(null));
                this.AddChild<StateNetworkTransfer>();
            }
        }

        /// <summary>
        /// Wraps the index by one step either way. With 10 countries, -1 becomes (-1+10)%10 = 9 and
        /// 10 becomes 20%10 = 0.
        /// </summary>
        public override void OnInfoToggledIndex(int index) {
            this.selectedCountryIndex = (index + this.countryList.Count) % this.countryList.Count;
            this.LabelSelCountry.SetText(this.countryList[this.selectedCountryIndex].Value);
        }

        /// <summary>
        /// Base validation runs first, and ButtonNext is ANDed with its result, so these checks can
        /// only switch the button off, never on.
        /// </summary>
        public override void ValidateInputs() {
            base.ValidateInputs();
            if (AppLog.kc && Input.anyKey && Input.inputString == "#") {
                this.FillDevDefaults();
            }
            bool nameValid = this.TextInputName.IsValid();
            this.LabelNameD.SetTextColor(!nameValid ? Registration.errorColor : Registration.validColor);
            bool lastNameValid = this.TextInputLastName.IsValid();
            this.LabelLastNameD.SetTextColor(!lastNameValid ? Registration.errorColor : Registration.validColor);
            DateTime birthDate;
            // All three inputs must be valid and join into a real date, strictly before now and
            // after 1900-01-01. For example, "1.1.1980" passes, while "31.2.1990" fails to parse.
            bool birthDateValid = this.TextInputBirthDay.IsValid() && this.TextInputBirthMonth.IsValid() && this.TextInputBirthYear.IsValid() &&
                         DateTime.TryParseExact(
                             this.TextInputBirthDay.Caption + "." + this.TextInputBirthMonth.Caption + "." +
                             this.TextInputBirthYear.Caption, "d.M.yyyy", RegistrationForm.birthDateCulture, DateTimeStyles.None
                             , out birthDate) && birthDate < DateTime.Now && birthDate > RegistrationForm.minBirthDate;
            this.LabelBirthDate.SetTextColor(!birthDateValid ? Registration.errorColor : Registration.validColor);
            bool genderValid = this.RadioButtonGenderF.Selected || this.RadioButtonGenderM.Selected;
            this.LabelGender.SetTextColor(!genderValid ? Registration.errorColor : Registration.validColor);
            bool streetValid = this.TextInputStreet.IsValid();
            this.LabelStreetD.SetTextColor(!streetValid ? Registration.errorColor : Registration.validColor);
            bool numberValid = this.TextInputNr.IsValid();
            this.LabelNrD.SetTextColor(!numberValid ? Registration.errorColor : Registration.validColor);
            bool placeValid = this.TextInputPlace.IsValid();
            this.LabelPlaceD.SetTextColor(!placeValid ? Registration.errorColor : Registration.validColor);
            bool postcodeValid = this.TextInputPostcode.IsValid();
            this.LabelPostcodeD.SetTextColor(!postcodeValid ? Registration.errorColor : Registration.validColor);
            this.ButtonNext.IsActive = this.ButtonNext.IsActive && nameValid && lastNameValid && birthDateValid && genderValid && streetValid && numberValid && placeValid && postcodeValid;
        }

        /// <summary>
        /// "Country5" sorts after every other entry; the rest are ordered by display text with
        /// string.CompareTo. For example, ("Country5", any) against ("Country2", any) returns 1.
        /// </summary>
        private static int CompareCountries(KeyValuePair<string, string> first, KeyValuePair<string, string> second) {
            return (first.Key != "Country5") ? ((second.Key != "Country5") ? first.Value.CompareTo(second.Value) : -1) :
                1;
        }

        /// <summary>
        /// Only empty inputs are filled, and male is chosen only when neither gender is selected.
        /// Both password fields are switched to show their text. The birth date 1.1.1980 passes the
        /// date check.
        /// </summary>
        private void FillDevDefaults() {
            this.FillIfEmpty(this.TextInputPassword, "123456");
            this.FillIfEmpty(this.TextInputConfirm, "123456");
            this.TextInputPassword.DisplayAsPassword = false;
            this.TextInputConfirm.DisplayAsPassword = false;
            this.FillIfEmpty(this.TextInputName, "123456");
            this.FillIfEmpty(this.TextInputLastName, "123456");
            this.FillIfEmpty(this.TextInputEmail, "123456@mail.example");
            if (!this.RadioButtonGenderM.Selected && !this.RadioButtonGenderF.Selected) {
                this.RadioButtonGenderM.Selected = true;
            }
            this.FillIfEmpty(this.TextInputBirthDay, "1");
            this.FillIfEmpty(this.TextInputBirthMonth, "1");
            this.FillIfEmpty(this.TextInputBirthYear, "1980");
            this.FillIfEmpty(this.TextInputStreet, "123456");
            this.FillIfEmpty(this.TextInputNr, "123456");
            this.FillIfEmpty(this.TextInputPlace, "123456");
            this.FillIfEmpty(this.TextInputPostcode, "123456");
        }

        private void FillIfEmpty(TextControl textControl, string value) {
            if (string.IsNullOrEmpty(textControl.Caption)) {
                textControl.SetText(value);
            }
        }

        /// <summary>
        /// The index is moved first and then wrapped by OnInfoToggledIndex, so Prev from 0 goes to
        /// the last country.
        /// </summary>
        private void OnCountryPrevClicked(Button button) {
            this.OnInfoToggledIndex(this.selectedCountryIndex = this.selectedCountryIndex - 1);
        }

        private void OnCountryNextClicked(Button button) {
            this.OnInfoToggledIndex(this.selectedCountryIndex = this.selectedCountryIndex + 1);
        }

        private void OnChooseCountryClicked(Button button) {
            // The same sorted list is handed over, so the picker's button indices match positions
            // in countryList.
            State.GetState<CountrySelectState>().countries = this.countryList;
            this.AddChild<CountrySelectState>();
        }

        /// <summary>
        /// Reveals the password inputs and empties both fields, so no earlier value is kept.
        /// </summary>
        private void OnChangePasswordClicked(Button button) {
            this.CanvasInputVisible.Visible = true;
            this.CanvasInputInvisible.Visible = false;
            this.TextInputPassword.SetText(string.Empty);
            this.TextInputConfirm.SetText(string.Empty);
        }

        private void OnDevFillClicked(Button button) {
            this.FillDevDefaults();
        }
    }
}
