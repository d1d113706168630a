using System.Globalization;
using System.Numerics;

namespace b
{
  /// <summary>
  /// A non-negative integer read from its digits in a radix.
  /// </summary>
  public class BigNumber
  {
    public readonly BigInteger Value;

    public BigNumber(string digits, int radix)
    {
      foreach (char digit in digits)
        Value = Value * radix + int.Parse(digit.ToString(), NumberStyles.HexNumber);
    }
  }

  /// <summary>
  /// RSA with a key (exponent, modulus): decodes blocks of the modulus' size.
  /// </summary>
  public class RsaCipher
  {
    private readonly BigInteger mExponent, mModulus;

    public readonly int BLOCK_SIZE;
    public readonly int CRYPTO_BUFFER_LENGTH;

    public RsaCipher(BigNumber exponent, BigNumber modulus, bool isPrivate)
    {
      mExponent = exponent.Value;
      mModulus = modulus.Value;
      BLOCK_SIZE = CRYPTO_BUFFER_LENGTH = mModulus.GetByteCount(true);
    }

    /// <summary>Writes block^exponent mod modulus, big-endian and BLOCK_SIZE bytes long, into dst.</summary>
    public void Decode(byte[] src, int srcOffset, byte[] dst, int dstOffset)
    {
      var block = new BigInteger(new System.ReadOnlySpan<byte>(src, srcOffset, BLOCK_SIZE), true, true);
      byte[] result = BigInteger.ModPow(block, mExponent, mModulus).ToByteArray(true, true);
      result.CopyTo(dst, dstOffset + BLOCK_SIZE - result.Length);
    }
  }
}
