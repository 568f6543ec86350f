/*
 * Two folder paths for the slide library, one for templates and one for presentations. They are
 * written as attributes and stay null unless the XML sets them.
 */
using System.Xml.Serialization;



namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
    [System.Serializable, XmlType("SlideLibraryPreferences")]
    public class SlideLibraryPreferences
    {
        [XmlAttribute]
        public string TemplateFolderPath
        {
            get;
            set;
        }

        [XmlAttribute]
        public string PresentationFolderPath
        {
            get;
            set;
        }
    }
}
