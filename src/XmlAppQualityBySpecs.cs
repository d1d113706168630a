/*
 * Maps a Spec element whose attributes describe CPU, graphics and screen size, and whose text
 * gives a quality level.
 */
using System.Xml.Serialization;


[XmlType("Spec")]
public class XmlAppQualityBySpecs
{
    [XmlAttribute]
    public string Cpu;

    [XmlAttribute]
    public int CpuFreq;

    [XmlAttribute]
    public string Gfx;

    [XmlAttribute]
    public int Height;

    [XmlText]
    public int Quality;

    [XmlAttribute]
    public int Width;

}
