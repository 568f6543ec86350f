/*
 * Wraps one color as an int, stored in the ColorInt XML attribute; it defaults to 0.
 */
using System;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
  [Serializable()]
  public class ColorPreferences
  {
    [XmlAttribute]
    public int ColorInt
    {
      get { return _colorInt; }
      set { _colorInt = value; }
    }
    private int _colorInt;
  }
}
