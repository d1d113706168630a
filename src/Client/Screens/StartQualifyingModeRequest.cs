/*
 * Builds a Network.Command named "startqualifyingmode"; when the response has no error, it reads
 * fields "0" and "1" into Status and Message.
 */
namespace Client.Screens
{
    public class StartQualifyingModeRequest : Network.Command
    {
        public string Message;
        public string Status;

        public StartQualifyingModeRequest(State state)
            : base(state, "startqualifyingmode")
        {
        }
        public override bool ReadResponse()
        {
            if (!HasError())
            {
                TryGetField("0", out Status);
                TryGetField("1", out Message);
                return true;
            }
            // On error, neither field is read here.
            return false;
        }
    }
}
