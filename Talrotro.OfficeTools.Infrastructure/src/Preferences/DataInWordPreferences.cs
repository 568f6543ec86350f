/*
 * Date and number format strings stored as child elements; both stay null unless the XML supplies
 * them.
 */
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
  [System.Serializable]
  public class DataInWordPreferences
  {
    [XmlElement()]
    public string DateFormat { get; set; }

    [XmlElement()]
    public string NumberFormat { get; set; }
  }
}
