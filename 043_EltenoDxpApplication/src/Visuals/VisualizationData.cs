/*
 * Holds a visualization's data settings: the data table, its filterings and markings, a where
 * clause, a when clause, subsets, and what to do when limiting markings mark nothing. Each setting
 * lives in an undoable or read-only document property. The normal constructor and the
 * deserialization constructor must each assign every readonly field once. Triggers built here let
 * the plot and the limiting UI react when the table, filterings, markings or expressions change.
 * ConfigurePlotData turns the settings into one selection configuration per enabled subset, and
 * GetSelection later folds a configuration into a row Selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Visuals.Styles;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Holds information about the visualization data.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(36, 0)]
	[PersistenceCompatibilityFieldAdded(36, 0, "WhenClause", typeof(WhenClause))]
	public sealed class VisualizationData : DocumentNode, IDataLimitingModel, IHasDataTableReference, IDefinesImplicitDataProperties
	{
		#region Fields

		/// <summary>
		/// Cross-referenced table that every selection here is evaluated against. The public setter
		/// rejects DataView values; null is allowed and makes GetFilteredRows return null.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<DataTable> dataTable;
		/// <summary>
		/// Decides whether SynchronizeState copies the ambient filtering into ActiveFiltering. The
		/// constructor gives it a default of true.
		/// </summary>
		private readonly UndoableProperty<bool> useActiveFiltering;
		/// <summary>
		/// Kept in step by SynchronizeState. It is null when UseActiveFiltering is off or when no
		/// ambient filtering monitor exists.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<DataSelection> activeFiltering;
		/// <summary>
		/// The limiting selections picked for this visualization. It can hold both plain filterings
		/// and DataMarkingSelection items, which CreateDefaultSelectionConfiguration and
		/// ConfigurePlotData split apart by type.
		/// </summary>
		private readonly VisualizationFilteringCollection filterings;
		/// <summary>
		/// Each enabled subset yields one selection configuration in ConfigurePlotData.
		/// </summary>
		private readonly VisualizationSubsetCollection subsets;
		/// <summary>
		/// The marking this visualization uses. It feeds HasMarkedRows and conf.SetUsedMarking, and
		/// is separate from markings that sit in Filterings.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<DataMarkingSelection> marking;
		private readonly LegendFilteringsItem filteringsLegendItem;
		private readonly LegendDataTableItem dataTableLegendItem;
		private readonly LegendMarkingItem markingLegendItem;
		/// <summary>
		/// In GetSelection, Union ORs the rows of several limiting markings; any other value ANDs
		/// them.
		/// </summary>
		private readonly UndoableProperty<DataSelectionCombinationMethod> markingCombinationMethod;
		/// <summary>
		/// Null when there is no where clause. Otherwise it holds the text bound to the table that
		/// was current when the text was set.
		/// </summary>
		private readonly UndoableProperty<ManagedExpression> whereClauseExpression;
		/// <summary>
		/// Holds the where clause with column names qualified by the table name. UpdateNameMapper
		/// rebuilds it, and changes in its subtree feed FilteringTrigger.
		/// </summary>
		private readonly QualifiedNameMapper whereClauseNameMapper;
		/// <summary>
		/// Read-only container. Its expression is appended to the where clause by
		/// PreProcessedWhereClauseExpression and counted by IsDefaultFiltering.
		/// </summary>
		private readonly WhenClause whenClause;
		/// <summary>
		/// Computed, not stored: AllowIgnoreMarkingSelectionsComputer makes it true exactly when
		/// LimitingMarkingsEmptyBehavior is ShowAll.
		/// </summary>
		private readonly RuntimeProperty<bool> allowIgnoreMarkingFilterings;
		/// <summary>
		/// Copied from another instance by InitFrom.
		/// </summary>
		private readonly VisualizationRelations relations;
		/// <summary>
		/// Defaults to ShowEmpty through CreateLimitingMarkingsEmptyBehaviorProperty. ShowAll also
		/// switches on ghosting in GetSelection and AllowIgnoreMarkingSelections.
		/// </summary>
		private readonly UndoableProperty<LimitingMarkingsEmptyBehavior> limitingMarkingsEmptyBehavior;
		/// <summary>
		/// Defaults to a resource string. The public setter rejects null, so only an empty string
		/// can mean "no text".
		/// </summary>
		private readonly UndoableProperty<string> limitingMarkingsEmptyMessage;

		#endregion

		#region IDataLimitingModel Members

		/// <see cref="IDataLimitingModel.IsLimitedBy(DataSelection)"/>
		public bool IsLimitedBy(DataSelection selection)
		{
			// True only for selections held in Filterings. The active filtering and
			// MarkingReference are not counted here.
			return Filterings.Contains(selection);
		}

		/// <summary>
		/// Fires on anything a limiting UI must redraw for: markings or filterings added to or
		/// removed from the DataManager, or renamed, marking colors changing, and this node's own
		/// limiting settings. It needs a DataManager service in Context.
		/// </summary>
		Trigger IDataLimitingModel.GetTrigger()
		{
			DataManager dataManager = Context.GetService<DataManager>();
			Trigger markingListTrigger = Trigger.CreatePropertyTrigger(dataManager.Markings, DataMarkingSelectionCollection.PropertyNames.Items);
			// Marking items are watched for Name and Color, while filtering items below are
			// watched only for Name.
			Trigger markingItemTrigger = Trigger.CreateSubTreeTrigger(dataManager.Markings, typeof(DataMarkingSelection), DataMarkingSelection.PropertyNames.Name, DataMarkingSelection.PropertyNames.Color);

			Trigger filteringTrigger = Trigger.CreateSubTreeTrigger(dataManager.Filterings, typeof(DataFilteringSelection), DataFilteringSelection.PropertyNames.Name);
			Trigger filteringListTrigger = Trigger.CreatePropertyTrigger(dataManager.Filterings, DataFilteringSelectionCollection.PropertyNames.Items);

			// The composite fires when any one of its parts fires.
			return Trigger.CreateCompositeTrigger(
				markingListTrigger,
				markingItemTrigger,
				filteringTrigger,
				filteringListTrigger,
				Trigger.CreatePropertyTrigger(this, PropertyNames.UseActiveFiltering, PropertyNames.MarkingCombinationMethod),
				Trigger.CreatePropertyTrigger(Filterings, VisualizationFilteringCollection.PropertyNames.Items),
				Trigger.CreateMutablePropertyTrigger<ManagedExpression>(this, PropertyNames.WhereClauseExpression, ManagedExpression.PropertyNames.Expression),
				whenClause.GetExpressionTrigger(),
				Trigger.CreatePropertyTrigger(this, PropertyNames.AllowIgnoreMarkingSelections));
		}

		/// <see cref="IDataLimitingModel.GetDataTableOrColumnsTrigger"/>
		Trigger IDataLimitingModel.GetDataTableOrColumnsTrigger()
		{
			// The first part fires when the table reference is swapped. The mutable part follows
			// whichever table is current and fires when that table's column list changes, so
			// re-pointing the table moves the column watch along with it.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(this, PropertyNames.DataTableReference),
				Trigger.CreateMutablePropertyTrigger<DataTable>(this, PropertyNames.DataTableReference,
					(table) => Trigger.CreatePropertyTrigger(table.Columns, DataColumnCollection.PropertyNames.Items)
				));
		}

		/// <summary>
		/// Goes through the public setter, so the change is made on the undoable marking property.
		/// </summary>
		void IDataLimitingModel.SetMarkingReference(DataMarkingSelection newMarking)
		{
			MarkingReference = newMarking;
		}

		/// <summary>
		/// The explicit interface members here and below forward to the public or internal members
		/// of the same name, so both routes share one stored value.
		/// </summary>
		bool IDataLimitingModel.UseActiveFiltering { get { return UseActiveFiltering; } set { UseActiveFiltering = value; } }
		bool IDataLimitingModel.IsAttached { get { return IsAttached; } }
		DataSelectionCombinationMethod IDataLimitingModel.MarkingCombinationMethod { get { return MarkingCombinationMethod; } set { MarkingCombinationMethod = value; } }

		/// <summary>
		/// A checked item is added only if it is missing, so checking twice gives no duplicate. An
		/// unchecked item is handed to Remove whether or not it is present.
		/// </summary>
		void IDataLimitingModel.LimitBy(DataSelection dataSelection, bool isChecked)
		{
			if (isChecked)
			{
				if (!Filterings.Contains(dataSelection))
					Filterings.Add(dataSelection);
			}
			else
				Filterings.Remove(dataSelection);
		}

		LimitingMarkingsEmptyBehavior IDataLimitingModel.LimitingMarkingsEmptyBehavior
		{
			get { return LimitingMarkingsEmptyBehavior; }
			set { LimitingMarkingsEmptyBehavior = value; }
		}

		string IDataLimitingModel.LimitingMarkingsEmptyMessage
		{
			get { return LimitingMarkingsEmptyMessage; }
			set { LimitingMarkingsEmptyMessage = value; }
		}

		Trigger IDataLimitingModel.LimitingMarkingsEmptyAppearanceTrigger
		{
			// Fires only when the behavior value changes; the message and font are not part of
			// this trigger.
			get { return Trigger.CreatePropertyTrigger(this, PropertyNames.LimitingMarkingsEmptyBehavior); }
		}

		bool IDataLimitingModel.SupportsWhereClauseExpression
		{
			// A where clause is offered only when a table is set and its capabilities do not
			// perform implicit aggregation.
			get { return DataTableReference != null && !DataTableReference.Capabilites.PerformsImplicitAggregation; }
		}

		public bool SupportsWhenClause
		{
			// A when clause is offered only when a table is set and it reports relative time
			// capabilities.
			get { return DataTableReference != null && DataTableReference.Capabilites.RelativeTimeCapabilities != null; }
		}

		WhenClause IDataLimitingModel.WhenClause
		{
			get { return whenClause; }
		}

		#endregion

		#region IDefinesImplicitDataProperties Members

		IEnumerable<string> IDefinesImplicitDataProperties.GetPropertyNames()
		{
			// This must match the name yielded by GetProperties, or GetProperty will not find it.
			return new[] { "DataTable.DisplayName" };
		}

		IEnumerable<ImplicitlyDefinedDataProperty> IDefinesImplicitDataProperties.GetProperties()
		{
			// The value delegate runs on every read. It returns the current table's Name, or an
			// empty string while no table is set.
			yield return new ImplicitlyDefinedDataProperty(
				this,
				"DataTable.DisplayName",
				Resources.DataTableDisplayNameImplicitPropertyDescription,
				() => DataTableReference == null ? string.Empty : DataTableReference.Name,
				typeof(string),
				null,
				false);
		}

		ImplicitlyDefinedDataProperty IDefinesImplicitDataProperties.GetProperty(string propertyName)
		{
			// Lookup ignores case, so "datatable.displayname" also matches. Unknown names give
			// null through FirstOrDefault.
			return ((IDefinesImplicitDataProperties)this).GetProperties().FirstOrDefault(p => p.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase));
		}

		Trigger IDefinesImplicitDataProperties.GetTrigger(string propertyName)
		{
			// Ignores propertyName. Every name gets a trigger that fires when the table is swapped
			// or the current table is renamed.
			return Trigger.CreateMutablePropertyTrigger<DataTable>(this, PropertyNames.DataTableReference, DataTable.PropertyNames.Name);
		}

		#endregion

		#region PropertyNames

		/// <summary>
		/// The property expression type of the VisualizationData class. Use this object to select a property to observe changes to it.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// See <see cref="DataTableReference"/>.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName DataTableReference = CreatePropertyName("DataTable");

			/// <summary>
			/// See <see cref="UseActiveFiltering"/>.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName UseActiveFiltering = CreatePropertyName("UseActiveFiltering");

			/// <summary>
			/// See <see cref="VisualizationData.LimitingMarkingsEmptyBehavior"/>.
			/// </summary>
			[ApiVersion("5.5.0")]
			public static readonly PropertyName LimitingMarkingsEmptyBehavior = CreatePropertyName("LimitingMarkingsEmptyBehavior");

			/// <summary>
			/// See <see cref="VisualizationData.LimitingMarkingsEmptyMessage"/>.
			/// </summary>
			[ApiVersion("5.5.0")]
			public static readonly PropertyName LimitingMarkingsEmptyMessage = CreatePropertyName("LimitingMarkingsEmptyMessage");

			/// <summary>
			/// See <see cref="LimitingMarkingsEmptyMessageFont"/>.
			/// </summary>
			[ApiVersion("5.5.0")]
			public static readonly PropertyName LimitingMarkingsEmptyMessageFont = new FontPropertyName("LimitingMarkingsEmptyMessageFont", FontCategory.LimitingMarkingsEmptyMessage);

			/// <summary>
			/// See <see cref="MarkingReference"/>.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName MarkingReference = CreatePropertyName("Marking");

			/// <summary>
			/// See <see cref="MarkingCombinationMethod"/>.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName MarkingCombinationMethod = CreatePropertyName("MarkingCombinationMethod");

			/// <summary>
			/// See <see cref="WhereClauseExpression"/>.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName WhereClauseExpression = CreatePropertyName("WhereClauseExpression");

			/// <summary>
			/// Name of the undoable property that holds the copied ambient filtering.
			/// </summary>
			internal static readonly PropertyName ActiveFiltering = CreatePropertyName("ActiveFiltering");

			/// <summary>
			/// See <see cref="AllowIgnoreMarkingSelections"/>.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName AllowIgnoreMarkingSelections = CreatePropertyName("AllowIgnoreMarkingSelections");

			/// <summary>
			/// These name strings also serve as serialization keys in GetObjectData and the
			/// deserialization constructor, so the writer and the reader must use the same one.
			/// </summary>
			internal static readonly PropertyName Relations = CreatePropertyName("relations");

			/// <summary>
			/// Not backed by a stored value. It is only the event name that the invalidation
			/// override enqueues for changes in the subtree.
			/// </summary>
			internal static readonly PropertyName FullTrigger = CreatePropertyName("FullTrigger");

			internal static readonly PropertyName WhenClause = CreatePropertyName("WhenClause");
		}

		/// <summary>
		/// Names of properties reached only through fields or public getters. The runtime property
		/// is created under this AllowIgnoreMarkingFilterings name, while the event relay uses the
		/// public AllowIgnoreMarkingSelections name.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// See <see cref="AllowIgnoreMarkingSelections"/>.
			/// </summary>
			[DoNotUseOutsideAssembly]
			public static readonly PropertyName AllowIgnoreMarkingSelections = CreatePropertyName("AllowIgnoreMarkingFilterings");

			public static readonly PropertyName Filterings = CreatePropertyName("Filterings");
			public static readonly PropertyName FilteringsLegendItem = CreatePropertyName("FilteringsLegendItem");
			public static readonly PropertyName DataTableLegendItem = CreatePropertyName("DataTableLegendItem");
			public static readonly PropertyName MarkingLegendItem = CreatePropertyName("MarkingLegendItem");
			public static readonly PropertyName Subsets = CreatePropertyName("Subsets");
			public static readonly PropertyName WhereClauseNameMapper = CreatePropertyName("WhereClauseNameMapper");
		}
		#endregion

		/// <summary>
		/// The deserialization constructor must assign this same set of readonly fields. Any
		/// property added here also needs a matching branch there, with a version gate if older
		/// streams lack it.
		/// </summary>
		internal VisualizationData()
			: base()
		{
			CreateProperty(PropertyNames.DataTableReference, out dataTable);
			// Defaults to true, so a new visualization follows the ambient filtering.
			CreateProperty(PropertyNames.UseActiveFiltering, out useActiveFiltering, true);
			CreateProperty(PropertyNames.ActiveFiltering, out activeFiltering);
			// Read-only properties keep one instance for the node's lifetime; only their contents
			// change.
			CreateReadOnlyProperty(PrivatePropertyNames.Filterings, new VisualizationFilteringCollection(), out filterings);
			CreateProperty(PropertyNames.MarkingReference, out marking);
			CreateReadOnlyProperty(PrivatePropertyNames.FilteringsLegendItem, new LegendFilteringsItem(true), out filteringsLegendItem);
			CreateReadOnlyProperty(PrivatePropertyNames.Subsets, new VisualizationSubsetCollection(), out subsets);
			CreateReadOnlyProperty(PrivatePropertyNames.DataTableLegendItem, new LegendDataTableItem(false), out dataTableLegendItem);
			CreateReadOnlyProperty(PrivatePropertyNames.MarkingLegendItem, new LegendMarkingItem(true), out markingLegendItem);
			CreateProperty(PropertyNames.MarkingCombinationMethod, out markingCombinationMethod);
			CreateProperty(PropertyNames.WhereClauseExpression, out whereClauseExpression);
			CreateReadOnlyProperty(PropertyNames.Relations, new VisualizationRelations(), out relations);
			// These two helpers are shared with the deserialization constructor for streams older
			// than major version 12, so both paths get the same defaults.
			CreateLimitingMarkingsEmptyBehaviorProperty(out limitingMarkingsEmptyBehavior);
			CreateLimitingMarkingsEmptyMessageProperty(out limitingMarkingsEmptyMessage);
			CreateReadOnlyProperty(PrivatePropertyNames.WhereClauseNameMapper, new QualifiedNameMapper(), out whereClauseNameMapper);
			CreateReadOnlyProperty(PropertyNames.WhenClause, new WhenClause(), out whenClause);

			// Runs after limitingMarkingsEmptyBehavior is created, because the runtime property's
			// declarer and computer read LimitingMarkingsEmptyBehavior.
			InitRuntimeProperties(out allowIgnoreMarkingFilterings);
		}

		/// <summary>
		/// Declares internal event handlers.
		/// </summary>
		/// <param name="eventManager">the event manager</param>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			// The handler is registered only if an ambient filtering monitor is found at
			// declaration time. Without one, ActiveFiltering is not re-synchronized by this node.
			IPropertyMonitor<DataFilteringSelection> filteringReference = GetAmbientProperty<DataFilteringSelection>(VisualsAmbientPropertyNames.AmbientFiltering);
			if (filteringReference != null)
			{
				Trigger[] refTrigger = new Trigger[2]
				{
					filteringReference.PropertyTrigger,
					Trigger.CreatePropertyTrigger(this, PropertyNames.UseActiveFiltering)
				};
				// SynchronizeState runs in the current view whenever the ambient filtering value
				// or UseActiveFiltering changes, which keeps ActiveFiltering in step with both.
				eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, delegate
					{
						SynchronizeState();
					}, refTrigger);
			}
		}

		/// <summary>
		/// See <see cref="DocumentNode.OnFiringInvalidationTriggersInSubTree_OBSOLETE_DO_NOT_USE"/>.
		/// </summary>
		/// <param name="invalidationLevel">The level of invalidation that the triggers are related to.</param>
		/// <param name="invalidationReason">The triggers alert about changes, but the changes may not be of great importance.</param>
		/// <param name="changedProperty">Property that triggered the changes.</param>
		/// <param name="isUndoableProperty">Indicates whether the property is undoable or not.</param>
		/// <returns>Returns 'true' if the method executed successfully.</returns>
		internal override bool OnFiringInvalidationTriggersInSubTree_OBSOLETE_DO_NOT_USE(Elteno.Dxp.Framework.DocumentModel.RuntimeProperties.InvalidationLevel invalidationLevel, Elteno.Dxp.Framework.DocumentModel.RuntimeProperties.InvalidationReason invalidationReason, ChangedProperty changedProperty, bool isUndoableProperty)
		{
			// Non-undoable changes stop here, and so does this node's own FullTrigger event, so
			// FullTrigger is not raised again in answer to itself. Every other undoable change in
			// the subtree enqueues one FullTrigger event for this node. Both branches return true.
			if (!isUndoableProperty || changedProperty.Node == this && changedProperty.PropertyName == PropertyNames.FullTrigger)
			{
				return true;
			}
			EnqueueEventAndFireInvalidationTriggers_OBSOLETE_DO_NOT_USE(PropertyNames.FullTrigger, invalidationLevel, invalidationReason, changedProperty);
			return true;
		}

		/// <summary>
		/// Example: if UseActiveFiltering is true and the ambient filtering is F, ActiveFiltering
		/// becomes F. If UseActiveFiltering is then set to false, ActiveFiltering becomes null, and
		/// CreateDefaultSelectionConfiguration adds no active filtering.
		/// </summary>
		internal void SynchronizeState()
		{
			IPropertyMonitor<DataFilteringSelection> filteringReference = GetAmbientProperty<DataFilteringSelection>(VisualsAmbientPropertyNames.AmbientFiltering);
			if (filteringReference != null && UseActiveFiltering)
			{
				ActiveFiltering = filteringReference.PropertyValue;
			}
			else
			{
				ActiveFiltering = null;
			}
		}

		#region Public API

		/// <summary>
		/// Gets or sets the table.
		/// </summary>
		public DataTable DataTableReference
		{
			[ApiVersion("2.0")]
			get { return dataTable.Value; }
			[ApiVersion("2.0")]
			set
			{
				// A DataView passes as a DataTable, so it is rejected explicitly here. Null is
				// accepted and clears the reference.
				if (value is DataView)
				{
					throw new ArgumentException("A plot cannot work on a DataView, use a DataTable instead.");
				}
				dataTable.Value = value;
			}
		}

		/// <summary>Controls how the limiting is done when no marking is active.</summary>
		/// <exception cref="Elteno.Dxp.Framework.DocumentModel.PropertyChangeAbortedException">
		/// Thrown if the change of the property was aborted due to a property change validator preventing a property from being set.
		/// Thrown after validators have been run.
		/// </exception>
		public LimitingMarkingsEmptyBehavior LimitingMarkingsEmptyBehavior
		{
			[ApiVersion("5.5.0")]
			get { return limitingMarkingsEmptyBehavior.Value; }
			[ApiVersion("5.5.0")]
			set { limitingMarkingsEmptyBehavior.Value = value; }
		}

		/// <summary>Controls what message (if any) to display when marking is used, and there are no marked rows.</summary>
		/// <exception cref="Elteno.Dxp.Framework.DocumentModel.PropertyChangeAbortedException">
		/// Thrown if the change of the property was aborted due to a property change validator preventing a property from being set.
		/// Thrown after validators have been run.
		/// </exception>
		public string LimitingMarkingsEmptyMessage
		{
			[ApiVersion("5.5.0")]
			get { return limitingMarkingsEmptyMessage.Value; }
			[ApiVersion("5.5.0")]
			set
			{
				// Null throws; an empty string is accepted.
				Robustness.ValidateArgumentNotNull(nameof(LimitingMarkingsEmptyMessage), value);
				limitingMarkingsEmptyMessage.Value = value;
			}
		}

		/// <summary>
		/// Gets and sets the font used when a marking is set and it does not mark any rows in the data table. When setting this property the type of the <paramref name="value"/> must
		/// be <see cref="Font"/>. Note that any family is supported on Windows, but on Linux only fonts that are installed
		/// can be used. If an unsupported font is set on Linux, Arial will be used instead. System fonts can not be set in setter
		/// even if they are supported.
		/// </summary>
		/// <remarks>
		/// Note that it is recommended to set this property using <see cref="Styles.FontMetadata"/>
		/// by using <see cref="LimitingMarkingsEmptyMessageFontMetadata"/>.
		/// This can reduce the likelihood of encountering unsupported fonts on Linux.
		/// </remarks>
		/// <exception cref="Elteno.Dxp.Framework.DocumentModel.PropertyChangeAbortedException">
		/// Thrown if the change of the property was aborted due to a property change validator preventing a property from being set.
		/// Thrown after validators have been run.
		/// </exception>
		/// <seealso cref="LimitingMarkingsEmptyMessageFontMetadata"/>
		[Obsolete("This API will not work on Linux. Please use LimitingMarkingsEmptyMessageFontMetadata instead.")]
		public Font LimitingMarkingsEmptyMessageFont
		{
			[ApiVersion("5.5.0")]
			get { return LimitingMarkingsEmptyMessageFontInternal.ConvertToSystemDrawing(); }
			// Both directions convert through SfFont and then go through
			// LimitingMarkingsEmptyMessageFontMetadata, so every font setter stores the same
			// FontInfo form.
			[ApiVersion("5.5.0")] set { LimitingMarkingsEmptyMessageFontInternal = value.ConvertToSfFont(); }
		}

		/// <summary>
		/// Gets or sets the font metadata used when a marking is set and it does not mark any rows in the data table.
		/// </summary>
		/// <remarks>
		/// Recommended minimum font size is 14.
		/// </remarks>
		/// <exception cref="Elteno.Dxp.Framework.DocumentModel.PropertyChangeAbortedException">
		/// Thrown if the change of the property was aborted due to a property change validator preventing a property from being set.
		/// Thrown after validators have been run.
		/// </exception>
		public FontMetadata LimitingMarkingsEmptyMessageFontMetadata
		{
			[ApiVersion("12.5.0")]
			get { return this.GetFontInfo(PropertyNames.LimitingMarkingsEmptyMessageFont, ContainmentModel.VisualContent).ToMetadata(); }
			[ApiVersion("12.5.0")]
			set
			{
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				// Null throws. Otherwise the metadata is stored as FontInfo under the same
				// property name that the getter and serialization use.
				this.SetFont(PropertyNames.LimitingMarkingsEmptyMessageFont, value.ToFontInfo());
			}
		}

		internal SfFont LimitingMarkingsEmptyMessageFontInternal
		{
			// Builds a cached SfFont from the metadata on each read.
			get => LimitingMarkingsEmptyMessageFontMetadata.ToFontInfo().ToCachedFont();
			set
			{
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				LimitingMarkingsEmptyMessageFontMetadata = new FontInfo(value).ToMetadata();
			}
		}

		internal FontInfo? LimitingMarkingsEmptyMessageFontInfo
		{
			// Reads or writes the raw nullable FontInfo under the font property name, without
			// converting through metadata.
			get { return GetNullableProperty<FontInfo>((FontPropertyName)PropertyNames.LimitingMarkingsEmptyMessageFont); }
			set { SetNullableProperty<FontInfo>((FontPropertyName)PropertyNames.LimitingMarkingsEmptyMessageFont, value); }
		}

		/// <summary>
		/// Gets or sets whether to use active filtering or not.
		/// </summary>
		public bool UseActiveFiltering
		{
			[ApiVersion("2.0")]
			get { return useActiveFiltering.Value; }
			[ApiVersion("2.0")]
			set { useActiveFiltering.Value = value; }
		}

		/// <summary>
		/// Gets or sets whether the filtering should be "or" or "and".
		/// </summary>
		public DataSelectionCombinationMethod MarkingCombinationMethod
		{
			[ApiVersion("4.0.0")]
			get { return markingCombinationMethod.Value; }
			[ApiVersion("4.0.0")]
			set { markingCombinationMethod.Value = value; }
		}

		/// <summary>
		/// Gets or sets the filtering expression.
		/// </summary>
		public String WhereClauseExpression
		{
			[ApiVersion("4.0.0")]
			get
			{
				// Returns null when no expression is stored. That is also the case after setting
				// an empty string, so round-tripping "" gives null.
				if (whereClauseExpression.Value == null)
				{
					return null;
				}
				return whereClauseExpression.Value.InputExpression;
			}
			[ApiVersion("4.0.0")]
			set
			{
				// Equal text skips the rebuild, so the expression keeps its current table binding.
				// Changing from null to "" still calls SetWhereClauseExpression, which stores null
				// again.
				if (value != WhereClauseExpression)
				{
					SetWhereClauseExpression(value);
				}
			}
		}

		private void SetWhereClauseExpression(string value)
		{
			// Both steps run in one transaction, so the expression and the name mapper change
			// together. The new ManagedExpression is bound to whatever DataTableReference is at
			// this moment.
			InternalTransaction(() =>
			{
				whereClauseExpression.Value = string.IsNullOrEmpty(value) ? null : new ManagedExpression(value, DataTableReference);
				UpdateNameMapper();
			});
		}


		/// <see cref="DocumentNode.OnConfigure"/>
		protected override void OnConfigure()
		{
			base.OnConfigure();

			// Rebuilds the mapper once configuration is done, so it matches the stored expression
			// and table.
			UpdateNameMapper();
		}

		/// <summary>
		/// Clears the mapper and refills it only when an expression, a table and a valid parse all
		/// exist; otherwise the mapper is left empty. The expression text is parsed against this
		/// node, its names are qualified with the table name, and it is added with that table as
		/// the only source.
		/// </summary>
		private void UpdateNameMapper()
		{
			InternalTransaction(() =>
			{
				// Returns without work while the mapper field is not yet assigned.
				if (whereClauseNameMapper == null)
				{
					return;
				}

				whereClauseNameMapper.Clear();
				if (whereClauseExpression.Value == null)
				{
					return;
				}

				var dataTable = DataTableReference;
				if (dataTable == null)
				{
					return;
				}

				ColumnExpressionParsed parsedExpression = ColumnExpressionParsed.Create(whereClauseExpression.Value.InputExpression, this);
				if (!parsedExpression.IsValid)
				{
					return;
				}

				ColumnExpressionParsed qualifiedExpression = parsedExpression.QualifyNames(dataTable.Name);
				whereClauseNameMapper.Add(qualifiedExpression, new[] { dataTable }, dataTable.Name);
			});
		}

		/// <summary>
		/// Gets the subsets of the visualization.
		/// </summary>
		public VisualizationSubsetCollection Subsets
		{
			[ApiVersion("5.5.0")]
			get => subsets;
		}

		/// <summary>
		/// Specifies whether any selections in associated <see cref="DataMarkingSelection"/> objects should be ignored.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal bool AllowIgnoreMarkingSelections => allowIgnoreMarkingFilterings.Value;

		/// <summary>
		/// Joins the preprocessed where clause and the when clause with "and" on its own line.
		/// Example: a where clause "A &gt; 1" and a when clause W give "A &gt; 1", newline, "and",
		/// newline, W. Only W gives W alone, and neither gives null.
		/// </summary>
		private string PreProcessedWhereClauseExpression
		{
			get
			{
				var sb = new System.Text.StringBuilder();
				if (whereClauseExpression.Value != null)
				{
					sb.Append(whereClauseExpression.Value.PreProcessedExpression);
				}
				if (whenClause.Expression != null)
				{
					if (sb.Length > 0)
					{
						sb.Append("\r\nand\r\n");
					}
					sb.Append(whenClause.Expression);
				}

				return sb.Length == 0 ? null : sb.ToString();
			}
		}

		/// <summary>
		/// The same instance is returned each time; callers change its contents rather than
		/// replacing it.
		/// </summary>
		internal WhenClause WhenClause
		{
			get { return whenClause; }
		}
		#endregion

		#region Internal functionality
		/// <summary>
		/// The only setter is private; SynchronizeState is the one place in this class that writes
		/// it.
		/// </summary>
		internal DataSelection ActiveFiltering
		{
			get { return activeFiltering.Value; }
			private set { activeFiltering.Value = value; }
		}

		/// <summary>
		/// Gets the visualization filtering.
		/// </summary>
		public VisualizationFilteringCollection Filterings
		{
			[ApiVersion("2.0")]
			get => filterings;
		}

		/// <summary>
		/// Gets or sets which marking to use for this visualization.
		/// </summary>
		public DataMarkingSelection MarkingReference
		{
			[ApiVersion("2.0")]
			get { return marking.Value; }
			[ApiVersion("2.0")]
			set { marking.Value = value; }
		}

		/// <summary>
		/// Fetched from the DataManager service on every read, not stored on this node.
		/// </summary>
		internal HighlightSelection Highlighting
		{
			get { return Context.GetService<DataManager>().Highlight; }
		}

		/// <summary>
		/// Used by plot renderers to draw the filtering legend item. If the plot renderer does not implement <see cref="IPropertyControlProvider"/> this property
		/// is never used.
		/// </summary>
		/// <seealso cref="IPropertyControlProvider"/>
		public LegendFilteringsItem FilteringsLegendItem
		{
			[ApiVersion("2.0")]
			get => filteringsLegendItem;
		}

		/// <summary>
		/// Used by plot renderers to draw the data table legend item. If the plot renderer does not implement <see cref="IPropertyControlProvider"/> this property
		/// is never used.
		/// </summary>
		/// <seealso cref="IPropertyControlProvider"/>
		public LegendDataTableItem DataTableLegendItem
		{
			[ApiVersion("2.0")]
			get => dataTableLegendItem;
		}

		/// <summary>
		/// Used by plot renderers to draw the marking legend. If the plot renderer does not implement <see cref="IPropertyControlProvider"/> this property
		/// is never used.
		/// </summary>
		/// <seealso cref="IPropertyControlProvider"/>
		public LegendMarkingItem MarkingLegendItem
		{
			[ApiVersion("2.0")]
			get => markingLegendItem;
		}

		/// <summary>
		/// See <see cref="VisualizationRelations"/>.
		/// </summary>
		public VisualizationRelations Relations
		{
			[ApiVersion("5.5.0")]
			get => relations;
		}

		internal bool HasMarkedRows
		{
			get
			{
				// False without a table or a marking. Otherwise the answer comes from
				// MayHaveValidSelection on the marking for this table.
				if (DataTableReference == null || MarkingReference == null)
				{
					return false;
				}
				return MarkingReference.MayHaveValidSelection(DataTableReference);
			}
		}

		internal bool IsDefaultFiltering
		{
			// True only when the active filtering is followed, no explicit filterings exist, and
			// both the where clause text and the when clause text are null or empty.
			get { return UseActiveFiltering && Filterings.Count == 0 && string.IsNullOrEmpty(WhereClauseExpression) && string.IsNullOrEmpty(WhenClause.Expression); }
		}

		internal Selection GetHighlightedRows()
		{
			// Evaluates the DataManager highlight against the current table.
			return DataSelection.GetRows(DataTableReference, Highlighting);
		}

		internal Trigger FilteringTrigger
		{
			get
			{
				// Fires when the selection of the current active filtering changes, or of any
				// filtering reference, or the where clause mapper's values, references or
				// properties, the when clause expression, or the selection of any data-selection
				// subset.
				return Trigger.CreateCompositeTrigger(
					Trigger.CreateMutablePropertyTrigger<DataSelection>(
						node: this,
						PropertyNames.ActiveFiltering,
						DataSelection.PropertyNames.Selection),
					Trigger.CreateSubTreeTrigger(
						Filterings,
						typeof(VisualizationFilteringCollection.VisualizationFilteringReference),
						VisualizationFilteringCollection.VisualizationFilteringReference.PropertyNames.Selection),
					Trigger.CreateSubTreeTrigger(
						whereClauseNameMapper,
						typeof(MapperReference),
						MapperReference.PropertyNames.Values,
						MapperReference.PropertyNames.Reference,
						MapperReference.PropertyNames.Properties),
					whenClause.GetExpressionTrigger(),
					Trigger.CreateSubTreeTrigger(
						Subsets,
						typeof(DataSelectionVisualizationSubset),
						DataSelectionVisualizationSubset.PropertyNames.Selection
					));
			}
		}

		internal Trigger MarkingTrigger
		{
			get
			{
				// Follows the current marking reference. It fires both when the reference is
				// swapped and when the referenced marking's selection changes.
				return Trigger.CreateMutablePropertyTrigger<DataMarkingSelection>(
					node: this,
					PropertyNames.MarkingReference,
					DataSelection.PropertyNames.Selection
				);
			}
		}

		internal Trigger HighlightTrigger
		{
			get
			{
				// Watches the DataManager highlight itself, so it is unaffected by which table is
				// set here.
				return Trigger.CreatePropertyTrigger(
					node: Highlighting,
					HighlightSelection.PropertyNames.Selection
				);
			}
		}
		#endregion internal functionality

		#region Selections

		internal Selection GetFilteredRows()
		{
			// Returns null without a table. It needs a Visualization ancestor, because its
			// DataConfiguration supplies the selection configurations.
			DataTable dataTable = DataTableReference;
			if (dataTable == null)
			{
				return null;
			}

			// Starts empty and ORs in each configuration, so no configurations give an empty
			// selection. Example: configurations yielding rows {1,2} and {2,5} give {1,2,5}.
			Selection filteredRows = Selection.CreateEmpty();

			Visualization visualization = Context.GetAncestor<Visualization>();
			bool hasEmptyAndAll = visualization.HasShowAllAndEmptyMarking();

			foreach (var selectionConfiguration in visualization.DataConfiguration.SelectionConfigurations)
			{
				filteredRows = filteredRows.Or(GetSelection(dataTable, selectionConfiguration, hasEmptyAndAll));
			}

			return filteredRows;
		}

		private Selection GetSelection(DataTable dataTable, PlotDataSelectionConfiguration selectionConfiguration, bool showAllSpecialCase)
		{
			// Starts with every row and ANDs in each filtering. A filtering whose GetRows result
			// is null is skipped instead of emptying the result.
			Selection filteredRows = Selection.CreateFull();

			foreach (DataSelection filter in selectionConfiguration.Filterings)
			{
				Selection filteredRowsTmp = DataSelection.GetRows(dataTable, filter);
				if (filteredRowsTmp != null)
					filteredRows = filteredRows.And(filteredRowsTmp);
			}

			if (!String.IsNullOrEmpty(selectionConfiguration.WhereClauseExpression))
			{
				Selection whereClauseRows = Selection.CreateFromQuery(selectionConfiguration.WhereClauseExpression, dataTable);
				filteredRows = filteredRows.And(whereClauseRows);
			}

			// The complement is taken after filterings and the where clause. The ambient where
			// clause and markings below are applied afterwards, so they also limit the complement.
			if (selectionConfiguration.ShowComplement)
			{
				filteredRows = filteredRows.Not();
			}

			if (!String.IsNullOrEmpty(selectionConfiguration.AmbientWhereClauseExpression))
			{
				Selection ambientWhereClauseRows = Selection.CreateFromQuery(selectionConfiguration.AmbientWhereClauseExpression, dataTable);
				filteredRows = filteredRows.And(ambientWhereClauseRows);
			}

			Selection detailMarkingSelection = null;
			// When the special case holds and the method is Union, markings are skipped entirely
			// and do not limit rows. Otherwise Union ORs the marked rows of each detail marking,
			// and any other method ANDs them.
			if (!showAllSpecialCase || selectionConfiguration.MarkingCombinationMethod != DataSelectionCombinationMethod.Union)
			{
				foreach (DataMarkingSelection marking in selectionConfiguration.DetailMarkings)
				{
					Selection filteredRowsTmp = DataSelection.GetRows(dataTable, marking);
					if (filteredRowsTmp != null)
					{
						if (selectionConfiguration.MarkingCombinationMethod == DataSelectionCombinationMethod.Union)
						{
							if (detailMarkingSelection == null)
							{
								detailMarkingSelection = filteredRowsTmp;
							}
							else
							{
								detailMarkingSelection = detailMarkingSelection.Or(filteredRowsTmp);
							}
						}
						else
						{
							// Under intersection in the special case, an empty marking is skipped
							// so it cannot wipe out the rest. Example: markings {1,2,3} and
							// {2,3,4} give {2,3}; if the second marking were empty, the result
							// would stay {1,2,3}.
							if (showAllSpecialCase && filteredRowsTmp.IsEmpty())
							{
								continue;
							}

							if (detailMarkingSelection == null)
							{
								detailMarkingSelection = filteredRowsTmp;
							}
							else
							{
								detailMarkingSelection = detailMarkingSelection.And(filteredRowsTmp);
							}
						}
					}
				}
			}

			// Null means no marking contributed, so markings do not limit the rows.
			if (detailMarkingSelection != null)
			{
				// Ghost is applied only for non-external tables when the behavior is ShowAll. It
				// is applied before the marking rows are ANDed into the result.
				bool shouldUseGhost = !dataTable.IsExternal;
				bool shouldShowAll = LimitingMarkingsEmptyBehavior == LimitingMarkingsEmptyBehavior.ShowAll;
				if (shouldUseGhost && shouldShowAll)
				{
					detailMarkingSelection = detailMarkingSelection.Ghost();
				}

				filteredRows = filteredRows.And(detailMarkingSelection);
			}


			return filteredRows;
		}

		/// <summary>
		/// Gets the rows that are filtered in this visualization.
		/// </summary>
		internal Selection GetFilteredRows(PlotDataSelectionConfiguration selection)
		{
			// Evaluates a single configuration instead of the union; returns null without a table.
			if (DataTableReference == null)
			{
				return null;
			}

			var visualization = Context.GetAncestor<Visualization>();
			return GetSelection(DataTableReference, selection, visualization.HasShowAllAndEmptyMarking());
		}

		#endregion


		/// <summary>
		/// Configures the data table and marking settings, if they are not already set.
		/// </summary>
		[ApiVersion("2.0")]
		public void AutoConfigure()
		{
			// Fills only settings that are missing and leaves set values alone. Requires a
			// DataManager service in Context.
			var dataManager = Context.GetService<DataManager>();
			if (DataTableReference == null)
			{
				// Prefers the table selected in the document's data panel. Without a Document
				// ancestor or a selected table, the null-conditional and the check below fall back
				// to the DataManager default table.
				DataTable connectedTable = Context.GetAncestor<Document>()?.DataPanel.SelectedTable;
				if (connectedTable == null)
				{
					connectedTable = dataManager.Tables.DefaultTableReference;
				}
				DataTableReference = connectedTable;
			}
			// A default marking is assigned only if no marking reference is set and Filterings
			// contains no marking.
			if (MarkingReference == null && !Filterings.OfType<DataMarkingSelection>().Any())
			{
				MarkingReference = dataManager.Markings.DefaultMarkingReference;
			}
		}

		internal void InitFrom(VisualizationData data)
		{
			// The table must be copied first, because CopyFiltering sets WhereClauseExpression,
			// which binds the expression to the table current at that moment.
			DataTableReference = data.DataTableReference;
			MarkingReference = data.MarkingReference;
			CopyFiltering(data);

			Subsets.InitFrom(data.Subsets);
			Relations.InitFrom(data.Relations);
		}

		/// <summary>
		/// Copies the filtering settings only; MarkingReference and ActiveFiltering are not copied.
		/// The where clause goes through the setter, so it is rebound to this node's table and the
		/// mapper is rebuilt; the when clause is copied with CopyFrom.
		/// </summary>
		internal void CopyFiltering(VisualizationData visualizationData)
		{
			UseActiveFiltering = visualizationData.UseActiveFiltering;
			Filterings.ReplaceAll(visualizationData.Filterings);
			MarkingCombinationMethod = visualizationData.MarkingCombinationMethod;
			WhereClauseExpression = visualizationData.WhereClauseExpression;
			whenClause.CopyFrom(visualizationData.whenClause);
		}

		/// <summary>
		/// Adds triggers for everything that ConfigurePlotData and GetSelection read, so a plot
		/// refreshes its data when any of them change. A new input read there needs a trigger added
		/// here.
		/// </summary>
		internal void ConfigurePlotDataTriggers(IList<Trigger> triggers)
		{
			triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.DataTableReference, PropertyNames.UseActiveFiltering, PropertyNames.ActiveFiltering));
			triggers.Add(Trigger.CreateMutablePropertyTrigger<DataTable>(this, PropertyNames.DataTableReference, DataTable.PropertyNames.IsExternal, DataTable.PropertyNames.ExternalDataSource, DataTable.PropertyNames.Name));
			triggers.Add(Trigger.CreatePropertyTrigger(Filterings, VisualizationFilteringCollection.PropertyNames.Items));
			triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.MarkingCombinationMethod));
			// Watches ParsedExpressionMayHaveChanged rather than the expression text, so changes
			// that can alter parsing also cause a refresh.
			Trigger expressionTrigger = Trigger.CreateMutablePropertyTrigger<ManagedExpression>(this, PropertyNames.WhereClauseExpression, ManagedExpression.PropertyNames.ParsedExpressionMayHaveChanged);
			triggers.Add(expressionTrigger);
			triggers.Add(whenClause.GetExpressionTrigger());

			triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.MarkingReference));
			// These two subtree triggers cover every MapperReference and DataColumnReference below
			// this node, including those held by the where clause name mapper and by subsets.
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(MapperReference), MapperReference.PropertyNames.Reference));
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(DataColumnReference), DataColumnReference.PropertyNames.DataType));

			triggers.Add(Trigger.CreatePropertyTrigger(subsets, VisualizationSubsetCollection.PropertyNames.Items));
			triggers.Add(Trigger.CreateSubTreeTrigger(subsets, typeof(VisualizationSubset), VisualizationSubset.PropertyNames.ManualDisplayName, VisualizationSubset.PropertyNames.Enabled, VisualizationSubset.PropertyNames.Interactive));
			triggers.Add(Trigger.CreateSubTreeTrigger(subsets, typeof(DataSelectionVisualizationSubset), DataSelectionVisualizationSubset.PropertyNames.DataSelectionReference, DataSelectionVisualizationSubset.PropertyNames.ShowComplement));
			triggers.Add(Trigger.CreateSubTreeTrigger(subsets, typeof(WhereClauseVisualizationSubset), WhereClauseVisualizationSubset.PropertyNames.WhereClauseExpression));
			triggers.Add(Trigger.CreateSubTreeTrigger(subsets, typeof(ManagedExpression), ManagedExpression.PropertyNames.PreProcessedExpression, ManagedExpression.PropertyNames.ParsedExpressionMayHaveChanged));

			triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.AllowIgnoreMarkingSelections));
		}

		internal void ConfigurePlotData(PlotDataConfigurationBuilder conf)
		{
			var dataTable = DataTableReference;
			// A continuously streaming table, with the AllowStreamingEverywhere toggle off, sets
			// an error when more than one subset is enabled. Building still continues after the
			// error is set.
			if (dataTable != null && dataTable.IsContinuousStreaming && !FeatureToggles.AllowStreamingEverywhere)
			{
				if (Subsets.Count(s => s.Enabled) > 1)
				{
					conf.Error = Resources.ConfigurationError_Streaming_SubsetsNotSupported;
				}
			}

			conf.DataTable = dataTable;
			conf.PropertyRegistry = Context.GetService<IDataPropertyRegistry>();

			List<DataMarkingSelection> filteringMarkings = new List<DataMarkingSelection>();

			// Collects the markings among Filterings, in order; they are passed to every subset as
			// limiting markings.
			foreach (DataSelection filtering in Filterings)
			{
				DataMarkingSelection marking = filtering as DataMarkingSelection;
				if (marking != null)
				{
					filteringMarkings.Add(marking);
				}
			}

			UniqueNameGenerator nameGenerator = new UniqueNameGenerator();
			foreach (var subset in Subsets)
			{
				if (!subset.Enabled)
				{
					continue;
				}
				// Each enabled subset gets a name made unique by one shared generator. Null or
				// whitespace names are passed in as an empty string.
				var displayName = nameGenerator.CreateUniqueName(string.IsNullOrWhiteSpace(subset.DisplayName) ? string.Empty : subset.DisplayName);
				if (subset is DefaultVisualizationSubset)
				{
					// Default gives a non-complement configuration flagged as default.
					// DefaultComplement gives the complement, not flagged as default. A
					// default-type subset matching none of the three adds nothing.
					if(subset.Equals(Subsets.Default))
						conf.AddSelectionConfiguration(CreateDefaultSelectionConfiguration(false, displayName, subset.Interactive, true));
					else if(subset.Equals(Subsets.DefaultComplement))
						conf.AddSelectionConfiguration(CreateDefaultSelectionConfiguration(true, displayName, subset.Interactive, false));
					else if (subset.Equals(Subsets.All))
					{
						// The DataManager AllRows selection stands in for the active and explicit
						// plain filterings, so those are ignored here. The limiting markings, the
						// combination method and the where and when clauses still apply.
						var allConfig = new PlotDataSelectionConfiguration(new List<DataSelection>{ Context.GetService<DataManager>().AllRows },
							filteringMarkings,
							MarkingCombinationMethod,
							false,
							displayName,
							null,
							PreProcessedWhereClauseExpression,
							subset.Interactive, false);
						conf.AddSelectionConfiguration(allConfig);
					}
				}
				else
				{
					// Other subset types build their own configuration from the same markings,
					// method and preprocessed clause text.
					subset.ConfigurePlotData(conf, displayName, filteringMarkings, MarkingCombinationMethod, PreProcessedWhereClauseExpression);
				}
			}

			// The used marking is set only when a marking reference exists.
			if (MarkingReference != null)
			{
				conf.SetUsedMarking(MarkingReference);
			}

			// Passes on the computed flag, which is true when LimitingMarkingsEmptyBehavior is
			// ShowAll.
			conf.AllowIgnoreMarkingSelections = AllowIgnoreMarkingSelections;
		}

		#region PropertiesSerialization

		/// <summary>
		/// Creates an interactive filter based on the Interactive column. If none data column is found, null
		/// is returned.
		/// </summary>
		/// <param name="builder">Builder.</param>
		/// <param name="view">View.</param>
		/// <param name="limitToInteractivOnly">if true, only the interactive rows are in the where clause.</param>
		[DoNotUseOutsideAssembly]
		internal static ExpressionCursor<bool> CreateInteractiveCursor(DataRowCursorBuilder builder, DataView2 view, bool limitToInteractivOnly = false)
		{
			// Returns null when the view has no column named "Interactive" and leaves the builder
			// unchanged.
			if (!view.TryGetColumn("Interactive", out IDataColumn colInteractive))
			{
				return null;
			}
			// The cursor reads the column. The optional filter added next limits the builder to
			// rows whose column value is true.
			ExpressionCursor<bool> result = builder.Create<bool>(colInteractive);
			if (limitToInteractivOnly)
			{
				builder.WhereColumnIs(colInteractive, true);
			}
			return result;
		}

		/// <summary>
		/// Creates an interactive filter based on the Interactive column
		/// </summary>
		/// <param name="builder">Builder.</param>
		/// <param name="view">View.</param>
		[DoNotUseOutsideAssembly]
		internal static void WhereInteractive(DataRowCursorBuilder builder, DataView2 view)
		{
			// No-op when the view lacks the "Interactive" column.
			if (view.TryGetColumn("Interactive", out IDataColumn colInteractive))
			{
				builder.WhereColumnIs(colInteractive, true);
			}
		}

		internal PlotDataSelectionConfiguration CreateDefaultSelectionConfiguration(bool complement, string displayName, bool interactive, bool isDefault)
		{
			// The plain list starts with ActiveFiltering, but only when it is followed and not
			// null. After it come the non-null, non-marking Filterings in collection order.
			var nonMarkingFilterings = new List<DataSelection>();
			if (UseActiveFiltering)
			{
				if (ActiveFiltering != null)
				{
					nonMarkingFilterings.Add(ActiveFiltering);
				}
			}
			foreach (DataSelection filtering in Filterings.Where(filtering => filtering != null && !(filtering is DataMarkingSelection)))
			{
				nonMarkingFilterings.Add(filtering);
			}

			// Example: Filterings [F1, M1, null, F2] with active filtering A give plain [A, F1,
			// F2] and markings [M1]; the is check also drops null here.
			var markingFilterings = Filterings.Where(selection => selection is DataMarkingSelection).Cast<DataMarkingSelection>().ToList();

			return new PlotDataSelectionConfiguration(
				nonMarkingFilterings,
				markingFilterings,
				MarkingCombinationMethod,
				complement,
				displayName,
				null,
				PreProcessedWhereClauseExpression,
				interactive,
				isDefault);
		}
		#endregion

		#region Initialization
		/// <summary>
		/// Initializes the runtime properties.
		/// </summary>
		/// <param name="allowIgnoreMarkingFilterings"></param>
		private void InitRuntimeProperties(out RuntimeProperty<bool> allowIgnoreMarkingFilterings)
		{
			// The runtime property is registered under the private name, and an event relay under
			// the public name uses the same declarer. Observers of the public
			// AllowIgnoreMarkingSelections name are therefore notified when
			// LimitingMarkingsEmptyBehavior changes.
			this.CreateRuntimeProperty(
				PrivatePropertyNames.AllowIgnoreMarkingSelections,
				out allowIgnoreMarkingFilterings,
				AllowIgnoreMarkingSelectionsTriggerDeclarer,
				AllowIgnoreMarkingSelectionsComputer);

			CreateEventRelay(PropertyNames.AllowIgnoreMarkingSelections, AllowIgnoreMarkingSelectionsTriggerDeclarer);
		}

		/// <summary>
		/// Contructor for LimitingMarkingsEmptyMessage property. Since this constructor is called in all code paths where the LimitingMarkingsEmptyMessage
		/// property should be initialized creating a method specific to the LimitingMarkingsEmptyMessage property will enforce that the LimitingMarkingsEmptyMessage
		/// property and only the LimitingMarkingsEmptyMessage property is initialized in all code paths.
		/// </summary>
		/// <param name="limitingMarkingsEmptyMessage">The property to construct</param>
		private void CreateLimitingMarkingsEmptyMessageProperty(out UndoableProperty<string> limitingMarkingsEmptyMessage)
		{
			// The default message comes from resources and can be replaced by any non-null string.
			CreateProperty(PropertyNames.LimitingMarkingsEmptyMessage, out limitingMarkingsEmptyMessage, Resources.DefaultLimitingMarkingsEmptyMessage);
		}

		/// <summary>
		/// Contructor for LimitingMarkingsEmptyBehavior property. Since this constructor is called in all code paths where the
		/// LimitingMarkingsEmptyBehavior property should be initialized creating a method specific to the LimitingMarkingsEmptyBehavior
		/// property will enforce that the LimitingMarkingsEmptyBehavior property and only the LimitingMarkingsEmptyBehavior property
		/// is initialized in all code paths.
		/// </summary>
		/// <param name="limitingMarkingsEmptyBehavior">The property to construct</param>
		private void CreateLimitingMarkingsEmptyBehaviorProperty(out UndoableProperty<LimitingMarkingsEmptyBehavior> limitingMarkingsEmptyBehavior)
		{
			// The ShowEmpty default means AllowIgnoreMarkingSelections starts as false.
			CreateProperty(PropertyNames.LimitingMarkingsEmptyBehavior, out limitingMarkingsEmptyBehavior, LimitingMarkingsEmptyBehavior.ShowEmpty);
		}

		#endregion
		#region Serialization implementation
		private VisualizationData(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// These fields are read unconditionally; later blocks are gated on the persisted major
			// version.
			DeserializeProperty(info, context, PropertyNames.DataTableReference, out dataTable);
			DeserializeProperty(info, context, PropertyNames.UseActiveFiltering, out useActiveFiltering);
			DeserializeProperty(info, context, PropertyNames.ActiveFiltering, out activeFiltering);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Filterings, out filterings);
			DeserializeProperty(info, context, PropertyNames.MarkingReference, out marking);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.FilteringsLegendItem, out filteringsLegendItem);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DataTableLegendItem, out dataTableLegendItem);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.MarkingLegendItem, out markingLegendItem);

			// Streams older than 9 lack the combination method and where clause. Those older than
			// 12 lack subsets, relations, font and empty-marking settings, and those older than 36
			// lack the when clause. Each missing item gets the same default as the normal
			// constructor.
			var persistedVersion = context.GetPersistedVersion(info, typeof(VisualizationData));
			if (persistedVersion.MajorVersion >= 9)
			{
				DeserializeProperty(info, context, PropertyNames.MarkingCombinationMethod, out markingCombinationMethod);
				DeserializeProperty(info, context, PropertyNames.WhereClauseExpression, out whereClauseExpression);
			}
			else
			{
				CreateProperty(PropertyNames.MarkingCombinationMethod, out markingCombinationMethod);
				CreateProperty(PropertyNames.WhereClauseExpression, out whereClauseExpression);
			}

			if (persistedVersion.MajorVersion >= 12)
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Subsets, out subsets);
				DeserializeReadOnlyProperty(info, context, PropertyNames.Relations, out relations);
				// The font has no field; it is read into the node's store under the font property
				// name.
				DeserializeProperty<FontInfo>(info, context, (FontPropertyName)PropertyNames.LimitingMarkingsEmptyMessageFont);
				DeserializeProperty(info, context, PropertyNames.LimitingMarkingsEmptyBehavior, out limitingMarkingsEmptyBehavior);
				DeserializeProperty(info, context, PropertyNames.LimitingMarkingsEmptyMessage, out limitingMarkingsEmptyMessage);
			}
			else
			{
				CreateReadOnlyProperty(PrivatePropertyNames.Subsets, new VisualizationSubsetCollection(), out subsets);
				CreateReadOnlyProperty(PropertyNames.Relations, new VisualizationRelations(), out relations);
				CreateLimitingMarkingsEmptyBehaviorProperty(out limitingMarkingsEmptyBehavior);
				CreateLimitingMarkingsEmptyMessageProperty(out limitingMarkingsEmptyMessage);
			}

			if (persistedVersion.MajorVersion >= 36)
			{
				DeserializeReadOnlyProperty(info, context, PropertyNames.WhenClause, out whenClause);
			}
			else
			{
				CreateReadOnlyProperty(PropertyNames.WhenClause, new WhenClause(), out whenClause);
			}

			// The mapper is read only from version 17 on, and not in fragment serialization.
			// Otherwise an empty mapper is created and an "UpdateMapper" item is recorded so
			// ResolveCompatibility schedules a rebuild.
			if (persistedVersion.MajorVersion >= 17 && !context.IsFragmentSerialization())
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.WhereClauseNameMapper, out whereClauseNameMapper);
			}
			else
			{
				AddCompatibilityItem(context, "UpdateMapper", true);
				CreateReadOnlyProperty(PrivatePropertyNames.WhereClauseNameMapper, new QualifiedNameMapper(), out whereClauseNameMapper);
			}

			// Must come last, as in the normal constructor, once limitingMarkingsEmptyBehavior
			// exists.
			InitRuntimeProperties(out allowIgnoreMarkingFilterings);
		}

		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

			// Schedules a mapper rebuild for nodes that were flagged by the deserialization
			// constructor.
			if (compatibilityItems.Get(this, "UpdateMapper") != null)
			{
				compatibilityCallbacks.AddCompatibilityConfigureCallback(this, Pre17_0CompabilityConfigure);
			}

			var managedExpression = whereClauseExpression.Value;
			// A stored expression without a table reference gets a callback that rebinds it to the
			// current table.
			if (managedExpression != null && managedExpression.TableReference == null)
			{
				compatibilityCallbacks.AddCompatibilityConfigureCallback(this, MendWhereClauseExpression);
			}
		}

		// Force where clause expression binding to table if it wasn't properly set at expression creation time.
		// This was not properly done by the constructed VisualizationData.
		static void MendWhereClauseExpression(CompatibilityItemCollection compatibilityItems, DocumentNode node)
		{
			var visData = (VisualizationData) node;
			// Calls SetWhereClauseExpression directly because the public setter would skip equal
			// text. This creates a new ManagedExpression bound to the current table and rebuilds
			// the mapper.
			visData.SetWhereClauseExpression(visData.WhereClauseExpression);
		}

		static void Pre17_0CompabilityConfigure(CompatibilityItemCollection compabilityItemCollection, DocumentNode node)
		{
			VisualizationData visData = (VisualizationData)node;
			// Rebuilds the mapper that was created empty because the stream was older than 17 or
			// was a fragment.
			visData.UpdateNameMapper();
		}

		/// <see cref="DocumentNode.GetObjectData(SerializationInfo, StreamingContext)"/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// Properties are written under their names, so write order need not match read order.
			// Every item except the when clause is written unconditionally.
			SerializeProperty(info, context, dataTable);
			SerializeProperty(info, context, useActiveFiltering);
			SerializeProperty(info, context, activeFiltering);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Filterings, filterings);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Subsets, subsets);
			SerializeProperty(info, context, marking);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.FilteringsLegendItem, filteringsLegendItem);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DataTableLegendItem, dataTableLegendItem);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.MarkingLegendItem, markingLegendItem);
			SerializeProperty(info, context, markingCombinationMethod);
			SerializeProperty(info, context, whereClauseExpression);
			SerializeReadOnlyProperty(info, context, PropertyNames.Relations, relations);
			SerializeProperty<FontInfo>(info, context, (FontPropertyName)PropertyNames.LimitingMarkingsEmptyMessageFont);
			SerializeProperty(info, context, limitingMarkingsEmptyBehavior);
			SerializeProperty(info, context, limitingMarkingsEmptyMessage);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.WhereClauseNameMapper, whereClauseNameMapper);

			// The when clause is written only when the target version is 36.0 or later, which
			// matches the reader's version gate.
			if (context.GetPersistingVersion().IsGreaterThanOrEqual(36, 0))
			{
				SerializeReadOnlyProperty(info, context, PropertyNames.WhenClause, whenClause);
			}
		}
		#endregion

		/// <summary>
		/// Makes the runtime property recompute whenever LimitingMarkingsEmptyBehavior changes.
		/// </summary>
		private static readonly StatelessDependencyDeclarer AllowIgnoreMarkingSelectionsTriggerDeclarer = node => Trigger.CreatePropertyTrigger(node, PropertyNames.LimitingMarkingsEmptyBehavior);
		/// <summary>
		/// ShowAll gives true; ShowEmpty or any other value gives false.
		/// </summary>
		private static readonly StatelessPropertyComputer<bool> AllowIgnoreMarkingSelectionsComputer = node => ((VisualizationData) node).LimitingMarkingsEmptyBehavior == LimitingMarkingsEmptyBehavior.ShowAll;
	}
}
