/*
 * Holds one shared set of preferences that is read from and written to BBPTConfig.xml in the
 * bootstrapper's configuration directory. The single instance is built when the class is
 * initialized: it starts from default Preferences and then replaces them with whatever the file
 * deserializes to. Saving serializes the current Preferences to XML, then merges in elements and
 * attributes that exist only in the file already on disk, so settings the object does not model
 * survive a save. Load and save failures are logged and swallowed rather than thrown.
 */
namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
    using Talrotro.OfficeTools.Infrastructure.Bootstrapping.Types;
    using Talrotro.OfficeTools.Infrastructure.Common.Extensions;
    using Talrotro.OfficeTools.Infrastructure.Common.Types;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Xml;

    /// <summary>
    /// A class which implements methods for performing operations on preferences.
    /// </summary>
    public class PreferencesManager
    {
        #region Singleton Variables
        /// <summary>
        /// The current instance of PreferencesManager
        /// </summary>
        public static readonly PreferencesManager Instance = new PreferencesManager();
        /// <summary>
        /// An object to lock on
        /// </summary>
        private object _objLock = new object();
        #endregion
        /// <summary>
        /// Stops any external instantiation
        /// </summary>
        private PreferencesManager()
        {
            // Defaults are set first so that a missing or unreadable file still leaves a usable
            // object, since LoadPreferences only logs its exceptions.
            Preferences = new Preferences();
            LoadPreferences();
        }
        /// <summary>
        /// Gets or sets the Preferences.
        /// </summary>
        /// <value>
        /// The Preferences.
        /// </value>
        public Preferences Preferences { get; set; }
        /// <summary>
        /// Loads the preferences.
        /// </summary>
        public void LoadPreferences()
        {
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // FileShare.ReadWrite lets the file be read while another handle has it open for
                // writing. A missing file throws here, so Preferences keeps its previous value.
                using (FileStream fileStream = new FileStream( Bootstrapper.ConfigurationDirectoryPath + "\\BBPTConfig.xml", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    xmlDocument.Load(fileStream);
                }
                // Preferences is replaced only if deserialization succeeds, so a parse or
                // deserialize failure keeps the earlier object.
                Preferences = Serializer.Instance.LoadXMLString<Preferences>(xmlDocument.OuterXml);
            }
            catch (Exception exc)
            {
                exc.Log(MethodInfo.GetCurrentMethod());
            }
        }
        /// <summary>
        /// Saves the preferences.
        /// </summary>
        public void SavePreferences()
        {
            try
            {
                string export_path = Bootstrapper.ConfigurationDirectoryPath + "\\BBPTConfig.xml";
                // OpenOrCreate creates an empty file on first save; the stream is closed before
                // the writer reopens the same path, also when the earlier file cannot be read.
                XmlDocument old_document = new XmlDocument();
                using (FileStream fileStream = new FileStream(export_path , FileMode.OpenOrCreate , FileAccess.ReadWrite , FileShare.None))
                {
                    // A malformed existing file makes Load throw, so the catch logs it and nothing
                    // is written.
                    if (fileStream.Length > 0)
                        old_document.Load( fileStream );
                }

                string temp = Serializer.Instance.GetXMLString(Preferences);
                XmlDocument new_document = new XmlDocument();
                new_document.LoadXml(temp);
                // The new document is both the target and the owner of imported nodes, and the old
                // one is only read from. Values from the current Preferences win, and the old file
                // contributes only nodes and attributes the new XML lacks.
                MergeNodes(new_document , new_document , old_document);

                // Overwrites the whole file with the merged, indented document.
                XmlTextWriter textWriter = new XmlTextWriter( export_path , null) { Formatting = Formatting.Indented };
                new_document.Save(textWriter);
                textWriter.Close();


            }
            catch(Exception exc)
            {
                exc.Log(MethodInfo.GetCurrentMethod());
            }
        }
        public static void MergeNodes(XmlDocument addToDocument, XmlNode addToNode, XmlNode copyFromNode)
        {
            if (addToDocument == null || addToNode == null || copyFromNode == null) return;
            foreach(XmlNode childNode in copyFromNode)
            {

                // ErrorSubstitution elements from the old file are never carried over, so removing
                // them from Preferences also removes them from the file.
                if (childNode.Name.Equals("ErrorSubstitution"))
                {
                    continue;
                }
                
                // Matching is by name only and takes the first child with that name. Example: the
                // old file has two Item children and the new XML has none; the first is imported,
                // then the second matches that import and is merged into it, so only one survives.
                XmlNode myNode = GetNode(addToNode, childNode.Name);
                if (myNode == null)
                {
                    try
                    {
                        // Nodes must be imported into the target document before appending. At
                        // document level, an old root whose name differs from the new root would
                        // become a second document element, so AppendChild throws and the failure
                        // is logged.
                        XmlNode xNode = addToDocument.ImportNode(childNode, true);
                        addToNode.AppendChild(xNode);
                    }
                    catch(Exception ex)
                    {
                        ex.Log(MethodInfo.GetCurrentMethod());
                    }
                }
                else
                {
                    MergeNodes(addToDocument, myNode, childNode);
                }
            }

            // Attributes are merged after children. For the document node Attributes is null, so
            // MergeAttributes returns at once.
            MergeAttributes(addToDocument, addToNode, copyFromNode);
        }
        public static void MergeAttributes( XmlDocument addToDocument, XmlNode addToNode, XmlNode copyFromNode)
        {
            if (addToDocument == null || addToNode == null || copyFromNode == null || copyFromNode.Attributes == null) return;
            foreach(XmlAttribute att in copyFromNode.Attributes)
            {
                // An attribute already on the target keeps its new value, and only missing ones
                // are copied.
                if( GetAttribute(addToNode , att.Name) == null)
                {
                    try
                    {
                        XmlAttribute xAtt = (XmlAttribute)addToDocument.ImportNode(att, true);
                        addToNode.Attributes.Append(xAtt);
                    }
                    catch(Exception ex)
                    {
                        ex.Log(MethodInfo.GetCurrentMethod());
                    }
                }
            }
        }
        public static XmlNode GetNode(XmlNode node, string name)
        {
            if (node == null) return null;
            foreach(XmlNode childNode in node)
            {
                // Qualified names are compared exactly and case-sensitively, so text nodes match
                // each other on "#text".
                if (childNode.Name == name) return childNode;
            }
            return null;
        }
        public static XmlAttribute GetAttribute(XmlNode node, string name)
        {
            if (node == null) return null;
            // Expects node to have a non-null Attributes collection, as element nodes do.
            foreach(XmlAttribute att in node.Attributes)
            {
                if (att.Name == name) return att;
            }
            return null;
        }
    }
}
