/*
 * Holds two header bookmark names as attributes: HeaderBookmark maps to TextBookmarkName and
 * defaults to bkmHeaderTitleText, while HeaderFormatBookmark maps to BookmarkName and defaults to
 * bkmHeader.
 */
using System;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
  [Serializable()]
  public class SectionHeader
  {
    public SectionHeader()
    {
      this.HeaderBookmark = "bkmHeaderTitleText";
      this.HeaderFormatBookmark = "bkmHeader";
    }


    [XmlAttribute("TextBookmarkName")]
    public string HeaderBookmark
    {
      get;
      set;
    }

    [XmlAttribute("BookmarkName")]
    public string HeaderFormatBookmark
    {
      get;
      set;
    }
  }
}
