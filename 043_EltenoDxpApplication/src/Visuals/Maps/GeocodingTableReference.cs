/*
 * Keeps a map's reference to a geocoding table as a document node: a data table in the analysis, a
 * library SBDF entry recorded by id and title, or both, with a check that the table's "ExternalId"
 * property matches the library id. The static Create overloads validate their arguments and call
 * the private constructor. The deserialization constructor reads the library reference first, then
 * reads the table reference in the old or the current stored form depending on the persisted
 * version. Both constructors end with InitEventRelays, which turns changes on the referenced table
 * into events on this node through four static triggers.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	//
	// Summary:
	//     Defines geocoding reference for maps.
	[Serializable]
	[PersistenceVersion(14, 0)]
	[ApiVersion("6.5.0")]
	public sealed class GeocodingTableReference : DocumentNode
	{
		//
		// Summary:
		//     Provides names for all properties of the Elteno.Dxp.Application.Visuals.Maps.GeocodingTableReference
		//     class.
		[ApiVersion("6.5.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			//
			// Summary:
			//     Name of DataTableReference property
			[ApiVersion("6.5.0")]
			public static readonly PropertyName DataTableReference;

			/// <summary>
			/// These internal names hold no stored values; InitEventRelays pairs each one with a
			/// trigger so that changes on the referenced table are raised under that name.
			/// </summary>
			internal static readonly PropertyName Name;

			internal static readonly PropertyName Columns;

			internal static readonly PropertyName Properties;

			internal static readonly PropertyName ColumnProperties;

			static PropertyNames()
			{
				DataTableReference = DocumentNode.PropertyNames.CreatePropertyName("DataTableReference");
				Name = DocumentNode.PropertyNames.CreatePropertyName("Name");
				Columns = DocumentNode.PropertyNames.CreatePropertyName("Columns");
				Properties = DocumentNode.PropertyNames.CreatePropertyName("Properties");
				ColumnProperties = DocumentNode.PropertyNames.CreatePropertyName("ColumnProperties");
			}

			protected PropertyNames()
			{
			}
		}

		/// <summary>
		/// The library reference is stored and serialized under this name, but the name is kept
		/// private so it stays out of the public PropertyNames.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName LibraryReference;

			static PrivatePropertyNames()
			{
				LibraryReference = DocumentNode.PropertyNames.CreatePropertyName("LibraryReference");
			}

			protected PrivatePropertyNames()
			{
			}
		}

		//
		// Summary:
		//     Represents a library reference.
		[Serializable]
		[PersistenceVersion(14, 0)]
		[Immutable]
		[DoNotUseOutsideAssembly]
		internal class LibraryEntryReference : ISerializable
		{
			/// <summary>
			/// Immutable pair of id and title, written and read under the keys "Id" and "Title";
			/// both serialization members must keep those keys in step.
			/// </summary>
			private readonly Guid id;

			private readonly string title;

			public Guid Id
			{
				get
				{
					return id;
				}
			}

			public string Title
			{
				get
				{
					return title;
				}
			}

			public LibraryEntryReference(Guid id, string title)
			{
				this.title = title;
				this.id = id;
			}

			private LibraryEntryReference(SerializationInfo info, StreamingContext context)
			{
				id = (Guid)info.GetValue("Id", typeof(Guid));
				title = info.GetString("Title");
			}

			public void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.AddValue("Id", Id, typeof(Guid));
				info.AddValue("Title", Title);
			}
		}

		private static readonly StatelessDependencyDeclarer NameTrigger;

		private readonly UndoableCrossReferenceProperty<DataTable> dataTable;

		/// <summary>
		/// Set once as a read-only property in a constructor; null when the reference points only
		/// at a data table.
		/// </summary>
		private readonly LibraryEntryReference libraryReference;

		private static readonly StatelessDependencyDeclarer PropertiesTrigger;

		private static readonly StatelessDependencyDeclarer ColumnsTrigger;

		private static readonly StatelessDependencyDeclarer ColumnPropertiesTrigger;

		//
		// Summary:
		//     Gets a reference to the data table. This may be null if no table is referenced.
		public DataTable DataTableReference
		{
			[ApiVersion("6.5.0")]
			get
			{
				return dataTable.Value;
			}
			internal set
			{
				// Checks run in order: non-null value, then an existing library reference, then a
				// matching ExternalId, so a table-only reference always throws here and the value
				// is only stored after all checks pass.
				Robustness.ValidateArgumentNotNull("value", value);
				Robustness.Validate(HasLibraryReference, "A library reference must exist to set a table reference");
				ValidateReferences(value, LibraryId);
				dataTable.Value = value;
			}
		}

		//
		// Summary:
		//     Gets the title. This can be for both analysis tables and library tables.
		public string Title
		{
			[ApiVersion("6.5.0")]
			get
			{
				// The table name takes precedence, so with both references set the library title
				// is ignored; with neither set the result is an empty string.
				if (HasTableReference)
				{
					return Name;
				}
				if (HasLibraryReference)
				{
					return LibraryTitle;
				}
				return string.Empty;
			}
		}

		//
		// Summary:
		//     Gets the library item. May be null if no library item is set for this table.
		public LibraryItem LibraryItem
		{
			[ApiVersion("6.5.0")]
			get
			{
				if (HasLibraryReference)
				{
					// A false result from TryGetItem and a LibraryException both end in null, so
					// callers see a missing library item rather than an error.
					LibraryManager service = base.Context.GetService<LibraryManager>();
					try
					{
						if (service.TryGetItem(libraryReference.Id, out var item))
						{
							return item;
						}
						return null;
					}
					catch (LibraryException)
					{
						return null;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Reads the undoable property value, so the result follows undo and redo of
		/// DataTableReference.
		/// </summary>
		internal bool HasTableReference => DataTableReference != null;

		internal bool HasLibraryReference => libraryReference != null;

		/// <summary>
		/// Throws when there is no library reference; callers such as the collection's Contains and
		/// IndexOf test HasLibraryReference first.
		/// </summary>
		internal Guid LibraryId
		{
			get
			{
				if (!HasLibraryReference)
				{
					throw ExceptionHelper.InvalidOperation("No valid library reference set.");
				}
				return libraryReference.Id;
			}
		}

		/// <summary>
		/// Dereferences the table without a check; Title only reaches it after HasTableReference is
		/// true.
		/// </summary>
		private string Name => DataTableReference.Name;

		private string LibraryTitle
		{
			get
			{
				if (!HasLibraryReference)
				{
					throw ExceptionHelper.InvalidOperation("No valid library reference set.");
				}
				return libraryReference.Title;
			}
		}

		/// <summary>
		/// Either argument may be null here; the Create overloads decide which combinations are
		/// allowed.
		/// </summary>
		private GeocodingTableReference(DataTable table, LibraryEntry entry)
		{
			CreateProperty(Elteno.Dxp.Application.Visuals.Maps.GeocodingTableReference.PropertyNames.DataTableReference, out dataTable, table);
			// Only the entry's id and title are kept, not the LibraryEntry itself.
			LibraryEntryReference value = ((entry != null) ? new LibraryEntryReference(entry.Id, entry.Title) : null);
			CreateReadOnlyProperty(Elteno.Dxp.Application.Visuals.Maps.GeocodingTableReference.PrivatePropertyNames.LibraryReference, value, out libraryReference);
			InitEventRelays();
		}

		private GeocodingTableReference(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, Elteno.Dxp.Application.Visuals.Maps.GeocodingTableReference.PrivatePropertyNames.LibraryReference, out libraryReference);
			// Data persisted before version 14.0 stored the table as a plain value under
			// "Reference", so it is read directly and wrapped in a new property instead of being
			// deserialized as one.
			if (GetPersistedVersion(info, context, typeof(GeocodingTableReference)).IsLessThan(14, 0))
			{
				DataTable value = (DataTable)info.GetValue("Reference", typeof(DataTable));
				CreateProperty(Elteno.Dxp.Application.Visuals.Maps.GeocodingTableReference.PropertyNames.DataTableReference, out dataTable, value);
			}
			else
			{
				DeserializeProperty(info, context, Elteno.Dxp.Application.Visuals.Maps.GeocodingTableReference.PropertyNames.DataTableReference, out dataTable);
			}
			InitEventRelays();
		}

		/// <summary>
		/// Each trigger field holds a method that builds a trigger for a given node, so the trigger
		/// is created per node when the relays are set up.
		/// </summary>
		static GeocodingTableReference()
		{
			NameTrigger = NameTrigger_;
			PropertiesTrigger = PropertiesTrigger_;
			ColumnsTrigger = ColumnsTrigger_;
			ColumnPropertiesTrigger = ColumnPropertiesTrigger_;
		}

		internal static GeocodingTableReference Create(DataTable dataTable)
		{
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);
			return new GeocodingTableReference(dataTable, null);
		}

		internal static GeocodingTableReference Create(LibraryItem libraryItem)
		{
			Robustness.ValidateArgumentNotNull("libraryItem", libraryItem);
			// Goes through the LibraryEntry overload so the SBDF type check still applies.
			return Create(new LibraryEntry(libraryItem));
		}

		internal static GeocodingTableReference Create(DataTable dataTable, LibraryItem libraryItem)
		{
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);
			Robustness.ValidateArgumentNotNull("libraryItem", libraryItem);
			return Create(dataTable, new LibraryEntry(libraryItem));
		}

		[DoNotUseOutsideAssembly]
		internal static GeocodingTableReference Create(DataTable table, LibraryEntry entry)
		{
			Robustness.ValidateArgumentNotNull("table", table);
			Robustness.ValidateArgumentNotNull("entry", entry);
			// The table and id must agree before the entry type is checked; a failure in either
			// throws and no instance is created.
			ValidateReferences(table, entry.Id);
			ValidateLibraryEntry(entry);
			return new GeocodingTableReference(table, entry);
		}

		[DoNotUseOutsideAssembly]
		internal static GeocodingTableReference Create(LibraryEntry entry)
		{
			Robustness.ValidateArgumentNotNull("entry", entry);
			ValidateLibraryEntry(entry);
			return new GeocodingTableReference(null, entry);
		}

		[DoNotUseOutsideAssembly]
		internal static void ValidateReferences(DataTable table, Guid libraryId)
		{
			// Three checks in sequence: the property exists, its string parses as a guid, and that
			// guid equals libraryId; a table whose ExternalId parses to a different guid fails
			// only the third check.
			Robustness.Validate(table.Properties.HasPropertyValue("ExternalId"), "The data table must have an external id property value");
			Robustness.Validate(GuidConverter.TryParseGuid((string)table.Properties.GetProperty("ExternalId"), out var guid), "The data table property external id must be a valid guid.");
			Robustness.Validate(guid.Equals(libraryId), "The data table external id is not the same as the library reference.");
		}

		[DoNotUseOutsideAssembly]
		internal static void ValidateLibraryEntry(LibraryEntry entry)
		{
			// Only library entries of the SBDF data type are accepted.
			Robustness.Validate(entry.ItemType.Type == InternalLibraryItemType.KnownType.SbdfData, "Library entry does not represent a SBDF file.");
		}

		[DoNotUseOutsideAssembly]
		internal GeocodingTableReference Duplicate()
		{
			// Used by GeocodingTableReferenceCollection.InitializeFromPre65 to copy references
			// from another collection.
			return DuplicateSubtree<GeocodingTableReference>();
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The table is written under its property name, which is the form the deserialization
			// constructor reads for version 14.0 and later.
			SerializeProperty(info, context, dataTable);
			SerializeReadOnlyProperty(info, context, Elteno.Dxp.Application.Visuals.Maps.GeocodingTableReference.PrivatePropertyNames.LibraryReference, libraryReference);
		}

		private static Trigger NameTrigger_(DocumentNode node)
		{
			// Built on the DataTableReference property, so it targets whichever table that
			// property currently holds and watches that table's Name.
			return Trigger.CreateMutablePropertyTrigger<DataTable>(node, Elteno.Dxp.Application.Visuals.Maps.GeocodingTableReference.PropertyNames.DataTableReference, DataTable.PropertyNames.Name);
		}

		private static Trigger ColumnsTrigger_(DocumentNode node)
		{
			// Watches the Items of the referenced table's column collection, so adding or removing
			// columns is relayed as Columns.
			return Trigger.CreateMutablePropertyTrigger(node, Elteno.Dxp.Application.Visuals.Maps.GeocodingTableReference.PropertyNames.DataTableReference, (DataTable dataTable) => Trigger.CreatePropertyTrigger(dataTable.Columns, DataColumnCollection.PropertyNames.Items));
		}

		private static Trigger PropertiesTrigger_(DocumentNode node)
		{
			// Watches the referenced table's own Properties, which include the "ExternalId"
			// checked by ValidateReferences.
			return Trigger.CreateMutablePropertyTrigger(node, Elteno.Dxp.Application.Visuals.Maps.GeocodingTableReference.PropertyNames.DataTableReference, (DataTable dataTable) => Trigger.CreatePropertyTrigger(dataTable, DataTable.PropertyNames.Properties));
		}

		private static Trigger ColumnPropertiesTrigger_(DocumentNode node)
		{
			// Watches the Properties of every DataColumn under the referenced table's column
			// collection.
			return Trigger.CreateMutablePropertyTrigger(node, Elteno.Dxp.Application.Visuals.Maps.GeocodingTableReference.PropertyNames.DataTableReference, (DataTable dataTable) => Trigger.CreateSubTreeTrigger(dataTable.Columns, typeof(DataColumn), DataColumn.PropertyNames.Properties));
		}

		/// <summary>
		/// Must run after dataTable has been created, which is why both constructors call it last;
		/// each relay uses PropagateEventsInAffectedViews.
		/// </summary>
		private void InitEventRelays()
		{
			CreateEventRelay(Elteno.Dxp.Application.Visuals.Maps.GeocodingTableReference.PropertyNames.Name, NameTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(Elteno.Dxp.Application.Visuals.Maps.GeocodingTableReference.PropertyNames.Properties, PropertiesTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(Elteno.Dxp.Application.Visuals.Maps.GeocodingTableReference.PropertyNames.Columns, ColumnsTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(Elteno.Dxp.Application.Visuals.Maps.GeocodingTableReference.PropertyNames.ColumnProperties, ColumnPropertiesTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}
	}
}
