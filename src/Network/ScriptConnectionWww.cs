/*
 * Runs a message connection over plain HTTP requests made with Unity WWW against the host's /mux
 * endpoint, driven by repeated calls to Update. Open resets the session and issues an open or
 * cryptoopen request, and Update then steps a three-state machine. A reply of "open" followed by a
 * nonzero decimal session id moves the connection to CONNECTED. While connected, at most one send
 * request is in flight and later packets wait in outgoing, while one receive request is kept
 * outstanding and its "data" replies are split into packets for Receive. Send and receive sequence
 * numbers advance only on success and go into each URL and each cipher call.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;


using b;

namespace Network
{
	using State = global::State;

	public class ScriptConnectionWww : IConnection
	{
		/// <summary>
		/// Span added to AppLog.GetTime() for each send deadline; one receive request and all its
		/// error retries share a single deadline of this length.
		/// </summary>
		private const int RequestTimeout = 120;

		/// <summary>
		/// Open attempts that fail with a transport error are retried up to this count. A finished
		/// but invalid reply fails at once without a retry.
		/// </summary>
		private const int MaxConnectAttempts = 5;

		/// <summary>
		/// Prefixes that server reply bodies are matched against, byte by byte, with StartsWith.
		/// </summary>
		private static readonly byte[] CloseResponse = new ASCIIEncoding().GetBytes("close");

		private static readonly byte[] DataResponse = new ASCIIEncoding().GetBytes("data");

		private static readonly byte[] OkResponse = new ASCIIEncoding().GetBytes("ok");

		private static readonly byte[] OpenResponse = new ASCIIEncoding().GetBytes("open");

		private const string HexDigits = "0123456789ABCDEF";

		private const int BytesPerLine = 16;

		/// <summary>
		/// Limit on a packet's plain length, checked before encoding. A larger packet closes the
		/// connection rather than being split.
		/// </summary>
		private const int MaxPacketSize = 1024;

		/// <summary>
		/// Idle span since the last acknowledged send, or since the open attempt, after which an
		/// empty packet is sent as a keep-alive.
		/// </summary>
		private const double PingInterval = 30.0;

		private global::UnityEngine.WWW openRequest;

		private int connectAttempts;

		private MuxCipher crypto;

		private string host;

		/// <summary>
		/// Server-assigned id from the open reply. Zero means there is none, and the id goes into
		/// every send, receive and close URL.
		/// </summary>
		private long sessionId;

		private double lastSendTime;

		private int logLevel;

		private State owner;

		private object cryptoParameter;

		private PacketQueue incoming;

		/// <summary>
		/// Number of the next packet expected. It goes into the receive URL and into Decode, and
		/// rises by one for each packet unpacked.
		/// </summary>
		private int receiveSequence;

		private global::UnityEngine.WWW receiveRequest;

		private int receiveRetry;

		private double receiveDeadline;

		/// <summary>
		/// Packets that wait while a send request is in flight; UpdateConnected sends one per tick,
		/// in arrival order.
		/// </summary>
		private List<byte[]> outgoing;

		private global::UnityEngine.WWW sendRequest;

		private double sendDeadline;

		private int index;

		/// <summary>
		/// Set by RequestClose so that the close goes out on a later Update, once no send is in
		/// flight.
		/// </summary>
		private bool closeRequested;

		private string baseUrl;

		/// <summary>
		/// Raised only when the server answers a send with "ok", so a resent request repeats the
		/// same number.
		/// </summary>
		private int sendSequence;

		private ConnectionState status;

		public State Owner()
		{
			return this.owner;
		}

		public ConnectionState Status()
		{
			return this.status;
		}

		private void SetStatus(ConnectionState value)
		{
			this.status = value;
		}

		public ScriptConnectionWww(State owner)
		{
			this.owner = owner;
			this.SetStatus(ConnectionState.DISCONNECTED);
		}

		/// <summary>
		/// Resets the sequences, queues and session before the first attempt, so the object can be
		/// opened again. A crypto argument that is not a MuxCipher leaves crypto null, and the
		/// plain open path is used.
		/// </summary>
		public void Open(string host, int index, int logLevel, object cryptoParameter, object crypto)
		{
			this.host = host;
			this.index = index;
			this.logLevel = logLevel;
			this.cryptoParameter = cryptoParameter;
			this.crypto = (crypto as MuxCipher);
			this.SetStatus(ConnectionState.CONNECTING);
			this.sessionId = 0L;
			this.sendSequence = 0;
			this.receiveSequence = 0;
			this.connectAttempts = 0;
			this.closeRequested = false;
			this.baseUrl = "http://" + this.host + "/mux?";
			this.incoming = new PacketQueue();
			this.outgoing = new List<byte[]>();
			this.TryOpen();
		}

		public void RequestClose()
		{
			this.closeRequested = true;
		}

		/// <summary>
		/// Returns null when nothing has arrived, so callers can poll it every frame until it
		/// returns null.
		/// </summary>
		public byte[] Receive()
		{
			if (!this.incoming.HasItems())
			{
				return null;
			}
			return this.incoming.Dequeue();
		}

		/// <summary>
		/// Text is sent as UTF-8, so the 1024 limit counts encoded bytes, not characters.
		/// </summary>
		public void Send(string text)
		{
			this.SendBytes(Encoding.UTF8.GetBytes(text));
		}

		/// <summary>
		/// While a send is outstanding, data is queued for UpdateConnected. Otherwise it goes out
		/// now, or is dropped with an error if the status is not CONNECTED.
		/// </summary>
		public void SendBytes(byte[] data)
		{
			if (this.sendRequest != null)
			{
				this.outgoing.Add(data);
			}
			else
			{
				this.SendPacket(data);
			}
		}

		/// <summary>
		/// Always returns true. DISCONNECTED does nothing, so a closed or failed connection stays
		/// idle until Open is called again.
		/// </summary>
		public bool Update()
		{
			switch (this.Status())
			{
			case ConnectionState.DISCONNECTED:
				break;
			case ConnectionState.CONNECTING:
				this.UpdateConnecting();
				break;
			case ConnectionState.CONNECTED:
				this.UpdateConnected();
				break;
			}
			return true;
		}

		/// <summary>
		/// Issues the close request at once and replaces any in-flight send; RequestClose instead
		/// waits for that send to finish.
		/// </summary>
		public void Close()
		{
			this.SendClose();
		}

		/// <summary>
		/// Drops the in-flight send without advancing sendSequence, so the next packet reuses its
		/// sequence number.
		/// </summary>
		public void AbortSend()
		{
			this.sendRequest = null;
		}

		/// <summary>
		/// These members forward to the methods above: Cancel closes at once, while Reset only
		/// requests a deferred close.
		/// </summary>
		public State ActiveState { get { return this.Owner(); } }

		public void SendBinary(byte[] data) { this.SendBytes(data); }

		public void Cancel() { this.Close(); }

		public void Reset() { this.RequestClose(); }

		public static void LogHexDump(string firstPrefix, string nextPrefix, byte[] data)
		{
			ScriptConnectionWww.LogHexDumpRange(firstPrefix, nextPrefix, data, data.Length);
		}

		/// <summary>
		/// Logs one line per 16 bytes. Each line holds a prefix (firstPrefix for the first line,
		/// nextPrefix after), a 16-column character view, and hex pairs with an extra space after
		/// every fourth byte. A 20-byte buffer gives two lines, the second padded for the 12
		/// missing bytes. A length of zero logs nothing.
		/// </summary>
		public static void LogHexDumpRange(string firstPrefix, string nextPrefix, byte[] data, int length)
		{
			for (int offset = 0; offset < length; offset += BytesPerLine)
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append((offset != 0) ? nextPrefix : firstPrefix);
				for (int i = offset; i < offset + BytesPerLine; i++)
				{
					if (i >= length)
					{
						stringBuilder.Append(" ");
					}
					else
					{
						char c = (char)data[i];
						// The upper bound U+00FF is the largest value a byte can take, so every
						// byte from 0x20 up prints as its Latin-1 character and lower bytes print
						// as '.'.
						if (c >= ' ' && c <= 'ÿ')
						{
							stringBuilder.Append(c);
						}
						else
						{
							stringBuilder.Append(".");
						}
					}
				}
				stringBuilder.Append(" ");
				for (int j = offset; j < offset + BytesPerLine; j++)
				{
					if (j >= length)
					{
						stringBuilder.Append("  ");
					}
					else
					{
						int value = data[j] & 255;
						stringBuilder.Append(HexDigits[value / 16]);
						stringBuilder.Append(HexDigits[value % 16]);
					}
					if (j % 4 == 3)
					{
						stringBuilder.Append(" ");
					}
				}
				AppLog.Log(LogCat.NETWORK, stringBuilder.ToString(), null);
			}
		}

		/// <summary>
		/// Compares byte by byte; data shorter than the prefix never matches.
		/// </summary>
		private static bool StartsWith(byte[] data, byte[] prefix)
		{
			if (data.Length < prefix.Length)
			{
				return false;
			}
			return !prefix.Where((byte value, int position) => data[position] != value).Any<byte>();
		}

		/// <summary>
		/// Valid only while CONNECTED. The status stays CONNECTED afterwards, and UpdateSend
		/// handles the reply to the close URL like any other send.
		/// </summary>
		private void SendClose()
		{
			if (this.Status() != ConnectionState.CONNECTED)
			{
				AppLog.Error("ScriptConnectionWww.Close: invalid state " + this.Status());
				return;
			}
			this.sendDeadline = AppLog.GetTime() + RequestTimeout;
			this.sendRequest = new global::UnityEngine.WWW(this.baseUrl + "close&" + this.sessionId);
			this.LogClosed();
		}

		/// <summary>
		/// Starting while a receive is outstanding is treated as an error and closes the
		/// connection. The deadline set here is not renewed by error retries.
		/// </summary>
		private void StartReceive()
		{
			if (this.receiveRequest != null)
			{
				AppLog.Error("ScriptConnectionWww.Receive: already receiving");
				this.SendClose();
				return;
			}
			this.receiveRetry = 0;
			this.receiveDeadline = AppLog.GetTime() + RequestTimeout;
			this.SendReceiveRequest();
		}

		/// <summary>
		/// Builds send&amp;{session}&amp;{sequence}&amp;* followed by the packet in the 6-bit text
		/// of AppendEncodedBytes. The packet is logged in plain form before encoding, and Encode
		/// receives the same sendSequence that goes into the URL.
		/// </summary>
		private void SendPacket(byte[] packet)
		{
			if (this.Status() != ConnectionState.CONNECTED)
			{
				AppLog.Error("ScriptConnectionWww.SendPacket: invalid state " + this.Status());
				return;
			}
			if (packet.Length > MaxPacketSize)
			{
				AppLog.Error("ScriptConnectionWww.SendPacket: packet size > " + MaxPacketSize);
				this.SendClose();
				return;
			}
			StringBuilder stringBuilder = new StringBuilder(this.baseUrl);
			this.LogOutgoing(packet);
			if (this.crypto != null)
			{
				packet = this.crypto.Encode(packet, this.sendSequence);
			}
			stringBuilder.Append("send&");
			stringBuilder.Append(this.sessionId);
			stringBuilder.Append("&");
			stringBuilder.Append(this.sendSequence);
			stringBuilder.Append("&*");
			ScriptConnectionWww.AppendEncodedBytes(stringBuilder, packet, 0, packet.Length);
			this.sendDeadline = AppLog.GetTime() + RequestTimeout;
			this.sendRequest = new global::UnityEngine.WWW(stringBuilder.ToString());
		}

		/// <summary>
		/// Maps the low 6 bits to one character: 0-9 to '0'-'9', 10-35 to 'A'-'Z', 36-61 to
		/// 'a'-'z', 62 to '.' and 63 to '-'. Masking first lets callers pass shifted values that
		/// carry stray high bits.
		/// </summary>
		private static void AppendEncoded(StringBuilder builder, int value)
		{
			value &= 63;
			if (value >= 0 && value <= 9)
			{
				builder.Append((char)(48 + value));
			}
			else
			{
				if (value >= 10 && value <= 35)
				{
					builder.Append((char)(65 + (value - 10)));
				}
				else
				{
					if (value >= 36 && value <= 61)
					{
						builder.Append((char)(97 + (value - 36)));
					}
					else
					{
						if (value == 62)
						{
							builder.Append('.');
						}
						else
						{
							builder.Append('-');
						}
					}
				}
			}
		}

		/// <summary>
		/// Packs each 3 bytes, most significant bit first, into four 6-bit characters, like Base64
		/// but with this alphabet and no padding. A leftover of 2 bytes gives 3 characters and 1
		/// byte gives 2. For a single 0xFF, 0xFF&gt;&gt;2 is 63, which gives '-', and
		/// (0xFF&lt;&lt;4)&amp;63 is 48, which gives 'm'.
		/// </summary>
		private static void AppendEncodedBytes(StringBuilder builder, byte[] data, int offset, int count)
		{
			while (count >= 3)
			{
				int first = data[offset++] & 255;
				int second = data[offset++] & 255;
				int third = data[offset++] & 255;
				ScriptConnectionWww.AppendEncoded(builder, first >> 2);
				ScriptConnectionWww.AppendEncoded(builder, (first << 4 | second >> 4));
				ScriptConnectionWww.AppendEncoded(builder, (second << 2 | third >> 6));
				ScriptConnectionWww.AppendEncoded(builder, third);
				count -= 3;
			}
			if (count == 2)
			{
				int first = data[offset++] & 255;
				int second = data[offset] & 255;
				ScriptConnectionWww.AppendEncoded(builder, first >> 2);
				ScriptConnectionWww.AppendEncoded(builder, (first << 4 | second >> 4));
				ScriptConnectionWww.AppendEncoded(builder, second << 2);
				return;
			}
			if (count == 1)
			{
				int first = data[offset] & 255;
				ScriptConnectionWww.AppendEncoded(builder, first >> 2);
				ScriptConnectionWww.AppendEncoded(builder, first << 4);
			}
		}

		private void LogClosed()
		{
			if (this.logLevel < 1)
			{
				return;
			}
			AppLog.Log(LogCat.NETWORK, "CLOSED", null);
		}

		private void LogIncoming(byte[] packet)
		{
			if (this.logLevel < 1)
			{
				return;
			}
			ScriptConnectionWww.LogHexDump(" IN ", "  + ", packet);
		}

		private void LogOutgoing(byte[] packet)
		{
			if (this.logLevel < 1)
			{
				return;
			}
			ScriptConnectionWww.LogHexDump("OUT ", "  + ", packet);
		}

		/// <summary>
		/// Tells ProtocolUpdater first and then posts DisconnectedEvent to the owner. cleanClose is
		/// true only when a receive got the server's close reply.
		/// </summary>
		private void OnDisconnected(bool cleanClose)
		{
			State.GetState<Protocols.ProtocolUpdater>().OnConnectionClosed(this);
			this.Owner().PostEvent(new DisconnectedEvent(cleanClose), true);
		}

		/// <summary>
		/// Reads decimal digits from position up to the first non-digit or the end. No digits, or a
		/// result that is not positive, returns 0, which UpdateConnecting treats as a failed open.
		/// </summary>
		private static long ParseNumber(byte[] data, int position)
		{
			long number = 0L;
			while (position < data.Length && (data[position] >= 48 && data[position] <= 57))
			{
				number = number * 10L + (data[position] - 48);
				position++;
			}
			if (number <= 0L)
			{
				return 0L;
			}
			return number;
		}

		/// <summary>
		/// Each attempt gets a fresh random nonce and resets lastSendTime, so the keep-alive timer
		/// counts from the open. The URL is open&amp;{index}&amp;{nonce}, or with a cipher
		/// cryptoopen&amp;{index}&amp;{nonce}[&amp;{keyName}]&amp;$ followed by the handshake text
		/// the cipher appends.
		/// </summary>
		private void TryOpen()
		{
			// Once the limit is reached, the owner gets ConnectionFailedEvent and the object goes
			// idle.
			if (this.connectAttempts >= MaxConnectAttempts)
			{
				this.Owner().PostEvent(new ConnectionFailedEvent(), true);
				this.SetStatus(ConnectionState.DISCONNECTED);
				AppLog.Error(LogCat.NETWORK, string.Concat(new object[]
				{
					"ConnectionWww: connecting to ",
					this.host,
					" (Index ",
					this.index,
					") failed"
				}), null);
				return;
			}
			this.connectAttempts++;
			this.lastSendTime = AppLog.GetTime();
			byte[] nonceBytes = new byte[8];
			new global::System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(nonceBytes);
			// Clearing the sign bit keeps the nonce non-negative in the URL.
			long nonce = BitConverter.ToInt64(nonceBytes, 0) & long.MaxValue;
			StringBuilder stringBuilder = new StringBuilder(this.baseUrl);
			if (this.crypto == null)
			{
				stringBuilder.Append("open&");
				stringBuilder.Append(this.index);
				stringBuilder.Append("&");
				stringBuilder.Append(nonce);
			}
			else
			{
				string keyName = this.crypto.GetKeyName();
				stringBuilder.Append("cryptoopen&");
				stringBuilder.Append(this.index);
				stringBuilder.Append("&");
				stringBuilder.Append(nonce);
				if (keyName != null)
				{
					stringBuilder.Append("&");
					stringBuilder.Append(keyName);
				}
				stringBuilder.Append("&$");
				this.crypto.AppendHandshake(stringBuilder, this.cryptoParameter);
			}
			AppLog.Log(LogCat.NETWORK, "ConnectionMux: opening connection: " + stringBuilder, null);
			this.openRequest = new global::UnityEngine.WWW(stringBuilder.ToString());
		}

		private void SendReceiveRequest()
		{
			bool wait = true;
			StringBuilder stringBuilder = new StringBuilder(this.baseUrl);
			stringBuilder.Append("receive&");
			stringBuilder.Append(this.sessionId);
			stringBuilder.Append("&");
			stringBuilder.Append(this.receiveSequence);
			stringBuilder.Append("&");
			stringBuilder.Append((!wait) ? "0" : "1");
			// The retry counter is post-incremented, so the first request for a sequence carries 0
			// and each error retry carries one more.
			stringBuilder.Append("&" + this.receiveRetry++);
			if (this.logLevel >= 2)
			{
				AppLog.Log(LogCat.NETWORK, "REQUEST " + stringBuilder, null);
			}
			this.receiveRequest = new global::UnityEngine.WWW(stringBuilder.ToString());
		}

		/// <summary>
		/// Each tick first sends a keep-alive if the connection is idle. It then either polls the
		/// in-flight send or starts the next step, a pending close before the oldest queued packet,
		/// and finally services the receive side if still CONNECTED.
		/// </summary>
		private void UpdateConnected()
		{
			byte[] ping = new byte[0];
			double idle = AppLog.GetTime() - this.lastSendTime;
			// The keep-alive is an empty packet; when sent, it takes the send slot ahead of
			// anything queued.
			if (idle > PingInterval && this.sendRequest == null)
			{
				if (this.logLevel >= 2)
				{
					AppLog.Log(LogCat.NETWORK, "sending ping", null);
				}
				this.SendBytes(ping);
			}
			if (this.sendRequest != null)
			{
				this.UpdateSend();
			}
			else
			{
				if (this.closeRequested)
				{
					this.SendClose();
				}
				else
				{
					if (this.outgoing.Count > 0)
					{
						this.SendPacket(this.outgoing.First<byte[]>());
						this.outgoing.RemoveAt(0);
					}
				}
			}
			// A send timeout or failure above may have disconnected; in that case the receive side
			// is left alone.
			if (this.Status() != ConnectionState.CONNECTED)
			{
				return;
			}
			// A new receive starts in the tick after the previous one completed, because
			// UpdateReceive clears receiveRequest only after unpacking its data.
			if (this.receiveRequest == null)
			{
				this.StartReceive();
			}
			this.UpdateReceive();
		}

		/// <summary>
		/// A transport error retries the open and counts toward the limit. A finished reply is
		/// accepted only as "open" followed by a nonzero id, so "open1234" gives session 1234;
		/// anything else fails without a retry.
		/// </summary>
		private void UpdateConnecting()
		{
			if (this.openRequest.error != null)
			{
				AppLog.Warning(string.Concat(new object[]
				{
					"connecting attempt ",
					this.connectAttempts,
					" of ",
					MaxConnectAttempts,
					" failed, error ",
					this.openRequest.error
				}));
				this.TryOpen();
				return;
			}
			if (this.openRequest.isDone)
			{
				byte[] bytes = this.openRequest.bytes;
				if (bytes != null && ScriptConnectionWww.StartsWith(bytes, ScriptConnectionWww.OpenResponse))
				{
					this.sessionId = ScriptConnectionWww.ParseNumber(bytes, ScriptConnectionWww.OpenResponse.Length);
					if (this.sessionId != 0L)
					{
						AppLog.Log(LogCat.NETWORK, "ConnectionMux: open succeeded", null);
						this.Owner().PostEvent(new ConnectionOpenedEvent(), true);
						this.SetStatus(ConnectionState.CONNECTED);
						this.openRequest = null;
						return;
					}
				}
				this.openRequest = null;
				this.SetStatus(ConnectionState.DISCONNECTED);
				this.Owner().PostEvent(new ConnectionFailedEvent(), true);
				AppLog.Error(LogCat.NETWORK, string.Concat(new object[]
				{
					"ConnectionWww: connecting to ",
					this.host,
					" (Index ",
					this.index,
					") failed, invalid response"
				}), null);
			}
		}

		/// <summary>
		/// Checks in order: the deadline, a transport error (reissued with the next retry counter),
		/// an unfinished request, then the reply prefix. In a "data" reply each packet is led by a
		/// 2-byte little-endian length, so bytes 05 01 announce 5 + 1*256 = 261 bytes. A trailing
		/// packet shorter than its announced length is dropped.
		/// </summary>
		private void UpdateReceive()
		{
			if (this.receiveDeadline < AppLog.GetTime())
			{
				this.receiveRequest = null;
				AppLog.Error(LogCat.NETWORK, "receive request timed out", null);
				this.OnDisconnected(false);
				this.SetStatus(ConnectionState.DISCONNECTED);
				return;
			}
			if (this.receiveRequest.error != null)
			{
				AppLog.Log(LogCat.NETWORK, string.Concat(new string[]
				{
					"request '",
					this.receiveRequest.url,
					"' failed: ",
					this.receiveRequest.error,
					", trying again"
				}), null);
				this.SendReceiveRequest();
				return;
			}
			if (!this.receiveRequest.isDone)
			{
				return;
			}
			byte[] bytes = this.receiveRequest.bytes;
			if (bytes != null && ScriptConnectionWww.StartsWith(bytes, ScriptConnectionWww.CloseResponse))
			{
				AppLog.Error(LogCat.NETWORK, "closed by server", null);
				this.SetStatus(ConnectionState.DISCONNECTED);
				this.OnDisconnected(true);
				return;
			}
			if (bytes != null && ScriptConnectionWww.StartsWith(bytes, ScriptConnectionWww.DataResponse))
			{
				int position = ScriptConnectionWww.DataResponse.Length;
				while (position + 2 <= bytes.Length)
				{
					int length = (bytes[position] & 255) + (bytes[position + 1] & 255) * 256;
					if (position + 2 + length > bytes.Length)
					{
						break;
					}
					byte[] packet = new byte[length];
					for (int i = 0; i < length; i++)
					{
						packet[i] = bytes[position + 2 + i];
					}
					if (this.crypto != null)
					{
						packet = this.crypto.Decode(packet, this.receiveSequence);
					}
					this.LogIncoming(packet);
					this.incoming.Enqueue(packet);
					this.receiveSequence++;
					position = position + 2 + length;
				}
				this.receiveRequest = null;
				return;
			}
			AppLog.Error(LogCat.NETWORK, "unknown server response", null);
			this.SetStatus(ConnectionState.DISCONNECTED);
			this.OnDisconnected(false);
		}

		/// <summary>
		/// A transport error re-requests the same URL, so the same sequence and payload go out
		/// again under the original deadline. Only an "ok" reply advances sendSequence and frees
		/// the slot; "close" or any other reply disconnects with cleanClose false.
		/// </summary>
		private void UpdateSend()
		{
			if (this.sendDeadline < AppLog.GetTime())
			{
				this.sendRequest = null;
				AppLog.Error(LogCat.NETWORK, "send request timed out", null);
				this.OnDisconnected(false);
				this.SetStatus(ConnectionState.DISCONNECTED);
				return;
			}
			if (this.sendRequest.error != null)
			{
				AppLog.Log(LogCat.NETWORK, "request failed '" + this.sendRequest.error + "', trying again", null);
				this.sendRequest = new global::UnityEngine.WWW(this.sendRequest.url);
				return;
			}
			if (!this.sendRequest.isDone)
			{
				return;
			}
			byte[] bytes = this.sendRequest.bytes;
			if (bytes != null && ScriptConnectionWww.StartsWith(bytes, ScriptConnectionWww.OkResponse))
			{
				this.sendSequence++;
				this.sendRequest = null;
				this.lastSendTime = AppLog.GetTime();
				return;
			}
			if (bytes != null && ScriptConnectionWww.StartsWith(bytes, ScriptConnectionWww.CloseResponse))
			{
				AppLog.Error(LogCat.NETWORK, "connection closed by server", null);
			}
			else
			{
				AppLog.Error(LogCat.NETWORK, "unknown server response", null);
			}
			this.SetStatus(ConnectionState.DISCONNECTED);
			this.OnDisconnected(false);
		}

		/// <summary>
		/// Array-backed FIFO that starts with 10 slots and doubles when full. Dequeue shifts every
		/// remaining item left, and callers check HasItems before calling it.
		/// </summary>
		private class PacketQueue
		{
			private byte[][] items;

			private int count;

			public PacketQueue()
			{
				this.items = new byte[10][];
				this.count = 0;
			}

			public void Enqueue(byte[] packet)
			{
				if (this.count >= this.items.Length)
				{
					byte[][] larger = new byte[this.items.Length * 2][];
					for (int i = 0; i < this.items.Length; i++)
					{
						larger[i] = this.items[i];
					}
					this.items = larger;
				}
				this.items[this.count++] = packet;
			}

			public byte[] Dequeue()
			{
				byte[] result = this.items[0];
				for (int i = 0; i < this.count - 1; i++)
				{
					this.items[i] = this.items[i + 1];
				}
				this.count--;
				return result;
			}

			public bool HasItems()
			{
				return this.count > 0;
			}
		}
	}
}
