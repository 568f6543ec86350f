/*
 * One XML-serialized property assignment: a property name and the string value later converted and
 * assigned to it.
 */
using System;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Common.Configuration
{
    [Serializable]
    public class PropertySetter
    {
        [XmlAttribute]
        public string Property { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }
}
