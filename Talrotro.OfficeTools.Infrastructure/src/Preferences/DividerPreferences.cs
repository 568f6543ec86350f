/*
 * Settings for a section divider slide: which file and slide to copy, and which named shapes take
 * the title and subtitle. The constructor's defaults remain for any element the XML omits.
 */
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
  [System.Serializable]
  public class DividerPreferences
  {
    public DividerPreferences()
    {
      this.SourceFilePath = "TocDivider.ppt";
      this.SlideIndex = 2;
      this.Title = "SectionTitle";
      this.SubTitle = "SectionSubtitle";
      this.BlankDividerTitle = "unnamed section";
      this.InsertBeforeCurrent = "True";
    }

    [XmlElement("SourceFilePath")]
    public string SourceFilePath { get; set; }

    /// <summary>
    /// Written as SourceSlideIndex; it defaults to 2, the same slide and default file that
    /// TOCPreferences uses.
    /// </summary>
    [XmlElement("SourceSlideIndex")]
    public int SlideIndex { get; set; }

    [XmlElement("ShapeNameTitle")]
    public string Title { get; set; }

    [XmlElement("ShapeNameSubTitle")]
    public string SubTitle { get; set; }

    [XmlElement("BlankDividerTitle")]
    public string BlankDividerTitle { get; set; }

    [XmlElement("InsertBeforeCurrent")]
    public string InsertBeforeCurrent { get; set; }
  }
}
