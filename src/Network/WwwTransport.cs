using UnityEngine;

namespace Network
{
	public class WwwTransport : HttpRequest
	{
		WWW www;
		
		public WwwTransport()
		{
		}
		
		public void Start(string host, byte[] data)
		{
			www = new WWW(host, data);
		}
		
		public void Start(string host)
		{
			www = new WWW(host);
		}
		
		[global::System.Runtime.CompilerServices.SpecialName]
		public string Error()
		{
			return www.error;
		}
		
		[global::System.Runtime.CompilerServices.SpecialName]
		public bool IsDone()
		{
			return www.isDone;
		}
		
		[global::System.Runtime.CompilerServices.SpecialName]
		public byte[] Bytes()
		{
			return www.bytes;
		}
	}
}
