// Stands in for the editor's asset database and the device's vibration: a desktop player has neither.
namespace b
{
	public static class EditorAssets
	{
		public static UnityEngine.Object LoadAssetAtPath(string assetPath)
		{
			// This always gives null, so callers get no asset.
			return null;
		}

		public static void Vibrate()
		{
		}
	}
}
