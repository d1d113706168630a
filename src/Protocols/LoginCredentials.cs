/*
 * Speaks the game server's line-based protocol over one IConnection, with at most one request in
 * flight. Start(true) sends an authorize and a login command and, on a clean reply, keeps the
 * session id that makes every later batch lead with an authorize. Update polls the transport, maps
 * reply lines onto commands by index, then finishes the login or dispatches the batch's events; a
 * failure after login waits for Retry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using b;
using Network;

namespace Protocols
{
	/// <summary>
	/// The game server's protocol over HTTP. Each batch of commands goes as one request: a line a command,
	/// "command=name" then its parameters as "&amp;name=value", escaped; once logged in, an authorize command
	/// with the session goes first. The reply has a line a command: "command=name&amp;result=code", then its
	/// fields (on an error, field 0 is the error text). Start(true) logs in with the credentials set.
	/// </summary>
	public class LoginCredentials : Protocol
	{
		public const int PhysicsVersion = 1;

		public string LoginPlayer;
		public string LoginPassword;
		public string LoginToken;
		public string Language;
		public string Country;
		public string HardwareIdentifier;
		public string EditionId;
		public string SettingsKey;
		public string ContentIdentifier;
		public string Username;
		public string SocialId;
		public bool IsRetryEnabled;

		private RequestBatch pending;
		private RequestBatch sent;
		private RequestBatch sentCommands;
		private int sessionId;

		public LoginCredentials(IConnection transport, string host, int port) : base(transport, host, port)
		{
			// The transport is opened as soon as the protocol exists, with mode 0 and no
			// certificate data.
			transport.Open(host, port, 0, null, null);
		}

		/// <summary>The commands to send once connected.</summary>
		public RequestBatch Commands
		{
			set { pending = value; }
		}

		public bool IsActive()
		{
			return isActive;
		}

		public override void Start()
		{
			Start(true);
		}

		/// <summary>Logs in with the credentials, or only opens the connection.</summary>
		public void Start(bool login)
		{
			if (!login)
			{
				phase = ProtocolState.CONNECTED;
				return;
			}
			phase = ProtocolState.CONNECTING;
			var batch = new RequestBatch();
			// Order matters: OnLoginReply reads the authorize at index 0 and the login at index 1.
			batch.Add(CreateAuthorize());
			batch.Add(new LoginCommand(EditionId, Language, LoginPlayer, LoginPassword, SettingsKey, AppLog.GetInstallationId(), HardwareIdentifier, AppLog.kc, PhysicsVersion));
			Send(batch, null);
		}

		public override void SendMessage(RequestBatch batch)
		{
			var request = new RequestBatch();
			if (sessionId != 0)
				request.Add(CreateAuthorize());
			for (int i = 0; i < batch.CountCommands(); i++)
				request.Add(batch.GetAt(i));
			Send(request, batch);
		}

		/// <summary>Sends the last request again.</summary>
		public void Retry()
		{
			// Clearing the flag offers one retry per failure; the same escaped lines are rebuilt
			// from the kept request.
			IsRetryEnabled = false;
			phase = ProtocolState.CONNECTED;
			Send(sent, sentCommands);
		}

		public void Destroy()
		{
			Stop();
			isActive = false;
			State.GetState<ProtocolUpdater>().Remove(this);
		}

		public override void Stop()
		{
			transport.Cancel();
			sent = null;
			phase = ProtocolState.IDLE;
		}

		public override void SendBytes(byte[] data)
		{
			transport.SendBinary(data);
		}

		public override void Disconnect(bool cleanClose)
		{
			Stop();
			Post(new DisconnectedEvent(cleanClose));
		}

		public override void Reset()
		{
			transport.Reset();
			Stop();
		}

		public override void Update()
		{
			// A retryable failure freezes the protocol until Retry or Stop changes the phase.
			if (!isActive || phase == ProtocolState.RETRYABLE)
				return;
			// Nothing in flight: queued commands are sent if connected, and the reply is awaited
			// from the next frame on.
			if (sent == null)
			{
				if (pending != null && phase == ProtocolState.CONNECTED)
				{
					RequestBatch batch = pending;
					pending = null;
					SendMessage(batch);
				}
				return;
			}
			if (!transport.Update())
			{
				transport.Cancel();
				// A failure during login can't be retried: the request is dropped and the phase
				// goes back to IDLE.
				if (phase == ProtocolState.CONNECTING)
				{
					phase = ProtocolState.IDLE;
					sent = null;
					Post(new ConnectionFailedEvent());
				}
				else
				{
					// After login, sent and sentCommands are kept so Retry can resend them.
					phase = ProtocolState.RETRYABLE;
					IsRetryEnabled = true;
					Post(new ResetEvent());
				}
				return;
			}
			byte[] reply = transport.Receive();
			if (reply == null)
				return;
			RequestBatch request = sent;
			sent = null;
			Read(request, Encoding.UTF8.GetString(reply));
			if (phase == ProtocolState.CONNECTING)
				OnLoginReply(request);
			else
				sentCommands.DispatchEvents();
		}

		private void OnLoginReply(RequestBatch request)
		{
			// Any failing command, authorize or login, aborts the login with that error.
			if (request.FirstErrorIndex() > -1)
			{
				phase = ProtocolState.IDLE;
				Post(new ErrorEvent(request.GetErrorCode(), request.GetErrorMessage()));
				return;
			}
			var authorize = (AuthorizeCommand)request.GetAt(0);
			// A key that isn't an integer leaves sessionId 0, so later batches go without an
			// authorize.
			int.TryParse(authorize.SessionKey, out sessionId);
			Nickname = ((LoginCommand)request.GetAt(1)).Nickname;
			Password = LoginPassword;
			SocialId = LoginToken;
			phase = ProtocolState.CONNECTED;
			Post(new ConnectionOpenedEvent());
		}

		private AuthorizeCommand CreateAuthorize()
		{
			int timestamp = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			// A login token, when set, is sent in place of player and password.
			if (!string.IsNullOrEmpty(LoginToken))
				return new AuthorizeCommand(EditionId, Language, LoginToken, SettingsKey, sessionId, timestamp, AppLog.GetInstallationId(), HardwareIdentifier, ContentIdentifier ?? string.Empty, Username ?? string.Empty);
			return new AuthorizeCommand(EditionId, Language, LoginPlayer, LoginPassword, SettingsKey, sessionId, timestamp, AppLog.GetInstallationId(), HardwareIdentifier, ContentIdentifier ?? string.Empty, Username ?? string.Empty);
		}

		private void Send(RequestBatch request, RequestBatch commands)
		{
			sent = request;
			sentCommands = commands;
			var lines = new List<string>();
			for (int i = 0; i < request.CountCommands(); i++)
			{
				Command command = request.GetAt(i);
				var line = new StringBuilder("command=" + Escape(command.GetCommandName()));
				for (int j = 0; j < command.GetParameterNames().Count; j++)
					line.Append("&" + Escape(command.GetParameterNames()[j]) + "=" + Escape(command.GetParameterValues()[j]));
				lines.Add(line.ToString());
			}
			AppLog.Log(LogCat.NETWORK_RAW, AppLog.HideSecrets(string.Join(" | ", lines)));
			transport.SendBinary(Encoding.UTF8.GetBytes(string.Join("\n", lines)));
		}

		/// <summary>Gives each command of the request its fields, result and error text from the reply.</summary>
		private void Read(RequestBatch request, string reply)
		{
			AppLog.Log(LogCat.NETWORK_RAW, reply.Replace("\n", " | "));
			string[] lines = reply.Split('\n');
			// Line i answers command i; extra lines or extra commands are left untouched.
			for (int i = 0; i < request.CountCommands() && i < lines.Length; i++)
			{
				Command command = request.GetAt(i);
				foreach (string pair in lines[i].Split('&'))
				{
					int separator = pair.IndexOf('=');
					// Split at the first '=': "result=0" gives field result with value 0; pairs
					// with no '=' or an empty name are skipped.
					if (separator > 0)
						command.AddField(Unescape(pair.Substring(0, separator)), Unescape(pair.Substring(separator + 1)));
				}
				string result, text;
				command.TryGetField("result", out result);
				command.SetErrorCode((Command.ErrorCodes)AppLog.ParseInt(result, 0, 10));
				// On an error, field "0" carries the message text.
				if (command.HasError() && command.TryGetField("0", out text))
					command.SetErrorText(text);
				command.ReadResponse();
			}
		}

		private void Post(NetworkEvent evt)
		{
			transport.ActiveState.PostEvent(evt, true);
		}
	}
}
