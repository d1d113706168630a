// Stands in for the Unity engine: the frame clock.
namespace UnityEngine
{
	public static class Time
	{
		public static int frameCount { get; internal set; }
		public static float time { get; internal set; }
	}
}
