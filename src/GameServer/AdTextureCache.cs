// Stands in for the client side of the ad and analytics services: no ad server is reachable
// from this build, so there are no ad textures to cache or bind, and no events are sent.
namespace GameServer
{
	public class AdTextureCache : State
	{
		/// <summary>Binds the cached ad textures into the scene: there are none.</summary>
		public bool AdTexture()
		{
			// Reports success, so callers carry on as if the textures were bound.
			return true;
		}

		public void A(bool save)
		{
		}

		public void Reload()
		{
		}

		/// <summary>The analytics service: it keeps nothing.</summary>
		public AdTextureCache GetServices()
		{
			// Returns itself so that chains such as GetServices().Analytics().TrackRace(...) still
			// run and do nothing.
			return this;
		}

		public AdTextureCache Analytics()
		{
			return this;
		}

		public void TrackRace(int track, int tournament, int weather, Magic.Game.Common.User.RaceType type, int result, int distance, int isFinish, int hasGhost, int isDisqualified, int topSpeed, int topJump, int penalties)
		{
		}

		/// <summary>Shows an ad between screens: there is none.</summary>
		public void ShowInterstitial()
		{
		}
	}
}
