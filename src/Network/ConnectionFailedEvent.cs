/*
 * Network event with no fields; only its type distinguishes it from other NetworkEvent subclasses.
 */
namespace Network
{
	public class ConnectionFailedEvent : NetworkEvent
	{
		public ConnectionFailedEvent()
		{
		}
	}
}
