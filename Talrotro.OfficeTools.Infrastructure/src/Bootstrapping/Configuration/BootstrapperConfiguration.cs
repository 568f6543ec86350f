/*
 * XML shape of bootstrapper.config. The Container attribute names the container type to create,
 * and Bootstrapper applies the Registrations array and then the Initializers array, skipping
 * either one when it is null.
 */
using Talrotro.OfficeTools.Infrastructure.Common.Configuration;
using System;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Bootstrapping.Configuration
{
   [XmlType("Bootstrapper")]
    [Serializable]
    public class BootstrapperConfiguration
    {
        [XmlAttribute("Container")]
        public string ContainerType { get; set; }

        [XmlArray("Registrations")]
        [XmlArrayItem("Registration", typeof(RegistrationConfiguration))]
        public RegistrationConfiguration[] Registrations { get; set; }

        [XmlArray("Initializers")]
        [XmlArrayItem("Initializer", typeof(InitializerConfiguration))]
        public InitializerConfiguration[] Initializers { get; set; }
    }
}
