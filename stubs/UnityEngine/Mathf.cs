// Stands in for the Unity engine: float math.
namespace UnityEngine
{
	public static class Mathf
	{
		public static float Abs(float f) { return System.Math.Abs(f); }

		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : value > max ? max : value;
		}
	}
}
