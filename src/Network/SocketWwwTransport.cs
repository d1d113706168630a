/*
 * Performs one HTTP/1.1 GET or POST over a raw TCP socket and exposes the result through the same
 * polling methods as the WWW-based transport. Start checks the scheme, builds the request bytes,
 * resolves the host to its first IPv4 address and begins an asynchronous connect. The socket
 * callbacks then chain the connect, the send and repeated receives. Each receive appends to
 * response; the header is parsed once complete, and the body is taken by Content-Length or by
 * chunked encoding. Every failure goes through Fail, which sets both error and done, so callers
 * poll IsDone and then read Error or Bytes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Network
{
	public class SocketWwwTransport : HttpRequest
	{
		private int chunkOffset;

		private List<byte[]> chunks;

		private string error;

		private Dictionary<string, string> headers;

		private int bodyOffset;

		private List<IPAddress> addresses;

		private bool done;

		private bool errorLogged;

		/// <summary>
		/// Reused for every read; each read's bytes are copied into response before the next
		/// receive is issued.
		/// </summary>
		private byte[] receiveBuffer = new byte[65536];

		/// <summary>
		/// All bytes received so far, header included; it grows by reallocation on each read.
		/// </summary>
		private byte[] response;

		private byte[] request;

		private byte[] body;

		private Socket socket;

		private UriBuilder uriBuilder;
		
		public byte[] Bytes()
		{
			return body;
		}
		
		/// <summary>
		/// Error and IsDone both log a recorded failure once, the first time either is polled after
		/// it.
		/// </summary>
		public string Error()
		{
			this.LogError();
			return error;
		}
		
		public bool IsDone()
		{
			this.LogError();
			return done;
		}
		
		/// <summary>
		/// Builds the request before the already-started check, and collects only one IPv4 address.
		/// A host without one makes First throw, which is caught and reported through Fail.
		/// </summary>
		public void Start(string uri, byte[] data)
		{
			this.uriBuilder = new UriBuilder(uri);
			if (!this.uriBuilder.Scheme.Equals("http", StringComparison.OrdinalIgnoreCase))
			{
				this.Fail("invalid uri scheme " + uri);
				return;
			}
			this.BuildRequest(data);
			if (this.socket != null)
			{
				b.AppLog.Error("request already started", null);
				return;
			}
			this.addresses = new List<IPAddress>();
			try
			{
				this.addresses.Add(Dns.GetHostAddresses(this.uriBuilder.Host).First((IPAddress address) => address.AddressFamily == AddressFamily.InterNetwork));
			}
			catch (Exception ex)
			{
				this.Fail(ex.GetType().Name + ": " + ex.Message);
				return;
			}
			this.Connect();
		}
		
		public void Start(string host)
		{
			this.Start(host, null);
		}
		
		/// <summary>
		/// Takes the next address off the list. OnConnected calls this again while addresses remain
		/// and fails once the list is empty.
		/// </summary>
		private void Connect()
		{
			IPAddress address = this.addresses[0];
			this.addresses.RemoveAt(0);
			IPEndPoint remoteEP = new IPEndPoint(address, this.uriBuilder.Port);
			this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			this.socket.BeginConnect(remoteEP, new AsyncCallback(this.OnConnected), null);
		}
		
		/// <summary>
		/// Returns null until the blank line that ends the header has arrived, so the caller waits
		/// for more data. Otherwise it sets bodyOffset just past the four-byte terminator.
		/// </summary>
		private string ReadHeader()
		{
			int headerEnd = this.IndexOf("\r\n\r\n", this.response, 0);
			if (headerEnd < 0)
			{
				return null;
			}
			byte[] header = new byte[headerEnd];
			Array.Copy(this.response, header, headerEnd);
			this.bodyOffset = headerEnd + 4;
			return Encoding.ASCII.GetString(header);
		}
		
		/// <summary>
		/// Plain scan for the ASCII pattern from start. It returns the first match or -1 and never
		/// reads past the end of data.
		/// </summary>
		private int IndexOf(string pattern, byte[] data, int start = 0)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(pattern);
			for (int i = start; i + bytes.Length <= data.Length; i++)
			{
				int position = i;
				bool found = !bytes.Where((byte value, int k) => data[position + k] != value).Any<byte>();
				if (found)
				{
					return i;
				}
			}
			return -1;
		}
		
		/// <summary>
		/// Puts the absolute URI in the request line and adds the port to Host only when it is not
		/// 80. With data, it builds a POST with a form-urlencoded Content-Type and a Content-Length
		/// equal to data.Length, and appends the raw data after the header.
		/// </summary>
		private void BuildRequest(byte[] data)
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (data == null)
			{
				stringBuilder.Append("GET ");
				stringBuilder.Append(this.uriBuilder.Uri);
				stringBuilder.Append(" HTTP/1.1\r\nHost: ");
				stringBuilder.Append(this.uriBuilder.Host);
				if (this.uriBuilder.Port != 80)
				{
					stringBuilder.Append(":");
					stringBuilder.Append(this.uriBuilder.Port);
				}
				stringBuilder.Append("\r\n\r\n");
				byte[] bytes = Encoding.ASCII.GetBytes(stringBuilder.ToString());
				this.request = new byte[bytes.Length];
				Array.Copy(bytes, 0, this.request, 0, bytes.Length);
			}
			else
			{
				stringBuilder.Append("POST ");
				stringBuilder.Append(this.uriBuilder.Uri);
				stringBuilder.Append(" HTTP/1.1\r\nHost: ");
				stringBuilder.Append(this.uriBuilder.Host);
				if (this.uriBuilder.Port != 80)
				{
					stringBuilder.Append(":");
					stringBuilder.Append(this.uriBuilder.Port);
				}
				stringBuilder.Append("\r\n");
				stringBuilder.Append("Content-Type: application/x-www-form-urlencoded\r\n");
				stringBuilder.Append("Content-Length: ");
				stringBuilder.Append(data.Length);
				stringBuilder.Append("\r\n\r\n");
				byte[] headerBytes = Encoding.ASCII.GetBytes(stringBuilder.ToString());
				this.request = new byte[headerBytes.Length + data.Length];
				Array.Copy(headerBytes, 0, this.request, 0, headerBytes.Length);
				Array.Copy(data, 0, this.request, headerBytes.Length, data.Length);
			}
			SocketWwwTransport.LogRaw(this.request);
		}
		
		private void LogError()
		{
			if (this.error == null)
			{
				return;
			}
			if (this.errorLogged)
			{
				return;
			}
			this.errorLogged = true;
			if (this.response != null)
			{
				SocketWwwTransport.LogRaw(this.response);
			}
			b.AppLog.Log(LogCat.NETWORK, "MagicWww request failed, error = " + this.error, null);
		}
		
		/// <summary>
		/// Logs the text after HideSecrets in 512-byte blocks, so 1100 bytes give blocks of 512,
		/// 512 and 76. The do-while logs one empty block for empty input.
		/// </summary>
		private static void LogRaw(byte[] data)
		{
			data = Encoding.ASCII.GetBytes(b.AppLog.HideSecrets(Encoding.ASCII.GetString(data)));
			int offset = 0;
			int blockSize = 512;
			do
			{
				byte[] block = new byte[(blockSize < data.Length - offset) ? blockSize : (data.Length - offset)];
				Array.Copy(data, offset, block, 0, block.Length);
				b.AppLog.Error(LogCat.NETWORK_RAW, Encoding.ASCII.GetString(block));
				offset += blockSize;
			}
			while (offset < data.Length);
		}
		
		private void OnConnected(IAsyncResult result)
		{
			try
			{
				this.socket.EndConnect(result);
				if (this.socket.Connected)
				{
					this.socket.BeginSend(this.request, 0, this.request.Length, SocketFlags.None, new AsyncCallback(this.OnSent), null);
				}
				else
				{
					if (this.addresses.Count == 0)
					{
						this.Fail("Unable to connect to host");
					}
					else
					{
						this.Connect();
					}
				}
			}
			catch (Exception ex)
			{
				this.Fail("Unable to connect to host, " + ex.GetType().Name + ": " + ex.Message);
			}
		}
		
		/// <summary>
		/// Runs as a socket callback. The header is parsed only until headers is set. The body is
		/// re-checked on every read, since ProcessBody finishes only when enough bytes are in. A
		/// read of 0 bytes means the peer closed before done, which fails unless an error was
		/// already recorded.
		/// </summary>
		private void OnReceived(IAsyncResult result)
		{
			try
			{
				int received = this.socket.EndReceive(result);
				if (received > 0)
				{
					byte[] combined;
					if (this.response == null)
					{
						combined = new byte[received];
					}
					else
					{
						combined = new byte[this.response.Length + received];
						Array.Copy(this.response, 0, combined, 0, this.response.Length);
					}
					Array.Copy(this.receiveBuffer, 0, combined, combined.Length - received, received);
					this.response = combined;
					if (this.headers == null)
					{
						this.ProcessHeader();
						if (this.error != null)
						{
							return;
						}
					}
					if (this.headers != null)
					{
						this.ProcessBody();
					}
					if (!this.done)
					{
						this.socket.BeginReceive(this.receiveBuffer, 0, this.receiveBuffer.Length, SocketFlags.None, new AsyncCallback(this.OnReceived), null);
					}
				}
				else
				{
					if (this.error == null)
					{
						this.Fail("not all data received");
					}
				}
			}
			catch (Exception ex)
			{
				this.Fail("Unable to receive from host, " + ex.GetType().Name + ": " + ex.Message);
			}
		}
		
		private void OnSent(IAsyncResult result)
		{
			try
			{
				int sent = this.socket.EndSend(result);
				// A partial send is treated as a failure and is not continued.
				if (sent == this.request.Length)
				{
					this.socket.BeginReceive(this.receiveBuffer, 0, this.receiveBuffer.Length, SocketFlags.None, new AsyncCallback(this.OnReceived), null);
				}
				else
				{
					this.Fail(string.Concat(new object[]
					{
						"Not all data sent to host ",
						sent,
						"/",
						this.request.Length
					}));
				}
			}
			catch (Exception ex)
			{
				this.Fail("Unable to send to host, " + ex.GetType().Name + ": " + ex.Message);
			}
		}
		
		/// <summary>
		/// Splits the lines after the status line on CRLF, and each line on ": ". A line without
		/// exactly one such separator makes the whole result null. Keys use the default
		/// case-sensitive comparer, so lookups need the exact spelling, and a repeated name keeps
		/// its last value.
		/// </summary>
		private Dictionary<string, string> ParseHeaders(string header, int start)
		{
			string value = header.Substring(start);
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			string[] lines = value.Split(new string[]
			{
				"\r\n"
			}, StringSplitOptions.None);
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i];
				string[] parts = line.Split(new string[]
				{
					": "
				}, StringSplitOptions.None);
				if (parts == null || parts.Length != 2)
				{
					return null;
				}
				dictionary[parts[0]] = parts[1];
			}
			return dictionary;
		}
		
		/// <summary>
		/// For "HTTP/1.1 200 OK" followed by CRLF, the spaces sit at 8 and 12, the code text is
		/// "200", and headerStart points just past that CRLF. Any missing piece, or a negative
		/// parsed code, returns false.
		/// </summary>
		private bool ParseStatusLine(string header, out int statusCode, out int headerStart)
		{
			statusCode = -1;
			headerStart = -1;
			if (!header.StartsWith("HTTP/"))
			{
				return false;
			}
			int firstSpace = header.IndexOf(' ');
			if (firstSpace < 0)
			{
				return false;
			}
			int secondSpace = header.IndexOf(' ', firstSpace + 1);
			if (secondSpace < 0)
			{
				return false;
			}
			statusCode = b.AppLog.ParseInt(header.Substring(firstSpace + 1, secondSpace - firstSpace - 1), -1, 10);
			if (statusCode < 0)
			{
				return false;
			}
			headerStart = header.IndexOf("\r\n", secondSpace + 1);
			if (headerStart < 0)
			{
				return false;
			}
			headerStart += 2;
			return true;
		}
		
		/// <summary>
		/// Records the message and marks the request finished, which stops further receives.
		/// </summary>
		private void Fail(string message)
		{
			this.error = message;
			this.done = true;
		}
		
		private string GetAscii(byte[] data, int offset, int length)
		{
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			return Encoding.ASCII.GetString(bytes);
		}
		
		/// <summary>
		/// Without chunked encoding, Content-Length is required. Once response holds bodyOffset
		/// plus that length, the socket is closed and every byte after the header becomes the body.
		/// With bodyOffset 100 and Content-Length 50, completion needs 150 bytes.
		/// </summary>
		private void ProcessBody()
		{
			bool chunked = false;
			string transferEncoding;
			if (this.headers.TryGetValue("Transfer-Encoding", out transferEncoding) && transferEncoding.Equals("chunked"))
			{
				chunked = true;
			}
			if (chunked)
			{
				this.ProcessChunks();
				return;
			}
			string contentLengthText;
			if (!this.headers.TryGetValue("Content-Length", out contentLengthText))
			{
				this.Fail("missing http header Content-Length");
				return;
			}
			int contentLength = b.AppLog.ParseInt(contentLengthText, -1, 10);
			if (contentLength < 0)
			{
				this.Fail("invalid Content-Length");
				return;
			}
			if (this.response.Length >= contentLength + this.bodyOffset)
			{
				this.socket.Close();
				this.body = new byte[this.response.Length - this.bodyOffset];
				Array.Copy(this.response, this.bodyOffset, this.body, 0, this.body.Length);
				this.done = true;
			}
		}
		
		/// <summary>
		/// Resumes at chunkOffset on each call. A chunk is a hex size line, CRLF, the data and a
		/// closing CRLF; for "1a" at offset 0 the CRLF is at 2, 26 data bytes start at 4, and the
		/// next chunk starts at 2 + 26 + 4 = 32. An incomplete chunk or an unparsable size returns
		/// to wait for more data. A size of 0 ends the body, and nothing after it is read.
		/// </summary>
		private void ProcessChunks()
		{
			if (this.chunks == null)
			{
				this.chunks = new List<byte[]>();
				this.chunkOffset = this.bodyOffset;
			}
			while (true)
			{
				int lineEnd = this.IndexOf("\r\n", this.response, this.chunkOffset);
				if (lineEnd < 0)
				{
					return;
				}
				string sizeText = this.GetAscii(this.response, this.chunkOffset, lineEnd - this.chunkOffset);
				int size = b.AppLog.ParseInt(sizeText, -1, 16);
				if (size == 0)
				{
					break;
				}
				if (size < 0)
				{
					return;
				}
				if (lineEnd + 4 + size > this.response.Length)
				{
					return;
				}
				byte[] chunk = new byte[size];
				Array.Copy(this.response, lineEnd + 2, chunk, 0, size);
				this.chunks.Add(chunk);
				this.chunkOffset = lineEnd + size + 4;
			}
			this.socket.Close();
			int total = 0;
			foreach (byte[] current in this.chunks)
			{
				total += current.Length;
			}
			this.body = new byte[total];
			int position = 0;
			foreach (byte[] current in this.chunks)
			{
				Array.Copy(current, 0, this.body, position, current.Length);
				position += current.Length;
			}
			this.chunks = null;
			this.done = true;
		}
		
		/// <summary>
		/// Accepts only status 200. Any other code, a malformed status line or unparsable header
		/// lines fail the request.
		/// </summary>
		private void ProcessHeader()
		{
			string header = this.ReadHeader();
			if (header == null)
			{
				return;
			}
			int statusCode;
			int headerStart;
			if (!this.ParseStatusLine(header, out statusCode, out headerStart))
			{
				this.Fail("server response is no valid HTTP");
				return;
			}
			if (statusCode != 200)
			{
				this.Fail("http request failed, errorcode " + statusCode);
				return;
			}
			this.headers = this.ParseHeaders(header, headerStart);
			if (this.headers == null)
			{
				this.Fail("http request failed, could not parse attributes");
			}
		}
	}
}
