/*
 * Loading phase values; as an enum, BUNDLES is 0 and FINISHED 2.
 */
namespace App.AssetBundles
{
	public enum LoadingPhase
	{
		BUNDLES,
		POSTACTIONS,
		FINISHED
	}
}
