using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.ConversionExpressions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a column of data, which consists of <see cref="DataValue"/> objects, and
	/// a set of data properties.
	/// </summary>
	/// <remarks>
	/// <see cref="DataColumn"/> objects are always sitting in a <see cref="DataTable"/>, and
	/// they are referred to from bindings, filtering schemes, joins, etc.
	/// </remarks>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(59, 0)]
	[PersistenceCompatibilityFieldAdded(21, 0, "DataOverviewColumnMode", typeof(DataOverviewColumnMode))]
	[PersistenceCompatibilityFieldAdded(24, 0, "Visible", typeof(bool?))]
	[PersistenceCompatibilityFieldAdded(45, 0, "DisplayValueSettings", typeof(DisplayValueSettings))]
	[PersistenceCompatibilityFieldRemoved(59, 0, "DataOverviewColumnMode", typeof(DataOverviewColumnMode))]
	public sealed class DataColumn: DocumentNode, IDataColumn, INamable, ISearchablePropertyContainer, IDataPropertyContainer, IDataPropertiesAccessor, IRowValueProvider, IDependentComponent
	{
		readonly Guid id;
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			[DoNotUseOutsideAssembly]
			internal PropertyNames()
			{
			}

			///	<summary>
			/// The data type of the column.
			/// </summary>
			[ApiVersion("7.5.0")]
			public static readonly PropertyName DataType = CreatePropertyName("DataType");

			/// <summary>
			/// The name of the column.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Name = CreatePropertyName("Name");

			/// <summary>
			/// The properties of the column.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Properties = CreatePropertyName("Properties");

			/// <summary>
			/// The values of the column.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName RowValues = CreatePropertyName("RowValues");

			/// <summary>
			/// The data hierarchy of the column, if any.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Hierarchy = CreatePropertyName("Hierarchy");

			/// <summary>
			/// Whether the column is valid.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName IsValid = CreatePropertyName("IsValid");

			/// <summary>
			/// Whether the column is visible.
			/// </summary>
			[ApiVersion("7.6.0")]
			public static readonly PropertyName Visible = CreatePropertyName("Visible");

#pragma warning disable CS0419 // Ambiguous reference in cref attribute

			/// <summary>
			/// The underlying column implementation that the <see cref="RowValues"/> or <see cref="Hierarchy"/> in this column originates from.
			/// </summary>
			/// <remarks>
			/// Multiple data columns can refer to the same implementation column, as for instance when slicing the data.
			/// The implementation column is then the same between slices, while the data column itself is not.
			/// Calculated columns typically have <c>null</c> for this pointer since they don't originate from any underlying
			/// column.
			/// For columns defined on an underlying column, the implementation column tells you where it ultimately comes
			/// from.
			/// </remarks>
			internal static readonly PropertyName ImplementationColumn = CreatePropertyName("ImplementationColumn");
			internal static readonly PropertyName ImplementationHierarchy = CreatePropertyName("ImplementationHierarchy");
			internal static readonly PropertyName PartialHierarchy = CreatePropertyName("PartialHierarchy");
			internal static readonly PropertyName Source = CreatePropertyName("Source");
			internal static readonly PropertyName HashValue = CreatePropertyName("HashValue");
			internal static readonly PropertyName HashValuePre50 = CreatePropertyName("HashValuePre50");

#pragma warning restore CS0419 // Ambiguous reference in cref attribute

			internal static readonly PropertyName MinAndMax2 = CreatePropertyName("MinAndMax2");
			internal static readonly PropertyName DistinctKeys2 = CreatePropertyName("DistinctKeys2");
			internal static readonly PropertyName Category = CreatePropertyName("Category");
			internal static readonly PropertyName Values = CreatePropertyName("Values");

			/// <summary>
			/// 　Display settings for this column.
			/// </summary>
			[ApiVersion("10.9.0")]
			public static readonly PropertyName DisplayValueSettings = CreatePropertyName("DisplayValueSettings");
		}

		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}
			public static readonly PropertyName ExternalName = CreatePropertyName("ExternalName");
			public static readonly PropertyName ExternalId = CreatePropertyName("ExternalId");
			public static readonly PropertyName Id = CreatePropertyName("Id");

			/// <summary>
			/// If true, distinct values and row indices are cached in addition to the column.
			/// Particularly important for having fast bindings including sorting and aggregation.
			/// </summary>
			public static readonly PropertyName SortColumnValues = CreatePropertyName("SortColumnValues");
		}

		private readonly UndoableProperty<DataColumnImpl> source;
		private readonly UndoableProperty<string> name;
		[NonSerialized]
		private readonly RuntimeProperty<HashValue> hashValue;
		[NonSerialized]
		private readonly RuntimeProperty<HashValue> hashValuePre50;
		private readonly UndoableProperty<string> externalId;
		private readonly UndoableProperty<string> externalName;
		private readonly UndoableProperty<DataColumnValues> values;
		private readonly UndoableProperty<DataType> dataType;
		private readonly UndoableProperty<bool?> visible;
		private readonly DisplayValueSettings displayValueSettings;
		private readonly RuntimeProperty<ColumnCategory> category;

		internal DataColumn(string name, DataColumnImpl dataColumn, bool isExternal, bool isStreaming)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			Robustness.ValidateArgumentNotNull("dataColumn", dataColumn);
			id = Guid.NewGuid();
			CreateProperty(PropertyNames.Source, out source, dataColumn);
			CreateProperty(PropertyNames.Name, out this.name, name);
			CreateProperty(PrivatePropertyNames.ExternalId, out externalId, (string)null);
			CreateProperty(PrivatePropertyNames.ExternalName, out externalName, (string)null);
			CreateProperty(PropertyNames.DataType, out dataType, null);
			CreateProperty(PropertyNames.Visible, out visible, null);
			CreateReadOnlyProperty(PropertyNames.DisplayValueSettings, new DisplayValueSettings(), out displayValueSettings);
			CreateProperty(PropertyNames.Values, out values, DataColumnValues.Create(isExternal, dataColumn is IHierarchyColumnImpl, isStreaming));
			InitRuntimeProperties(out hashValue, out hashValuePre50, out category);
		}

		/// <summary>
		/// Fields absent from older persisted versions are created with defaults. Values stays null
		/// for versions before 36, and ResolveCompatibility fills it in later.
		/// </summary>
		private DataColumn(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Source, out source);
			DeserializeProperty(info, context, PropertyNames.Name, out name);
			PersistenceVersionAttribute persistedVersion = GetPersistedVersion(info, context, typeof(DataColumn));
			// Visible was added in ZALVINIA 7.6, so it may not exist
			if (persistedVersion.IsLessThan(24, 0))
			{
				CreateProperty(PropertyNames.Visible, out visible, null);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.Visible, out visible);
			}
			// Before version 21 the data type was stored as a read-only property. It is read that
			// way and then rewrapped as an undoable property.
			if (persistedVersion.IsLessThan(21, 0))
			{
				DataType backingVar;
				DeserializeReadOnlyProperty(info, context, PropertyNames.DataType, out backingVar);
				CreateProperty(PropertyNames.DataType, out dataType, backingVar);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.DataType, out dataType);
			}
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, out id);
			DeserializeProperty(info, context, PrivatePropertyNames.ExternalName, out externalName);
			DeserializeProperty(info, context, PrivatePropertyNames.ExternalId, out externalId);


			// Added 8.3
			if (persistedVersion.IsLessThan(36, 0))
			{
				// if the datacolumn was created before 8.3 this will never get filled in
				// we want to keep this null, so we can tell it is a legacy column
				CreateProperty(PropertyNames.Values, out values, null);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.Values, out values);
			}

			// Added 9.4
			if (persistedVersion.IsLessThan(45, 0))
			{
				CreateReadOnlyProperty(PropertyNames.DisplayValueSettings, new DisplayValueSettings(), out displayValueSettings);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PropertyNames.DisplayValueSettings, out displayValueSettings);
			}
			
			InitRuntimeProperties(out hashValue, out hashValuePre50, out category);
		}

		/// <summary>
		/// Gets or sets the name of this column.
		/// </summary>
		/// <remarks>
		/// Column names are case insensitive; and any two columns in a DataTable must not have
		/// the same name. Column names cannot begin with the substring "Hierarchy.". Whenever
		/// an attempt is made to set an invalid name, an <see cref="System.ArgumentException"/>
		/// is thrown.
		///
		/// <para/>
		/// Renaming a column in a DataTable also renames every reference to that column to use the
		/// new name.
		/// </remarks>
		[ApiVersion("2.0")]
		public string Name
		{
			get { return name.Value; }
			[ApiVersion("2.0")]
			set
			{
				NameString.ValidateNameArgument("value", value);
				if (name.Value == value)
					return;

				// A rename that only changes letter case skips the uniqueness check, because names
				// are compared case-insensitively and the column would otherwise collide with
				// itself.
				if (!NameString.AreEquivalentNameStrings(name.Value, value) && !Context.GetAncestor<DataColumnCollection>().IsValidName(value))
				{
                    throw new ArgumentException(Localization.FormatInvariant("The name '{0}' already exists in the column collection.", value), "value");
				}
				if (value.StartsWith("Axis.", StringComparison.OrdinalIgnoreCase))
				{
                    throw new ArgumentException(Localization.FormatInvariant("The name '{0}' starts with Axis.", value), "value");
				}
				if (value.StartsWith("Hierarchy.", StringComparison.OrdinalIgnoreCase))
				{
                    throw new ArgumentException(Localization.FormatInvariant("The name '{0}' starts with Hierarchy.", value), "value");
				}
				
				Transactions.ExecuteTransaction(() =>
				{
					// Log the renaming as an info value.  We let the dependency processing handle the actual renaming of any dependent objects.
					var table = Context.GetAncestor<DataTable>();
					Dictionary<string, string> renamedColumns;
					// Renames made in one transaction are collected per table, keyed by old name.
					// Dependency processing uses this map to rename references, so the map has to
					// be written before name changes.
					if (!TransactionContext.TryGetInfo(table, "RenamedColumns", out renamedColumns))
						renamedColumns = new Dictionary<string, string>();
					renamedColumns[name.Value] = value;
					TransactionContext.SetInfo(table, "RenamedColumns", renamedColumns);
					name.Value = value;
				});
			}
		}

		/// <summary>
		/// Gets the name, formatted for safe embedding in a parseable expression, as explained in <see cref="ExpressionUtilities.EscapeIdentifier"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public string NameEscapedForExpression
		{
			get { return ExpressionUtilities.EscapeIdentifier(Name); }
		}

		/// <summary>
		/// Gets a value indicating whether the column is valid.
		/// </summary>
		/// <remarks>
		/// To determine whether an operation may throw an <see cref="InvalidDataTableException"/>,
		/// use the <see cref="DataTable.IsValid"/> property.
		/// </remarks>
		/// <seealso cref="DataTable.IsValid"/>
		[ApiVersion("2.0")]
		public bool IsValid => Source.IsValid;

		/// <summary>
		/// Gets the properties of this column.
		/// </summary>
		/// <remarks>
		/// This including underlying data formatter and other display properties.
		/// </remarks>
		[ApiVersion("2.0")]
		public DataColumnProperties Properties => PropertiesCompute();

		/// <summary>
		/// The row values in this columns.
		/// </summary>
		/// <remarks>
		/// Accessing the RowValues is a poor performing operation and can seriously affect timings.
		/// </remarks>
		[ApiVersion("2.0")]
		public DataValueCollection RowValues => RowValuesCompute();

		/// <summary>
		/// Gets a scale of unique labels and the rows belonging to them, if this is a column with
		/// hierarchical data. Otherwise, you get <c>null</c>.
		/// </summary>
		[ApiVersion("2.0")]
		public DataHierarchy Hierarchy => Source.Hierarchy;

		/// <summary>
		/// The storage type and value type for the values in the column.
		/// </summary>
		[ApiVersion("7.5.0")]
		public DataType DataType
		{
			get
			{
				// If we are evaluating a column query, and the data type of the table producer is not yet set internally
				// then mark the table producer as pending. Break out the conditions to more readable code.
				if (ApplicationThread.ApplicationThreadOfCurrentThread != null)
				{
					bool markTableProducerAsPending = true;
					// Column evaluation is only marked pending when the producer behind it is not
					// already known to be loading. Producers found in the PendingProducers set of
					// the load transaction already have their data type set, so forcing the
					// invariant again is skipped for them.
					if (TransactionContext.TryGetInfo(DataManager.LoadTransactionMarker, "PendingProducers",
						out HashSet<DataColumnProducer> pendingProducers) == true)
					{
						//If we have a pending data column producer -- we know that the DataType has already been set on the producer.
						if (Source.Producer != null)
						{
							// If this producer data type is in the pending queue exit
							if (pendingProducers.Contains(Source.Producer))
							{
								markTableProducerAsPending = false;
							}
							// If we have other source type - let's just check if the table.Producer should be in the queue.
							else if (Source.Producer.IsTableProducer == false)
							{
								// Always look it up in the ancestor, as when we set the dataType on the column we don't have one of those
								// when constructing the column.
								// DataColumnMethods that don't request datatype will not enter into here. We will only have issues
								// with table producers that return partial column sets - which in the normal case would be an error
								// anyways.
								markTableProducerAsPending = pendingProducers.Contains(
									Context.GetAncestor<DataTable>().Producer) == false;
							}
						}
						else
						{
							markTableProducerAsPending =
								pendingProducers.Contains(Context.GetAncestor<DataTable>().Producer) == false;
						}
					}
					if (markTableProducerAsPending)
					{
						// Forces SyncDataType to run, so that dataType holds a current value
						// before it is read below.
						EnsureInvariantHolds(PropertyNames.DataType);
					}
				}

				// An explicit or synced data type takes precedence. Hierarchy columns fall back to
				// String, and any other column falls back to the type of its implementation
				// column.
				if (dataType.Value != null)
					return dataType.Value;
				if (IsHierarchyColumn)
					return DataType.String;

				return ImplementationColumn.Properties.DataType;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether or not the column is visible to the user.
		/// </summary>
		[ApiVersion("7.6.0")]
		public bool Visible
		{
			[ApiVersion("7.6.0")]
			get
			{
				if (visible.Value.HasValue)
					return visible.Value.Value;

				// The following check would have been better to perform on the DataPropertyContainer of the column,
				// but this is not available when the Context is not yet available.
				//
				// The DataColumn has its own datatype, because we want to keep our own overridden setting. But we need to
				// put the setting in the data properties as well, so that the producer can get it at evaluation time. This
				// means that we can piggyback on the evaluation to check for "Elteno.HideInUI" if visible has not been
				// explicitly set, and who knows, this could be useful to other column properties later as well.
				if (!Context.GetAncestor<DataTable>().IsExternal)
					return true;
				// For external tables without an explicit Visible setting, the Elteno.HideInUI
				// property decides. A value that is not a valid boolean leaves the column visible.
				if(Values.TryGetProperty("Elteno.HideInUI", out string hiddenText))
				{
					if(bool.TryParse(hiddenText, out bool hidden))
					{
						return hidden == false;
					}
				}

				return true;
			}
			[ApiVersion("7.6.0")]
			set { visible.Value = value; }
		}

		/// <summary>
		/// False when visibility was never set. Only an explicit false counts as hidden.
		/// </summary>
		internal bool ExplicitlyHidden => visible.Value == null ? false : !visible.Value.GetValueOrDefault(); 

		string INamable.Name => Name;
		
		IEnumerable<string> IDataPropertiesAccessor.PropertyNames => ((IDataPropertiesAccessor)Source).PropertyNames;

		internal Cxx.DistinctValues DistinctValues
		{
			get
			{
				var thisColumn = Source.ImplementationColumn;
				if (thisColumn == null)
					throw ExceptionHelper.InvalidOperation("Asking for distinct values on something that is not a column does not make sense");

				return thisColumn.DistinctValues;
			}
		}

		internal DataColumnValues Values
		{
			get
			{
				EnsureInvariantHolds(PropertyNames.Values);
				return values.Value;
			}
		}

		internal bool AllowChangeDataType
		{
			get { return Source is SourceColumnImpl && !Context.GetAncestor<DataTable>().IsExternal && DataType != DataType.Binary; }
		}
		internal bool AllowReplaceNullValues
		{
			get { return Source is SourceColumnImpl && !Context.GetAncestor<DataTable>().IsExternal; }
		}

		internal bool AllowCustomSortOrder
		{
			get
			{
				if (Properties.DataType != DataType.String || Properties.ColumnType == DataColumnType.Hierarchy || Properties.ColumnType == DataColumnType.Mask)
					return false;
				DistinctKeys distinctKeys = null;
				if (!Values.IsExternal || Values.IsDistinctKeysMaterialized)
				{
					distinctKeys = Values.DistinctKeys2;
				}

				// Custom order is allowed for at most 1000 distinct keys. When the keys are not
				// materialized for an external column, the count is not computed and the order is
				// allowed.
				bool result = distinctKeys?.HasCountLessThan(1001) ?? true;
				return result;
			}
		}

		internal Cxx.InternalRowValues InternalRowValues
		{
			get
			{
				var thisColumn = Source.ImplementationColumn;
				if (thisColumn == null)
					throw ExceptionHelper.InvalidOperation("Asking for internal row values on something that is not a column does not make sense");

				return thisColumn.InternalRowValues;
			}
		}

		internal QualifiedName QualifiedName
		{
			get
			{
				DataTable table = Context.GetAncestor<DataTable>();
				return new QualifiedName(Name, table.Name);
			}
		}

		internal string EscapedQualifiedName
		{
			get
			{
				DataTable table = Context.GetAncestor<DataTable>();
				return ExpressionUtilities.EscapeQualifiedName(Name, table.Name);
			}
		}

		internal string ExternalName
		{
			get { return externalName.Value; }
			set { externalName.Value = value; }
		}

		internal string ExternalId
		{
			get { return externalId.Value; }
			set { externalId.Value = value; }
		}

		/// <summary>
		/// Gets the display settings for displaying this column.
		/// </summary>
		[ApiVersion("10.9.0")]
		public DisplayValueSettings DisplayValueSettings => displayValueSettings;

		/// <summary>
		/// Throws on the first rule broken. The expression must be a String result, use only row
		/// methods, refer to at least one column from a single table, and have no alias. Cube
		/// tables are rejected, and streaming tables are rejected when allowStreaming is false.
		/// Licenses are checked last.
		/// </summary>
		internal static void ValidateDisplayValueExpression(DataTable table, ColumnExpressionParsed cep, bool allowStreaming = true)
		{
			if (table.IsExternalCube)
				throw ExceptionHelper.NotSupported("Columns in cubes do not support display value expressions.");

			cep = cep.QualifyNames(table.Name);
			var tableNames = cep.TableNames;
			if (tableNames.Count > 1)
			{
				throw ExceptionHelper.SetUserMessage(new ExpressionException("Display value expressions cannot refer to multiple tables."),
					Resources.DisplayValueExpression_MultipleTables);
			}

			var contextQualified = new QualifiedTypeCheckContext(
				table.Context.GetAncestor<DataManager>(),
				null);
			// An expression that names no table uses the owning table.
			var name = tableNames.FirstOrDefault() ?? table.Name;
			if (cep.ColumnNamesQualified.Count == 0)
			{
				throw ExceptionHelper.SetUserMessage(new ExpressionException("Display value expressions must contain at least one column."),
					Resources.DisplayValueExpression_NoColumns);
			}

			if (cep.Alias != null)
			{
				throw ExceptionHelper.SetUserMessage(new ExpressionException("Display value expressions must not have an alias."),
					Resources.DisplayValueExpression_Alias);
			}

			var typechecked = cep.CreateTypecheckedExpression(contextQualified, name);
			if (!typechecked.ContainsOnlyRowMethods())
			{
				throw ExceptionHelper.SetUserMessage(new ExpressionException("Only row methods can be used in display value expressions."),
					Resources.DisplayValueExpression_RowMethods);
			}

			if (contextQualified.TryGetDataTable(name, out var referencedTable))
			{
				if (referencedTable.IsExternalCube)
				{
					throw ExceptionHelper.SetUserMessage(new ExpressionException("Columns from cubes cannot be used in display value expressions."),
						Resources.DisplayValueExpression_Cube);
				}

				if (allowStreaming == false && referencedTable.IsContinuousStreaming)
				{
					throw ExceptionHelper.SetUserMessage(
						new ExpressionException("Columns from streaming tables cannot be used in display value expressions."),
						Resources.DisplayValueExpression_Streaming);
				}
			}

			if (typechecked.ReturnType.DataType != DataType.String)
			{
				throw ExceptionHelper.SetUserMessage(new ExpressionException("Display value expressions must be of type String."),
					Resources.DisplayValueExpression_String);
			}
			typechecked.ValidateLicenses(table.Context.GetService<LicenseManager>());
		}

		internal DataType OriginalDataType => Source.OriginalDataType;
		internal IDataFormatter OriginalFormatter => Source.OriginalFormatter;

		internal DataType DataTypeNoEvaluation
		{
			get
			{
				if (dataType.Value != null)
					return dataType.Value;
				if (IsHierarchyColumn)
					return DataType.String;
				return null;
			}
		}

		/// <summary>
		/// Gets the data property container of this data column.
		/// </summary>
		internal DataPropertyContainer DataPropertyContainer => Source.DataPropertyContainer;

		internal DataColumnImpl Source
		{
			get
			{
				return this.source.Value;
			}
			set
			{
				this.source.Value = value;
			}
		}
			
		internal HashValue HashValue => hashValue.Value;
		internal HashValue HashValuePre50 => hashValuePre50.Value;
		internal CxxDataColumn ImplementationColumn => Source.ImplementationColumn;

		internal void TryCacheDistinctValues()
		{
			var cxxColumn = ImplementationColumn;
			if(cxxColumn != null)
			{
				bool result = cxxColumn.DistinctValues.HasCountLargerThan(Properties.DataType.AutoIndexUniqueValueCount);
			}
		}


		internal Guid Id => id;
		
		/// <summary>
		/// The category that is assigned on this column via the DXP APIs, or
		/// <see cref="ColumnCategory.Automatic"/> if no such category is assigned.
		/// </summary>
		internal ColumnCategory AssignedCategory
		{
			get
			{
				string categoryText;
				if (Properties.TryGetProperty("EltenoCategory", out categoryText)
					&& string.IsNullOrEmpty(categoryText) == false
					&& Enum.TryParse(categoryText, true, out ColumnCategory category)
					&& IsValidCategoryForColumn(category))
				{
					return category;
				}
				return ColumnCategory.Automatic;
			}
		}
		
		internal ColumnCategory DefaultCategory
		{
			get
			{
				string categoryText;
				if (Properties.TryGetProperty("EltenoDefaultCategory", out categoryText)
					&& string.IsNullOrEmpty(categoryText) == false
					&& Enum.TryParse(categoryText, true, out ColumnCategory category)
					&& IsValidCategoryForColumn(category))
				{
					return category;
				}
				return ColumnCategory.Automatic;
			}
		}

		/// <summary>
		/// The effective category of this column, which is the first of:
		/// * <see cref="AssignedCategory"/> if it is not <see cref="ColumnCategory.Automatic"/>
		/// * <see cref="DefaultCategory"/> if it is not <see cref="ColumnCategory.Automatic"/>
		/// * Automatically calculated value.
		/// </summary>
		/// <remarks>
		/// The category may be changed: Either via explicitly setting it, in which case the explicitly given
		/// category is validated, or implicitly, if the data type, the properties or the primary key of the
		/// table change, in which case the effective category may change silently.
		/// </remarks>
		internal ColumnCategory Category
		{
			get { return category.Value; }
			set
			{
				Properties.SetProperty("EltenoCategory", value.ToString());
			}
		}

		internal bool IsDerivedColumn => Source.IsDerivedColumn;

		/// <summary>
		/// Returns true if the column doesn't have a custom sort order.
		/// </summary>
		internal bool IsStandardSortOrder => IsNaturalSortOrder == false && IsCustomSortOrder == false;

		/// <summary>
		/// Returns true if the column is using a custom sort order.
		/// </summary>
		internal bool IsCustomSortOrder => Properties.Comparer is ListComparer<string>;

		/// <summary>
		/// Returns true if the column is using a natural numeric sort order.
		/// </summary>
		internal bool IsNaturalSortOrder => Properties.Comparer is NaturalStringComparer;


		internal bool IsDeletable => !Values.IsExternal || IsDerivedColumn;

		internal IList<ConversionExpression> ConversionExpressions => Source.ConversionExpressions;

		internal bool IsHierarchyColumn => Source is IHierarchyColumnImpl;

		[ApiVersion("2.0")]
		public override string ToString() => Name;

		/// <summary>
		/// Gets a typed interface for this data column.
		/// </summary>
		[ApiVersion("2.0")]
		public T As<T>()
		{
			// Only these wrapper types are supported; any other T throws
			// InvalidOperationException.
			if (typeof(T) == typeof(CalculatedColumn))
				return (T)(object)new CalculatedColumn(this);
			if (typeof(T) == typeof(TagsColumn))
				return (T)(object)new TagsColumn(this);
			if (typeof(T) == typeof(ResultColumn))
				return (T)(object)new ResultColumn(this);
			if (typeof(T) == typeof(HierarchyColumn))
				return (T)(object)new HierarchyColumn(this);
			if (typeof(T) == typeof(CxxDataColumn))
				return (T)(object)ImplementationColumn;
			throw new InvalidOperationException("Invalid type.");
		}

		object ISearchablePropertyContainer.GetPropertyValue(string propertyName)
		{
			if ("distinctvaluecount".Equals(propertyName, StringComparison.OrdinalIgnoreCase))
			{
				var col = ImplementationColumn;
				return col != null && col.DistinctValues.TryGetCountFast(out int count) ? (object)count : (object)null;
			}
			return ((IDataPropertiesAccessor)Source).GetProperty(propertyName);
		}
		bool ISearchablePropertyContainer.HasPropertyValue(string propertyName)
		{
			// The distinct value count is always reported as present, even though GetPropertyValue
			// may return null when no fast count is available.
			if("distinctvaluecount".Equals(propertyName, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			return ((IDataPropertiesAccessor)Source).GetProperty(propertyName) != null;
		}

		IEnumerable<string> IDataPropertiesAccessor.GetPropertyNames(IDataPropertyRegistry propertyRegistry)
		{
			return ((IDataPropertiesAccessor) Source).GetPropertyNames(propertyRegistry);
		}

		object IDataPropertiesAccessor.GetProperty(IDataPropertyRegistry propertyRegistry, string name)
		{
			return ((IDataPropertiesAccessor) Source).GetProperty(propertyRegistry, name);
		}

		bool IDataPropertiesAccessor.PropertyExists(IDataPropertyRegistry propertyRegistry, string name)
		{
			return ((IDataPropertiesAccessor) Source).PropertyExists(propertyRegistry, name);
		}

		bool IDataPropertiesAccessor.HasPropertyValue(IDataPropertyRegistry propertyRegistry, string name)
		{
			return ((IDataPropertiesAccessor) Source).HasPropertyValue(propertyRegistry, name);
		}

		void IDataPropertyContainer.SetProperty(string propertyName, object propertyValue)
		{
			((IDataPropertyContainer)Source).SetProperty(propertyName, propertyValue);
		}

		object IDataPropertiesAccessor.GetProperty(string propertyName)
		{
			return ((IDataPropertiesAccessor)Source).GetProperty(propertyName);
		}

		bool IDataPropertiesAccessor.PropertyExists(string propertyName)
		{
			return ((IDataPropertiesAccessor)Source).PropertyExists(propertyName);
		}

		bool IDataPropertiesAccessor.HasPropertyValue(string propertyName)
		{
			return ((IDataPropertiesAccessor)Source).HasPropertyValue(propertyName);
		}

		DataColumnSignature IRowValueProvider.DataColumnSignature => new DataColumnSignature(Properties);

		DataValue IRowValueProvider.GetValue(int rowIndex)
		{
			return RowValues.GetValue_POOR_PERFORMANCE(rowIndex);
		}

		Trigger IRowValueProvider.GetValuesChangedTrigger()
		{
			return Trigger.CreatePropertyTrigger(this, PropertyNames.RowValues);
		}

		bool IDependentComponent.ShouldBePresentInCycleDescriptions => true;
		
		string IDependentComponent.DisplayName => Localization.Format(Data.Properties.Resources.DependentComponentDisplayNameDataColumn, ExpressionUtilities.CreateQualifiedExpression(this));
		
		ICollection<IDependentComponent> IDependentComponent.GetHardDependencies()
		{
			HashSet<IDependentComponent> producers = new HashSet<IDependentComponent>();
			if (Source.Producer != null)
				producers.Add(Source.Producer);
			return producers;
		}

		ICollection<IDependentComponent> IDependentComponent.GetSoftDependencies()
		{
			return new HashSet<IDependentComponent>();
		}

		internal static CxxDataColumn GetImplementationColumn(IDataColumn column)
		{
			var dc = column as DataColumn;
			if (dc != null)
				return dc.AsCxxDataColumn();
			var cc = column as CachedDataColumn;
			if (cc != null)
				return cc.ImplementationColumn;
			return null;
		}

		internal static CxxDataHierarchy GetImplementationHierarchy(IDataColumn column)
		{
			var dc = column as DataColumn;
			if (dc != null)
				return dc.AsHierarchyColumnImpl()?.CxxDataHierarchyImpl;
			var cc = column as CachedHierarchyColumn;
			return cc?.ImplementationHierarchy;
		}

		internal static IDataHierarchyMetaData GetMetadataHierarchy(IDataColumn column)
		{
			var dc = column as DataColumn;
			if (dc != null)
				return dc.GetMetadataHierarchy();
			return GetImplementationHierarchy(column);
		}

		private static HashValue ComputeHashValue(DocumentNode node)
		{
			DataColumn that = (DataColumn)node;
			using (Timing.BeginBlock("DataColumn.HashValueCompute"))
			{
				HashValueBuilder builder = HashValueBuilder.CreateHashValueBuilder();
				builder.Add((IDataColumn)that);
				return builder.Build();
			}
		}

		private static HashValue ComputeHashValuePre50(DocumentNode node)
		{
			DataColumn that = (DataColumn)node;
			using (Timing.BeginBlock("DataColumn.HashValueCompute"))
			{
				HashValueBuilder builder = HashValueBuilder.CreateHashValueBuilder(CompatibilityHashVersion.Pre50);
				builder.Add((IDataColumn)that);
				return builder.Build();
			}
		}

		private static ColumnCategory ComputeColumnCategory(DocumentNode node)
		{
			var column = (DataColumn) node;
			return column.CalculateCategory();
		}

		private static Trigger GetHashValueTrigger(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PropertyNames.RowValues, PropertyNames.Properties);
		}

		private static Trigger GetColumnCategoryTrigger(DocumentNode node)
		{
			var column = (DataColumn) node;
			var propertiesTrigger = Trigger.CreatePropertyTrigger(column, PropertyNames.Properties, PropertyNames.DataType);
			var distinctValuesTrigger = Trigger.CreatePropertyTrigger(column.Context.GetAncestor<DataTable>(), DataTable.PropertyNames.HasValidPrimaryKey, DataTable.PropertyNames.PrimaryKey, DataTable.PropertyNames.ExternalPrimaryKey);
			var valueExpression = Trigger.CreatePropertyTrigger(column.displayValueSettings, Data.DisplayValueSettings.PropertyNames.Expression);
			return Trigger.CreateCompositeTrigger(propertiesTrigger, distinctValuesTrigger, valueExpression);
		}

		private static Trigger GetImplementationHierarchyTrigger(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger(node, DataColumn.PropertyNames.Source, ImplementationHierarchyReferenceTrigger);
		}

		private static Trigger GetPartialHierarchyTrigger(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger(node, DataColumn.PropertyNames.Source, PartialHierarchyReferenceTrigger);
		}

		private static readonly ReferenceTriggerDeclarer<DataColumnImpl> ImplementationHierarchyReferenceTrigger = GetImplementationHierarchyReferenceTrigger;

		private static readonly ReferenceTriggerDeclarer<DataColumnImpl> PartialHierarchyReferenceTrigger = GetPartialHierarchyReferenceTrigger;

		private static Trigger GetImplementationHierarchyReferenceTrigger(DataColumnImpl impl)
		{
			return Trigger.CreatePropertyTrigger(impl, DataColumnImpl.PropertyNames.BaseColumn);
		}

		private static Trigger GetPartialHierarchyReferenceTrigger(DataColumnImpl dataColumnImpl)
		{
			var impl = dataColumnImpl as SourcePartialHierarchyImpl;
			if (impl == null)
				return Trigger.NeverTrigger;
			return Trigger.CreatePropertyTrigger(impl, SourcePartialHierarchyImpl.PropertyNames.PartialHierarchy);
		}

		private static Trigger GetImplementationColumnTrigger(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger(node, PropertyNames.Source, ImplementationColumnReferenceTrigger);
		}

		private static readonly ReferenceTriggerDeclarer<DataColumnImpl> ImplementationColumnReferenceTrigger = GetImplementationColumnReferenceTrigger;

		private static Trigger GetImplementationColumnReferenceTrigger(DataColumnImpl impl)
		{
			return Trigger.CreatePropertyTrigger(impl, DataColumnImpl.PropertyNames.BaseColumn);
		}

		private static Trigger GetPropertiesTrigger(DocumentNode node)
		{
			var sourceTrigger = Trigger.CreateMutablePropertyTrigger<DataColumnImpl>(node, PropertyNames.Source,
				impl => Trigger.CreatePropertyTrigger(impl.DataPropertyContainer, DataPropertyContainer.PropertyNames.Properties)
			);
			var nameTrigger = Trigger.CreatePropertyTrigger(node, PropertyNames.Name, PropertyNames.DataType);
			return Trigger.CreateCompositeTrigger(sourceTrigger, nameTrigger);
		}

		private static Trigger GetRowValuesTrigger(DocumentNode node)
		{
			var tableValuesTrigger = Trigger.CreatePropertyTrigger(node.Context.GetAncestor<DataTable>(), DataTable.PropertyNames.ExternalTableRowValues);
			var sourceTrigger = Trigger.CreateMutablePropertyTrigger(node, PropertyNames.Source, RowValuesReferenceTrigger);

			return Trigger.CreateCompositeTrigger(tableValuesTrigger, sourceTrigger);
		}

		private static readonly ReferenceTriggerDeclarer<DataColumnImpl> RowValuesReferenceTrigger = GetRowValuesReferenceTrigger; 

		private static Trigger GetRowValuesReferenceTrigger(DataColumnImpl impl)
		{
			return impl.RowValuesTrigger();
		}

		private static Trigger GetHierarchyTrigger(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger(node, PropertyNames.Source, HierarchyReferenceTrigger);
		}

		private static readonly ReferenceTriggerDeclarer<DataColumnImpl> HierarchyReferenceTrigger = GetHierarchyReferenceTrigger;
		
		private static Trigger GetHierarchyReferenceTrigger(DataColumnImpl impl)
		{
			return impl.RowValuesTrigger();
		}

		private static Trigger GetIsValidTrigger(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger(node, PropertyNames.Source, IsValidReferenceTrigger);
		}

		private static readonly ReferenceTriggerDeclarer<DataColumnImpl> IsValidReferenceTrigger = GetIsValidReferenceTrigger;

		private static Trigger GetIsValidReferenceTrigger(DataColumnImpl impl)
		{
			return impl.IsValidTrigger();
		}

		private static Trigger GetDataTypeReferenceTrigger(DataColumnImpl impl)
		{
			return impl.DataTypeTrigger;
		}
		private static Trigger GetMinAndMax2Trigger(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger<DataColumnValues>(node, DataColumn.PropertyNames.Values, DataColumnValues.PropertyNames.MinAndMax2);
		}

		private static Trigger GetDistinctKeys2Trigger(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger<DataColumnValues>(node, DataColumn.PropertyNames.Values, DataColumnValues.PropertyNames.DistinctKeys2);
		}

		private void InitRuntimeProperties(out RuntimeProperty<HashValue> hashValueRtp, out RuntimeProperty<HashValue> hashValuePre50Rtp, out RuntimeProperty<ColumnCategory> columnCategory)
		{
			CreateEventRelay(PropertyNames.Properties, PropertiesTrigger);
			CreateEventRelay(PropertyNames.RowValues, RowValuesTrigger);
			CreateEventRelay(PropertyNames.Hierarchy, HierarchyTrigger);
			CreateEventRelay(PropertyNames.IsValid, IsValidTrigger);

			CreateRuntimeProperty(PropertyNames.HashValue, out hashValueRtp, HashValueTrigger, HashValueCompute);
			CreateRuntimeProperty(PropertyNames.HashValuePre50, out hashValuePre50Rtp, HashValueTrigger, HashValueComputePre50);
			CreateRuntimeProperty(PropertyNames.Category, out columnCategory, ColumnCategoryTrigger, ColumnCategoryComputer);
			CreateEventRelay(PropertyNames.ImplementationColumn, ImplementationColumnTrigger);
			CreateEventRelay(PropertyNames.ImplementationHierarchy, ImplementationHierarchyTrigger);
			CreateEventRelay(PropertyNames.PartialHierarchy, PartialHierarchyTrigger);
			CreateEventRelay(PropertyNames.MinAndMax2, GetMinAndMax2Trigger);
			CreateEventRelay(PropertyNames.DistinctKeys2, GetDistinctKeys2Trigger);
		}

		private DataColumnProperties PropertiesCompute()
		{
			return new DataColumnProperties(this);
		}

		private static readonly ReferenceTriggerDeclarer<DataColumnImpl> DataTypeReferenceTrigger = GetDataTypeReferenceTrigger;

		/// <summary>
		/// Unlike AssignedCategory, this does not check whether the stored category is valid for
		/// the current data type.
		/// </summary>
		internal bool IsUserSetCategory()
		{
			string categoryText;
			if (Properties.TryGetProperty("EltenoCategory", out categoryText)
				&& string.IsNullOrEmpty(categoryText) == false
				&& Enum.TryParse(categoryText, true, out ColumnCategory category))
			{
				return category != ColumnCategory.Automatic;
			}

			return false;
		}

		/// <summary>
		/// Keeps dataType in step with Source. It also resets an assigned formatter or comparer
		/// that no longer fits the new type. DataView tables are skipped, and non-external
		/// hierarchy columns are always treated as String.
		/// </summary>
		private void SyncDataType()
		{
			DataTable table = Context.GetAncestor<DataTable>();
			if (table is DataView)
				return;

			if (Source is HierarchyColumnImpl && !table.IsExternal)
			{
				// Issue: ExternalComparer and ExternalFormatter may be out of sync with DataType
				this.dataType.Value = DataType.String;
				return;
			}

			this.dataType.Value = Source.DataType;
			// Skip validation for hierarchies
			if (IsHierarchyColumn)
				return;

			IDataFormatter formatter = Source.AssignedFormatter;
			// Only validate formatter if it is assigned. DataType.String.Format(obj) never fail.
			if (formatter != null)
			{
				// Only an assigned formatter is checked. When it does not fit the type, the type's
				// default formatter replaces it.
				if (!this.dataType.Value.ValidateFormatter(formatter))
				{
					IDataFormatter newFormatter = this.dataType.Value.Formatter;
					// An automatic decimal-digits mode is carried over to the replacement number
					// formatter when that formatter supports it. The clone is sealed with
					// SetReadOnly before it is stored.
					if (formatter is NumberFormatter readOnlyNumberFormatter &&
						readOnlyNumberFormatter.DecimalDigitsMode == DecimalDigitsMode.Auto)
					{
						if (newFormatter is NumberFormatter numberFormatter && numberFormatter.SupportsAutoDecimals)
						{
							numberFormatter = (NumberFormatter)numberFormatter.Clone();
							numberFormatter.DecimalDigitsMode = DecimalDigitsMode.Auto;
							numberFormatter.SetReadOnly();
							newFormatter = numberFormatter;
						}
					}
					Properties.SetProperty("Formatter", newFormatter);
				}
			}

			// ValidateComparer reports a mismatch by throwing InvalidCastException. In that case
			// the assigned comparer is replaced with the type's default comparer.
			try
			{
				var assignedComparer = Source.AssignedComparer;
				if (assignedComparer != null)
					this.dataType.Value.ValidateComparer(assignedComparer);
			}
			catch (InvalidCastException)
			{
				Properties.SetProperty("Comparer", this.dataType.Value.DefaultComparer);
			}
		}

		private DataValueCollection RowValuesCompute()
		{
			var implementationColumn = Source;
			return implementationColumn.RowValues;
		}

		private void SortColumnValues()
		{
			SortColumnValues(asynchronous: true);
		}

		/// <summary>
		/// Reports whether a column's distinct numeric values are evenly spaced. Only the integer,
		/// real, currency, long and single types are examined; every other data type answers false.
		/// </summary>
		internal sealed class EqualDistanceBetweenValuesVisitor :  IDataTypeVisitor<bool>
		{
			private readonly CxxDataColumn column;

			public EqualDistanceBetweenValuesVisitor(CxxDataColumn column)
			{
				this.column = column;
			}

			public bool VisitInteger()
			{
				// The cast goes through object because DistinctValues is not statically typed by
				// element. It only succeeds when the column's storage type matches the visited
				// data type.
				return EqualDistance((DistinctValues<int>) (object) column.DistinctValues, (x, y) => x == y, (x, y) => x - y);
			}

			public bool VisitReal()
			{
				// Floating point gaps are compared with AlmostEqual rather than exact equality, so
				// rounding in the subtraction does not break an otherwise even spacing.
				return EqualDistance((DistinctValues<double>) (object) column.DistinctValues, FloatingPoint.AlmostEqual, (x, y) => x - y);
			}

			public bool VisitCurrency()
			{
				// Decimal gaps are converted to double for the AlmostEqual comparison, so they are
				// compared with the same tolerance as real values.
				return EqualDistance((DistinctValues<decimal>) (object) column.DistinctValues, (x, y) => FloatingPoint.AlmostEqual((double)x, (double)y), (x, y) => x - y);
			}

			public bool VisitLongInteger()
			{
				return EqualDistance((DistinctValues<long>) (object) column.DistinctValues, (x, y) => x == y, (x, y) => x - y);
			}

			public bool VisitSingleReal()
			{
				return EqualDistance((DistinctValues<float>) (object) column.DistinctValues, FloatingPoint.AlmostEqual, (x, y) => x - y);
			}

			/// <summary>
			/// Non-numeric types always report false, because the spacing check only has a meaning
			/// for types that support subtraction.
			/// </summary>
			public bool VisitUndefined()
			{
				return false;
			}

			public bool VisitString()
			{
				return false;
			}

			public bool VisitDate()
			{
				return false;
			}

			public bool VisitDateTime()
			{
				return false;
			}

			public bool VisitTime()
			{
				return false;
			}

			public bool VisitBinary()
			{
				return false;
			}

			public bool VisitBoolean()
			{
				return false;
			}
			
			public bool VisitTimeSpan()
			{
				return false;
			}

			/// <summary>
			/// Returns true when the sequence has fewer than three values, since zero, one or two
			/// values are always evenly spaced. Otherwise the gap between the first two values
			/// becomes the reference, and every later gap must match it under the given comparer.
			/// For example, 2, 5, 8, 11 gives a reference of 3 and passes, while 2, 5, 9 fails.
			/// </summary>
			private static bool EqualDistance<T>(IEnumerable<T> values, Func<T, T, bool> comparer, Func<T, T, T> minus)
			{
				using (IEnumerator<T> enumerator = values.GetEnumerator())
				{
					if (!enumerator.MoveNext())
						return true;
					T previousValue = enumerator.Current;
					if (!enumerator.MoveNext())
						return true;
					T currentValue = enumerator.Current;
					T difference = minus(currentValue, previousValue);
					while (enumerator.MoveNext())
					{
						previousValue = currentValue;
						currentValue = enumerator.Current;
						if (comparer(minus(currentValue, previousValue), difference) == false)
							return false;
					}
				}
				return true;
			}
		}

		private static readonly StatelessPropertyComputer<HashValue> HashValueCompute = ComputeHashValue;
		private static readonly StatelessPropertyComputer<HashValue> HashValueComputePre50 = ComputeHashValuePre50;
		private static readonly StatelessPropertyComputer<ColumnCategory> ColumnCategoryComputer = ComputeColumnCategory;

		private static readonly StatelessDependencyDeclarer HashValueTrigger = GetHashValueTrigger;
		private static readonly StatelessDependencyDeclarer ColumnCategoryTrigger = GetColumnCategoryTrigger;
		private static readonly StatelessDependencyDeclarer ImplementationHierarchyTrigger = GetImplementationHierarchyTrigger;
		private static readonly StatelessDependencyDeclarer PartialHierarchyTrigger = GetPartialHierarchyTrigger;
		private static readonly StatelessDependencyDeclarer ImplementationColumnTrigger = GetImplementationColumnTrigger;
		private static readonly StatelessDependencyDeclarer PropertiesTrigger = GetPropertiesTrigger;
		private static readonly StatelessDependencyDeclarer RowValuesTrigger = GetRowValuesTrigger;
		private static readonly StatelessDependencyDeclarer HierarchyTrigger = GetHierarchyTrigger;
		private static readonly StatelessDependencyDeclarer IsValidTrigger = GetIsValidTrigger;

		private void SyncDataColumnValues()
		{
			var table = Context.GetAncestor<DataTable>();
			values.Value = values.Value.UpdateForNewTable(table.IsExternal, Source is IHierarchyColumnImpl, table.IsContinuousStreaming);
		}

		/// <summary>
		/// The category is resolved in a fixed order: assigned category, then default category,
		/// then geographic properties, then primary key, then display expression, then data type,
		/// and finally content type. Earlier matches win, so reordering these steps changes the
		/// results.
		/// </summary>
		private ColumnCategory CalculateCategory()
		{
			bool HasNonEmptyPropertyValue(string propertyName)
			{
				if(Properties.TryGetProperty(propertyName, out string geoName))
				{
					return string.IsNullOrWhiteSpace(geoName) == false;
				}
				return false;
			}
			var category = AssignedCategory;
			if (category != ColumnCategory.Automatic)
				return category;

			category = DefaultCategory;
			if (category != ColumnCategory.Automatic)
				return category;

			DataType dataType = DataType;

			// A null data type yields Categories and skips the later checks, which dereference
			// dataType.
			if (dataType == null)
				return ColumnCategory.Categories;
			if(HasNonEmptyPropertyValue("MapChart.ColumnTypeId"))
			{
				return ColumnCategory.Location;
			}
			else if(HasNonEmptyPropertyValue("GeocodingHierarchyName") && HasNonEmptyPropertyValue("GeocodingRepresentation") && HasNonEmptyPropertyValue("GeocodingType"))
			{
				return ColumnCategory.Location;
			}

			var table = Context.GetAncestor<DataTable>();
			if (table.PrimaryKeyContains(this))
				return ColumnCategory.Identifiers;
			// An external primary key is matched by column name, because its entries are
			// signatures rather than columns.
			if (table.ExternalPrimaryKeyColumns?.Any(signature => signature.Name == Name) == true)
				return ColumnCategory.Identifiers;

			bool IsWMFContentType(string type)
			{
				return type == "application/x-msmetafile" || type == "application/wmf" || type == "application/x-wmf" || type == "zz-application/zz-winassoc-wmf";
			}

			// A display value expression makes the column display as strings, so its category is
			// Categories whatever the stored type is.
			if (!string.IsNullOrEmpty(DisplayValueSettings.Expression))
			{
				return ColumnCategory.Categories;
			}
			// TimeSpan is grouped with numeric types here. Currency is split out before the
			// general Numbers result.
			if (dataType.IsNumeric || dataType.Equals(DataType.TimeSpan))
			{
				if (dataType.Equals(DataType.Currency))
				{
					return ColumnCategory.Currency;
				}
				return ColumnCategory.Numbers;
			}
			if (dataType.IsTime)
				return ColumnCategory.Time;
			if (dataType.IsSimple)
				return ColumnCategory.Categories;

			var contentType = Properties.ContentType;
			if (!string.IsNullOrEmpty(contentType))
			{
				if(contentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase) ||  IsWMFContentType(contentType))
				{
					return ColumnCategory.Images;
				}
			}
			
			return ColumnCategory.Binary;
		}

		/// <summary>
		/// After configuration the column takes its external name, id and data type from the
		/// implementation column. For external tables without one, it falls back to the hierarchy
		/// metadata, and to String when neither exists.
		/// </summary>
		protected override void OnConfigured()
		{
			base.OnConfigured();
			DataTable table = Context.GetAncestor<DataTable>();
			if (table is DataView)
				return;

			if (Source is HierarchyColumnImpl && !table.IsExternal)
			{
				this.dataType.Value = DataType.String;
				return;
			}

			// If the column or hierarchy is missing at this point, we must have default
			// to the metadata properties.
			IDataPropertiesAccessor pc = ImplementationColumn != null ? ImplementationColumn.Properties : null;
			if (table.IsExternal && pc == null)
				pc = GetMetadataHierarchy();

			if (pc != null)
			{
				if (pc.HasPropertyValue("ExternalName"))
					ExternalName = (string) pc.GetProperty("ExternalName");

				if (pc.HasPropertyValue("ExternalId"))
					ExternalId = (string)pc.GetProperty("ExternalId");

				this.dataType.Value = (DataType) pc.GetProperty("DataType");
			}
			else
			{
				this.dataType.Value = DataType.String;
			}
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, source);
			SerializeProperty(info, context, name);
			SerializeProperty(info, context, externalName);
			SerializeProperty(info, context, externalId);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, id);
			SerializeProperty(info, context, dataType);
			SerializeProperty(info, context, visible);
			// Writes only what the target version understands. Values is written raw before
			// version 36, and a default DataOverviewColumnMode is added for versions before 59,
			// because those readers expect the field.
			PersistenceVersionAttribute persistingVersion = context.GetPersistingVersion();
			if (persistingVersion.IsGreaterThanOrEqual(36, 0))
			{
				SerializeProperty(info, context, values);
			}
			else
			{
				info.AddValue(PropertyNames.Values.Internals.Name, (object)values.Value);
			}
			if (persistingVersion.IsGreaterThanOrEqual(45, 0))
			{
				SerializeReadOnlyProperty(info, context, PropertyNames.DisplayValueSettings, displayValueSettings);
			}
			if (persistingVersion.IsLessThan(59, 0))
			{
				info.AddValue("DataOverviewColumnMode", (object)DataOverviewColumnMode.Default);
			}
		}

		internal DataRowReader GetPreviewReader(int maxRows)
		{
			return Source.GetPreviewReader(maxRows);
		}

		internal CxxDataColumn AsCxxDataColumn()
		{
			return ImplementationColumn;
		}

		internal IHierarchyColumnImpl AsHierarchyColumnImpl()
		{
			return Source as IHierarchyColumnImpl;
		}
		
		internal IDataHierarchyMetaData GetMetadataHierarchy()
		{
			var hierarchyColumnImplementation = AsHierarchyColumnImpl();
			return hierarchyColumnImplementation?.MetaData;
		}

		/// <summary>
		/// Returns true when the type is already newDataType, or when a conversion to it was
		/// inserted. Returns false for columns that are not source columns, and when no default
		/// conversion exists.
		/// </summary>
		internal bool ChangeDataType(DataType newDataType)
		{
			if (DataType == newDataType)
				return true;

			bool dataTypeWasSet = false;
			InternalTransaction(() =>
			{
				SourceColumnImpl column = Source as SourceColumnImpl;
				if (column == null)
				{
					return;
				}
				List<ConversionExpression> expressions = new List<ConversionExpression>();
				// Existing data-type conversions and null-replacement conversions are removed
				// first. The new type conversion is then inserted at index 0, so it runs before
				// the remaining expressions.
				expressions.AddRange(column.ConversionExpressions.Where(n => n.ExpressionType == ConversionExpressionType.ChangeDataType || n is ReplaceNullValuesWithSpecficValueConversion));
				foreach (ConversionExpression conversion in expressions)
					column.ConversionExpressions.Remove(conversion);
				ChangeDataTypeConversion replacement = ChangeDataTypeConversionFactory.GenerateDefault(this, newDataType);
				if (replacement != null)
				{
					column.ConversionExpressions.Insert(0, replacement);
					dataTypeWasSet = true;
				}

				// The data type invariants are forced inside the transaction, so that Category is
				// checked against the new type rather than the old one.
				this.Context.GetAncestor<DataTable>().EnsureAllDataTypeInvariants();
				if (dataTypeWasSet && !IsValidCategoryForColumn(Category))
				{
					Category = ColumnCategory.Automatic;
				}
			});
			if (dataTypeWasSet)
			{
				// Checks after the transaction that the sync really applied the requested type.
				Robustness.Validate(DataType.Equals(newDataType),
					"Setting data type to " + newDataType.Name + " failed, type remains " + DataType.Name);
			}

			return dataTypeWasSet;
		}

		/// <summary>
		/// Lists which categories may be assigned for the current data type. Automatic is always
		/// allowed. AssignedCategory and DefaultCategory ignore stored values that fail this check,
		/// and ChangeDataType resets the category when the new type rejects it.
		/// </summary>
		internal bool IsValidCategoryForColumn(ColumnCategory categoryCandidate)
		{
			if (categoryCandidate == ColumnCategory.Automatic)
				return true;
			if (DataType == DataType.TimeSpan && categoryCandidate == ColumnCategory.Numbers)
				return true;
			if (DataType.IsNumeric && categoryCandidate == ColumnCategory.Numbers)
				return true;
			if (DataType.IsNumeric && categoryCandidate == ColumnCategory.Currency)
				return true;
			if ((DataType.IsTime || DataType.IsNumeric) && (categoryCandidate == ColumnCategory.Time))
				return true;

			// Strings with values that are not real strings (i.e. strings that are a result of a conversion
			// that failed) can contain timestamps as a result of the internal comparison for sort.
			if (DataType == DataType.String && Properties.Comparer is DataComparer<string> && categoryCandidate == ColumnCategory.Time)
				return true;

			if (DataType.IsSimple && categoryCandidate == ColumnCategory.Categories)
				return true;
			if ((DataType.IsNumeric || DataType == DataType.String) && categoryCandidate == ColumnCategory.Identifiers)
				return true;
			if (DataType == DataType.String && categoryCandidate == ColumnCategory.Text)
				return true;
			if (!DataType.IsSimple && (categoryCandidate == ColumnCategory.Binary || categoryCandidate == ColumnCategory.Images || categoryCandidate == ColumnCategory.Location))
				return true;
			// For String and numeric columns this always allows Location, since they are simple
			// types. For other types it needs a non-empty MapChart.ColumnTypeId.
			if ((DataType == DataType.String || !DataType.IsSimple || DataType.IsNumeric) && categoryCandidate == ColumnCategory.Location)
			{
				if(DataType.IsSimple || (Properties.TryGetProperty("MapChart.ColumnTypeId", out string mapChartColumnTypeId) == true && string.IsNullOrEmpty(mapChartColumnTypeId) == false))
				{
					return true;
				}
			}

			// A hierarchy column may be Time only when every level is numeric or temporal. A
			// hierarchy with zero levels therefore qualifies.
			if (IsHierarchyColumn && categoryCandidate == ColumnCategory.Time)
			{
				IDataHierarchyMetaData metaData = GetMetadataHierarchy();
				if (metaData != null)
				{
					bool allNumericOrTemporal = true;
					for (int i = 0; i < metaData.LevelCount; i++)
					{
						DataType levelDataType = metaData.GetLevelDataType(i);
						allNumericOrTemporal &= levelDataType.IsTime || levelDataType.IsNumeric;
					}
					if (allNumericOrTemporal)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// External tables hash the column's id and any calculation expression and mapper, so the
		/// row values are not read. Other tables use the cached HashValue.
		/// </summary>
		internal HashValue ComputeSimpleHashValue()
		{
			if (Context.GetAncestor<DataTable>().IsExternal)
			{
				HashValueBuilder builder = HashValueBuilder.CreateHashValueBuilder();
				builder.Add(Id);
				if (Source is CalculatedColumnImpl impl)
				{
					builder.Add(impl.Expression);
					foreach (var mapperReference in ((CalculatedColumnProducer) impl.Producer).Mapper)
						builder.Add(mapperReference.ComputeHashValue());
				}

				return builder.Build();
			}
			return HashValue;
		}

		/// <summary>
		/// Only String and Binary columns are sorted or reindexed; all other types and hierarchy
		/// columns are left alone. The formatter and comparer are resolved before the job is
		/// queued, so the job uses the values current at call time.
		/// </summary>
		internal void SortColumnValues(bool asynchronous)
		{
			if (IsHierarchyColumn)
				return;
			var session = Context.GetService<CxxSession>();
			CxxColumnId columnId = this.ImplementationColumn.Id;
			switch (DataType)
			{
				case var _ when DataType == DataType.String:
					var msStorage = (MetadataStorage)session.MetaDataStorage;
					CxxFormatter formatterTemp = msStorage.GetFormatter(Properties.Formatter, DataType);
					CxxComparer comparerTemp = msStorage.GetComparer(Properties.Comparer, DataType);
					if (asynchronous)
					{
						session.EnqueueJob(() =>
						{
							session.ColumnManager.SortColumnValues(columnId, comparerTemp, formatterTemp);
						});
					}
					else
					{
						session.ColumnManager.SortColumnValues(columnId, comparerTemp, formatterTemp);
						// In the synchronous path these reads force the distinct values and the
						// min and max to be computed straight after sorting.
						var x = DistinctValues.Count;
						var y = Values.MinAndMax2.IsValid;
					}
					break;
				case var _ when DataType == DataType.Binary:
					if (asynchronous)
						session.EnqueueJob(() => session.ColumnManager.ReindexColumn(columnId));
					else
						session.ColumnManager.ReindexColumn(columnId);
					break;
			}
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			// Sorting is registered only in 64-bit processes, only when the setting is enabled,
			// and never for DataView tables. Changes to Properties trigger it.
			if (Environment.Is64BitProcess && Data.Properties.Settings.Default.DataColumn_SortColumnValues &&
				Context.GetAncestor<DataTable>() is not DataView)
			{
				eventManager.AddInvariantKeeper(
					SortColumnValues,
					PrivatePropertyNames.SortColumnValues,
					Trigger.CreatePropertyTrigger(this, PropertyNames.Properties)
					);
			}
			// The data type is resynced when the source's type changes, when the implementation
			// column changes, or when any conversion expression under this column changes.
			eventManager.AddInvariantKeeper(SyncDataType, PropertyNames.DataType,
				Trigger.CreateMutablePropertyTrigger<DataColumnImpl>(this, PropertyNames.Source, DataTypeReferenceTrigger),
				Trigger.CreatePropertyTrigger(this, PropertyNames.ImplementationColumn),
				Trigger.CreateSubTreeTrigger(this, typeof (SourceColumnImpl), SourceColumnImpl.PropertyNames.ConversionExpressions));

			var tableTrigger = Trigger.CreatePropertyTrigger(Context.GetAncestor<DataTable>(), DataTable.PropertyNames.ColumnProducer);
			var columnTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.Source);
			eventManager.AddInvariantKeeper(SyncDataColumnValues, PropertyNames.Values, Trigger.CreateCompositeTrigger(
				tableTrigger, columnTrigger));
		}
		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
			// A null Values can only come from pre-36 deserialization. Streaming is passed as
			// false here, while SyncDataColumnValues later uses the table's real streaming state.
			if (values.Value == null)
			{
				// if values is null, the column comes from an older serialization and the values must be created
				var table = Context.GetAncestor<DataTable>();
				values.Value = DataColumnValues.Create(table.IsExternal, Source is IHierarchyColumnImpl, false);
			}

		}
	}
}
