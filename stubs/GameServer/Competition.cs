// Stands in for the game server: the answers about competitions.
using System.Collections.Generic;
using Code = Network.Command.ErrorCodes;

public partial class Server
{
  Reply Answer2(string command, Dictionary<string, string> p, Account player)
  {
    switch (command)
    {
      case "getrankinfo":
        return new Reply().Add(string.Empty);
      default:
        return Reply.Error(Code.ERROR_UNKNOWNCOMMAND, "Unknown command " + command);
    }
  }
}
