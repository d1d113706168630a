/*
 * Holds the editions read from XML and looks one up by its Id.
 */
using System.Xml.Serialization;
using System;
using System.Linq;


[XmlType("AppSectionEditions")]
public class XmlAppSectionEditions : XmlSection
{
  [XmlArray]
  public XmlAppEdition[] Editions;

  //------------//
  //--[public]--//
  //------------//

  public XmlAppEdition GetEdition(string editionId)
  {
    // Matching is exact and case-sensitive; yields null when no edition has that Id and the first
    // one when several do.
    return Editions.Where(f => f.Id.Equals(editionId)).FirstOrDefault();
  }
}
