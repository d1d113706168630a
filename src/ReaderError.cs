using System;

/// <summary>
/// Error of a reader of game data.
/// </summary>
public class ReaderError : Exception
{
  public ReaderError(string message) : base(message)
  {
  }
}
