/*
 * A single file name for new presentations, stored as an element and null by default.
 */
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
	[System.Serializable]
	public class NewPresentationPreferences
	{
		[XmlElement()]
		public string NewPresentationFilename
		{
			get;
			set;
		}
	}
}
