/*
 * Builds the "authorize" request from a client's credentials and session data, and reads the
 * server's reply into three public fields. Each constructor queues named parameters on the base
 * Command in a fixed order. Once a response has been parsed into fields, ReadResponse copies the
 * first three positional values into Accepted, SessionKey and ServerHost.
 */
namespace Network
{
    public class AuthorizeCommand : Command
    {
        public string SessionKey;

        public string ServerHost;

        public bool Accepted;

        /// <summary>
        /// installationid, hardwareinfo and guid must be non-null because their Length is read, and
        /// an empty one is left out. hardwareinfo is sent only when sessionId is 0: sessionId 0
        /// with "abc" adds it, but sessionId 7 does not. guid is sent under the name "config".
        /// </summary>
        public AuthorizeCommand(string clientEdition, string lang, string nickname, string password, string versionhash, int sessionId, int timestamp, string installationid, string hardwareinfo, string guid, string username) : base(null, "authorize")
        {
            AddParameter("clientedition", clientEdition);
            AddParameter("language", lang);
            AddParameter("nickname", nickname);
            AddParameter("password", password);
            AddParameter("versionhash", versionhash);
            AddParameter("sessionid", sessionId);
            AddParameter("timestamp", timestamp);
            if (installationid.Length > 0)
            {
                AddParameter("installationid", installationid);
            }
            if (hardwareinfo.Length > 0 && sessionId == 0)
            {
                AddParameter("hardwareinfo", hardwareinfo);
            }
            if (guid.Length > 0)
            {
                AddParameter("config", guid);
            }
            AddParameter("username", username);
        }

        /// <summary>
        /// Applies the same rules as the other constructor, but sends fbid in place of nickname and
        /// password.
        /// </summary>
        public AuthorizeCommand(string clientEdition, string lang, string fbid, string versionhash, int sessionId, int timestamp, string installationid, string hardwareinfo, string guid, string username) : base(null, "authorize")
        {
            AddParameter("clientedition", clientEdition);
            AddParameter("language", lang);
            AddParameter("fbid", fbid);
            AddParameter("versionhash", versionhash);
            AddParameter("sessionid", sessionId);
            AddParameter("timestamp", timestamp);
            if (installationid.Length > 0)
            {
                AddParameter("installationid", installationid);
            }
            if (hardwareinfo.Length > 0 && sessionId == 0)
            {
                AddParameter("hardwareinfo", hardwareinfo);
            }
            if (guid.Length > 0)
            {
                AddParameter("config", guid);
            }
            AddParameter("username", username);
        }

        /// <summary>
        /// Positions 0, 1 and 2 hold the accepted flag, the session key and the server host. Any
        /// nonzero integer at position 0 counts as accepted. Text that does not parse yields 0, so
        /// Accepted is false.
        /// </summary>
        public override bool ReadResponse()
        {
            if (!HasError() && GetFieldCount() > 2)
            {
                int accepted;
                GetPositional(0, out accepted);
                Accepted = (accepted != 0);
                GetPositional(1, out SessionKey);
                GetPositional(2, out ServerHost);
                return true;
            }
            return false;
        }
    }
}
