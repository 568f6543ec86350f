/*
 * One auto-color rule, stored as XML attributes on its element, with a nested Style element that
 * carries the font color.
 */
using System;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{

  [Serializable()]
  public class AutoColorType
  {
    public AutoColorType() 
    { }

    public StylePreferences Style
    {
      get { return _style; }
      set { _style = value; }
    }

    [XmlAttribute]
    public string Type { get; set; }

    [XmlAttribute]
    public string Description { get; set; }

    [XmlAttribute]
    public string Priority { get; set; }

    [XmlAttribute]
    public string Include { get; set; }

    /// <summary>
    /// Created with the object, so Style is set even when the XML has no Style element.
    /// </summary>
    private StylePreferences _style = new StylePreferences();

  }
}
