/*
 * Wraps a FontPreferences created at construction, linking AutoColorType's Style to its font
 * color.
 */
using System;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
  [Serializable()]
  public class StylePreferences
  {
      
    public FontPreferences Font
    { 
      get { return _font; }
      set { _font = value; }
    }

    private FontPreferences _font = new FontPreferences();
  }
}
