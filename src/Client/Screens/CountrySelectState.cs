/*
 * Shows a modal country picker built from the "StateMenuSelCountry" GUI. The countries list must
 * be assigned before the state is enabled; RegistrationForm assigns it just before adding this
 * state. The template ButtonCountry is cloned once for each entry after the first, and the
 * template itself is relabelled as entry 0. Each button's id holds its list index. A click hands
 * that index to the Registration state's OnInfoToggledIndex and then closes the picker.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System;
using System.Collections.Generic;

namespace Client.Screens {
    public class CountrySelectState : State {
        public List<KeyValuePair<string, string>> countries;
        public Button ButtonClose;
        public Button ButtonCountry;

        public CountrySelectState() {
        }

        public override void OnEnable2() {
            this.IsModal = true;
            this.SetGui(GuiReader.LoadGui("StateMenuSelCountry"));
            this.ButtonClose.OnClick = this.OnCloseClicked;
            this.BuildCountryButtons();
        }

        private void OnCountryClicked(object sender) {
            // The index is recovered from the id set in BuildCountryButtons, so "Button7" selects
            // countries[7].
            State.GetState<Registration>().OnInfoToggledIndex(Convert.ToInt32(((Button)sender).id.Replace("Button", string.Empty)));
            this.Close();
        }

        private void BuildCountryButtons() {
            // The click handler is assigned to the template before any clones are made.
            this.ButtonCountry.OnClick = this.OnCountryClicked;
            float offsetX = 0f;
            float offsetY = 0f;
            // rowY is the Top of the current row and only moves down when an even index starts a
            // new row.
            float? rowY = this.ButtonCountry.Top;
            for (int i = 1; i < this.countries.Count; i++) {
                Button button = this.ButtonCountry.Clone(false) as Button;
                if (button != null) {
                    button.id = "Button" + i;
                    button.SetText(this.countries[i].Value);
                    // Odd indices go in the right column of the current row and even indices start
                    // a new row. For example, with a template at Top 10 and Height 30: i=1 gets
                    // Top 10 in the right column, i=2 gets Top 40, i=3 gets Top 40 on the right,
                    // and i=4 gets Top 70. If any needed template coordinate is null, the computed
                    // position also becomes null.
                    if ((i % 2) != 0) {
                        float? left = this.ButtonCountry.Left;
                        float? width = this.ButtonCountry.Width;
                        float? right = (left.HasValue && width.HasValue) ? left.GetValueOrDefault() + width.GetValueOrDefault() : null;
                        float? columnX = (right.HasValue) ? right.GetValueOrDefault() + offsetX : null;
                        button.Left = columnX;
                    } else {
                        float? height = this.ButtonCountry.Height;
                        float? nextRow = (rowY.HasValue && height.HasValue) ? rowY.GetValueOrDefault() + height.GetValueOrDefault() : null;
                        rowY = (nextRow.HasValue) ? nextRow.GetValueOrDefault() + offsetY : null;
                    }
                    button.Top = rowY;
                    this.ButtonCountry.parent.AddChild(button);
                }
            }
            // The template is relabelled last so that it stands for entry 0, which the loop above
            // skips.
            this.ButtonCountry.id = "Button" + 0;
            this.ButtonCountry.SetText(this.countries[0].Value);
        }

        private void OnCloseClicked(Button button) {
            this.Close();
        }
    }
}
