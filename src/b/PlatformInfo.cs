using System;
using System.Runtime.InteropServices;

namespace b
{
  /// <summary>
  /// Facts about the device the game runs on.
  /// </summary>
  public static class PlatformInfo
  {
    public static string GetDeviceIdentifier()
    {
      return Environment.MachineName;
    }

    /// <summary>Hardware and system description.</summary>
    public static string GetHardwareInfo()
    {
      // Gives, for example, the OS description followed by "; 8 cores" on an eight-core machine.
      return RuntimeInformation.OSDescription + "; " + Environment.ProcessorCount + " cores";
    }
  }
}
