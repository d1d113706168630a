/*
 * Abstract base for a protocol carried over an IConnection. The constructor stores host, port and
 * transport, starts in IDLE and registers the instance with ProtocolUpdater; subclasses supply the
 * lifecycle and send methods.
 */
using System;


namespace Protocols
{
	public abstract class Protocol
	{
		public string Nickname;

		public string Password;

		protected Network.IConnection transport;

		protected bool isActive;

		protected ProtocolState phase;

		private string host;

		private int port;

		public string Host()
		{
			return this.host;
		}

		private void SetHost(string value)
		{
			this.host = value;
		}

		public int Port()
		{
			return this.port;
		}

		private void SetPort(int value)
		{
			this.port = value;
		}

		public abstract void Start();

		public abstract void Stop();

		public abstract void SendBytes(byte[] data);

		public abstract void Disconnect(bool cleanClose);

		public abstract void Reset();

		public abstract void SendMessage(Network.RequestBatch batch);

		protected Protocol(Network.IConnection transport, string host, int port)
		{
			this.SetHost(host);
			this.SetPort(port);
			this.transport = transport;
			this.isActive = true;
			this.phase = ProtocolState.IDLE;
			State.GetState<ProtocolUpdater>().Add(this);
		}

		public bool IsRetryable()
		{
			return this.phase == ProtocolState.RETRYABLE;
		}

		public abstract void Update();

		/// <summary>
		/// Reverses Escape. The backslash code is restored last, so a backslash it produces cannot
		/// start another sequence.
		/// </summary>
		public string Unescape(string text)
		{
			return text.Replace("\\61", "=").Replace("\\38", "&").Replace("\\10", "\n").Replace("\\59", ";").Replace("\\92", "\\");
		}

		/// <summary>
		/// Backslash is escaped first so the backslashes added for '=', '&amp;', newline and ';'
		/// are not escaped again; for example a=b becomes a\61b.
		/// </summary>
		public string Escape(string text)
		{
			return text.Replace("\\", "\\92").Replace("=", "\\61").Replace("&", "\\38").Replace("\n", "\\10").Replace(";", "\\59");
		}

		public Network.IConnection Transport()
		{
			return this.transport;
		}

		/// <summary>
		/// IsRetryable reads the field directly, while IsConnected, IsConnecting and IsRetrying go
		/// through this virtual method and so follow any override.
		/// </summary>
		public virtual ProtocolState CurrentPhase()
		{
			return this.phase;
		}

		public bool IsConnected()
		{
			return this.CurrentPhase() == ProtocolState.CONNECTED;
		}

		public bool IsConnecting()
		{
			return this.CurrentPhase() == ProtocolState.CONNECTING;
		}

		public bool IsRetrying()
		{
			return this.CurrentPhase() == ProtocolState.RETRYABLE;
		}

		/// <summary>
		/// Wraps a single command in its own batch and sends it through the subclass's SendMessage.
		/// </summary>
		public void SendCommand(Network.Command command)
		{
			Network.RequestBatch batch = new Network.RequestBatch();
			batch.Add(command);
			this.SendMessage(batch);
		}
	}
}
