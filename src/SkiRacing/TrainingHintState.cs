using Magic.Gui.Unity.Reader;

namespace SkiRacing
{
	/// <summary>
	/// The controls hint shown over the race until it starts.
	/// </summary>
	public class TrainingHintState : State
	{
		public override void OnEnable2()
		{
			base.OnEnable2();
			SetGui((b.ConsoleState)GuiReader.LoadGui("StateGameRaceTrainingHint"));
		}
	}
}
