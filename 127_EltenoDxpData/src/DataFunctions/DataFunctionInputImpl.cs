/*
 * Describes a data function input as a document node, supplies a concrete input that reads one
 * managed data property, and builds a JSON state bundle for such inputs. The abstract base owns a
 * read-only GenericNameMapper child and an AnyInputChanged event relay. Whenever the node is
 * configured, the mapper is cleared and refilled by the subclass. The property input resolves its
 * property in GetInput, checks it against the parameter's shape and allowed data types, converts
 * the values if needed and returns a one-column in-memory row reader. DataFunctionInputStateBundle
 * collects keys into one JsonBundle through its setters, and ToBundle hands that bundle out.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System;
using log4net;
using Elteno.Dxp.Internal.Utilities;
using System.Linq;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.DataFunctions
{
	/// <summary>
	/// Abstract base for inputs. Subclasses supply mapper references, a table reference, streaming
	/// status, hashing and history, and fill the name mapper. Both constructors must end in
	/// InitializeRuntimeProperties so the relay exists on new and loaded nodes alike.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal abstract class DataFunctionInputImpl : DocumentNode
	{
		/// <summary>
		/// Contains the trigger for determining whether any of the inputs have changed.
		/// </summary>
		private static readonly StatelessDependencyDeclarer AnyInputChangedTrigger = new StatelessDependencyDeclarer(AnyInputChangedTrigger_);

		private static readonly ILog log = LogManager.GetLogger(typeof(DataFunctionInputImpl));
		/// <summary>
		/// Assigned exactly once, by either constructor, through an out parameter. Only its
		/// contents change later, when UpdateNameMapper clears and refills it.
		/// </summary>
		private readonly GenericNameMapper genericNameMapper;

		/// <summary>
		/// Defines the <see cref="DocumentNode"/> properties for <see cref="DataFunctionInputImpl"/>.
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The name of the internal AnyInputChanged property.
			/// Only for internal use.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName AnyInputChanged = CreatePropertyName("AnyInputChanged");

			/// <summary>
			/// The name of the StreamingData property.
			/// Only for internal use.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName StreamingData = CreatePropertyName("StreamingData");
		}

		/// <summary>
		/// Defines the private <see cref="DocumentNode"/> properties for <see cref="DataFunctionInputImpl"/>.
		/// </summary>
		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The constructor, the deserialization constructor and GetObjectData all use this key,
			/// so the mapper is written and read back under the same name.
			/// </summary>
			public static readonly PropertyName GenericNameMapper = CreatePropertyName("GenericNameMapper");
		}

		/// <summary>
		/// New-node path: creates an empty mapper as a read-only child, then sets up the change
		/// relay.
		/// </summary>
		protected DataFunctionInputImpl()
		{
			CreateReadOnlyProperty(PrivatePropertyNames.GenericNameMapper, new GenericNameMapper(), out genericNameMapper);

			InitializeRuntimeProperties();
		}

		/// <summary>
		/// Load path: restores the mapper from the serialized data instead of creating one, then
		/// sets up the same relay as a new node.
		/// </summary>
		protected DataFunctionInputImpl(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.GenericNameMapper, out genericNameMapper);

			InitializeRuntimeProperties();
		}

		internal abstract IEnumerable<MapperReference> MapperReferences { get; }

		internal abstract DataTable TableReference { get; }

		internal abstract bool IsAwaitingStreamingData { get; }

		[DoNotUseOutsideAssembly]
		internal GenericNameMapper GenericNameMapper
		{
			get
			{
				return genericNameMapper;
			}
		}

		/// <summary>
		/// Builds a new list on each read by scanning the mapper's values. Only selection
		/// references whose Selection is not null are kept. For example, a mapper holding one
		/// property reference and two selection references, one of them with a null selection,
		/// yields a list of one item. An empty mapper yields an empty list.
		/// </summary>
		internal IList<DataSelection> SelectionReferences
		{
			get
			{
				var selectionReferences = new List<DataSelection>();
				foreach (var mapperReference in GenericNameMapper.Values)
				{
					if (mapperReference is SelectionMapperReference selectionReference && selectionReference.Selection != null)
					{
						selectionReferences.Add(selectionReference.Selection);
					}
				}

				return selectionReferences;
			}
		}

		public abstract void AddToHashValue(HashValueBuilder hashValueBuilder);

		/// <summary>
		/// Writes base data first and the mapper second, the same order in which the
		/// deserialization constructor reads them back.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.GenericNameMapper, genericNameMapper);
		}

		/// <summary>
		/// After base configuration completes, the mapper is rebuilt so it reflects the input's
		/// current setup.
		/// </summary>
		protected override void OnConfigured()
		{
			base.OnConfigured();
			UpdateNameMapper();
		}

		/// <summary>
		/// Reports success or failure through the returned status built by executionStatusCreator,
		/// and hands any data back through the out reader.
		/// </summary>
		public abstract ExecutionStatus GetInput(InputParameter inputArgument, bool mangleNames, Func<InputParameter, ExecutionStatusCode, Exception, object[], ExecutionStatus> executionStatusCreator, bool executeStreamingDataSnapshotQuery, bool disallowOverExpressions, out DataRowReader reader);

		internal abstract void AddDataHistory(DataHistoryBuilder inputEntry, DataFunctionInputType inputType);

		internal abstract StreamingSubscriptionHandle SubscribeToStreamingData();

		/// <summary>
		/// Contains a trigger for determining whether any of the inputs have changed.
		/// </summary>
		private static Trigger AnyInputChangedTrigger_(DocumentNode node)
		{
			// The cast is sound because this declarer is used only by the relay that
			// InitializeRuntimeProperties registers on DataFunctionInputImpl nodes.
			var dataFunctionInput = (DataFunctionInputImpl)node;
			// Fires when the item list of any NameMapper in this node's subtree changes.
			var args = Trigger.CreateSubTreeTrigger(dataFunctionInput, typeof(NameMapper), NameMapper.PropertyNames.Items);
			// Fires when entries are added to or removed from the GenericNameMapper dictionary
			// itself, for example during the Clear and refill in UpdateNameMapper.
			var names = Trigger.CreatePropertyTrigger(dataFunctionInput.GenericNameMapper, DocumentNodeDictionary<string, MapperReference>.PropertyNames.Items);
			// Fires when the Values of any MapperReference in the subtree change, so edits inside
			// an existing reference are caught as well.
			var values = Trigger.CreateSubTreeTrigger(dataFunctionInput, typeof(MapperReference), MapperReference.PropertyNames.Values);
			return Trigger.CreateCompositeTrigger(args, names, values);
		}

		private void InitializeRuntimeProperties()
		{
			// Publishes AnyInputChanged whenever the composite trigger fires, and propagates the
			// event in affected views.
			CreateEventRelay(PropertyNames.AnyInputChanged, AnyInputChangedTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		private void UpdateNameMapper()
		{
			// Clearing and refilling run in one transaction. The mapper is rebuilt from scratch
			// rather than merged, so subclasses must add every reference they need on each call.
			Transactions.ExecuteTransaction(() =>
			{
				log.Debug("Updating name mapper for data function input.");
				GenericNameMapper.Clear();
				UpdateNameMapper(GenericNameMapper);
			});
		}

		protected abstract void UpdateNameMapper(GenericNameMapper genericNameMapper);

		/// <summary>
		/// Passes the names of removed selections on to the mapper for checking.
		/// </summary>
		public void VerifySelections(List<string> removedSelections)
		{
			genericNameMapper.VerifySelections(removedSelections);
		}
		internal abstract bool DependsOnStreamingData();
	}

	/// <summary>
	/// Input whose value comes from a single managed data property. It never has a table or mapper
	/// references and never depends on streaming data.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal class DataFunctionInputPropertyImpl : DataFunctionInputImpl
	{
		public new abstract class PropertyNames : DataFunctionInputImpl.PropertyNames
		{
			public static readonly PropertyName PropertyReference = CreatePropertyName("PropertyReference");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
		}

		private readonly UndoableProperty<PropertyReference> propertyReference;

		/// <summary>
		/// A null or empty name and a null container are rejected up front. If the container has no
		/// property of that name, the reference is created around a null property, and GetInput
		/// later reports CouldNotFindProperty.
		/// </summary>
		public DataFunctionInputPropertyImpl(string propertyName, DataPropertyContainer propertyContainer)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);
			Robustness.ValidateArgumentNotNull("propertyContainer", propertyContainer);

			ManagedDataProperty property = null;
			if (propertyContainer.PropertyExists(propertyName))
			{
				property = propertyContainer.GetManagedDataProperty(propertyName);
			}

			CreateProperty(PropertyNames.PropertyReference, out propertyReference, new PropertyReference(property));
		}

		protected DataFunctionInputPropertyImpl(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.PropertyReference, out propertyReference);
		}

		public PropertyReference PropertyReference
		{
			get
			{

				return propertyReference.Value;
			}
		}

		internal override IEnumerable<MapperReference> MapperReferences
		{
			get
			{
				// This property never has references to anything
				yield break;
			}
		}

		internal override DataTable TableReference
		{
			get
			{
				// This property never has a table reference
				return null;
			}
		}

		internal override bool IsAwaitingStreamingData
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Adds the property name and the owning container's identifier. When the reference is
		/// invalid, nothing is added, so every invalid property input contributes the same, empty,
		/// part to the hash.
		/// </summary>
		public override void AddToHashValue(HashValueBuilder hashValueBuilder)
		{
			if (PropertyReference.IsValid)
			{
				ManagedDataProperty managedDataProperty = PropertyReference.ManagedDataProperty;
				hashValueBuilder.Add(managedDataProperty.Metadata.Name);
				DataPropertyContainer owningDataPropertyContainer =
					managedDataProperty.Context.GetAncestor<DataPropertyContainer>();
				hashValueBuilder.Add(owningDataPropertyContainer.OwnerIdentifier.ToString());
			}
		}

		/// <summary>
		/// Chooses the history header and text by property class. Column properties name the column
		/// and its table, and table properties name the table. A removed property is recorded with
		/// a placeholder text, and any other class throws.
		/// </summary>
		internal override void AddDataHistory(DataHistoryBuilder inputEntry, DataFunctionInputType inputType)
		{
			if (PropertyReference.IsValid)
			{
				ManagedDataProperty managedDataProperty = PropertyReference.ManagedDataProperty;
				switch (managedDataProperty.DataPropertyClass)
				{
					case DataPropertyClass.Analysis:
						inputEntry.AddDetail(Properties.Resources.DataTableHistory_DocumentPropertyHeader, managedDataProperty.Metadata.Name);
						break;

					case DataPropertyClass.Column:
						QualifiedName columnName = managedDataProperty.GetOwningDataColumn().QualifiedName;
						inputEntry.AddDetail(Properties.Resources.DataTableHistory_ColumnPropertyHeader, Localization.Format(Properties.Resources.DataTableHistory_ColumnProperty, managedDataProperty.Metadata.Name, columnName.Name, columnName.TableName));
						break;

					case DataPropertyClass.Table:
						inputEntry.AddDetail(Properties.Resources.DataTableHistory_DataTablePropertyHeader, Localization.Format(Properties.Resources.DataTableHistory_TableProperty, managedDataProperty.Metadata.Name, managedDataProperty.GetOwningDataTable().Name));
						break;

					default:
						throw new EnumNotImplementedException<DataPropertyClass>(managedDataProperty.DataPropertyClass);
				}
			}
			else
			{
				inputEntry.AddDetail(Properties.Resources.DataTableHistory_Property, Properties.Resources.DataFunctionPropertyHasBeenRemoved);
			}
		}

		internal override StreamingSubscriptionHandle SubscribeToStreamingData()
		{
			// Property inputs never stream, so the returned handle has nothing to subscribe to.
			return new DummyStreamingSubscriptionHandle();
		}

		public override ExecutionStatus GetInput(InputParameter inputArgument, bool mangleNames, Func<InputParameter, ExecutionStatusCode, Exception, object[], ExecutionStatus> executionStatusCreator, bool executeStreamingDataSnapshotQuery, bool disallowOverExpressions, out DataRowReader reader)
		{
			// Set before any check so that every early return leaves the out reader null.
			reader = null;

			// Fetch the property
			ManagedDataProperty property = PropertyReference.ManagedDataProperty;
			if (property == null)
			{
				// The property behind the reference no longer exists or never did.
				return executionStatusCreator(inputArgument, ExecutionStatusCode.CouldNotFindProperty, null, Array.Empty<object>());
			}

			// A scalar value cannot be list-valued
			if (inputArgument.ParameterType == ParameterType.Value)
			{
				// Only Value parameters demand a single value. Other parameter types accept
				// list-valued and scalar properties alike.
				if (property.Metadata.IsListValued)
				{
					return executionStatusCreator(inputArgument, ExecutionStatusCode.ExpectedSingleValueButGotMultiple, null, Array.Empty<object>());
				}
			}

			// Cast the value to the operations expected data type
			DataType dataType = property.Metadata.DataType;

			IList values;
			if (property.Metadata.IsListValued)
			{
				// A list-valued property whose value is not an IList, null included, becomes an
				// empty list, which produces a reader with zero rows.
				values = property.Value as IList;
				if (values == null)
				{
					values = new List<object>(0);
				}
			}
			else
			{
				// A scalar is wrapped in a one-element list. A null scalar still produces one row,
				// and the reader turns it into a null value.
				values = new List<object>(1) {property.Value};
			}

			// Conversion happens only when the parameter rejects the property's own type. The
			// first allowed type in the lossless-cast order wins, and String is the fallback. For
			// example, an Integer property given to a parameter that allows only String, with no
			// allowed lossless cast, has every value converted to text using both types'
			// formatters.
			if (!inputArgument.IsAllowedDataType(dataType))
			{
				// Let's use the casts with no precision loss for conversion
				DataType castType = null;
				foreach (var potentialType in dataType.CastsWithoutPrecisionLossExceptSelf)
				{
					if (inputArgument.IsAllowedDataType(potentialType))
					{
						castType = potentialType;
						break;
					}
				}
				if (castType == null && inputArgument.IsAllowedDataType(DataType.String))
				{
					castType = DataType.String;
				}
				if (castType != null)
				{
					IList convertedValues = new List<object>(values.Count);
					foreach (object value in values)
					{
						convertedValues.Add(castType.Converter.ConvertValue(value, dataType.Formatter, castType.Formatter, dataType, castType));
					}
					dataType = castType;
					values = convertedValues;
				}
				else
				{
					// Neither a lossless cast nor String is allowed, so no reader is produced.
					return executionStatusCreator(inputArgument, ExecutionStatusCode.ArgumentReturnedAnInvalidDataType, null, Array.Empty<object>());
				}
			}

			// Create column origin
			ColumnOrigin origin;
			// The origin records where the column came from: a document property, a column
			// property with its qualified column name, or a table property with its table name.
			switch (property.DataPropertyClass)
			{
				case DataPropertyClass.Analysis:
					origin = ColumnOrigin.DocumentProperty(property.Metadata);
					break;
				case DataPropertyClass.Column:
					var columnName = property.GetOwningDataColumn().Name;
					var tableName = property.GetOwningDataTable().Name;
					origin = ColumnOrigin.ColumnProperty(property.Metadata, new QualifiedName(columnName, tableName));
					break;
				case DataPropertyClass.Table:
					origin = ColumnOrigin.DataTableProperty(property.Metadata, property.GetOwningDataTable().Name);
					break;
				default:
					throw new EnumNotImplementedException<DataPropertyClass>(property.DataPropertyClass);
			}

			// dataType may now be the cast type, and it decides the reader's element type in
			// CreateReader.
			reader = CreateReader(property.Metadata.Name, dataType, values, origin);

			return ExecutionStatus.ValidInput();
		}

		protected override void UpdateNameMapper(GenericNameMapper genericNameMapper)
		{
			// Adds one fresh reference to the same managed property, keyed by its Identifier. This
			// happens even when the property is null.
			var mapperReference = new PropertyReference(PropertyReference.ManagedDataProperty);
			genericNameMapper.Add(mapperReference.Identifier, mapperReference);
		}

		internal override bool DependsOnStreamingData()
		{
			return false;
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Stores the property reference after the base data, matching the read order in the
			// deserialization constructor.
			SerializeProperty(info, context, propertyReference);
		}

		/// <summary>
		/// Compares by reference against the shared DataType instances. The generic argument must
		/// match the cursor that DataValueCursor creates for the type, because MoveNextCore casts
		/// the cursor to MutableValueCursor&lt;T&gt;. Any type not listed, and not a time type,
		/// throws.
		/// </summary>
		private static DataRowReader CreateReader(string propertyName, DataType type, IList values, ColumnOrigin origin)
		{
			if (ReferenceEquals(type, DataType.Integer))
				return new PropertyValueDataRowReader<Int32>(propertyName, type, values, origin);
			if (ReferenceEquals(type, DataType.Real))
				return new PropertyValueDataRowReader<Double>(propertyName, type, values, origin);
			if (ReferenceEquals(type, DataType.String))
				return new PropertyValueDataRowReader<String>(propertyName, type, values, origin);
			if (ReferenceEquals(type, DataType.Currency))
				return new PropertyValueDataRowReader<Decimal>(propertyName, type, values, origin);
			if (ReferenceEquals(type, DataType.Binary))
				return new PropertyValueDataRowReader<BinaryLargeObject>(propertyName, type, values, origin);
			if (ReferenceEquals(type, DataType.Boolean))
				return new PropertyValueDataRowReader<Boolean>(propertyName, type, values, origin);
			if (ReferenceEquals(type, DataType.LongInteger))
				return new PropertyValueDataRowReader<Int64>(propertyName, type, values, origin);
			if (ReferenceEquals(type, DataType.TimeSpan))
				return new PropertyValueDataRowReader<TimeSpan>(propertyName, type, values, origin);
			if (ReferenceEquals(type, DataType.SingleReal))
				return new PropertyValueDataRowReader<Single>(propertyName, type, values, origin);
			if (ReferenceEquals(type, DataType.Undefined))
				return new PropertyValueDataRowReader<object>(propertyName, type, values, origin);
			// Put this last, to the "catch-all" is the Time data type at the end, and all other data types before it
			if (type.IsTime)
				return new PropertyValueDataRowReader<DateTime>(propertyName, type, values, origin);
			throw ExceptionHelper.Argument("Unsupported data type : {0}", type);
		}

		/// <summary>
		/// Serves a list of values as a single-column table, one row per list entry, writing each
		/// value into the column's mutable cursor.
		/// </summary>
		private class PropertyValueDataRowReader<T> : DataRowReader
		{
			private readonly IList values;
			private readonly List<DataRowReaderColumn> columns;

			/// <summary>
			/// Starts before the first row, so the first MoveNext lands on index 0.
			/// </summary>
			private int rowIndex = -1;

			public PropertyValueDataRowReader(string propertyName, DataType type, IList values, ColumnOrigin origin)
			{
				columns = new List<DataRowReaderColumn>();
				columns.Add(new DataRowReaderColumn(propertyName, type, new DataColumnProperties(), DataValueCursor.CreateMutableCursor(type), origin));
				this.values = values;
			}

			protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
			{
				return columns;
			}

			protected override ResultProperties GetResultPropertiesCore()
			{
				return new ResultProperties();
			}

			/// <summary>
			/// Each call advances one row and returns false once past the end. A null entry or an
			/// entry that is not a T becomes a null value. For example, the values {3, null, "x"}
			/// with T Int32 read as 3, null, null.
			/// </summary>
			protected override bool MoveNextCore()
			{
				rowIndex++;
				if (rowIndex >= values.Count)
					return false;
				var cursor = (MutableValueCursor<T>)columns[0].Cursor;
				if (values[rowIndex] == null)
				{
					cursor.MutableDataValue.SetNullValue();
				}
				else if (values[rowIndex] is T)
				{
					cursor.MutableDataValue.ValidValue = (T)values[rowIndex];
				}
				else
				{
					cursor.MutableDataValue.SetNullValue();
				}
				return true;
			}

			protected override void ResetCore()
			{
				// Returns to the before-first position so the rows can be read again from the
				// start.
				rowIndex = -1;
			}
		}
	}

	/// <summary>
	/// Accumulates one input's state as JSON, starting with the "included" flag. Setters that use
	/// Add and setters that use the indexer may target the same key, for example "tableName", which
	/// is written by SetColumnNames, SetColumnSearch, SetDataTable and SetDataTableName.
	/// </summary>
	internal sealed class DataFunctionInputStateBundle
	{
		private readonly JsonBundle bundle;

		public DataFunctionInputStateBundle(bool included)
		{
			bundle = new JsonBundle {{"included", included}};
		}

		public void SetColumnDropdownInfo(IList<QualifiedName> columnNames, List<string> availableColumns)
		{
			// Keeps the first of equally long names because the comparison is strict. An empty
			// list gives the empty string.
			var longestName = availableColumns.Aggregate(string.Empty,
				(longest, c) => c.Length > longest.Length ? c : longest);
			var dropdownInfo = new JsonBundle {["columnCount"] = availableColumns.Count, ["longestName"] = longestName};
			bundle["columnDropdownInfo"] = dropdownInfo;

			// Per-column dropdown entries are produced only for three or fewer columns. IndexOf
			// gives -1 for a column not among the available names. For example, the columns A and
			// Z with available names [A, B] give the indexes 0 and -1.
			if (columnNames.Count <= 3)
			{
				var dropdowns = new List<JsonBundle>();
				dropdownInfo["dropdowns"] = dropdowns;
				foreach (var column in columnNames)
				{
					var ix = availableColumns.IndexOf(column.Name);
					dropdowns.Add(new JsonBundle
					{
						["initialColumnName"] = column.Name,
						["initialColumnIx"] = ix,
					});
				}
			}
		}

		public void SetColumnNames(IList<QualifiedName> columnNames)
		{
			bundle["columnCount"] = columnNames.Count;
			// columnName is null for an empty list. tableName comes only from the first name, and
			// only when that name has a table.
			bundle["columnName"] = columnNames.FirstOrDefault()?.Name;
			if (columnNames.Count > 0 && columnNames[0].HasTableName)
			{
				bundle["tableName"] = columnNames[0].TableName;
			}
		}

		public void SetColumnSearch(DataManager dataManager, string tableName, string searchExpression)
		{
			bundle["tableName"] = tableName;
			bundle["searchExpression"] = searchExpression;
			// columnCount is set only when the table exists. Otherwise only the table name and
			// search text are recorded.
			if (dataManager.Tables.TryGetValue(tableName, out var table))
			{
				bundle["columnCount"] = table.Columns.FindAll(searchExpression).Count();
			}
		}

		public void SetDataTable(DataTable dataTable)
		{
			// A missing table is flagged as noTableReference instead of being given a table name.
			if (dataTable != null)
			{
				bundle.Add("tableName", dataTable.Name);
			}
			else
			{
				bundle.Add("noTableReference", true);
			}
		}

		public void SetDataTableName(string dataTableName)
		{
			bundle.Add("tableName", dataTableName);
		}

		public void SetError(string message, bool hasMissingSelection)
		{
			bundle.Add("errorMessage", message);
			bundle.Add("missingSelection", hasMissingSelection);
		}

		public void SetExpression(string expression)
		{
			bundle.Add("expression", expression);
		}

		public void SetId(Guid id)
		{
			bundle.Add("id", id);
		}

		public void SetInputType(DataFunctionInputType inputType)
		{
			bundle.Add("inputType", inputType.ToString());
		}

		public void SetLabel(string label)
		{
			bundle.Add("label", label);
		}

		public void SetDescription(string description)
		{
			bundle.Add("description", description);
		}

		public void SetEnum(JsonBundle[] enumEntries)
		{
			bundle.Add("enum", enumEntries);
		}

		public void SetLimiting(bool includeActiveFiltering, IList<DataSelection> selections, ExecutionStatus status)
		{
			// The text depends on the count. Two or more missing selections give a text formatted
			// with the count, exactly one gives the singular text, and none gives null. The
			// tooltip carries the status message only when at least one selection is missing.
			var missingSelectionsErrorText = status.MissingSelectionsCount > 1
				? Localization.Format(Properties.Resources.DataFunctionMissingSelections, status.MissingSelectionsCount)
				: (status.MissingSelectionsCount == 1 ? Properties.Resources.DataFunctionMissingSelection : null);
			var missingSelectionsErrorTooltip = status.MissingSelectionsCount > 0 ? status.UserMessage : null;
			// Filtering and marking selections are split by their runtime type. Selections of any
			// other kind appear in neither list.
			bundle.Add("limiting", new JsonBundle
			{
				["includeActiveFiltering"] = includeActiveFiltering,
				["filterings"] = selections.OfType<DataFilteringSelection>().Select(sel => sel.Name).ToArray(),
				["markings"] = selections.OfType<DataMarkingSelection>().Select(sel => sel.Name).ToArray(),
				["missingSelectionsErrorText"] = missingSelectionsErrorText,
				["missingSelectionsErrorTooltip"] = missingSelectionsErrorTooltip,
			});
		}

		/// <summary>
		/// The same missing-property text goes into the error, the property name and the tooltip.
		/// </summary>
		public void SetPropertNotFound()
		{
			bundle.Add("errorMessage", Properties.Resources.DataFunctionMissingPropertyValue);
			bundle["propertyName"] = Properties.Resources.DataFunctionMissingPropertyValue;
			bundle["propertyTooltip"] = Properties.Resources.DataFunctionMissingPropertyValue;
		}

		/// <summary>
		/// The name and tooltip are written first, so they remain even when the container is null
		/// or the property lookup fails. A non-blank description is appended to the tooltip after
		/// two line breaks. formattedValue stays empty when the property has no value.
		/// </summary>
		public void SetProperty(DataPropertyContainer properties, string propertyName, string tooltip, INodeContext context)
		{
			bundle["propertyName"] = propertyName;
			bundle["propertyTooltip"] = tooltip;
			var registry = context.GetService<DataManager>().Properties;
			if (properties == null || !properties.TryGetDataProperty(registry, propertyName, out DataProperty property)) return;
			if (!string.IsNullOrWhiteSpace(property.Description))
			{
				bundle["propertyTooltip"] = tooltip + "\n\n" + property.Description;
			}

			var formattedValue = string.Empty;
			if (properties.PropertyExists(registry, propertyName) && properties.HasPropertyValue(registry, propertyName))
			{
				var value = properties.GetProperty(registry, propertyName);
				formattedValue = property.DataType.Formatter.Format(value);
			}
			bundle["value"] = new JsonBundle
			{
				["formattedValue"] = formattedValue,
				["dataType"] = property.DataType.Name,
			};
		}

		public void SetValidValue(DataValue value)
		{
			// Rejects values that are not valid before formatting, because ValidValue is read
			// next.
			Robustness.Validate(value.HasValidValue, "The value is not valid");
			bundle["value"] = new JsonBundle
			{
				["formattedValue"] = value.DataType.Formatter.Format(value.ValidValue),
				["dataType"] = value.DataType.Name,
			};
		}

		/// <summary>
		/// Reports an empty formatted value but still names the allowed type.
		/// </summary>
		public void SetInvalidValue(DataType allowedDataType)
		{
			bundle["value"] = new JsonBundle
			{
				["formattedValue"] = string.Empty,
				["dataType"] = allowedDataType.Name,
			};
		}

		public void SetDataViewState(JsonBundle dataViewState)
		{
			bundle["dataView"] = dataViewState;
		}

		public void SetBooleanDefaultValue(bool value)
		{
			bundle["booleanDefaultValue"] = value;
		}

		public void SetMinItems(uint minItems)
		{
			bundle["minItems"] = minItems;
		}

		public void SetMaxItems(uint maxItems)
		{
			// UInt32.MaxValue acts as the unbounded case, so the key is left out entirely.
			if (maxItems < UInt32.MaxValue)
			{
				bundle["maxItems"] = maxItems;
			}
		}

		public void SetUniqueItems(bool uniqueItems)
		{
			bundle["uniqueItems"] = uniqueItems;
		}

		/// <summary>
		/// Returns the same bundle instance, not a snapshot, so any setter called afterwards
		/// changes what the caller holds.
		/// </summary>
		public JsonBundle ToBundle()
		{
			return bundle;
		}
	}
}
