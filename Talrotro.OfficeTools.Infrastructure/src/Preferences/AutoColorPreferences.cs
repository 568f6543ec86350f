/*
 * Holds auto-color settings: an array of AutoColorType entries, a cell-count limit and two text
 * options, all read and written by XmlSerializer.
 */
using System;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
  [Serializable()]
  public class AutoColorPreferences
  {
    public AutoColorPreferences()
    {
      // Starts empty rather than null, so an instance read from XML with no AutoColorTypes element
      // still has a zero-length array.
      this.AutoColorTypes = new AutoColorType[0];
    }

    [XmlArray("AutoColorTypes")]
    [XmlArrayItem("AutoColorType", typeof(AutoColorType))]
    public AutoColorType[] AutoColorTypes
    {
      get;
      set;
    }

    public int MaxFastCellCount { get; set; }

    public string PromptOnSlowCellCount { get; set; }

    public string DefaultApplyType { get; set; }
  }
}
