/*
 * Stores string pairs and serializes them through IXmlSerializable as one "entries" attribute
 * shaped key:value,key:value, plus an optional OnlineSaved flag. ReadXml splits on both comma and
 * colon and takes items alternately as keys and values, so text containing either character cannot
 * be read back as written; WriteXml logs such pairs but still writes them. ToString serializes the
 * whole dictionary to an XML string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using b;

public class XmlDictionary : Dictionary<string, string>, IXmlSerializable
{
  public XmlSchema GetSchema()
  {
    return null;
  }

  public void ReadXml(XmlReader reader)
  {
    var keys = reader.GetAttribute("entries");

    if (!String.IsNullOrEmpty(keys))
    {
      var split = keys.Split(_Separators);
      var count = split.Length;

      if (count % 2 != 0)
      {
        AppLog.Warning(GetType().Name + ": inconsistent attribute count");
        // An odd count drops the trailing item, so "a:1,b" yields only a = 1.
        --count;
      }

      for (int i = 0; i < count; )
      {
        // The indexer overwrites, so a repeated key keeps its last value.
        this[split[i++]] = split[i++];
      }
    }

    keys = reader.GetAttribute("OnlineSaved");
    // A missing or empty attribute leaves the flag null; any text other than "False" reads as
    // true.
    OnlineSaved = String.IsNullOrEmpty(keys) ? (bool?)null : (keys != false.ToString());

    // Moves the reader past this element so the surrounding serializer can continue.
    reader.Read();
  }

  public void WriteXml(XmlWriter writer)
  {
    foreach (var invalid in Keys.Where(key => CheckStringForDelimiter(key)))
    {
      AppLog.Error(string.Format("{0}: key-value pair isn't allowed to contain delimiter elements ({1}:{2})", GetType().Name, invalid, this[invalid]));
    }

    // Every pair ends with a comma, which the Trim below strips from the end.
    string aggregatedValues = Keys.Aggregate(string.Empty, (seed, value) => { return string.Format("{0}{1}:{2},", seed, value, this[value]); });

    writer.WriteAttributeString("entries", aggregatedValues.Trim(','));

    if (OnlineSaved != null)
      writer.WriteAttributeString("OnlineSaved", OnlineSaved.ToString());
  }

  public override string ToString()
  {
    try
    {
      StringBuilder builder = new StringBuilder();
      using (StringWriter writer = new StringWriter(builder))
      {
        XmlSerializer sr = new XmlSerializer(GetType());
        sr.Serialize(writer, this);
      }
      return builder.ToString();
    }
    catch (Exception ex)
    {
      // Logs the inner exception when there is one, then falls through to return an empty string.
      AppLog.Error("XmlDictionary.ToString() failed", ex.InnerException ?? ex);
    }

    return String.Empty;
  }

  private bool CheckStringForDelimiter(string value)
  {
    return (_Separators.Any(separator => (value + this[value]).Contains(separator)));
  }

  private static char[] _Separators = { ',', ':' };

  public bool? OnlineSaved;
}
