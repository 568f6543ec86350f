using System;
using System.Configuration;
using System.IO;

namespace Talrotro.OfficeTools.Infrastructure.Common.Contracts
{
    /// <summary>
    /// Class for object instance serialization and deserialization
    /// </summary>
    public interface ISerializer : IConfigurationSectionHandler
    {
        /// <summary>
        /// Returns the Object deserialized from the XML stream.
        /// </summary>
        T LoadXMLStream<T>(Stream stream) where T : new();

        /// <summary>
        /// Returns the Object deserialized from the XML stream.
        /// </summary>
        T LoadXMLStream<T>(Stream stream, System.Type[] types) where T : new();

        /// <summary>
        /// Returns the Object deserialized from the XML string.
        /// </summary>
        T LoadXMLString<T>(string str) where T : new();

        /// <summary>
        /// Returns the Object deserialized from the XML string.
        /// </summary>
        T LoadXMLString<T>(string str, System.Type[] types) where T : new();

        /// <summary>
        /// Returns the Object deserialized from the XML string bytes.
        /// </summary>
        T LoadXMLBytes<T>(Byte[] strBytes) where T : new();

        /// <summary>
        /// Returns the Object deserialized from the Binary stream.
        /// </summary>
        T LoadBinaryStream<T>(Stream stream) where T : new();

        /// <summary>
        /// Returns the Object deserialized from the Bytes.
        /// </summary>
        string LoadString(Byte[] strBytes);

        /// <summary>
        /// Returns an XML String of the serialized object
        /// </summary>
        MemoryStream GetXMLStream(object obj);

        /// <summary>
        /// Returns an XML String of the serialized object
        /// </summary>
        MemoryStream GetXMLStream(object obj, System.Type[] types);

        /// <summary>
        /// Returns an XML String of the serialized object
        /// </summary>
        string GetXMLString(object obj);

        /// <summary>
        /// Returns an XML String of the serialized object
        /// </summary>
        string GetXMLString(object obj, System.Type[] types);

        /// <summary>
        /// Returns an XML Bytes of the serialized object
        /// </summary>
        Byte[] GetXMLBytes(Object obj);

        /// <summary>
        /// Returns an Binary MemoryStream of the serialized object
        /// </summary>
        MemoryStream GetBinaryStream(Object obj);
    }
}
