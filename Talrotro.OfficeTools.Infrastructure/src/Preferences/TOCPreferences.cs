/*
 * Settings for building a table of contents slide: the source file, slide and body shape, display
 * defaults and paging. The constructor's values hold for any element the XML omits. Every element
 * name is set explicitly, so renaming a property leaves the XML unchanged.
 */
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
  [System.Serializable]
  public class TOCPreferences
  {
    public TOCPreferences()
    {
      this.SourceFilePath = "TocDivider.ppt";
      this.SlideIndex = 2;
      this.ShapeName = "TableOfContents_Body";
      // These flags are the text True or False rather than bools, so the XML carries exactly the
      // stored string.
      this.SectionNumbersInRomanNumerals = "True";
      this.ShowToC_Default = "False";
      this.ShowSectionNumbers_Default = "False";
      this.ShowHyperlinks_Default = "False";
      this.ShowPageNumbers_Default = "False";
      // Held as an int, so the XML must contain a whole number; a non-numeric value makes
      // XmlSerializer fail to read the file.
      this.LinesPerToCPage = 14;
      this.InsertBeforeCurrent = "True";
    }

    [XmlElement("SourceFilePath")]
    public string SourceFilePath { get; set; }

    [XmlElement("SourceSlideIndex")]
    public int SlideIndex { get; set; }

    [XmlElement("ShapeNameToCBody")]
    public string ShapeName { get; set; }

    [XmlElement("SectionNumbersInRomanNumerals")]
    public string SectionNumbersInRomanNumerals { get; set; }

    [XmlElement("ShowToC_Default")]
    public string ShowToC_Default { get; set; }

    [XmlElement("ShowSectionNumbers_Default")]
    public string ShowSectionNumbers_Default { get; set; }

    [XmlElement("ShowHyperlinks_Default")]
    public string ShowHyperlinks_Default { get; set; }

    [XmlElement("ShowPageNumbers_Default")]
    public string ShowPageNumbers_Default { get; set; }

    [XmlElement("LinesPerToCPage")]
    public int LinesPerToCPage { get; set; }

    [XmlElement("InsertBeforeCurrent")]
    public string InsertBeforeCurrent { get; set; }
  }
}
