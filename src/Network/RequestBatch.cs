/*
 * Groups commands sent together and answers questions about their combined result. Commands stay
 * in insertion order. The error lookups scan that order and report the first command whose error
 * code is above ERROR_OK. A batch-level error set through SetError or SetFallbackError is reported
 * by GetError only while no command has failed.
 */
using b;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Network
{
    public class RequestBatch
    {
        public enum Error
        {
            ERROR_NONE,
            ERROR_CONNECTION,
            ERROR_COMMAND,
            ERROR_PROTOCOL,
            ERROR_STOPPED
        }

        private List<Command> commands;

        /// <summary>
        /// Stored as an int so SetFallbackError can take raw values, and cast back to Error by
        /// GetError.
        /// </summary>
        private int error;

        public RequestBatch()
        {
            this.commands = new List<Command>();
        }

        public void Add(Command command)
        {
            this.commands.Add(command);
        }

        /// <summary>
        /// Commands without a Connection are skipped. Those whose state is not open are logged and
        /// skipped, and the rest get OnCommandCompleted in batch order.
        /// </summary>
        public void DispatchEvents()
        {
            foreach (Command command in this.commands)
            {
                if (!(command.Connection != null))
                {
                    continue;
                }
                if (command.Connection.IsOpen())
                {
                    command.Connection.OnCommandCompleted(command);
                }
                else
                {
                    AppLog.Log(LogCat.NETWORK, "BatchRequest.DispatchEventsAndCallbacks: skipping " + command.Connection + ".OnMessage, state is not active", null);
                }
            }
        }

        public Command FindByName(string commandId)
        {
            return Enumerable.FirstOrDefault<Command>(this.commands, (Command command) => command.GetCommandName() == commandId);
        }

        public Command GetAt(int index)
        {
            return this.commands[index];
        }

        public int CountCommands()
        {
            return this.commands.Count;
        }

        public Error GetError()
        {
            // A connection error set with SetError while command 2 has failed still yields
            // ERROR_COMMAND.
            return (this.FirstErrorIndex() > -1) ? Error.ERROR_COMMAND : ((Error)error);
        }

        public Command FirstWithResult()
        {
            return Enumerable.FirstOrDefault<Command>(this.commands, (Command command) => command.GetErrorCode() > Command.ErrorCodes.ERROR_OK);
        }

        /// <summary>
        /// Precondition: some command has failed. Otherwise FirstWithResult gives null, and the
        /// same holds for GetErrorMessage.
        /// </summary>
        public Command.ErrorCodes GetErrorCode()
        {
            return this.FirstWithResult().GetErrorCode();
        }

        public int FirstErrorIndex()
        {
            for (int i = 0; i < this.commands.Count; i++)
            {
                if (this.commands[i].GetErrorCode() > Command.ErrorCodes.ERROR_OK)
                {
                    return i;
                }
            }
            return -1;
        }

        public string GetErrorMessage()
        {
            return this.FirstWithResult().GetErrorText();
        }

        /// <summary>
        /// Matches by reference, not by command name.
        /// </summary>
        public int IndexOf(Command command)
        {
            for (int i = 0; i < this.CountCommands(); i++)
            {
                if (this.GetAt(i) == command)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Precondition: some command has failed. The result is true when the first failure is an
        /// AuthorizeCommand, including any subclass of it.
        /// </summary>
        public bool FailedAtAuthorize()
        {
            int failedCommandIndex = this.FirstErrorIndex();

            if (!(this.commands[failedCommandIndex] is AuthorizeCommand))
            {
                return false;
            }
            return true;
        }

        public void RemoveAuthorizeCommands()
        {
            // Walks backward so RemoveAt does not shift the indexes still to be visited.
            for (int i = this.commands.Count - 1; i >= 0; i--)
            {
                if (this.commands[i] is AuthorizeCommand)
                {
                    this.commands.RemoveAt(i);
                }
            }
        }

        public void SetFallbackError(int error)
        {
            this.error = error;
        }

        public void SetError(RequestBatch.Error error)
        {
            this.error = (int)error;
        }

        public bool ProcessBinary(byte[] response)
        {
            return false;
        }
    }
}
