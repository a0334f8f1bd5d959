/*
 * Holds a data source as a description, a data source link and an optional library item. It reads
 * from XML in either a versioned format or an older unversioned one, and always writes back in the
 * versioned format. SynchDataSource reconciles a library-linked source with the current library
 * entry. It returns this instance, a warned copy marked NoAccess or ConnectorTypeMismatch, or a
 * new source built from the entry. GetDisplayInfo and the XML writers report whether the source is
 * embedded or shared, and the XML leaves out credentials whenever a library item exists.
 */
namespace Elteno.Dxp.Data.Access.Adapters
{
	#region Namespaces.

	using System.Text;
	using System.Xml;

	using Elteno.Dxp.Data.Properties;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.Library;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Xml;

	#endregion

	internal class DataAccessDataSource : XmlSerializableObject
	{
		#region Constants.

		public const string XmlLocalName = "DataSource";
		public const string XmlLocalNamePre55 = "DataAdapterSettings";

		#endregion

		//
		// Initialize members.
		//

		private readonly string description;
		private readonly DataAccessDataSourceLink dataSourceLink;
		private readonly DataAccessLibraryItem libraryItem;

		//
		// Construction.
		//

		public DataAccessDataSource(
			XmlElement element,
			GlobalDataAdapterRegistry globalDataAdapterRegistry,
			LibraryEntryRedirector libraryEntryRedirector,
			Data.Access.DataAccessClient dataAccessClient)
		{
			// A version below 1 means the element itself holds the link, with no description or
			// library item.
			if (ReadVersionNumber(element) < 1)
			{
				// -- Pre 5.5 format not containing description.
				this.description = string.Empty;
				this.libraryItem = null;
				this.dataSourceLink = DataAccessDataSourceLink.Load(element, globalDataAdapterRegistry, dataAccessClient);
			}
			else
			{
				// -- Description.
				this.description = element.ReadElementString("Description", null);

				// -- Library item.
				XmlElement libItemElement = element.SelectSingleNode("LibraryItem") as XmlElement;
				// In the versioned format the library item is optional, but a DataSourceLink
				// element is required.
				if (libItemElement != null)
				{
					this.libraryItem = new DataAccessLibraryItem(libItemElement, libraryEntryRedirector);
				}
				else
				{
					this.libraryItem = null;
				}

				// -- DataSourceLink.
				XmlElement dsLinkElement = element.SelectRequiredElement("DataSourceLink");
				this.dataSourceLink = DataAccessDataSourceLink.Load(dsLinkElement, globalDataAdapterRegistry, dataAccessClient);
			}
		}

		public DataAccessDataSource(
			string description,
			DataAccessLibraryItem libraryItem,
			DataAccessDataSourceLink dataSourceLink)
		{
			this.description = description;
			this.libraryItem = libraryItem;
			this.dataSourceLink = dataSourceLink;
		}

		//
		// Public properties.
		//

		public string Description { get { return this.description; } }

		public DataAccessDataSourceLink DataSourceLink { get { return this.dataSourceLink; } }

		public DataAccessLibraryItem LibraryItem { get { return this.libraryItem; } }

		//
		// Public methods.
		//

		public DataAccessDataSource SynchDataSource(
			NotificationService notificationService,
			Framework.Library.InternalLibraryManager internalLibraryManager,
			GlobalDataAdapterRegistry globalDataAdapterRegistry,
			Data.Access.DataAccessClient dataAccessClient,
			string connectionName)
		{
			DataAccessLibraryItem lib = this.LibraryItem;
			// Without a library item there is nothing to synchronize, so the same instance is
			// returned.
			if (lib == null)
			{
				// Not a library entry, return this DSType
				return this;
			}

			//
			// The library entry has a connection but no settings, calculate new DSType. If null or mismatching child settings return other DSType.
			//

			// Try getting library entry.
			LibraryEntry entry = internalLibraryManager.TryGetEntry(lib.Id, LibraryEntry.Fields.DomainParts);
			// When the entry cannot be read, a warning naming the library path and connection is
			// shown. The local link is kept without its credentials, and the library item is
			// marked NoAccess.
			if (entry == null)
			{
				// No access: basically same as no library connection but decorated with unavailable tag.

				string summary =
					Localization.Format(Resources.DataSourceLibraryAccessSummary, lib.Path, connectionName);

				notificationService.AddWarningNotification(
					Resources.DataSourceLibraryAccessTitle,
					summary,
					Resources.DataSourceLibraryAccessDetails);

				DataAccessLibraryItem newLibraryItem = new DataAccessLibraryItem(lib, SynchronizationStatus.NoAccess);

				return new DataAccessDataSource(
					this.Description,
					newLibraryItem,
					this.DataSourceLink.CreateWithoutCredentials());
			}

			// We succeeded with the library lookup.
			// Open the read-only data connection from library.
			DataAccessDataSourceLink newDataSourceLink =
				DataAccessDataSourceLink.OpenFromLibrary(
					internalLibraryManager,
					entry,
					globalDataAdapterRegistry,
					dataAccessClient);

			// Type id must match existing implementation, otherwise this DSType is returned.
			if (!this.DataSourceLink.TypeId.Equals(newDataSourceLink.TypeId))
			{
				// On a type id mismatch the existing link is kept unchanged, credentials included,
				// and only the library item's status becomes ConnectorTypeMismatch.
				string summary =
					Localization.Format(Resources.DataSourceMismatchSummary, lib.Path, connectionName);

				string format = this.DataSourceLink.GetDisplayName(globalDataAdapterRegistry);
				string loaded = newDataSourceLink.GetDisplayName(globalDataAdapterRegistry);
				// The details name the loaded connector type first and the existing one second, in
				// the resource format's argument order.
				string details = Localization.Format(Resources.DataSourceMismatchDetails, loaded, format);

				notificationService.AddWarningNotification(
					Resources.DataSourceMismatchTitle,
					summary,
					details);

				DataAccessLibraryItem newLibraryItem = new DataAccessLibraryItem(lib, SynchronizationStatus.ConnectorTypeMismatch);

				return new DataAccessDataSource(this.Description, newLibraryItem, this.DataSourceLink);
			}

			// Settings are fine. :D Return the new DSType with the settings.
			// Credentials taken from preferences.
			DataAccessLibraryItem newLibItem = new DataAccessLibraryItem(entry);
			// On success the description comes from the library entry rather than from this
			// source, and the link is the one opened from the library.
			return new DataAccessDataSource(entry.Description, newLibItem, newDataSourceLink);
		}

		public string GetDisplayInfo(GlobalDataAdapterRegistry adapterregistry)
		{
			// Starts with the link's own display info, then adds a state line: embedded, or shared
			// followed by the library path on the next line.
			StringBuilder sb = new StringBuilder(this.DataSourceLink.GetFormattedDisplayInfo(adapterregistry));
			sb.AppendLine();
			sb.Append(Resources.DataSourceStateLabel);
			sb.Append(Resources.ColonWithSpaceStringForDisplay);

			if (this.LibraryItem == null)
			{
				sb.Append(Resources.DataSourceStateEmbedded);
			}
			else
			{
				sb.AppendLine(Resources.DataSourceStateShared);
				sb.Append(Resources.LibraryPath);
				sb.Append(Resources.ColonWithSpaceStringForDisplay);
				sb.Append(this.LibraryItem.Path);
			}

			return sb.ToString();
		}
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			this.WriteToXmlImpl(writer, false);
		}

		public void WriteToXmlWithoutCredentials(XmlWriter writer)
		{
			this.WriteToXmlImpl(writer, true);
		}

		private void WriteToXmlImpl(XmlWriter writer, bool removeCredentials)
		{
			writer.WriteStartElement(XmlLocalName);
			// Always writes version 1, so a source read in the older format is upgraded when
			// saved.
			WriteVersionNumber(writer, 1);

			writer.WriteElementStringEncoded("Description", this.description);

			// A library item takes precedence over removeCredentials: a library-backed source
			// never writes credentials, whichever writer is called.
			if (this.libraryItem != null)
			{
				// Settings saved as library item.
				this.libraryItem.WriteToXml(writer);

				// We do not save credentials when saved as a lib item.
				this.dataSourceLink.WriteToXmlWithoutCredentials(writer);
			}
			else
			{
				if (removeCredentials)
				{
					// For example: incomplete job description document.
					this.dataSourceLink.WriteToXmlWithoutCredentials(writer);
				}
				else
				{
					// Original format.
					this.dataSourceLink.WriteToXml(writer);
				}
			}

			writer.WriteEndElement();
		}
	}
}
