/*
 * Wraps a ColorPreferences created at construction, so Color is set unless a caller assigns
 * another value.
 */
using System;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
  [Serializable()]
  public class FontPreferences
  {
    public ColorPreferences Color
    {
      get { return _color; }
      set { _color = value; }
    }

    private ColorPreferences _color = new ColorPreferences();
  }
}
