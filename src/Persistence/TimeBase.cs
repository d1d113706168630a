/*
 * Two time bases; a default-initialized TimeBase is REALTIME, the first member.
 */
namespace Persistence
{
	public enum TimeBase
	{
		REALTIME,
		GAMETIME
	}
}
