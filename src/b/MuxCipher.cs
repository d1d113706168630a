using System;
using System.Security.Cryptography;
using System.Text;

namespace b
{
  /// <summary>
  /// The packet cipher of a mux connection (Network.ScriptConnectionWww): a key the server holds under
  /// its name. A packet is XORed with a key stream made from the key and the packet's sequence number,
  /// so decoding is the same step as encoding.
  /// </summary>
  public class MuxCipher
  {
    private readonly string keyName;
    private readonly byte[] key;

    public MuxCipher(string keyName, byte[] key)
    {
      this.keyName = keyName;
      this.key = key;
    }

    /// <summary>Encodes the packet sent as number sequence.</summary>
    public byte[] Encode(byte[] packet, int sequence)
    {
      byte[] result = new byte[packet.Length];
      using (var hmac = new HMACSHA256(key))
        for (int offset = 0; offset < packet.Length; offset += 32)
        {
          // Each 32-byte block XORs with HMAC-SHA256 of a 64-bit counter: sequence in the high
          // half, block index in the low half, in BitConverter's machine byte order. Sequence 2 at
          // offset 64 hashes 0x0000000200000002.
          byte[] stream = hmac.ComputeHash(BitConverter.GetBytes((long)sequence << 32 | (uint)(offset / 32)));
          for (int i = offset; i < packet.Length && i < offset + 32; i++)
            result[i] = (byte)(packet[i] ^ stream[i - offset]);
        }
      return result;
    }

    /// <summary>Decodes the packet received as number sequence.</summary>
    public byte[] Decode(byte[] packet, int sequence)
    {
      return Encode(packet, sequence);
    }

    /// <summary>The open request's argument: the key's name.</summary>
    public string GetKeyName()
    {
      return keyName;
    }

    /// <summary>Appends the handshake: the connection's parameter encoded with the key (as sequence -1), in hex.</summary>
    public void AppendHandshake(StringBuilder builder, object parameter)
    {
      // A null parameter gives an empty handshake. Sequence -1 sets the high half to all ones, so
      // its key stream never matches a non-negative sequence.
      builder.Append(Convert.ToHexString(Encode(Encoding.UTF8.GetBytes(parameter == null ? string.Empty : parameter.ToString()), -1)));
    }
  }
}
