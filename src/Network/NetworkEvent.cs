/*
 * Abstract, field-free base for the network events; its protected constructor allows creation only
 * through subclasses.
 */
namespace Network
{
	public abstract class NetworkEvent
	{
		protected NetworkEvent()
		{
		}
	}
}
