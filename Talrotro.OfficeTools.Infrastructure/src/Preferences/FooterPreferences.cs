/*
 * Names the file, slide and shape for a slide footer. No defaults are set, so the strings stay
 * null and SlideIndex stays 0 when absent.
 */
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
    [System.Serializable]
    public class FooterPreferences
    {
        [XmlElement("SourceFilePath")]
        public string SourceFilePath { get; set; }

        [XmlElement("SourceSlideIndex")]
        public int SlideIndex { get; set; }

        [XmlElement("ShapeNameFooter")]
        public string ShapeName { get; set; }
    }
}
