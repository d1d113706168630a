using System.Collections.Generic;

namespace Persistence
{
	/// <summary>
	/// Volumes of the game's sound groups.
	/// </summary>
	public class SoundManager : State
	{
		public enum SoundGroup
		{
			MUSIC,
			AMBIENCE
		}

		private readonly Dictionary<SoundGroup, float> volumes = new Dictionary<SoundGroup, float>();

		public void SetVolume(SoundGroup group, float volume)
		{
			// Setting a group again replaces its volume. The value is stored as given, without
			// clamping.
			volumes[group] = volume;
		}
	}
}
