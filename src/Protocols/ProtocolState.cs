/*
 * Protocol states; a default-initialized value is IDLE, the first member.
 */
namespace Protocols
{
	public enum ProtocolState
	{
		IDLE,
		CONNECTING,
		CONNECTED,
		RETRYABLE
	}
}
