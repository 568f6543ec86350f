/*
 * One section template: a source file plus header, footer and content bookmark settings. Each of
 * the three settings objects is created at construction, so none is null by default.
 */
using System;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
  [Serializable()]
  public class SectionTemplateDocument
  {
    private SectionHeader _sectionHeader = new SectionHeader();
    private SectionFooter _sectionFooter = new SectionFooter();
    private SectionContent _sectionContent = new SectionContent();

    [XmlAttribute("Name")]
    public string Name
    {
      // Always returns BBSection1, and the setter discards its input. XmlSerializer still writes
      // the attribute, but any Name read from XML is ignored.
      get { return "BBSection1"; }
      set { }
    }

    [XmlAttribute("SourceFilePath")]
    public string SourceFilePath
    {
      get;
      set;
    }

    [XmlElement("Header")]
    public SectionHeader SectionHeader
    {
      get { return _sectionHeader; }
      set { _sectionHeader = value; }
    }

    [XmlElement("Footer")]
    public SectionFooter SectionFooter
    {
      get { return _sectionFooter; }
      set { _sectionFooter = value; }
    }

    [XmlElement("Content")]
    public SectionContent SectionContent
    {
      get { return _sectionContent; }
      set { _sectionContent = value; }
    }
  }
}
