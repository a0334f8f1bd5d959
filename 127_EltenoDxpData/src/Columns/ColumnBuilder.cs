using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Collections;

namespace Elteno.Dxp.Data.Columns
{
	/// <summary>
	/// Builds data columns.
	/// </summary>
	/// <typeparam name="T">The type of the values in the resulting column.</typeparam>
	[ApiVersion("2.0")]
	public sealed class ColumnBuilder<T> : ColumnBuilder 
	{
		private readonly string name;
		private readonly DataType dataType;
		private readonly ColumnOrigin columnOrigin;
		private readonly IValidator<T> validator;
		private readonly WriterMethod<T> blockWriter;
		private readonly IDataPropertyContainer columnProperties;
		private readonly CxxSession session;
		private readonly GlobalMethodRegistry globalMethodRegistry;

		private readonly CxxWriter writer;
		private CxxTableBuilder tableBuilder;
		private T[] valuesBlock;
		private bool[] validBlock;
		private uint blockIndex;
		private ulong available;
		private readonly T invalidValue;


		[DoNotUseOutsideAssembly]
		internal ColumnBuilder(CxxSession session, GlobalMethodRegistry globalMethodRegistry, IDataPropertyContainer properties, ColumnOrigin columnOrigin, DisposableCollection disposableCollection) 
			: this(session, globalMethodRegistry, properties, GetName(properties), GetDataType(properties), columnOrigin, disposableCollection)
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ColumnBuilder&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="session">The session where the builder should reside.</param>
		/// <param name="globalMethodRegistry">The global method registry.</param>
		/// <param name="name">The name of the column to create.</param>
		/// <param name="propertyRegistry">The property registry used to determine data type.</param>
		/// <param name="columnOrigin">The column origin.</param>
		/// <param name="disposableCollection">A <see cref="DisposableCollection"/> used to make sure native handles are properly disposed.</param>
		internal ColumnBuilder(CxxSession session, GlobalMethodRegistry globalMethodRegistry, string name, IDataPropertyRegistry propertyRegistry, ColumnOrigin columnOrigin, DisposableCollection disposableCollection)
			: this(session, globalMethodRegistry, propertyRegistry.GetStandardProperties(), name, DataType.ToDataType(typeof(T)), columnOrigin, disposableCollection)
		{

		}

		[DoNotUseOutsideAssembly]
		internal ColumnBuilder(CxxSession session, GlobalMethodRegistry globalMethodRegistry, IDataPropertyContainer properties, string name, DataType dataType, ColumnOrigin columnOrigin, DisposableCollection disposableCollection)
		{
			Robustness.ValidateArgumentNotNull("session", session);
			Robustness.ValidateArgumentNotNull("properties", properties);
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			Robustness.ValidateArgumentNotNull("dataType", dataType);

			this.tableBuilder = new CxxTableBuilder(session);
			// Registered for disposal at once so the native table builder is released even if a
			// later step in this constructor throws.
			disposableCollection.Add(this.tableBuilder);
			this.session = session;
			this.globalMethodRegistry = globalMethodRegistry;
			this.dataType = dataType;
			this.columnOrigin = columnOrigin;

			this.writer = this.tableBuilder.GetRowValuesWriter(dataType.CxxDataType);
			this.blockWriter = CxxWriterUtilities.GetWriterMethodGetter<T>(dataType)(this.writer);

			this.name = name;

			// create properties
			this.columnProperties = properties;

			// Comparer and Formatter defaults are filled in only when absent, so values already
			// present in the properties take precedence.
			if (!this.Properties.HasPropertyValue("Comparer"))
				this.Properties.SetProperty("Comparer", dataType.DefaultComparer);
			if (!this.Properties.HasPropertyValue("Formatter"))
				this.Properties.SetProperty("Formatter", this.dataType.Formatter);

			if (this.Properties.PropertyExists("Name"))
			{
				var val = (string)this.Properties.GetProperty("Name");
				// The comparison ignores case, so a stored name that differs only in case is left
				// as it is rather than overwritten.
				if (val == null || System.StringComparer.OrdinalIgnoreCase.Compare(val, name) != 0)
					this.Properties.SetProperty("Name", name);
			}
			else
				this.Properties.SetProperty("Name", name);

			if (this.Properties.PropertyExists("DataType"))
			{
				var val = (DataType)this.Properties.GetProperty("DataType");
				if (val == null || val != dataType)
					this.Properties.SetProperty("DataType", dataType);
			}
			else
				this.Properties.SetProperty("DataType", dataType);

			this.validator = this.DataType.GetNonDefaultValidator<T>();
			// The first block size comes from the writer's current capacity; both arrays always
			// have the same length and are indexed in step.
			this.available = this.writer.Available;
			this.validBlock = new bool[available];
			this.valuesBlock = new T[available];
			this.blockIndex = 0;

			// Get the invalid value for the given data type
			this.invalidValue = CxxWriterUtilities.GetInvalidValue<T>(dataType);
		}

		[DoNotUseOutsideAssembly]
		internal override string Name
		{
			get { return name; }
		}

		internal override DataType DataType
		{
			get { return dataType; }
		}

		[DoNotUseOutsideAssembly]
		internal IDataPropertyContainer Properties
		{
			get { return columnProperties; }
		}

		internal int Available
		{
			get { return (int)available; }
		}

		/// <summary>
		/// Adds a new item to the data column.
		/// If <paramref name="item"/> does not comply with the corresponding data type validators (see <see cref="P:Elteno.Dxp.Data.DataType.Validators"/>), 
		/// it'll be added as an invalid value in the column (see  <see cref="P:Elteno.Dxp.Data.DataColumn.IsValid"/>). 
		/// Condition defined in <see cref="DataType.DefaultValidator"/> does not apply here.
		/// </summary>
		/// <param name="item">Item to be added.</param>
		[ApiVersion("2.0")]
		public void AddItem(T item)
		{
			string validationMessage;
			// Only the non-default validator runs here, so the DataType default validator is never
			// checked; a failed value is stored as invalid rather than rejected.
			if (validator != null && !validator.Validate(item, out validationMessage))
			{
				AddInvalidItem();
				return;
			}

			// The block is flushed lazily, only when the next value has no slot, so a full block
			// stays buffered until one more item arrives or Build runs.
			if (blockIndex >= available)
				WriteBlock();

			valuesBlock[blockIndex] = item;
			validBlock[blockIndex] = true;
			blockIndex++;
		}

		/// <summary>
		/// Adds an invalid item (null) to the data column.
		/// </summary>
		/// <param name="error">The error message.</param>
		[ApiVersion("2.0")]
		[Obsolete("Use AddInvalidItem without parameter instead")]
		public void AddInvalidItem(string error)
		{
			AddInvalidItem();
		}

		/// <summary>
		/// Adds an invalid item (null) to the data column.
		/// If the item value is out of range for the chosen type (for instance a <see cref="int"/> if under the value -2,147,483,648),
		/// the data samples <see cref="DataType.Int32"/> and data union <see cref="DataType.SignedInteger"/> will return null 
		/// while wider integer data types and data unions, such as <see cref="DataType.Int64"/>, <see cref="DataType.Real"/>, <see cref="DataType.Double"/> and 
		/// <see cref="DataType.String"/> may return the specified invalid item anyway.
		/// </summary>
		[ApiVersion("5.0.0")]
		public void AddInvalidItem()
		{
			if (blockIndex >= available)
				WriteBlock();

			valuesBlock[blockIndex] = invalidValue;
			validBlock[blockIndex] = false;
			blockIndex++;
		}

		/// <summary>
		/// Adds a <see cref="PageableList{T}"/> of items to the data column.
		/// </summary>
		/// <param name="items">The items to be added.</param>
		/// <param name="invalidItems">The indexes of the invalid items.</param>
		[ApiVersion("3.0.0")]
		public void AddItems(PageableList<T> items, IndexSet invalidItems)
		{
			Robustness.ValidateArgumentNotNull("items", items);
			Robustness.ValidateArgumentNotNull("invalidItems", invalidItems);
			// The invalid set needs one bit per item; a length mismatch would pair items with the
			// wrong flags.
			Robustness.Validate(items.Count == invalidItems.Capacity, "ColumnBuilder.AddItems. PageableList length is different from IndexSet capacity");

			AddItems((IEnumerable<T>)items, invalidItems);
		}

		internal override CxxDataColumn Build()
		{
			if (this.tableBuilder == null)
				throw ExceptionHelper.InvalidOperation("Build() called twice");

			using (Timing.BeginBlock("ColumnBuilderGeneric.BuildColumn"))
			{
				// Build flushes the partial block itself, so callers need no final flush; it is
				// skipped when nothing is buffered.
				if (blockIndex > 0)
					WriteBlock();

				CxxTableId tableId = tableBuilder.BuildTable();

				// Clearing tableBuilder marks the builder as consumed, so a second Build throws
				// instead of building the table again.
				tableBuilder = null;
				CxxColumnId cxxColumnId = session.ColumnManager.Tables.GetFirstColumnId(tableId);
				return CxxDataColumn.Create(session, globalMethodRegistry, Properties, cxxColumnId, tableId, name, columnOrigin);
			}
		}

		internal void AddNullValue()
		{
			AddInvalidItem();
		}
		#region Private functions
        [DoNotUseOutsideAssembly]
        internal void AddItems(IEnumerable<T> items, IndexSet invalidItems)
        {
            // With no invalid indexes every item goes through AddItem, so validation still
            // applies.
            if (invalidItems == null || invalidItems.Count == 0)
            {
                foreach (T item in items)
                    AddItem(item);
            }
            else
            {
                using (IEnumerator<T> itemer = items.GetEnumerator())
                using (IEnumerator<bool> invaliditemer = invalidItems.GetBooleanEnumerator())
                {
                    // Both sequences advance together and the loop stops at the shorter one, so
                    // any extra items or flags are ignored. An item whose flag is set is consumed
                    // and dropped, and an invalid row is added in its place.
                    while (itemer.MoveNext() && invaliditemer.MoveNext())
                        if (invaliditemer.Current)
                            AddInvalidItem();
                        else
                            AddItem(itemer.Current);
                }
            }
        }
        

		private static string GetName(IDataPropertiesAccessor properties)
		{
			if (properties.PropertyExists("Name"))
			{
				var name = (string)properties.GetProperty("Name");
				if (!String.IsNullOrEmpty(name))
					return name;
			}
			// A property set with no usable name still gets a unique column name, since the main
			// constructor rejects a null or empty name.
			return Guid.NewGuid().ToString();
		}

		private static DataType GetDataType(IDataPropertiesAccessor properties)
		{
			if (properties.PropertyExists("DataType"))
			{
				var datatype = (DataType)properties.GetProperty("DataType");
				if (datatype != null)
					return datatype;
			}
			// When no DataType property is present, the data type is derived from T.
			return DataType.ToDataType(typeof(T));
		}

		private void WriteBlock()
		{
			// Hands over only the first blockIndex entries; slots past blockIndex may still hold
			// values from an earlier block and must not be written.
			blockWriter(0, valuesBlock, validBlock, blockIndex);
			// Advances by the number of rows just written, so writer.Available afterwards reflects
			// the writer's next capacity.
			writer.Advance(blockIndex);
			this.available = writer.Available;
			blockIndex = 0;

			// When the writer offers more room than the arrays hold, the arrays are replaced by
			// ones twice as long, e.g. 1024 becomes 2048. They never shrink, and the old contents
			// are not copied because blockIndex is already back at zero.
			uint size = (uint)valuesBlock.Length;
			if (available > size)
			{
				valuesBlock = new T[size * 2];
				validBlock = new bool[size * 2];
			}
		}

		#endregion
	}
	#region EXCLUDED

	#region DataColumnReference
	/// <summary>
	/// Reference to a data column.
	/// </summary>
	[Serializable]
	[PersistenceVersion(21, 0)]
	[PersistenceCompatibilityFieldRemoved(21, 0, "Reference", typeof(PersistedZombieCrossReference<DataColumn>))]
	[PersistenceCompatibilityFieldAdded(21, 0, "ReferenceImpl", typeof(PersistedZombieCrossReference<DataColumn>))]
	internal sealed class DataColumnReference : MapperReference
	{
		private readonly UndoableZombieCrossReferenceProperty<DataColumn, RemovedDataColumn> columnReference;

		/// <summary>
		/// Creates a new instance of the <see cref="DataColumnReference"/> class.
		/// </summary>
		/// <param name="column">The column the reference will point to.</param>
		[DoNotUseOutsideAssembly]
		internal DataColumnReference(DataColumn column)
		{
			CreateProperty(PropertyNames.ReferenceImpl, out columnReference, column);

			// The event relays are not persisted; both constructors must create them again after
			// the reference property is set.
			InitRuntimeNodes();
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "It is OK if deserialization assigns null")]
		private DataColumnReference(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Documents saved before version 21.0 stored this reference under the base class
			// member Reference, so it is read from that name and moved into ReferenceImpl.
			if (GetPersistedVersion(info, context, typeof(DataColumnReference)).IsLessThan(21, 0))
			{
				// the rename of member from Reference to ReferenceImpl needed to be qualified since MapperReference already
				// persists a member named Reference, and we wanted to give this (excluded) class the same treatment as
				// DataTableReference.
				DeserializeProperty(info, context, MapperReference.PropertyNames.Reference, PropertyNames.ReferenceImpl, out columnReference);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.ReferenceImpl, out columnReference);
			}

			InitRuntimeNodes();
		}

		/// <summary>
		/// Gets the referenced column.
		/// </summary>
		public DataColumn Reference
		{
			get { return columnReference.Value; }
			internal set { columnReference.Value = value; }
		}

		/// <inheritdoc />
		public override bool HasReference
		{
			get { return this.Reference != null; }
		}

		/// <summary>
		/// Gets the name of the removed column.
		/// </summary>
		public string RemovedColumnName
		{
			get
			{
				// The removed column's name is kept only once the reference has become a zombie;
				// while a live reference exists this throws.
				if (HasReference)
					throw new InvalidOperationException("Attempt to get removed column name when there is a reference.");

				return columnReference.Zombie.Name;
			}
		}

		/// <summary>
		/// Is true if the referenced column is valid, meaning that the column reference is not dead.
		/// </summary>
		public bool IsValid
		{
			// A dead or empty reference reports false instead of throwing.
			get { return this.columnReference.Value != null && this.columnReference.Value.IsValid; }
		}

		/// <summary>
		/// Get the unique <see cref="DataColumn"/> identifier for the referenced <see cref="DataColumn"/>.
		/// </summary>
		public override string Identifier
		{
			get { return this.Reference == null ? string.Empty : this.Reference.Id.ToString(); }
		}

		/// <inheritdoc />
		public override HashValue ComputeHashValue()
		{
            if (this.Reference == null)
            {
                // An empty reference gives an empty Identifier, which would make every empty
                // reference look the same; a fresh GUID makes each hash distinct, so the hash of
                // an empty reference differs on every call.
                HashValueBuilder builder = HashValueBuilder.CreateHashValueBuilder();
                //Without a reference the identifier is the same for all such references.
                //Hence we need to generate a unique hashValue
                builder.Add(Guid.NewGuid().ToString());
                return builder.Build();
            }
            return this.Reference.ComputeSimpleHashValue();
		}

		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, columnReference);
		}

		#region Trigger declarations
		private static readonly StatelessDependencyDeclarer DataTypeTrigger = DataTypeTrigger_;
		private static readonly ReferenceTriggerDeclarer<DataColumn> DataTypeReferenceTrigger = DataTypeReferenceTrigger_;
		private static readonly StatelessDependencyDeclarer ValuesTrigger = ValuesTrigger_;
		private static readonly ReferenceTriggerDeclarer<DataColumn> ValuesColumnReferenceTrigger = ValuesColumnReferenceTrigger_;
		private static readonly StatelessDependencyDeclarer NameTrigger = NameTrigger_;
		private static readonly ReferenceTriggerDeclarer<DataColumn> NameColumnReferenceTrigger = NameColumnReferenceTrigger_;
		private static readonly StatelessDependencyDeclarer PropertiesTrigger = PropertiesTrigger_;
		private static readonly ReferenceTriggerDeclarer<DataColumn> PropertiesColumnReferenceTrigger = PropertiesColumnReferenceTrigger_;
		private static readonly StatelessDependencyDeclarer IsValidTrigger = IsValidTrigger_;
		private static readonly ReferenceTriggerDeclarer<DataColumn> IsValidColumnReferenceTrigger = IsValidColumnReferenceTrigger_;
		private static readonly StatelessDependencyDeclarer ReferenceTrigger = ReferenceTrigger_;
		/// <summary>
		/// The field name is spelled as it stands; InitRuntimeNodes refers to it under this name.
		/// </summary>
		private static readonly StatelessDependencyDeclarer DsiplayValueSettingsTrigger = DisplayValueSettingsTrigger_;
		private static readonly ReferenceTriggerDeclarer<DataColumn> DisplayValueSettingsReferenceTrigger = DisplayValueSettingsReferenceTrigger_;
		private static readonly StatelessDependencyDeclarer DisplayValueInputColumnsTrigger = DisplayValueInputColumnsTrigger_;
		private static readonly ReferenceTriggerDeclarer<DataColumn> DisplayValueInputColumnsReferenceTrigger = DisplayValueInputColumnsReferenceTrigger_;
		#endregion

		#region Trigger methods
		private static Trigger ReferenceTrigger_(DocumentNode node)
		{
			// Fires when the reference is retargeted or when this node's own DataType changes.
			return Trigger.CreatePropertyTrigger(node, PropertyNames.ReferenceImpl, PropertyNames.DataType);
		}

		private static Trigger ValuesTrigger_(DocumentNode node)
		{
			// The mutable trigger follows ReferenceImpl, so when the reference is pointed at
			// another column the listeners move to that column's row value properties.
			return Trigger.CreateMutablePropertyTrigger(node, PropertyNames.ReferenceImpl, ValuesColumnReferenceTrigger);
		}

		private static Trigger ValuesColumnReferenceTrigger_(DataColumn referencedColumn)
		{
			return Trigger.CreatePropertyTrigger(referencedColumn,
				DataColumn.PropertyNames.Hierarchy,
				DataColumn.PropertyNames.ImplementationColumn,
				DataColumn.PropertyNames.ImplementationHierarchy,
				DataColumn.PropertyNames.RowValues);
		}

		private static Trigger NameTrigger_(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger(node, PropertyNames.ReferenceImpl, NameColumnReferenceTrigger);
		}

		private static Trigger NameColumnReferenceTrigger_(DataColumn referencedColumn)
		{
			return Trigger.CreatePropertyTrigger(referencedColumn, DataColumn.PropertyNames.Name);
		}

		private static Trigger PropertiesTrigger_(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger(node, PropertyNames.ReferenceImpl, PropertiesColumnReferenceTrigger);
		}

		private static Trigger PropertiesColumnReferenceTrigger_(DataColumn referencedColumn)
		{
			return Trigger.CreatePropertyTrigger(referencedColumn, DataColumn.PropertyNames.Properties);
		}

		private static Trigger IsValidTrigger_(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger(node, PropertyNames.ReferenceImpl, IsValidColumnReferenceTrigger);
		}

		private static Trigger IsValidColumnReferenceTrigger_(DataColumn referencedColumn)
		{
			return Trigger.CreatePropertyTrigger(referencedColumn, DataColumn.PropertyNames.IsValid);
		}

		private static Trigger DataTypeTrigger_(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger(node, PropertyNames.ReferenceImpl, DataTypeReferenceTrigger);
		}

		private static Trigger DataTypeReferenceTrigger_(DataColumn referencedColumn)
		{
			return Trigger.CreatePropertyTrigger(referencedColumn, DataColumn.PropertyNames.DataType);
		}

		private static Trigger DisplayValueSettingsTrigger_(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger(node, PropertyNames.ReferenceImpl, DisplayValueSettingsReferenceTrigger);
		}

		private static Trigger DisplayValueSettingsReferenceTrigger_(DataColumn referencedColumn)
		{
			// Listens on the referenced column's DisplayValueSettings node rather than the column,
			// so only expression and sort mode changes are relayed.
			return Trigger.CreatePropertyTrigger(referencedColumn.DisplayValueSettings,
				DisplayValueSettings.PropertyNames.Expression,
				DisplayValueSettings.PropertyNames.SortMode);
		}

		private static Trigger DisplayValueInputColumnsTrigger_(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger(node, PropertyNames.ReferenceImpl, DisplayValueInputColumnsReferenceTrigger);
		}

		private static Trigger DisplayValueInputColumnsReferenceTrigger_(DataColumn referencedColumn)
		{
			return Trigger.CreatePropertyTrigger(referencedColumn.DisplayValueSettings, DisplayValueSettings.PropertyNames.InputColumns);
		}
		#endregion

		/// <summary>
		/// Creates event relay nodes corresponding to all interesting properties of the data column.
		/// </summary>
		private void InitRuntimeNodes()
		{
			// Each relay pairs a property of this reference with a trigger, so listeners to this
			// node see the matching changes on whichever column it points at.
			CreateEventRelay(PropertyNames.IsValid, IsValidTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(PropertyNames.Properties, PropertiesTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(PropertyNames.Values, ValuesTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(PropertyNames.Name, NameTrigger, EventRelayMode.PropagateEventsInAffectedViews);
            CreateEventRelay(PropertyNames.DataType, DataTypeTrigger, EventRelayMode.PropagateEventsInAffectedViews);
            CreateEventRelay(PropertyNames.Reference, ReferenceTrigger, EventRelayMode.PropagateEventsInAffectedViews);
            CreateEventRelay(PropertyNames.DisplayValueSettings, DsiplayValueSettingsTrigger, EventRelayMode.PropagateEventsInAffectedViews);
            CreateEventRelay(PropertyNames.DisplayValueInputColumns, DisplayValueInputColumnsTrigger, EventRelayMode.PropagateEventsInAffectedViews);
        }

		/// <summary>
		/// Creates a signable version of this column reference.
		/// </summary>
		/// <returns>A signable version of this column reference.</returns>
		public SignableDataColumnReference CreateSignable()
		{
			// The signable copy wraps the same underlying cross reference, so it points at the
			// same column as this one.
			return new SignableDataColumnReference(columnReference.CreateSignable());
		}

		/// <summary>
		/// Defines all <see cref="PropertyName">property names</see> in the <see cref="DataColumnReference"/>.
		/// </summary>
		public new abstract class PropertyNames : MapperReference.PropertyNames
		{
			protected PropertyNames() { }

			/// <summary>
			/// Gets the name of the <see cref="DataType"/> property.
			/// </summary>
			public static readonly PropertyName DataType = CreatePropertyName("DataType");

			/// <summary>
			/// Gets the name of the <see cref="ReferenceImpl"/> property.
			/// </summary>
			public static readonly PropertyName ReferenceImpl = CreatePropertyName("ReferenceImpl");

			/// <summary>
			/// Gets the name of the <see cref="DisplayValueSettings"/> property.
			/// </summary>
			public static readonly PropertyName DisplayValueSettings = CreatePropertyName("DisplayValueSettings");

			/// <summary>
			/// Gets the name of the <see cref="DisplayValueInputColumns"/> property.
			/// </summary>
			public static readonly PropertyName DisplayValueInputColumns = CreatePropertyName("DisplayValueInputColumns");
		}
	}
	#endregion
	#region MapperReference
	/// <summary>
	/// Base class for writable map and column references.
	/// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
	internal abstract class MapperReference : DocumentNode
	{
		/// <summary>
		/// Gets the unique Id for this reference.
		/// Will be empty if no reference exists.
		/// If the reference is a column, the value will be the Column Id of the referenced column.
		/// If the reference is a table, the value will be the Table Id of the referenced table.
		/// </summary>
		public abstract string Identifier { get; }

		/// <summary>
		/// Indicates if the reference is to an actual item. If <c>false</c> the reference is dead or the class uses some other way to
		/// indicate that it has no reference.
		/// </summary>
		public abstract bool HasReference { get; }

		/// <summary>
		/// Computes a hash value based solely on the reference itself, without taking triggers or properties into consideration.
		/// </summary>
		public abstract HashValue ComputeHashValue();

		/// <summary>
		/// Creates a new instance of the <see cref="MapperReference"/> class.
		/// </summary>
		protected MapperReference()
		{
		}

        protected MapperReference(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Defines all <see cref="PropertyName">property names</see> in the <see cref="MapperReference"/>.
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames() { }

			/// <summary>
			/// Gets the name of the <see cref="Properties"/> property.
			/// </summary>
			public static readonly PropertyName Properties = CreatePropertyName("Properties");
			/// <summary>
			/// Gets the name of the <see cref="Name"/> property.
			/// </summary>
			public static readonly PropertyName Name = CreatePropertyName("Name");
			/// <summary>
			/// Gets the name of the <see cref="Values"/> property.
			/// </summary>
			public static readonly PropertyName Values = CreatePropertyName("Values");
			/// <summary>
			/// Gets the name of the <see cref="IsValid"/> property.
			/// </summary>
			public static readonly PropertyName IsValid = CreatePropertyName("IsValid");
			/// <summary>
			/// Gets the name of the <see cref="Reference"/> property.
			/// </summary>
			public static readonly PropertyName Reference = CreatePropertyName("Reference");
		}
	}
	#endregion
	#region SignableDataColumnReference
	/// <summary>
	/// Reference to a data column.
	/// </summary>
	[Serializable]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	internal sealed class SignableDataColumnReference : SignableMapperReference
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SignableDataColumnReference"/> class.
		/// </summary>
		/// <param name="property">An <see cref="SignableCrossReferenceProperty"/>, pointing at either a <see cref="DataColumn"/> or a <see cref="DataTable"/>.</param>
		public SignableDataColumnReference(SignableCrossReferenceProperty property)
			: base(property)
		{}

		///<inheritdoc />
		public SignableDataColumnReference(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}
	#endregion

	#region SignableDataTableReference
	/// <summary>
	/// Reference to a data table.
	/// </summary>
	[Serializable]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	internal sealed class SignableDataTableReference : SignableMapperReference
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SignableDataTableReference"/> class.
		/// </summary>
		/// <param name="property">An <see cref="SignableCrossReferenceProperty"/>, pointing at either a <see cref="DataColumn"/> or a <see cref="DataTable"/>.</param>
		public SignableDataTableReference(SignableCrossReferenceProperty property)
			: base(property)
		{ }

		///<inheritdoc />
		public SignableDataTableReference(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{}
	}
	#endregion
	#endregion
}
