/*
 * Shows a localized reason for a race disqualification and returns to the start menu on OK or the
 * back key.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using b;

namespace SkiRacing
{
	/// <summary>
	/// The race was disqualified: shows why; OK goes back to the start menu.
	/// </summary>
	public class RaceDisqualifiedState : State
	{
		public enum DisqualifiedReason
		{
			REASON_CRASH,
			REASON_FLAGMISSED,
			REASON_TIMEOUT
		}

		public DisqualifiedReason Reason;

		public Text Text;

		public Button ButtonOk;

		public override void OnEnable2()
		{
			base.OnEnable2();
			// SetGui fills Text and ButtonOk from the layout by field name, so it must run before
			// they are used.
			SetGui((ConsoleState)GuiReader.LoadGui("StateGameRaceDisqualified"));
			// The key is the control's own id plus the enum name, e.g. its id followed by
			// ".REASON_CRASH".
			Text.SetText(Localization.Get(Text.GetI18NId() + "." + Reason));
			ButtonOk.OnClick = OnOkClicked;
		}

		public override void OnBackPressed(ref bool consumed)
		{
			// Marking the key consumed keeps parent states from also handling it.
			consumed = true;
			OnOkClicked(ButtonOk);
		}

		private void OnOkClicked(Button sender)
		{
			ChangeState<StartMenu.StartMenuState>();
		}
	}
}
