/*
 * Tests two parsing rules behind the competition commands. The first is how a ghost request turns
 * a typed lap time into the millisecond value it sends. The second is how an activation list,
 * signed block by block with an RSA private exponent, is decoded back into track entries. The
 * second test makes its own key pair and encoded text, so it does not depend on any stored key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using b;
using GameServer;
using Magic.Game.Common.User;
using Xunit;
using Modes = GameServer.GetGhostCommand.GhostModes;

/// <summary>The parsing rules that the competition commands of the game rest on.</summary>
public class CompetitionTests
{
  const int Track = 1, Weather = 2;

  [Fact]
  public void AGhostTimeIsSentInMillisecondsFromMinutesSecondsAndTenths()
  {
    // Parameter index 1 holds the converted time. For example, "1:02.5" is 60 s + 2.5 s = 62500
    // ms, and "1:02.05" gives 62050, so the digits after the point are read as decimal seconds.
    Func<string, string> sent = text => new GetGhostCommand(null, Modes.TIME, text, Track, Weather).GetParameterValues()[1];
    Assert.Equal("62500", sent("1:02.5"));
    Assert.Equal("60000", sent("01:00.0"));
    Assert.Equal("62050", sent("1:02.05"));
  }

  [Fact]
  public void AnActivationListIsDecodedWithThePublicKeyOfTheKeyPairThatSignedIt()
  {
    RSAParameters key = RSA.Create(1024).ExportParameters(true);
    BigInteger modulus = new BigInteger(key.Modulus, true, true), secret = new BigInteger(key.D, true, true);
    string xml = "<XmlTrackActivator><Tracks>"
      + "<XmlTrackActivatorEntry><Enabled>true</Enabled><Id>7</Id><IsQualifier>true</IsQualifier><StartTime>86400000</StartTime><TrackId>1</TrackId></XmlTrackActivatorEntry>"
      + "<XmlTrackActivatorEntry><Enabled>false</Enabled><Id>8</Id><TrackId>1</TrackId><WeatherId>2</WeatherId></XmlTrackActivatorEntry></Tracks></XmlTrackActivator>";
    // each block of the key's 128 bytes: non-zero padding, a zero, then a piece of the text, signed with the secret exponent
    IEnumerable<string> blocks = Encoding.UTF8.GetBytes(xml).Chunk(100).Select(piece =>
    {
      // Each block is (127 - n) one-bytes, a zero, then the n text bytes, which is always 128
      // bytes. A piece is at most 100 bytes, so at least 27 padding bytes lead the block, and the
      // leading byte 1 keeps its value below the 1024-bit modulus.
      byte[] block = Enumerable.Repeat((byte)1, 127 - piece.Length).Append((byte)0).Concat(piece).ToArray();
      // ToByteArray(true, true) drops leading zero bytes, so the next line pads the result back to
      // 128 bytes. This keeps every Base64 block the same width.
      byte[] signed = BigInteger.ModPow(new BigInteger(block, true, true), secret, modulus).ToByteArray(true, true);
      return Convert.ToBase64String(new byte[128 - signed.Length].Concat(signed).ToArray());
    });
    var container = new XmlTrackActivatorContainer { Encoded = string.Join(",", blocks) };
    // The container's private modulus is replaced by the test key's modulus, written as a decimal
    // BigNumber, so decoding matches the key that signed the blocks.
    typeof(XmlTrackActivatorContainer).GetField("mMod", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(container, new BigNumber(modulus.ToString(), 10));

    XmlTrackActivatorEntry[] tracks = container.GetDecoded().Tracks;
    Assert.Equal(new[] { 7, 8 }, tracks.Select(t => t.Id));
    Assert.Equal((true, true, 1), (tracks[0].IsEnabled, tracks[0].IsQualifier, tracks[0].TrackId));
    // StartTime 86400000 ms is one day after the epoch, so the expected date is 2 January 1970
    // converted to local time.
    Assert.Equal(new DateTime(1970, 1, 2).ToLocalTime(), tracks[0].LocalStartDate);
    Assert.Equal((false, 2), (tracks[1].IsEnabled, tracks[1].WeatherId));
  }
}
