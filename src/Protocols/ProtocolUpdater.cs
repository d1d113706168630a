using System.Collections.Generic;
using System.Linq;

namespace Protocols
{
	/// <summary>
	/// Keeps the open protocols and updates them every frame.
	/// </summary>
	public class ProtocolUpdater : State
	{
		private readonly List<Protocol> protocols = new List<Protocol>();

		public void Add(Protocol protocol)
		{
			protocols.Add(protocol);
		}

		public void Remove(Protocol protocol)
		{
			protocols.Remove(protocol);
		}

		/// <summary>The connection closed: the protocols over it are no longer updated.</summary>
		public void OnConnectionClosed(Network.ScriptConnectionWww connection)
		{
			// Protocols are matched to the connection by reference.
			protocols.RemoveAll(protocol => protocol.Transport() == connection);
		}

		public override void OnPreUpdate()
		{
			base.OnPreUpdate();
			// Iterates over a copy, so a protocol may remove itself, as Destroy does, during its
			// own Update.
			foreach (Protocol protocol in protocols.ToList())
				protocol.Update();
		}
	}
}
