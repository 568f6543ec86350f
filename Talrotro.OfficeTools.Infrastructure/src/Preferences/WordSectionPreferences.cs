/*
 * Holds the Word section templates as a TemplateDocuments list of TemplateDocument elements. The
 * constructor starts it empty, so it is non-null when the XML has no list.
 */
using System;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
  [Serializable()]
  public class WordSectionPreferences
  {
    public WordSectionPreferences()
    {
      this.TemplateDocuments = new SectionTemplateDocument[0];
    }

    [XmlArray("TemplateDocuments")]
    [XmlArrayItem("TemplateDocument", typeof(SectionTemplateDocument))]
    public SectionTemplateDocument[] TemplateDocuments { get; set; }
  }
}
