using System.Security.Cryptography;

namespace b
{
  /// <summary>
  /// Triple-DES block cipher with a 24 byte key.
  /// </summary>
  public class TripleDesCipher
  {
    readonly byte[] key;
    static readonly byte[] iv = new byte[8];

    public TripleDesCipher(byte[] key)
    {
      this.key = key;
    }

    /// <summary>Encodes the bytes from the offset on.</summary>
    public byte[] Encode(byte[] data, int offset)
    {
      // The default mode is CBC with PKCS7 padding, so output rounds up to whole 8-byte blocks.
      // Ten bytes give 16, and eight give 16.
      using (var des = TripleDES.Create())
        return des.CreateEncryptor(key, iv).TransformFinalBlock(data, offset, data.Length - offset);
    }

    /// <summary>Decodes the bytes from the offset on.</summary>
    public byte[] Decode(byte[] data, int offset)
    {
      // The bytes from the offset on must be whole 8-byte blocks with valid padding, or
      // CryptographicException is thrown.
      using (var des = TripleDES.Create())
        return des.CreateDecryptor(key, iv).TransformFinalBlock(data, offset, data.Length - offset);
    }
  }
}
