/*
 * Two folder paths for the logo library, written as attributes; both stay null unless the XML sets
 * them.
 */
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
  [System.Serializable, XmlType("LogoLibraryPreferences")]
  public class LogoLibraryPreferences
  {
    [XmlAttribute]
    public string ShapeFolderPath { get; set; }

    [XmlAttribute]
    public string ImageFolderPath { get; set; }
  }
}
