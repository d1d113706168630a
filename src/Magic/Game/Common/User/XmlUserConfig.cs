/*
 * Defines the serialized user settings and the signed list of active tracks. XmlUserConfig stores
 * display, language and race choices as XML attributes, and falls back to the edition's track
 * activation container when none was loaded. XmlTrackActivatorContainer keeps the encoded text and
 * turns it into an XmlTrackActivator on demand: GetDecoded caches the first result, while
 * UpdateXml forces a fresh decode after Encoded changes. Decoding splits the text on commas,
 * RSA-decodes each Base64 chunk, strips the leading bytes, joins the UTF-8 pieces and parses the
 * joined string as XML.
 */
using System.Collections.Generic;

using b;
using GameServer;
using System.Xml.Serialization;
using System;

namespace Magic.Game.Common.User
{
  [XmlType("UserConfig")]
  public class XmlUserConfig : XmlSection
  {
    [XmlAttribute]
    public bool Fullscreen;
    [XmlAttribute]
    public string Language;
    [XmlAttribute]
    public int RaceType;
    [XmlAttribute]
    public int ResX;
    [XmlAttribute]
    public int ResY;
    [XmlAttribute]
    public int TournamentId;
    [XmlAttribute]
    public string TrackName;
    [XmlAttribute]
    public int Weather;

    public List<string> ProfileStats = new List<string>();
    public List<SoundGroupPair> SoundVolumes = new List<SoundGroupPair>();

    public XmlTrackActivatorContainer ServerTrackActivation;
    /// <summary>
    /// Returns the loaded container if present; otherwise stores the edition's container reference
    /// in ServerTrackActivation on first read, so later reads return that same object.
    /// </summary>
    public XmlTrackActivatorContainer TrackActivation
    {
      get
      {
        if (ServerTrackActivation == null)
        {
          ServerTrackActivation = State.GetState<EditionSettings>().Edition.TrackActivation;
        }
        return ServerTrackActivation;
      }
    }
  }

  [XmlType("SgPair")]
  public class SoundGroupPair
  {
    [XmlAttribute]
    public string Id;
    [XmlAttribute]
    public float Value;
  }

  public class XmlTrackActivatorContainer
  {
    [XmlAttribute]
    public string Encoded;

    /// <summary>
    /// Only takes effect together with AppLog.UseDev; when both are true Decode loads a local XML
    /// file and ignores Encoded.
    /// </summary>
    [XmlIgnore]
    public static bool UseLocalXml = false;

    private XmlTrackActivator mXml;
    private BigNumber mExp = new BigNumber("65537", 10);
    private BigNumber mMod = new BigNumber("111451145325065176002167808619958113478270398562863291395920450393914062574861989214661207993183798943401465389840296442395537813159957979188572133245650050730762175485197631830982696584111579142997164026637509674865526477750495976447411698423184561415746996458839837414178223829626770687448218290967783866283", 10);

    public bool HasXml { get { return mXml != null; } }

    public XmlTrackActivator GetDecoded()
    {
      return (mXml != null ? mXml : (mXml = Decode()));
    }

    public void UpdateXml()
    {
      // Unlike GetDecoded this always decodes again, so it must be called after Encoded is
      // replaced for the new list to be seen.
      mXml = Decode();
    }

    private XmlTrackActivator Decode()
    {
      if (AppLog.UseDev && UseLocalXml)
      {
        return XmlTools.This.LoadXml<XmlTrackActivator>("Assets/Resources/activetracks.xml", true);
      }
      if (Encoded == null)
      {
        // no signed list yet: no track is active
        return new XmlTrackActivator { Tracks = new XmlTrackActivatorEntry[0] };
      }

      RsaCipher public_key = new RsaCipher(mExp, mMod, false);

      string total = String.Empty;
      // Encoded holds comma-separated Base64 chunks; each is decoded on its own and the resulting
      // texts are appended in order.
      var chunks = Encoded.Split(',');

      foreach (var chunk in chunks)
      {
        byte[] testBlock = Convert.FromBase64String(chunk);

        // Each chunk must be exactly one cipher block long after Base64 decoding.
        AppLog.Assert(testBlock.Length == public_key.BLOCK_SIZE, "wrong size, rsa length = " + testBlock.Length + " public key block size: " + public_key.BLOCK_SIZE);

        // One byte longer than the decode buffer; the loop below stops before that final slot, so
        // it is never copied.
        byte[] RSAbytes = new byte[public_key.CRYPTO_BUFFER_LENGTH + 1];

        public_key.Decode(testBlock, 0, RSAbytes, 0);

        byte[] bytes = null;
        int bytesPointer = 0;
        // Copies the bytes that follow a zero byte, up to the second-to-last slot: with a 5-byte
        // buffer whose index 1 is zero, at i = 2 a 2-byte array is made and indices 2 and 3 are
        // copied.
        for (int i = 0; i < (RSAbytes).Length - 1; i++)
        {
          // skip the "00" which is added for encoding midlength bytes
          if (i > 0 && RSAbytes[i - 1] == 0)
          {
            // number of following bytes
            bytes = new byte[RSAbytes.Length - 1 - i];
          }

          if (bytes != null)
            bytes[bytesPointer++] = RSAbytes[i];
        }

        string msg = System.Text.Encoding.UTF8.GetString(bytes);

        total += msg;
      }

      // The joined text is parsed as one XML document and cast to XmlTrackActivator.
      return (XmlTrackActivator)XmlTools.LoadXmlFromString(total, null, true);
    }
  }
}
