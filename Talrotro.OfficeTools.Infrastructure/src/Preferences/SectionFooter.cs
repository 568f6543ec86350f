/*
 * Holds the bookmark name for a section footer, written as the BookmarkName attribute and
 * defaulting to bkmFooter.
 */
using System;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
  [Serializable()]
  public class SectionFooter
  {
    public SectionFooter()
    {
      this.FooterBookmark = "bkmFooter";
    }

    [XmlAttribute("BookmarkName")]
    public string FooterBookmark
    {
      get;
      set;
    }
  }
}
