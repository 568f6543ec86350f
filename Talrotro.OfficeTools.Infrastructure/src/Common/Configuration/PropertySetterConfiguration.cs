/*
 * Same property-name and string-value pair as PropertySetter, but serialized under the XML type
 * name Setter.
 */
using System;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Common.Configuration
{
    [Serializable]
    [XmlType("Setter")]
    public class PropertySetterConfiguration
    {
        [XmlAttribute]
        public string Property { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }
}
