/*
 * Describes one connection of a data access plan: a Guid id, name, description, optional library
 * item and a DataConnectionLink. The XML constructor reads two layouts chosen by version number.
 * Version 0 keeps the link data on the element itself and has no description or library item.
 * Later versions use a Description element, an optional LibraryItem child and a DataConnectionLink
 * child. WriteToXmlCore always writes the later layout.
 */
using System;
using System.ComponentModel;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Modeling
{
    /// <summary>
    /// Represents a possible combination of a database adapter and correct <see cref="AdapterConfigUI"/> that forms a well defined connection to a database.
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class DataConnection : XmlSerializableObject
    {
        #region Constructors

        /// <summary>
        /// Stores the arguments as given; libraryItem may be null, which selects the
        /// credential-bearing write path in WriteToXmlCore.
        /// </summary>
        public DataConnection(Guid id, string name, string description, DataAccessLibraryItem libraryItem, DataConnectionLink dataConnectionLink)
        {
            this.id = id;
            this.name = name;
            this.description = description;
            this.libraryItem = libraryItem;
            this.dataConnectionLink = dataConnectionLink;
        }

		public DataConnection(XmlElement element, GlobalDataAdapterRegistry globalDataAdapterRegistry, LibraryEntryRedirector libraryEntryRedirector, DataAccessClient dataAccessClient)
		{
			// In a version 0 element, id and name are attributes and the link is parsed from the
			// same element. Description becomes empty and there is no library item.
			if (ReadVersionNumber(element) < 1)
			{
				this.id = element.ReadAttributeGuid("Id");
				this.name = element.ReadAttribute("Name", string.Empty);
				this.description = string.Empty;
				this.libraryItem = null;

				this.dataConnectionLink = new DataConnectionLink(element, globalDataAdapterRegistry, libraryEntryRedirector, dataAccessClient);
			}
			else
			{
				this.id = element.ReadAttributeGuid("Id");
				this.name = element.ReadAttribute("Name", string.Empty);
				this.description = element.ReadElementString("Description", string.Empty);

				// LibraryItem is optional; without it, libraryItem stays null.
				XmlElement libraryItemElement = element.SelectSingleNode("LibraryItem") as XmlElement;
				if (libraryItemElement != null)
				{
					this.libraryItem = new DataAccessLibraryItem(libraryItemElement, libraryEntryRedirector);
				}
				else
				{
					this.libraryItem = null;
				}

				// The link is read from the DataConnectionLink child element.
				XmlElement dataConnectionLinkElement = element.SelectSingleNode("DataConnectionLink") as XmlElement;
				this.dataConnectionLink = new DataConnectionLink(dataConnectionLinkElement, globalDataAdapterRegistry, libraryEntryRedirector, dataAccessClient);
			}
		}

        #endregion

        #region XML

        /// <summary>
        /// The element name for this XML element.
        /// </summary>
        public const string XmlLocalName = "DataConnection";

        /// <summary>
        /// The element name for this xml element in pre 5.5 data files.
        /// </summary>
        public const string XmlLocalNamePre55 = "Source";

        #endregion

        #region Public properties

        public Guid Id
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
        }

        public DataConnectionLink DataConnectionLink
        {
            get { return dataConnectionLink; }
        }

        public string Description
        {
            get { return description; }
        }

        public DataAccessLibraryItem LibraryItem
        {
            get { return libraryItem; }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Writes version 1 with Id, and with Name when non-empty, followed by a Description
        /// element.
        /// </summary>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement(XmlLocalName);
            WriteVersionNumber(writer, 1);

            writer.WriteAttributeGuid("Id", id);
            writer.WriteAttributeIfNotNullOrEmpty("Name", name);
            writer.WriteElementStringEncoded("Description", description);

            // With a library item, the item is written and the link is written without
            // credentials. Without one, the full link is written.
            if (libraryItem != null)
            {
                libraryItem.WriteToXml(writer);
                dataConnectionLink.WriteToXmlWithoutCredentials(writer);
            }
            else
            {
                dataConnectionLink.WriteToXml(writer);
            }

            writer.WriteEndElement();
        }

        #endregion

        #region Private fields

        /// <summary>
        /// All fields are readonly and set only in the constructors, which is what makes the object
        /// immutable.
        /// </summary>
        private readonly Guid id;
        private readonly string name;
        private readonly string description;
        private readonly DataAccessLibraryItem libraryItem;
        private readonly DataConnectionLink dataConnectionLink;

        #endregion
    }
}
