// Stands in for the Unity engine: the player's application facts.
namespace UnityEngine
{
	public static class Application
	{
		public static bool isEditor { get { return false; } }
	}
}
