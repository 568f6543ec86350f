namespace Talrotro.OfficeTools.Infrastructure.Common.Types
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Configuration;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Serialization;
    using Talrotro.OfficeTools.Infrastructure.Common.Contracts;

    /// <summary>
    /// Utility class for serializing objects and config sections
    /// </summary>
    public class Serializer : ISerializer, IConfigurationSectionHandler
    {
        /// <summary>
        /// The singleton instance
        /// </summary>
        public static Serializer Instance { get; private set; }

        /// <summary>
        /// Cosntructor
        /// </summary>
        static Serializer()
        {
            Instance = new Serializer();
        }

        /// <summary>
        /// The serializers made with extra types, one for a type and its extra types. The framework
        /// caches only those made from a type alone, and each new one loads an assembly of its own
        /// that is never unloaded.
        /// </summary>
        private static readonly Dictionary<string, XmlSerializer> SerializersWithTypes = new Dictionary<string, XmlSerializer>();

        private static XmlSerializer GetSerializer(Type type, Type[] types)
        {
            var key = string.Join(";", new[] { type }.Concat(types).Select(t => t.AssemblyQualifiedName));
            lock (SerializersWithTypes)
            {
                XmlSerializer serializer;
                if (!SerializersWithTypes.TryGetValue(key, out serializer))
                {
                    SerializersWithTypes[key] = serializer = new XmlSerializer(type, types);
                }
                return serializer;
            }
        }
 
        /// <summary>
        /// Loads an instance of  T in a stream
        /// </summary>
        /// <typeparam name="T">T, must be a subclass in the path of the assembly</typeparam>
        /// <param name="stream">Stream to load</param>
        /// <returns>A deserialized instance of T</returns>
        public T LoadXMLStream<T>(Stream stream) where T : new()
        {
            return LoadXMLStream<T>(stream, null);
        }

        /// <summary>
        /// Loads an instance of  T in a stream
        /// </summary>
        /// <typeparam name="T">T, must be a subclass in the path of the assembly</typeparam>
        /// <param name="stream">Stream to load</param>
        /// <param name="types">Extra derived explicit types</param>
        /// <returns>A deserialized instance of T</returns>
        public T LoadXMLStream<T>(Stream stream, Type[] types) where T : new()
        {
            return (T)LoadXMLStream(stream, typeof(T), types);
        }

        /// <summary>
        /// Loads an instance of type in a stream
        /// </summary>
        /// <param name="stream">Stream to load</param>
        /// <param name="type">Target type</param>
        /// <param name="types">Optional derived types</param>
        /// <returns></returns>
        public object LoadXMLStream(Stream stream, Type type, Type[] types)
        {
            if (stream == null)
            {
                throw new ArgumentNullException();
            }
            stream.Seek(0, SeekOrigin.Begin);
            stream.Flush();
            stream.Position = 0;
            return (types == null || types.Length == 0
                ? new System.Xml.Serialization.XmlSerializer(type)
                : GetSerializer(type, types)
            )
            .Deserialize(stream);
        }


        /// <summary>
        /// Load an instance of T from a string, without catching exceptions
        /// </summary>
        /// <typeparam name="T">T, must be a subclass in the path of the assembly</typeparam>
        /// <param name="str">XML string</param>
        /// <returns>a loaded T</returns>
        public T LoadXMLString<T>(string str) where T : new()
        {
            return LoadXMLString<T>(str, null);
        }

        /// <summary>
        /// Loads an instance of the type parameter class in a string
        /// </summary>
        /// <param name="str">XML</param>
        /// <param name="type">Destination type</param>
        /// <returns>Instance of Destination type</returns>
        public object LoadXMLString(string str, Type type)
        {
            return LoadXMLString(str, type, null);
        }

        /// <summary>
        /// Load an instance of T from a string, without catching exceptions
        /// </summary>
        /// <typeparam name="T">T, must be a subclass in the path of the assembly</typeparam>
        /// <param name="str">XML string</param>
        /// <param name="types">Extra derived explicit types</param>
        /// <returns>A deserialized instance of T</returns>
        public T LoadXMLString<T>(string str, Type[] types) where T : new()
        {
           return (T)LoadXMLString(str, typeof(T), types);
        }

        /// <summary>
        /// Loads an instance of the type parameter class in a string
        /// </summary>
        /// <param name="str">XML</param>
        /// <param name="type">Destination type</param>
        /// <param name="types">Optional derived types</param>
        /// <returns>Instance of Destination type</returns>
        public object LoadXMLString(string str, Type type, Type[] types)
        {
            if (str == null)
            {
                throw new ArgumentNullException();
            }

            var stream = new System.IO.MemoryStream();
            var writer = new System.IO.StreamWriter(stream);
            writer.Write(str);
            writer.Flush();
            stream.Seek(0, SeekOrigin.Begin);
            stream.Flush();
            stream.Position = 0;
            return LoadXMLStream(stream, type, types);
        } 

        /// <summary>
        /// Loads a byte XML string of type T
        /// </summary>
        /// <typeparam name="T">T, must be a subclass in the path of the assembly</typeparam>
        /// <param name="strBytes">Byte array string</param>
        /// <returns>a loaded T</returns>
        public T LoadXMLBytes<T>(byte[] strBytes) where T : new()
        {
            return LoadXMLString<T>(LoadString(strBytes));
        }

        /// <summary>
        /// load a stream from a byte array
        /// </summary>
        /// <param name="strBytes"></param>
        /// <returns></returns>
        public string LoadString(byte[] strBytes)
        {
            if (strBytes == null)
            {
                throw new ArgumentNullException();
            }
            return new System.Text.UTF8Encoding().GetString(strBytes);
        }

        /// <summary>
        /// Gets an XML memory stream from a serializable object
        /// </summary>
        /// <param name="obj">Serializable object instance</param>
        /// <returns>The XML Stream</returns>
        public System.IO.MemoryStream GetXMLStream(Object obj)
        {
            return GetXMLStream(obj, null);
        }

        /// <summary>
        /// Gets an XML memory stream from a serializable object
        /// </summary>
        /// <param name="obj">Serializable object instance</param>
        /// <param name="types">Optional derived types</param>
        /// <returns>The XML Stream</returns>
        public System.IO.MemoryStream GetXMLStream(Object obj, Type[] types)
        {
            if (obj == null)
            {
                throw new ArgumentNullException();
            }
            var serializer = types == null || types.Length == 0
                ? new System.Xml.Serialization.XmlSerializer(obj.GetType())
                : GetSerializer(obj.GetType(), types);
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            serializer.Serialize(stream, obj);
            return stream;
        }

        /// <summary>
        /// Get an XML string from an serializable object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string GetXMLString(object obj)
        {
            return GetXMLString(obj, null);
        }

        /// <summary>
        /// Get an XML string from an serializable object
        /// </summary>
        /// <param name="obj">The serializable object</param>
        /// <param name="types">Optional derived types</param>
        /// <returns></returns>
        public string GetXMLString(object obj, Type[] types)
        {
            if (obj == null)
            {
                throw new ArgumentNullException();
            }
            MemoryStream stream = GetXMLStream(obj, types);
            stream.Flush();
            stream.Position = 0;
            StreamReader reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Gets an XML byte array from a serializable object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public byte[] GetXMLBytes(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException();
            }
            string str = GetXMLString(obj);
            System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
            return enc.GetBytes(str);
        }

        /// <summary>
        /// Loads a Serializable binary object from a Stream object using the BinaryFormatter object.
        /// Only the types that T's data may hold are made (see TypesOfBinder).
        /// </summary>
        /// <typeparam name="T">The datatype to load.</typeparam>
        /// <param name="stream">The stream to load the object from.</param>
        /// <returns>The loaded object.</returns>
        public T LoadBinaryStream<T>(Stream stream) where T : new()
        {
            if (stream == null)
            {
                throw new ArgumentNullException();
            }
            stream.Seek(0, SeekOrigin.Begin);
            stream.Flush();
            stream.Position = 0;
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new TypesOfBinder(typeof(T)) };
            return (T) formatter.Deserialize(stream);
        }

        /// <summary>
        /// Binds the types of T's own assembly, and the framework's plain values (primitives, strings,
        /// decimals, dates, enums), their arrays, nullables and generic collections. Any other type in
        /// the stream is refused before an object of it is made.
        /// </summary>
        private sealed class TypesOfBinder : SerializationBinder
        {
            private readonly System.Reflection.Assembly _assembly;

            public TypesOfBinder(Type type)
            {
                // The framework's own assembly is not taken whole, only its plain values below.
                _assembly = type.Assembly == typeof(object).Assembly ? null : type.Assembly;
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("The stream holds a type that the data asked for may not hold: " + typeName);
                }
                return type;
            }

            private bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType)
                {
                    var definition = type.GetGenericTypeDefinition();
                    return (definition.Assembly == _assembly || definition.Namespace == "System.Collections.Generic" || definition == typeof(Nullable<>))
                        && type.GetGenericArguments().All(IsAllowed);
                }
                return type.Assembly == _assembly || type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid);
            }
        }

        /// <summary>
        /// Returns a serializable object as a binary stream, using the BinaryFormatter object.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <returns>The binary stream.</returns>
        public MemoryStream GetBinaryStream(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException();
            }
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, obj);
            return stream;
        }

        /// <summary>
        /// Creates an serializable object from a configuration section
        /// </summary>
        /// <param name="parent">The configuration parent</param>
        /// <param name="configContext">The config context</param>
        /// <param name="section">The configuration section node</param>
        /// <returns></returns>
        public object Create(object parent, object configContext, XmlNode section)
        {
            Type type = Type.GetType(section.Attributes["type"].Value, true);
            return this.LoadXMLString(section.InnerXml, type);
        }
    }
}
