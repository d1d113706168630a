/*
 * Connection states; a default-initialized value is DISCONNECTED, the first member.
 */
namespace Network
{
	public enum ConnectionState
	{
		DISCONNECTED,
		CONNECTING,
		CONNECTED
	}
}
