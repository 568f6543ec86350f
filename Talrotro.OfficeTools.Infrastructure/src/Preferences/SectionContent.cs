/*
 * Holds the bookmark name for section content, written as the BookmarkName attribute and
 * defaulting to bkmContent.
 */
using System;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
  [Serializable()]
  public class SectionContent
  {
    public SectionContent()
    {
      this.ContentBookmark = "bkmContent";
    }

    [XmlAttribute("BookmarkName")]
    public string ContentBookmark
    {
      get;
      set;
    }
  }
}
