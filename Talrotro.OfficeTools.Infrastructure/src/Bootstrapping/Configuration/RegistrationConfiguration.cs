/*
 * One registration entry: the inherited type, the registered type name, a name, and IsInstance,
 * which Bootstrapper uses to choose RegisterInstanceType over Register.
 */
using Talrotro.OfficeTools.Infrastructure.Common.Configuration;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Bootstrapping.Configuration
{
    [XmlType("Registration")]
    public class RegistrationConfiguration : TypeConfiguration
    {
        [XmlAttribute]
        public string RegisterType { get; set; }

        [XmlAttribute]
        public string RegisterName { get; set; }

        [XmlAttribute]
        public bool IsInstance { get; set; }
    }
}
