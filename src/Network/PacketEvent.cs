/*
 * Network event that holds the single ServerCommand passed to its constructor.
 */
namespace Network
{
	public class PacketEvent : NetworkEvent
	{
		public ServerCommand packet;

		public PacketEvent(ServerCommand packet)
		{
			this.packet = packet;
		}
	}
}
