/*
 * Base for commands built with null and the fixed "server" name.
 */
namespace Network
{
    public abstract class ServerCommand : Command
    {
        public ServerCommand() : base(null, "server")
        {
        }
    }
}
