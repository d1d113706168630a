// Stands in for the client side of the ad and analytics services: no ad server is reachable
// from this build, so there are no ad textures to cache or bind, and no events are sent.
namespace GameServer
{
	public class AdTextureCache : State
	{
		/// <summary>Binds the cached ad textures into the scene: there are none.</summary>
		public bool AdTexture()
		{
			return true;
		}

		public void A(bool save)
		{
		}

		public void Reload()
		{
		}
	}
}
