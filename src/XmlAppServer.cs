/*
 * Maps a Server element, with the type as an attribute and the URL as text.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;


[XmlType("Server")]
public class XmlAppServer
{
    [XmlAttribute]
    public ServerType Type;

    [XmlText]
    public string Url;

}
