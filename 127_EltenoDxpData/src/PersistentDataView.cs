/*
 * Keeps the definition of a grouped, filtered view of table data as undoable document properties
 * and rebuilds the live DataView from that definition whenever it changes. The source is either a
 * plain table, held in baseTable, or the DataView of another PersistentDataView, reached through
 * persistentViewReference; the constructor and the BaseTableReference setter always set one and
 * leave the other null. Column expressions are stored as raw text and printed back through a
 * NameMapper built from them and the source table. Group-by columns are stored as references for a
 * table source and as names for a view source. Changes to the watched properties or their subtrees
 * call BuildView, and the first read of DataView demands the InitMapperAndView invariant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Public API for the PersistentDataView
	/// </summary>
	[ApiVersionAttribute("2.0")]
	[PersistenceVersion(13, 0)]
	[ExcludeSubtreeFromStateAttribute]
	[Serializable]
	public sealed class PersistentDataView : DocumentNode
	{
		/// <summary>
		/// When not null, this selection comes first among the filters handed to CreateView, ahead
		/// of the additional selections.
		/// </summary>
		readonly UndoableCrossReferenceProperty<DataSelection> baseSelection;

		/// <summary>
		/// Null whenever the source is another persistent view. Read the source through
		/// BaseTableReference, which also resolves the view case.
		/// </summary>
		readonly UndoableCrossReferenceProperty<DataTable> baseTable;

		/// <summary>
		/// Holds the expression text exactly as given. The ColumnExpressions getter returns a
		/// pretty-printed copy, not this list.
		/// </summary>
		readonly UndoableProperty<List<string>> columnExpressions;

		/// <summary>
		/// GetObjectData writes this only when the streaming state is not Persistence. A document
		/// loaded from storage therefore starts with a null view and must rebuild it.
		/// </summary>
		[NonSerialized]
		readonly UndoableProperty<DataView> dataView;

		/// <summary>
		/// Used only for a table source. ValidateColumnReferences requires every referenced column
		/// to belong to that table.
		/// </summary>
		readonly UndoableList<DataColumnReference> groupByColumns;

		/// <summary>
		/// Used only for a view source. The names are looked up in the source view on each read,
		/// and a name with no matching column is skipped.
		/// </summary>
		readonly UndoableList<string> groupByColumnNames;

		/// <summary>
		/// Cleared and rebuilt by BuildNameMapper. It stays empty while the source is another view.
		/// </summary>
		readonly NameMapper mapper;

		/// <summary>
		/// The constructor starts this at Intersection, and BuildView passes it to CreateView to
		/// combine the base and additional selections.
		/// </summary>
		readonly UndoableProperty<DataSelectionCombinationMethod> markingCombinationMethod;

		readonly UndoableProperty<string> name;

		/// <summary>
		/// Pairs of column name and sort order, passed unchanged to CreateView. Documents persisted
		/// before version 13.0 get an empty list.
		/// </summary>
		readonly UndoableList<ImmutablePair<string, SortOrder>> sortBy;

		/// <summary>
		/// Holds the PersistentDataView that owns a DataView source. BasedOnView is true exactly
		/// when this is set.
		/// </summary>
		readonly UndoableCrossReferenceProperty<PersistentDataView> persistentViewReference;

		/// <summary>
		/// Keyed by selection name. Only values that are SelectionMapperReference with a set
		/// reference become additional selections of the view.
		/// </summary>
		readonly GenericNameMapper selectionNameMapper;

		/// <summary>
		/// Public API for the PersistentDataView
		/// </summary>
		[ApiVersionAttribute("2.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Internal constructor.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal PropertyNames() { ;}

			/// <summary>
			/// Public API for the PersistentDataView's BaseSelection setting.
			/// </summary>
			[ApiVersionAttribute("2.0")]
			public static readonly PropertyName BaseSelectionReference = CreatePropertyName("BaseSelection");

			/// <summary>
			/// Public API for the PersistentDataView's BaseTable setting.
			/// </summary>
			[ApiVersionAttribute("2.0")]
			public static readonly PropertyName BaseTableReference = CreatePropertyName("BaseTable");

			/// <summary>
			/// Public API for the PersistentDataView's ColumnExpressions setting.
			/// </summary>
			[ApiVersionAttribute("2.0")]
			public static readonly PropertyName ColumnExpressions = CreatePropertyName("ColumnExpressions");

			/// <summary>
			/// Public API for the PersistentDataView's DataView setting.
			/// </summary>
			[ApiVersionAttribute("2.0")]
			public static readonly PropertyName DataView = CreatePropertyName("DataView");

			/// <summary>
			/// Public API for the PersistentDataView's GroupByColumns setting.
			/// </summary>
			[ApiVersionAttribute("2.0")]
			public static readonly PropertyName GroupByColumns = CreatePropertyName("GroupByColumns");

			/// <summary>
			/// Public API for the PersistentDataView's Mapper setting.
			/// </summary>
			[ApiVersionAttribute("2.0")]
			public static readonly PropertyName Mapper = CreatePropertyName("Mapper");

			/// <summary>
			/// Public API for the PersistentDataView's Name setting.
			/// </summary>
			[ApiVersionAttribute("2.0")]
			public static readonly PropertyName Name = CreatePropertyName("Name");

			/// <summary>
			/// Public API for the PersistentDataView's SortBy setting.
			/// </summary>
			[ApiVersionAttribute("7.0.0")]
			public static readonly PropertyName SortBy = CreatePropertyName("SortBy");
		}

		/// <summary>
		/// InitMapperAndView names an invariant for the event manager and has no stored property
		/// behind it.
		/// </summary>
		abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			public static readonly PropertyName GroupByColumnNames = CreatePropertyName("GroupByColumnNames");

			public static readonly PropertyName InitMapperAndView = CreatePropertyName("InitMapperAndView");

			public static readonly PropertyName MarkingCombinationMethod = CreatePropertyName("MarkingCombinationMethod");

			public static readonly PropertyName PersistentViewReference = CreatePropertyName("PersistentViewReference");

			public static readonly PropertyName SelectionNameMapper = CreatePropertyName("SelectionNameMapper");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PersistentDataView"/> class which is a virtual view of table
		/// data that can be cross filtered against other pages.
		/// </summary>
		/// <param name="name">The name of the persistent view.</param>
		/// <param name="columnExpressions">The column expressions used to define the view.</param>
		/// <param name="groupByColumns">
		/// The columns used to group by the view. If <c>null</c>, an empty group by will be assumed.
		/// </param>
		/// <param name="baseTable">The base table.</param>
		/// <param name="baseSelection">The base selection.</param>
		[ApiVersionAttribute("2.0")]
		public PersistentDataView(string name, IList<string> columnExpressions, IList<DataColumn> groupByColumns, DataTable baseTable, DataSelection baseSelection)
		{
			// Note that groupByColumns may be null here, while columnExpressions may not.
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			Robustness.ValidateArgumentNotNull("columnExpressions", columnExpressions);
			Robustness.ValidateArgumentNotNull("baseTable", baseTable);

			if (baseTable.IsExternal)
				throw ExceptionHelper.NotSupported("PersistentDataView is not supported for external data tables.");
			// A null list becomes empty because the GroupByColumns setter, called below, rejects
			// null.
			groupByColumns = groupByColumns ?? new List<DataColumn>();

			CreateProperty(PropertyNames.Name, out this.name, name);
			// The caller's list is copied, so later edits to it do not reach the stored
			// definition.
			CreateProperty(PropertyNames.ColumnExpressions, out this.columnExpressions, new List<string>(columnExpressions));
			// Both source references start null, and exactly one is filled below depending on
			// whether baseTable is itself a DataView.
			CreateProperty(PropertyNames.BaseTableReference, out this.baseTable, null);
			CreateProperty(PrivatePropertyNames.PersistentViewReference, out persistentViewReference, null);
			CreateReadOnlyProperty(PrivatePropertyNames.SelectionNameMapper, new GenericNameMapper(), out selectionNameMapper);
			CreateProperty(PrivatePropertyNames.MarkingCombinationMethod, out markingCombinationMethod, DataSelectionCombinationMethod.Intersection);

			// A DataView source is not stored directly. Its owning PersistentDataView is stored
			// instead, and BaseTableReference later asks that owner for its current view, building
			// it when still null.
			if (baseTable is DataView)
			{
				// Attach
				var parent = baseTable.Context.GetAncestor<PersistentDataView>();
				if (parent == null)
					throw new ArgumentException("The data view is not owned by a persistent data view.");
				persistentViewReference.Value = parent;
			}
			else
			{
				this.baseTable.Value = baseTable;
			}

			// The group-by, mapper and sort properties must exist before the GroupByColumns setter
			// runs, since it clears those lists and calls BuildNameMapper.
			CreateProperty(PropertyNames.BaseSelectionReference, out this.baseSelection, baseSelection);
			CreateProperty(PropertyNames.GroupByColumns, out this.groupByColumns);
			CreateProperty(PrivatePropertyNames.GroupByColumnNames, out this.groupByColumnNames);
			CreateReadOnlyProperty(PropertyNames.Mapper, new NameMapper(), out mapper);
			CreateProperty(PropertyNames.SortBy, out sortBy);
			// Runs after the source reference is set, so BasedOnView decides correctly between
			// names and references. References are checked against baseTable here.
			GroupByColumns = groupByColumns;

			// Created last and null. The view is built later by ConfigurationChanged or by the
			// InitMapperAndView invariant on first read.
			CreateProperty(PropertyNames.DataView, out dataView, null);
		}

#pragma warning disable 612, 618
		/// <summary>
		/// Reads the properties back in the shape GetObjectData wrote them, choosing by the
		/// persisted version and the streaming state.
		/// </summary>
		PersistentDataView(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Name, out name);
			DeserializeProperty(info, context, PropertyNames.ColumnExpressions, out columnExpressions);
			DeserializeProperty(info, context, PropertyNames.BaseTableReference, out baseTable);
			DeserializeProperty(info, context, PropertyNames.BaseSelectionReference, out baseSelection);
			DeserializeProperty(info, context, PropertyNames.GroupByColumns, out groupByColumns);
			DeserializeReadOnlyProperty(info, context, PropertyNames.Mapper, out mapper);

			var version = context.GetPersistedVersion(info, typeof(PersistentDataView));
			DeserializeProperty(info, context, PrivatePropertyNames.PersistentViewReference, out persistentViewReference);
			DeserializeProperty(info, context, PrivatePropertyNames.GroupByColumnNames, out groupByColumnNames);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.SelectionNameMapper, out selectionNameMapper);
			DeserializeProperty(info, context, PrivatePropertyNames.MarkingCombinationMethod, out markingCombinationMethod);

			// Neither a missing version nor any version below 13.0 wrote a SortBy entry, so an
			// empty list is created for them.
			if (version == null || version.IsLessThan(13, 0))
			{
				CreateProperty(PropertyNames.SortBy, out sortBy);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.SortBy, out sortBy);
			}

			// Mirrors GetObjectData: a view entry exists only outside the Persistence state.
			// Otherwise the view starts null and is rebuilt.
			if (context.State != StreamingContextStates.Persistence)
			{
				DeserializeProperty(info, context, PropertyNames.DataView, out dataView);
			}
			else
			{
				CreateProperty(PropertyNames.DataView, out dataView, null);
			}
		}
#pragma warning restore 612, 618

		/// <summary>
		/// Gets or sets the base selection reference, which is the selection used by this data function,
		/// for document wide marking.
		/// </summary>
		[ApiVersionAttribute("2.0")]
		public DataSelection BaseSelectionReference
		{
			get => baseSelection.Value;
			set => baseSelection.Value = value;
		}

		/// <summary>
		/// Gets or sets the underlying base table of this data function.
		/// </summary>
		[ApiVersionAttribute("2.0")]
		public DataTable BaseTableReference
		{
			get
			{
				// For a view source the result is the owner's current DataView, built first when
				// still null. It can still be null when the owner itself has no base table.
				if (persistentViewReference.Value != null)
				{
					if (persistentViewReference.Value.dataView.Value == null)
						persistentViewReference.Value.BuildView();
					return persistentViewReference.Value.DataView;
				}
				else
					return baseTable.Value;
			}
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);

				// The switch of source and the mapper rebuild run inside one InternalTransaction.
				InternalTransaction(() =>
				{
					if (value is DataView)
					{
						// As in the constructor, a DataView is accepted only when an ancestor is a
						// PersistentDataView, and that ancestor becomes the source.
						var parentView = value.Context.GetAncestor<PersistentDataView>();
						if (parentView == null)
							throw new ArgumentException("The data view is not owned by a persistent data view.");
						persistentViewReference.Value = parentView;
						this.baseTable.Value = null;
					}
					else
					{
						// Checked before assignment, so a table that does not own the current
						// group-by references throws and the old source stays. While the current
						// source is a view, BasedOnView makes this check do nothing.
						ValidateColumnReferences(value);
						this.baseTable.Value = value;
						persistentViewReference.Value = null;
					}
					BuildNameMapper();
				});
			}
		}

		/// <summary>
		/// Gets or sets the sorting order in which the data view should present rows.
		/// </summary>
		[ApiVersionAttribute("7.0.0")]
		public IList<Tuple<string, SortOrder>> SortBy
		{
			get
			{
				// Builds a new immutable snapshot from the stored pairs on every read, so callers
				// cannot change the stored order through it.
				ImmutableListBuilder<Tuple<string, SortOrder>> writer = new ImmutableListBuilder<Tuple<string, SortOrder>>();
				foreach (var item in sortBy)
				{
					writer.Add(new Tuple<string, SortOrder>(item.First, item.Second));
				}
				return writer.Build();
			}
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				InternalTransaction(() =>
				{
					// Replaces the whole list and does not merge, so an empty value clears all
					// sorting.
					sortBy.Clear();
					foreach (var item in value)
					{
						sortBy.Add(new ImmutablePair<string, SortOrder>(item.Item1, item.Item2));
					}
				});
			}
		}

		/// <summary>
		/// Gets or sets the column expressions which should be used to create the
		/// data function.
		/// </summary>
		[ApiVersionAttribute("2.0")]
		public IList<string> ColumnExpressions
		{
			get
			{
				List<string> list = new List<string>();
				foreach (string ce in this.columnExpressions.Value)
				{
					// Each expression is parsed again on every read and printed through the mapper
					// when valid. Invalid text comes back exactly as stored, so the result always
					// has one entry per stored expression.
					ColumnExpressionParsed parsedCE = ColumnExpressionParsed.Create(ce, this.Context.GetService<DataManager>());
					if (parsedCE.IsValid)
						list.Add(parsedCE.PrettyPrint(this.mapper, null));
					else
						list.Add(ce);
				}
				return list;
			}
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				InternalTransaction(() =>
				{
					// Stored raw, and then the mapper is rebuilt from the new text. The
					// ColumnExpressions property trigger also rebuilds the view.
					this.columnExpressions.Value = new List<string>(value);
					this.BuildNameMapper();
				});
			}
		}

		/// <summary>
		/// Gets the view used by this data function.
		/// </summary>
		[ApiVersionAttribute("2.0")]
		public DataView DataView
		{
			get
			{
				// A detached node throws. When attached, EnsureInvariantHolds is given the
				// InitMapperAndView invariant, whose keeper builds the view, before the field is
				// read.
				if (this.InternalNodeState == InternalNodeState.Detached)
					throw new InvalidOperationException("The PersistentDataView is not attached.");

				this.EnsureInvariantHolds(PrivatePropertyNames.InitMapperAndView);
				return this.dataView.Value;
			}
		}

		/// <summary>
		/// Gets the columns currently used for group by.
		/// </summary>
		[ApiVersionAttribute("2.0")]
		public IList<DataColumn> GroupByColumns
		{
			get
			{
				List<DataColumn> list = new List<DataColumn>();

				// For a view source, names are looked up in the source view on each read, so
				// columns that no longer exist there are dropped. For a table source, the stored
				// references come back in order.
				if (BasedOnView)
				{
					DataTable table = BaseTableReference;
					foreach (string columnName in groupByColumnNames)
					{
						DataColumn column;
						if (table.Columns.TryGetValue(columnName, out column))
						{
							list.Add(column);
						}
					}
				}
				else
				{
					foreach (var groupByColumnReference in groupByColumns)
					{
						list.Add(groupByColumnReference.Reference);
					}
				}
				return list;
			}
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				InternalTransaction(() =>
				{
					if (BasedOnView)
					{
						groupByColumnNames.Clear();
						foreach (DataColumn groupByColumn in value)
						{
							groupByColumnNames.Add(groupByColumn.Name);
						}
						BuildNameMapper();
					}
					else
					{
						groupByColumns.Clear();
						foreach (DataColumn groupByColumn in value)
						{
							groupByColumns.Add(new DataColumnReference(groupByColumn));
						}
						// Runs after the references are replaced, so a column from another table
						// throws inside the transaction.
						ValidateColumnReferences(BaseTableReference);
					}
					BuildNameMapper();
				});
			}
		}

		/// <summary>
		/// The method used to combine markings.
		/// </summary>
		[ApiVersionAttribute("4.5.0")]
		public DataSelectionCombinationMethod MarkingCombinationMethod
		{
			get { return markingCombinationMethod.Value; }
			// Not validated. A change reaches the view through the MarkingCombinationMethod
			// property trigger.
			set { markingCombinationMethod.Value = value; }
		}

		/// <summary>
		/// Gets and sets the name of the persistent data view.
		/// </summary>
		[ApiVersionAttribute("2.0")]
		public string Name
		{
			get => name.Value;
			set
			{
				Robustness.ValidateArgumentNotNullOrEmptyString("value", value);
				name.Value = value;
			}
		}

		/// <summary>
		/// Decides whether group-by columns are kept by name or by reference, and whether
		/// BuildNameMapper builds anything.
		/// </summary>
		bool BasedOnView => persistentViewReference.Value != null;

		/// <summary>
		/// Returns the set of extra selections used by this filter.
		/// </summary>
		/// <param name="selections">The selections.</param>
		[ApiVersionAttribute("4.5.0")]
		public void GetAdditionalSelections(out DataSelection[] selections)
		{
			List<DataSelection> selectionList = new List<DataSelection>();
			// Entries that are not SelectionMapperReference, or whose reference is not set, are
			// skipped, so the array can be shorter than the mapper.
			foreach (MapperReference selection in selectionNameMapper.Values)
			{
				SelectionMapperReference selMap = selection as SelectionMapperReference;
				if (selMap != null && selMap.HasReference)
				{
					selectionList.Add(selMap.Selection);
				}
			}

			selections = selectionList.ToArray();
		}

		/// <summary>
		/// Sets the set of extra selections used by this filter.
		/// </summary>
		/// <param name="selections">The selections</param>
		[ApiVersionAttribute("4.5.0")]
		public void SetAdditionalSelections(IEnumerable<DataSelection> selections)
		{
			Robustness.ValidateArgumentNotNull("selections", selections);
			InternalTransaction(() =>
			{
				// The whole set is replaced. Each reference is created against the current
				// BaseTableReference, which for a view source is the owner's view.
				selectionNameMapper.Clear();
				foreach (DataSelection selection in selections)
				{
					var reference = SelectionMapperReference.Create(selection, BaseTableReference);
					selectionNameMapper.Add(selection.Name, reference);
				}
			});
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			// The keeper is registered with Trigger.NeverTrigger. The DataView getter demands this
			// invariant explicitly.
			eventManager.AddInvariantKeeper(InitMapperAndView, PrivatePropertyNames.InitMapperAndView, Trigger.NeverTrigger);

			// A change to any of these own properties, including Name and SortBy, rebuilds the
			// view.
			var config = Trigger.CreatePropertyTrigger(this,
				new PropertyName[] { PropertyNames.BaseSelectionReference,
						PropertyNames.BaseTableReference,
						PrivatePropertyNames.PersistentViewReference,
						PrivatePropertyNames.MarkingCombinationMethod,
						PropertyNames.ColumnExpressions,
						PropertyNames.GroupByColumns,
						PrivatePropertyNames.GroupByColumnNames,
						PropertyNames.Mapper,
						PropertyNames.SortBy,
						PropertyNames.Name });

			// The sub-tree triggers catch changes inside child nodes: a mapper entry's reference
			// or name, or a column reference's data type.
			var triggerMapperReferenceReference =
				Trigger.CreateSubTreeTrigger(this, typeof(MapperReference), MapperReference.PropertyNames.Reference);

			var triggerColRefDataType =
				Trigger.CreateSubTreeTrigger(this, typeof(DataColumnReference), DataColumnReference.PropertyNames.DataType);

			var triggerMapperReferenceName =
				Trigger.CreateSubTreeTrigger(this, typeof(MapperReference), MapperReference.PropertyNames.Name);

			var triggerMapper =
				Trigger.CreatePropertyTrigger(mapper,
				new PropertyName[] { NameMapper.PropertyNames.Items });

			var triggerSelectionMapper =
				Trigger.CreatePropertyTrigger(selectionNameMapper, new PropertyName[] { DocumentNodeDictionary<string, Columns.MapperReference>.PropertyNames.Items });

			// Every trigger leads to the same handler, which ignores the node and property that
			// changed and always rebuilds the whole view.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, ConfigurationChanged,
				config,
				triggerSelectionMapper,
				triggerMapperReferenceReference,
				triggerMapper,
				triggerMapperReferenceName,
				triggerColRefDataType);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Any property added here needs a matching read in the deserialization constructor,
			// guarded by a persisted version when older documents lack it.
			base.GetObjectData(info, context);

			SerializeProperty(info, context, this.columnExpressions);
			SerializeProperty(info, context, this.name);
			SerializeProperty(info, context, this.baseTable);
			SerializeProperty(info, context, this.baseSelection);
			SerializeProperty(info, context, this.groupByColumns);
			SerializeProperty(info, context, persistentViewReference);
			SerializeProperty(info, context, groupByColumnNames);
			SerializeReadOnlyProperty(info, context, PropertyNames.Mapper, mapper);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.SelectionNameMapper, selectionNameMapper);
			SerializeProperty(info, context, markingCombinationMethod);
			SerializeProperty(info, context, sortBy);

			if (context.State != StreamingContextStates.Persistence)
			{
				SerializeProperty(info, context, dataView);
			}
		}

		protected override void OnConfigure()
		{
			base.OnConfigure();
			// Rebuilds the mapper from the current expressions and source each time the node is
			// configured, replacing any mapper content read from storage.
			BuildNameMapper();
		}

		void BuildNameMapper()
		{
			// Cleared first, so a view source or a missing source leaves the mapper empty.
			mapper.Clear();
			// When based on another view we don't want to create a name mapper since we know for sure that the view is configured based on
			// a correct expression we will not be able to build names without ambiguity
			if (BaseTableReference != null && persistentViewReference.Value == null)
			{
				List<ColumnExpressionParsed> parsedCEs = new List<ColumnExpressionParsed>();
				DataManager manager = this.Context.GetService<DataManager>();
				foreach (string ce in this.columnExpressions.Value)
				{
					// Invalid expressions are added too, so Build receives every stored expression
					// in stored order.
					parsedCEs.Add(ColumnExpressionParsed.Create(ce, manager));
				}
				mapper.Build(parsedCEs, BaseTableReference);
			}
		}

		void BuildView()
		{
			if (this.BaseTableReference == null)
			{
				// Unbind the data view if there is no base table
				this.dataView.Value = null;
				return;
			}

			List<DataSelection> additionalSelections = new List<DataSelection>();
			// The base selection, when set, comes first and the additional selections follow in
			// the order GetAdditionalSelections returns them. For example, a base selection plus
			// two additional ones gives a list of three.
			if (BaseSelectionReference != null)
			{
				additionalSelections.Add(this.BaseSelectionReference);
			}

			DataSelection[] extraSelections;
			GetAdditionalSelections(out extraSelections);
			additionalSelections.AddRange(extraSelections);

			// If CreateView throws ArgumentException or ExpressionException, view stays null and
			// the view is unbound without failing the change that triggered the rebuild. Other
			// exceptions propagate.
			DataView view = null;
			try
			{
				// Receives the pretty-printed ColumnExpressions and the resolved GroupByColumns,
				// not the raw stored fields.
				view = Data.DataView.CreateView(Name, ColumnExpressions, GroupByColumns, this.sortBy, BaseTableReference,
					additionalSelections, this.MarkingCombinationMethod, Context.GetService<DataManager>());

			}
			catch (ArgumentException)
			{ }
			catch (ExpressionException)
			{ }
			// The new view is assigned and initialized in one transaction while data view
			// evaluation on the application thread is suppressed. A null view is assigned without
			// initialization.
			using (new DataViewEvaluationOnApplicationThreadSuppression())
			{
				InternalTransaction(() =>
				{
					this.dataView.Value = view;
					if (view != null)
						view.Initialize();
				});
			}
		}

		void ConfigurationChanged(DocumentNode node, PropertyName name)
		{
			BuildView();
		}

		void InitMapperAndView()
		{
			// For a view source, BuildNameMapper only clears the mapper. For a table source, the
			// mapper stays as OnConfigure and the setters built it.
			if (persistentViewReference.Value != null)
			{
				BuildNameMapper();
			}
			BuildView();
		}

		/// <summary>
		/// Compares the table that owns each referenced column with the given table by reference.
		/// The first column from another table throws with both names, and a view source skips the
		/// check.
		/// </summary>
		void ValidateColumnReferences(DataTable table)
		{
			if (!BasedOnView)
			{
				foreach (DataColumnReference column in groupByColumns)
				{
					if (column.Reference.Context.GetAncestor<DataTable>() != table)
						throw new ArgumentException(Localization.FormatInvariant("The column '{0}' is not part of the table '{1}'.", column.Reference.Name, table.Name));
				}
			}
		}
	}
}
