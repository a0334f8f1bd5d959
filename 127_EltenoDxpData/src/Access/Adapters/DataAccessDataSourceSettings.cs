/*
 * Two types live here. The first is a mutable holder that pairs a description with a
 * DataAccessDataSourceLink. The second is a read-only record of a library entry, holding its id,
 * title, parent path and synchronization status. The record round-trips through XML, and through
 * .NET serialization by wrapping that XML in one string value. On deserialization, the private
 * constructor parses the string and hands the element to the XML constructor, together with a
 * LibraryEntryRedirector taken from the streaming context, which may replace the stored id.
 */
using System;
using Elteno.Dxp.Framework.ApplicationModel;
using System.IO;
using Elteno.Dxp.Framework.Library;
using System.Xml;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using System.Runtime.Serialization;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Holds the description and the data source link to use for data source settings.
    /// </summary>
    internal class DataAccessDataSourceSettingsBuilder
    {
        /// <summary>
        /// Both fields are set by the constructor and can be replaced through the properties, and
        /// nothing validates them, so either may be null.
        /// </summary>
        private string description;
        private DataAccessDataSourceLink dataSourceLink;

        /// <summary>
        /// Creates a new instance of the <see cref="DataAccessDataSourceSettingsBuilder"/> class.
        /// </summary>
        /// <param name="description">The description for the settings.</param>
        /// <param name="dataSourceLink">The data source link for the settings.</param>
        public DataAccessDataSourceSettingsBuilder(string description, DataAccessDataSourceLink dataSourceLink)
        {
            this.description = description;
            this.dataSourceLink = dataSourceLink;
        }

        /// <summary>
        /// Gets and sets the description for the data source settings.
        /// </summary>
        public string Description
        {
            get
            {
                return description;
            }

            set
            {
                description = value;
            }
        }

        /// <summary>
        /// Gets and sets the data source link for the data source settings.
        /// </summary>
        public DataAccessDataSourceLink DataSourceLink
        {
            get
            {
                return dataSourceLink;
            }

            set
            {
                dataSourceLink = value;
            }
        }
    }

    /// <summary>
    /// GetObjectData stores only an XML string, and the private constructor rebuilds the object
    /// from it, so the readonly fields are never serialized one by one.
    /// </summary>
    [Serializable]
    internal class DataAccessLibraryItem : XmlSerializableObject, ISerializable
    {
        #region Constants

        /// <summary>
        /// Names the wrapping element that WriteToXmlCore writes and that the deserialization
        /// constructor requires through SelectRequiredElement.
        /// </summary>
        public const string XmlLocalName = "LibraryItem";

        #endregion

        private readonly Guid id;
        private readonly string title;
        private readonly string parentPath;
        /// <summary>
        /// All four fields are readonly, so a different status means a new instance made by the
        /// copy constructor.
        /// </summary>
        private readonly SynchronizationStatus synchronizationStatus;

        #region Constructors

        /// <summary>
        /// Creates a <see cref="DataAccessLibraryItem"/> instance based on another library item with a new status.
        /// </summary>
        /// <param name="libraryItem">The library item to base the instance on.</param>
        /// <param name="synchronizationStatus">The new synchronization status.</param>
        public DataAccessLibraryItem(DataAccessLibraryItem libraryItem, SynchronizationStatus synchronizationStatus)
        {
            // Copies identity, title and parent path from the source item through its properties,
            // and replaces only the status.
            this.id = libraryItem.Id;
            this.title = libraryItem.Title;
            this.parentPath = libraryItem.ParentPath;
            this.synchronizationStatus = synchronizationStatus;
        }

        /// <summary>
        /// Creates a <see cref="DataAccessLibraryItem"/> instance based on a <see cref="LibraryEntry"/> instance.
        /// </summary>
        /// <param name="libraryEntry">The library entry to base the instance on.</param>
        public DataAccessLibraryItem(LibraryEntry libraryEntry)
        {
            this.id = libraryEntry.Id;
            this.title = libraryEntry.Title;
            this.parentPath = libraryEntry.ParentPath;
            // An item built from a library entry always starts with status Ok.
            this.synchronizationStatus = SynchronizationStatus.Ok;
        }

        /// <summary>
        /// Creates a <see cref="DataAccessLibraryItem"/> instance based on xml.
        /// </summary>
        /// <param name="element">The xml element to base the instance on.</param>
        /// <param name="libraryEntryRedirector">The entry redirector to use to redirect guids.</param>
        public DataAccessLibraryItem(XmlElement element, LibraryEntryRedirector libraryEntryRedirector)
        {
            // The id read from XML is passed through the redirector, so the stored id can differ
            // from the one in the document.
            this.id = libraryEntryRedirector.Redirect(element.ReadElementGuid("Id"));
            // A missing Title or ParentPath becomes an empty string, and a missing
            // SynchronizationStatus becomes Ok.
            this.title = element.ReadElementString("Title", string.Empty);
            this.parentPath = element.ReadElementString("ParentPath", string.Empty);
            this.synchronizationStatus = element.ReadElementEnum("SynchronizationStatus", SynchronizationStatus.Ok);
        }

        /// <summary>
        /// Called by the serialization runtime. It parses the "Xml" value written by GetObjectData,
        /// selects the LibraryItem element, and delegates to the XML constructor with the
        /// redirector for this context.
        /// </summary>
        private DataAccessLibraryItem(SerializationInfo info, StreamingContext context)
            : this(ReadXmlFromString(info.GetString("Xml")).SelectRequiredElement(XmlLocalName), LibraryEntryRedirector.GetRedirector(context))
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The guid of the library entry.
        /// </summary>
        public Guid Id
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// The title of the library entry.
        /// </summary>
        public string Title
        {
            get
            {
                return this.title;
            }
        }

        /// <summary>
        /// The parent path of the library entry.
        /// </summary>
        public string ParentPath
        {
            get
            {
                return this.parentPath;
            }
        }

        /// <summary>
        /// The path of the library entry.
        /// </summary>
        public string Path
        {
            get
            {
                // A root parent adds no doubled slash: parentPath "/" with title "Sales" gives
                // "/Sales", while parentPath "/Reports" gives "/Reports/Sales". An empty
                // parentPath also gives "/Sales".
                return (this.parentPath == "/" ? string.Empty : this.parentPath) + "/" + this.Title;
            }
        }

        /// <summary>
        /// The synchronization status of the library entry.
        /// </summary>
        public SynchronizationStatus SynchronizationStatus
        {
            get
            {
                return this.synchronizationStatus;
            }
        }
        #endregion

        #region Public methods

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The key "Xml" must match the one read by the private deserialization constructor.
            info.AddValue("Xml", this.WriteToXmlString());
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Writes the library item to xml.
        /// </summary>
        /// <param name="writer">The xml writer to use.</param>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            // The element names here must match those read by the XML constructor. The status is
            // written as its enum name, which ReadElementEnum parses back.
            writer.WriteStartElement(DataAccessLibraryItem.XmlLocalName);
            writer.WriteElementGuid("Id", this.id);
            writer.WriteElementStringEncoded("Title", this.title);
            writer.WriteElementStringEncoded("ParentPath", this.parentPath);
            writer.WriteElementString("SynchronizationStatus", this.synchronizationStatus.ToString());
            writer.WriteEndElement();
        }

        #endregion
    }
}
