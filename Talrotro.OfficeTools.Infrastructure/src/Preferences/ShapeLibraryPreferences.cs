/*
 * Two folder paths for the shape library, written as attributes; both stay null unless the XML
 * sets them.
 */
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
    [System.Serializable, XmlType("ShapeLibraryPreferences")]
  public class ShapeLibraryPreferences
  {
    [XmlAttribute]
    public string ShapeFolderPath { get; set; }

    [XmlAttribute]
    public string ImageFolderPath { get; set; }
  }
}
