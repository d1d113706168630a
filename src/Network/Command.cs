/*
 * Base for client requests. A subclass queues named request parameters. A response layer then
 * fills the field lists and the error state through AddField, SetErrorCode and SetErrorText, and
 * the subclass's ReadResponse reads them back. Parameters and fields are each kept as a pair of
 * string lists, where index i of the names matches index i of the values. Positional reads skip
 * the first two fields, so their indexes and counts start at the third entry.
 */
using b;
using System.Collections.Generic;

namespace Network
{
    public abstract class Command
    {
        /// <summary>
        /// Values run upward from 0 (ERROR_OK) without gaps until the explicit jumps to 151, 300
        /// and 1700. RequestBatch treats any value above ERROR_OK as a failed command.
        /// </summary>
        public enum ErrorCodes
        {
            ERROR_OK,
            ERROR_NOTAUTHORIZED,
            ERROR_NEWSESSIONID,
            ERROR_INVALIDVERSION,
            ERROR_AUTHORIZEFAILED,
            ERROR_WRONGPASSWORD,
            ERROR_ILLEGALTIMESTAMP,
            ERROR_WRONGARGUMENTS,
            ERROR_INTERNALERROR,
            ERROR_EXTERNALERROR,
            ERROR_MULTIPLEACCESS,
            ERROR_SEASONOVER,
            ERROR_INVALIDEDITION,
            ERROR_INVALIDCREDIT,
            ERROR_NOTOURNAMEND,
            ERROR_WRONGCOMMAND,
            ERROR_WRONGPACKETHASH,
            ERROR_REG_NICK,
            ERROR_REG_PASSWORD,
            ERROR_REG_EMAIL,
            ERROR_REG_FIRSTNAME,
            ERROR_REG_LASTNAME,
            ERROR_REG_BIRTHDAY,
            ERROR_REG_COUNTRY,
            ERROR_REG_STREET,
            ERROR_REG_STREETNO,
            ERROR_REG_PLACE,
            ERROR_REG_ZIP,
            ERROR_REG_SECQUESTION,
            ERROR_REG_SECANSWER,
            ERROR_REG_PHONE,
            ERROR_TRACKNOTPAID,
            ERROR_TOURNAMENTOVER,
            ERROR_TOURNAMENTNOTSTARTED,
            ERROR_NOTQUALIFIED,
            ERROR_REG_NICKNAMEEXISTS,
            ERROR_REG_EMAILINUSE,
            ERROR_EXTERNALERRORMESSAGE,
            ERROR_INVALIDLANGUAGE,
            ERROR_LANGUAGENOTSUPPORTED,
            ERROR_PATTERN_TOO_SHORT,
            ERROR_CUSTOMTRACK_CHANGED,
            ERROR_INVALID_VALIDATION_CLIENT,
            ERROR_PRIVATETOURNAMENT_NOTSTARTED,
            ERROR_PRIVATETOURNAMENT_OVER,
            ERROR_PRIVATETOURNAMENT_ILLEGAL,
            ERROR_QUALIFIER_NOTFOUND,
            ERROR_NICK_TAKEN,
            ERROR_NICK_SSO,
            ERROR_PRIVATETOURNAMENT_DELETED,
            ERROR_DB,
            ERROR_REQUESTLINEFORMAT,
            ERROR_UNKNOWNCOMMAND,
            ERROR_NOTLOGGEDIN,
            ERROR_PLAYERNOTFOUND,
            ERROR_INVALID_STATE,
            ERROR_LOGIN_DEVELOPERMODE,
            ERROR_M_INVALIDEDITION = 151,
            ERROR_M_INVALIDLANGUAGE,
            ERROR_M_LANGUAGENOTSUPPORTED,
            ERROR_M_NICK_TAKEN,
            ERROR_M_REG_NICKNAMEEXISTS = 300,
            ERROR_M_REG_NICK,
            ERROR_M_REG_PASSWORD,
            ERROR_M_REG_EMAIL,
            ERROR_M_REG_FIRSTNAME,
            ERROR_M_REG_LASTNAME,
            ERROR_M_REG_BIRTHDAY,
            ERROR_M_REG_COUNTRY,
            ERROR_M_REG_FAILED,
            ERROR_M_REG_ZIPCODE,
            ERROR_GET_MULTI_GHOST = 1700
        }

        /// <summary>
        /// The state that is told when the command completes. AuthorizeCommand leaves it null, and
        /// RequestBatch skips such commands when dispatching.
        /// </summary>
        public State Connection;

        private Command.ErrorCodes m_Errorcode;

        private string m_ErrorMessage;

        private string CmdId;

        /// <summary>
        /// Names and values are appended together, so the two lists stay the same length and keep
        /// the order in which the subclass added parameters.
        /// </summary>
        private List<string> parameterNames = new List<string>();

        private List<string> parameterValues = new List<string>();

        /// <summary>
        /// Filled only in pairs by AddField, in arrival order, which is the order positional reads
        /// rely on.
        /// </summary>
        private List<string> fieldNames = new List<string>();

        private List<string> fieldValues = new List<string>();

        protected Command(State state, string commandId)
        {
            this.Connection = state;
            this.CmdId = commandId;
        }

        /// <summary>
        /// A null name is logged and dropped. A null value drops the parameter without a log, so
        /// optional strings can be passed straight in.
        /// </summary>
        public void AddParameter(string name, string value)
        {
            if (name == null)
            {
                AppLog.Error("ClientCommand.AddParameter: name == null");
                return;
            }
            if (value != null)
            {
                this.parameterNames.Add(name);
                this.parameterValues.Add(value);
            }
        }

        public void AddParameter(string name, int value)
        {
            if (name == null)
            {
                AppLog.Error("ClientCommand.AddParameter: name == null");
                return;
            }
            this.parameterNames.Add(name);
            this.parameterValues.Add(value.ToString());
        }

        public void AddParameter(string name, long value)
        {
            if (name == null)
            {
                AppLog.Error("ClientCommand.AddParameter: name == null");
                return;
            }
            parameterNames.Add(name);
            parameterValues.Add(value.ToString());
        }

        /// <summary>
        /// A boolean is sent as "1" or "0".
        /// </summary>
        public void AddParameter(string name, bool value)
        {
            if (name == null)
            {
                AppLog.Error("ClientCommand.AddParameter: name == null");
                return;
            }
            parameterNames.Add(name);
            parameterValues.Add((!value) ? "0" : "1");
        }

        /// <summary>
        /// The nullable overloads add nothing for null. Otherwise they forward to the plain
        /// overload of the same type, which still checks the name.
        /// </summary>
        public void AddParameter(string name, bool? value)
        {
            if (value.HasValue)
            {
                AddParameter(name, value.Value);
            }
        }

        public void AddParameter(string name, long? value)
        {
            if (value.HasValue)
            {
                AddParameter(name, value.Value);
            }
        }

        public void AddParameter(string name, int? value)
        {
            if (value.HasValue)
            {
                AddParameter(name, value.Value);
            }
        }

        public ErrorCodes GetErrorCode()
        {
            return m_Errorcode;
        }

        public string GetErrorText()
        {
            return m_ErrorMessage;
        }

        public string GetCommandName()
        {
            return CmdId;
        }

        /// <summary>
        /// Returns the live list rather than a copy, so the caller sees later additions and can
        /// change what is queued.
        /// </summary>
        public List<string> GetParameterNames()
        {
            return parameterNames;
        }

        public List<string> GetParameterValues()
        {
            return parameterValues;
        }

        /// <summary>
        /// Precondition: argumentIndex must be below GetFieldCount(), because index 0 reads field 2
        /// and the list indexer throws past the end.
        /// </summary>
        public bool GetPositional(int argumentIndex, out string argument)
        {
            argument = fieldValues[argumentIndex + 2];
            return true;
        }

        /// <summary>
        /// Returns false and leaves argument at 0 when the field text is not an integer.
        /// </summary>
        public bool GetPositional(int argumentIndex, out int argument)
        {
            return int.TryParse(fieldValues[argumentIndex + 2], out argument);
        }

        /// <summary>
        /// Counts the fields after the first two; five received fields give 3.
        /// </summary>
        public int GetFieldCount()
        {
            return fieldNames.Count - 2;
        }

        /// <summary>
        /// Finds the first field whose name matches exactly, case-sensitively. A miss gives an
        /// empty string and false.
        /// </summary>
        public bool TryGetField(string argumentName, out string argument)
        {
            int index = fieldNames.IndexOf(argumentName);
            if (index > -1)
            {
                argument = fieldValues[index];
                return true;
            }
            argument = string.Empty;
            return false;
        }

        /// <summary>
        /// Returns false both when the field is missing and when its text does not parse, and
        /// argument is 0 in both cases.
        /// </summary>
        public bool TryGetField(string argumentName, out int argument)
        {
            string text;
            if (TryGetField(argumentName, out text))
            {
                return int.TryParse(text, out argument);
            }
            argument = 0;
            return false;
        }

        public bool TryGetField(string argumentName, out long argument)
        {
            string text;
            if (TryGetField(argumentName, out text))
            {
                return long.TryParse(text, out argument);
            }
            argument = 0L;
            return false;
        }

        public List<string> CreateEmptyList()
        {
            return new List<string>();
        }

        /* 检查当前请求是否有错误 */
        public bool HasError()
        {
            return m_Errorcode != Command.ErrorCodes.ERROR_OK;
        }

        public void SetErrorCode(ErrorCodes errorCode)
        {
            m_Errorcode = errorCode;
        }

        public void SetErrorText(string errorMessage)
        {
            m_ErrorMessage = errorMessage;
        }

        /// <summary>
        /// A null name fails the assert and is then stored as an empty string. A null value is also
        /// stored as empty, so each call adds exactly one entry to both lists.
        /// </summary>
        public void AddField(string name, string argument)
        {
            AppLog.Assert(name != null);
            fieldNames.Add(name ?? string.Empty);
            fieldValues.Add(argument ?? string.Empty);
        }

        /// <summary>
        /// A subclass maps the received fields onto its own members and returns whether the
        /// response held what it needs.
        /// </summary>
        public abstract bool ReadResponse();

    }
}
