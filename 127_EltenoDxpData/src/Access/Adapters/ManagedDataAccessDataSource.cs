using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// Represents a managed data source that defines the behavior in the library (e.g. shows name when the link is broken).
	/// </summary>
	[NotPersistedAttribute]
	[Serializable]
	internal class ManagedDataAccessDataSource : DocumentNode
	{
		private readonly UndoableProperty<string> description;
		private readonly UndoableProperty<DataAccessDataSourceLink> dataSourceLink;
		private readonly UndoableProperty<DataAccessLibraryItem> libraryItem;

		/// <summary>
		/// Initializes a new instance of the <see cref="ManagedDataAccessDataSource"/> class.
		/// </summary>
		/// <param name="description">The Data Source descriptiion.</param>
		/// <param name="libraryItem">The library item info.</param>
		/// <param name="dataSourceLink">The data source link.</param>
		public ManagedDataAccessDataSource(string description, DataAccessLibraryItem libraryItem, DataAccessDataSourceLink dataSourceLink)
		{
			// These property names must match the ones used by the deserialization constructor and
			// by CreateDataSourceTrigger.
			CreateProperty(PrivatePropertyNames.Description, out this.description, description);
			CreateProperty(PrivatePropertyNames.LibraryItem, out this.libraryItem, libraryItem);
			CreateProperty(PropertyNames.DataSourceLink, out this.dataSourceLink, dataSourceLink);
		}

		/// <summary>
		/// Serialization constructor; each property is looked up by name, so its order need not
		/// match GetObjectData.
		/// </summary>
		private ManagedDataAccessDataSource(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.Description, out description);
			DeserializeProperty(info, context, PropertyNames.DataSourceLink, out dataSourceLink);
			DeserializeProperty(info, context, PrivatePropertyNames.LibraryItem, out libraryItem);
		}

		/// <summary>
		/// Gets the Data Source link.
		/// </summary>
		public DataAccessDataSourceLink DataSourceLink
		{
			get { return dataSourceLink.Value; }
			private set { dataSourceLink.Value = value; }
		}

		/// <summary>
		/// Gets the library item info (if any).
		/// </summary>
		public DataAccessLibraryItem LibraryItem
		{
			get { return libraryItem.Value; }
			private set { libraryItem.Value = value; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has a library item.
		/// </summary>
		public bool IsLinked
		{
			// When false, only the description and link describe the source, so the library cannot
			// resolve it.
			get { return LibraryItem != null; }
		}

		/// <summary>
		/// Gets the Data Source descriptiion.
		/// </summary>
		private string Description
		{
			get { return description.Value; }
			set { description.Value = value; }
		}

		/// <summary>
		/// Creates a trigger that triggers when the Data Source is changed.
		/// </summary>
		/// <returns>The trigger.</returns>
		public Trigger CreateDataSourceTrigger()
		{
			// Lists every property, private ones included; a new property must be added here or
			// its changes will not fire the trigger.
			return Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.Description, PrivatePropertyNames.LibraryItem, PropertyNames.DataSourceLink);
		}

		/// <summary>
		/// Creates the data source this managed data source represents.
		/// </summary>
		/// <returns>The (potentially broken) data source.</returns>
		public DataAccessDataSource CreateDataSource()
		{
			return new DataAccessDataSource(Description, LibraryItem, DataSourceLink);
		}

		/// <summary>
		/// Synchronizes this data source with the library item.
		/// </summary>
		/// <param name="notificationService">
		/// The notification service if there is a need to sent notifications when the synchronization fails or is successful.
		/// This parameter may be <c>null</c>.
		/// </param>
		/// <param name="internalLibraryManager">The library manager to use for library operations.</param>
		/// <param name="globalDataAdapterRegistry">The global data adapter registry.</param>
		/// <param name="dataAccessClient">The data access client method proxyer.</param>
		/// <param name="connectionName">The connection name to use for the machine level connection.</param>
		public void SynchronizeWithLibrary(NotificationService notificationService, InternalLibraryManager internalLibraryManager, GlobalDataAdapterRegistry globalDataAdapterRegistry, DataAccessClient dataAccessClient, string connectionName)
		{
			// The synchronized source is a separate object; this node is updated from it rather
			// than replaced, which keeps its identity in the document.
			var dataSource = CreateDataSource().SynchDataSource(notificationService, internalLibraryManager, globalDataAdapterRegistry, dataAccessClient, connectionName);
			SynchronizeWithDataSource(dataSource);
		}

		/// <summary>
		/// Updated this managed data source with information from the <paramref name="dataSource"/>.
		/// </summary>
		/// <param name="dataSource">The data source to replace this instance with.</param>
		public void SynchronizeWithDataSource(DataAccessDataSource dataSource)
		{
			// Each assignment is a separate undoable property change.
			Description = dataSource.Description;
			LibraryItem = dataSource.LibraryItem;
			DataSourceLink = dataSource.DataSourceLink;
		}

		/// <summary>
		/// Removes embedded credentials from this instance.
		/// </summary>
		public void RemoveEmbeddedCredentials()
		{
			// DataSourceLink must not be null here.
			DataSourceLink = DataSourceLink.CreateWithoutCredentials();
		}

		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Must write every property the deserialization constructor reads, under the same
			// names.
			SerializeProperty(info, context, description);
			SerializeProperty(info, context, dataSourceLink);
			SerializeProperty(info, context, libraryItem);
		}

		/// <summary>
		/// Defines property names for the <see cref="ManagedDataAccessDataSource"/> class.
		/// </summary>
		public abstract new class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Unique identifier for the data source link.
			/// </summary>
			/// <remarks>
			/// The value for this property is of type DataAccessDataSourceLink.
			/// </remarks>
			public static readonly PropertyName DataSourceLink = CreatePropertyName("DataSourceLink");
		}

		/// <summary>
		/// Private names keep these properties out of the public surface but still usable in
		/// triggers.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName Description = CreatePropertyName("Description");
			public static readonly PropertyName LibraryItem = CreatePropertyName("LibraryItem");
		}
	}
}
