/*
 * Network event pairing a Command.ErrorCodes value with a message string, both assigned from
 * constructor arguments.
 */
namespace Network
{
	public class ErrorEvent : NetworkEvent
	{
		public Command.ErrorCodes errorCode;

		public string message;

		public ErrorEvent(Command.ErrorCodes errorCode, string message)
		{
			this.errorCode = errorCode;
			this.message = message;
		}
	}
}
