/*
 * Network event holding one public flag, CleanClose, set from the constructor argument.
 */
namespace Network
{
	public class DisconnectedEvent : NetworkEvent
	{
		public bool CleanClose;

		public DisconnectedEvent(bool cleanClose)
		{
			this.CleanClose = cleanClose;
		}
	}
}
