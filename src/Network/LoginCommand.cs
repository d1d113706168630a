/*
 * Builds a "login" request from the client's credentials and environment details, then copies the
 * returned fields into public members unless the reply reports an error.
 */
namespace Network
{
    public class LoginCommand : Command
    {
        public string Message;

        public string Nickname;

        public string ShowAgb;

        /// <summary>
        /// Keeps -1 when ReadResponse finds an error, because the fields are then left untouched.
        /// </summary>
        public int XmppId = -1;

        public LoginCommand(string edition, string language, string nick, string password, string versionhash, string installationId, string hardwareHash, bool developerMode, int physicsversion) : base(null, "login")

        {
            AddParameter("nick", nick);
            AddParameter("password", password);
            AddParameter("developer", developerMode);
            AddParameter("versionhash", versionhash);
            AddParameter("language", language);
            AddParameter("edition", edition);
            AddParameter("installationid", installationId);
            AddParameter("hardwareinfo", hardwareHash);
            AddParameter("physicsversion", physicsversion);
        }

        /// <summary>
        /// Returns false on error without reading anything; otherwise the TryGetField results are
        /// ignored, so it returns true even when fields are absent.
        /// </summary>
        public override bool ReadResponse()
        {
            if (!HasError())
            {
                TryGetField("message", out Message);
                TryGetField("showagb", out ShowAgb);
                TryGetField("nickname", out Nickname);
                TryGetField("xmppid", out XmppId);
                return true;
            }
            return false;
        }
    }
}
