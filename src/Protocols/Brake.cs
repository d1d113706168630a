namespace Protocols
{
	/// <summary>
	/// The brake of a wheel; it keeps nothing that Reset would clear.
	/// </summary>
	public class Brake
	{
		public void Reset()
		{
		}
	}

	public class BrakeSettings
	{
	}
}
