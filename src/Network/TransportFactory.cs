/*
 * Each Create call returns a new SocketWwwTransport, typed as HttpRequest.
 */
namespace Network
{
	public class TransportFactory
	{
		public static HttpRequest Create()
		{
			return new SocketWwwTransport();
		}
	}
}
