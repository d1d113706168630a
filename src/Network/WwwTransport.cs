/*
 * Thin adapter that exposes a Unity WWW request through HttpRequest; Start with data issues a
 * POST, and without data a GET.
 */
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
		
		public string Error()
		{
			return www.error;
		}
		
		public bool IsDone()
		{
			return www.isDone;
		}
		
		public byte[] Bytes()
		{
			return www.bytes;
		}
	}
}
