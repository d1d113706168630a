namespace SkiRacing
{
	/// <summary>
	/// A step of the game's start: when it closes, the start goes on.
	/// </summary>
	public class BootStepState : State
	{
		/// <summary>A step with nothing to do closes at once.</summary>
		public override void OnEnable2()
		{
			base.OnEnable2();
			Close();
		}
	}
}
