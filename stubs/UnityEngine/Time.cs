// Stands in for the Unity engine: the frame clock. Each frame advances by a fixed step.
namespace UnityEngine
{
	public static class Time
	{
		/// <summary>Real seconds of one frame of the player.</summary>
		public const float FrameStep = 1f / 30f;

		public static int frameCount { get; internal set; }
		public static float time { get; internal set; }
		public static float deltaTime { get { return FrameStep * timeScale; } }
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
		public static float maximumDeltaTime = 0.3333333f;
	}
}
