/*
 * Supplies a fixed one-entry folder list that subclasses can override.
 */
using System.Runtime.CompilerServices;
using b;

namespace Network
{
	public class FolderProvider:State
	{
		public FolderProvider()
		{
		}

		public virtual string[] GetFolders()
		{
			// Each call returns a new array, so caller edits don't persist.
			return new string[] { "Gui" };
		}
	}
}
