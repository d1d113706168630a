/*
 * Maps a Device element, with Model as an attribute and the quality level as element text.
 */
using UnityEngine;
using System.Xml.Serialization;


[XmlType("Device")]
public class XmlAppQualityByDevice
{
    [XmlAttribute]
    public string Model;

    [XmlText]
    public int Quality;

}
