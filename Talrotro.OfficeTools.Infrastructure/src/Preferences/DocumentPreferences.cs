/*
 * A single document path, stored as a DocumentPath element and null by default.
 */
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
	[System.Serializable]
	public class DocumentPreferences
	{
    [XmlElement()]
    public string DocumentPath
    {
      get;
      set;
    }
	}
}
