/*
 * Describes, in XML-serializable form, how to obtain an object from an IContainer and then
 * configure it. CreateObject chooses resolution by name, resolution by type, or plain instance
 * creation from the string attributes. It then passes the Setters array to ApplySetters, which
 * assigns the property values.
 */
using System;
using System.Xml.Serialization;
using Talrotro.OfficeTools.Infrastructure.Common.Contracts;
using Talrotro.OfficeTools.Infrastructure.Common.Extensions;

namespace Talrotro.OfficeTools.Infrastructure.Common.Configuration
{
    [Serializable]
    public class TypeConfiguration
    {
        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public string ResolveType { get; set; }

        [XmlAttribute]
        public string ResolveName { get; set; }

        [XmlArray("Setters")]
        [XmlArrayItem("Setter", typeof(PropertySetter))]
        public PropertySetter[] Setters { get; set; }

        /// <summary>
        /// Precedence: a non-empty ResolveName wins, and ResolveType is still used to load the
        /// type. Otherwise a non-empty ResolveType is resolved, and otherwise Type is instantiated.
        /// Type names that cannot be loaded throw from Type.GetType, because throwOnError is true.
        /// </summary>
        public virtual T CreateObject<T>(IContainer container)
        {
            T obj;

            if (!string.IsNullOrEmpty(ResolveName))
            {
                obj = container.Resolve<T>(System.Type.GetType(ResolveType, throwOnError: true), ResolveName);
            }
            else if (!string.IsNullOrEmpty(ResolveType))
            {
                obj = container.Resolve<T>(System.Type.GetType(ResolveType, throwOnError: true));
            }
            else
            {
                obj = container.CreateInstance<T>(System.Type.GetType(Type, true));
            }

            //Set any optional properties values using properties defined in Setters element collection
            obj.ApplySetters(Setters);
            
            return obj;
        }
    }

    public class TypeConfigurationException : Exception
    {
        public TypeConfigurationException(string message) : base(message) { }
    }
}
