/// <summary>
/// Holds the Android keystore and keystore alias strings read from XML config.
/// </summary>
[System.Xml.Serialization.XmlType("AndroidSettings")]
public class XmlAppAndroidSettings
{
    public string Keystore;
    public string KeystoreAlias;
}
