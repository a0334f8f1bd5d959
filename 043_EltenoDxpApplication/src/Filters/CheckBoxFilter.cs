/*
 * Shows each distinct value of one data column as a checkbox and turns the unchecked ones into a
 * row selection for the filtering scheme. Only two undoable properties are persisted: a list of
 * unchecked values and a flag for whether empty values pass. The checked set is derived as
 * everything not in that list. Runtime properties recompute three things, each driven by its own
 * trigger: the column's distinct values, the filtered rows (as a NOT IN or IN query chosen by
 * table capabilities), and the values still present under the other filters. The client gets a
 * settings bundle of at most 100 items plus an optional empty item, and sends back a bool array in
 * the same order, which CreateModifyAction maps onto Check, Uncheck and IncludeEmpty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using log4net;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using ImmutableSet = Elteno.Dxp.Framework.ImmutableCollections.ImmutableSet<object>;
using ImmutableSetBuilder = Elteno.Dxp.Framework.ImmutableCollections.ImmutableSetBuilder<object>;
using Selections = Elteno.Dxp.Data.Selections;

namespace Elteno.Dxp.Application.Filters
{
	/// <summary>
	/// Represents a checkbox filter, which is a filter where all distinct values of a data column are presented in a list with a checkbox for each value.
	/// Checking a checkbox makes the rows of that value visible in the filtering scheme, unchecking it hides the rows. By default all distinct values are checked
	/// and all rows are visible, until modified by the client or through the API.
	/// </summary>
	[ToolContext]
	[PersistenceVersion(8, 0)]
	[Serializable]
	[ApiVersion("2.0")]
	public sealed class CheckBoxFilter : ColumnFilter, ICheckBoxFilter
	{
		/// <summary>
		/// Defines the names of all runtime and undoable properties for this type.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : ColumnFilter.PropertyNames
		{
			#region Undoable Properties

			/// <summary>
			/// A read-only collection of the checked values.
			/// </summary>
			/// <remarks>
			/// <para>
			/// This is a read-only property. To modify the filter you can use <see cref="CheckBoxFilter.Check(object)"/> and 
			/// <see cref="CheckBoxFilter.Uncheck(object)"/>.
			/// </para>
			/// </remarks>
			[ApiVersion("2.0")]
			public static readonly PropertyName CheckedValues = DocumentNode.PropertyNames.CreatePropertyName("CheckedValues");


			/// <summary>
			/// Indicates if empty values should be included when filtering or not
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName IncludeEmpty = DocumentNode.PropertyNames.CreatePropertyName("IncludeEmpty");


			/// <summary>
			/// A list of all values
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Values = DocumentNode.PropertyNames.CreatePropertyName("Values");
		
			#endregion

			#region Runtime Properties
			///<summary>
			/// Indicates when the checkbox marked for empty is selected by other filters.
			///</summary>
			internal static readonly PropertyName EmptyDeselectedByOthers = DocumentNode.PropertyNames.CreatePropertyName("SelectedByOthers");

			/// <summary>
			/// A list of all values that are selected by other filters.
			/// </summary>
			internal static readonly PropertyName ValuesSelectedByOthers = EmptyDeselectedByOthers;
			#endregion

			/// <summary>
			/// Backing name for the persisted list of unchecked values. Being internal, it reaches
			/// outside listeners only as a CheckedValues change, which GetEventTargets relays
			/// whenever this property changes.
			/// </summary>
			internal static readonly PropertyName UncheckedValues = DocumentNode.PropertyNames.CreatePropertyName("UncheckedValues");
		}

		/// <summary>
		/// Holds the name of the runtime property that caches the computed CheckBoxFilteredByOthers
		/// result. This name differs from the public ValuesSelectedByOthers, which is the same name
		/// object as EmptyDeselectedByOthers and is used only for the event relay. As a result,
		/// both public dimming names fire together.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			internal static readonly PropertyName ValuesSelectedByOthers = DocumentNode.PropertyNames.CreatePropertyName("ValuesSelectedByOthers");
		}

		/// <summary>
		/// Runtime properties are not serialized. Both constructors recreate them through
		/// InitRuntimeProperties, and they are recomputed from their triggers.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<Selections.Selection> filteredRows;
		/// <summary>
		/// True means rows whose column value is empty pass the filter. It is kept apart from
		/// uncheckedValues because the empty checkbox is not one of the distinct keys listed in
		/// Values.
		/// </summary>
		private readonly UndoableProperty<bool> includeEmpty;
		[NonSerialized]
		private readonly RuntimeProperty<CheckBoxFilteredByOthers> selectedByOthers;
		/// <summary>
		/// The only per-value state: a value passes when it is absent from this list. An empty list
		/// means every value is checked, so values that appear in the data later start out checked.
		/// </summary>
		private readonly UndoableProperty<ImmutableList<object>> uncheckedValues;
		[NonSerialized]
		private readonly RuntimeProperty<ImmutableList<object>> values;

		/// <summary>
		/// Caps the checkbox items sent to the client, the length of the dimming mask and the
		/// height estimate. The settings and the mask use the same cap, so their indexes line up.
		/// </summary>
		private const int MaxClientCount = 100;

		/// <summary>
		/// Read once when the type is initialized, so later changes to the setting are not seen.
		/// When set, ComputeFilteredRows uses the positive IN query for every table that is not
		/// continuously streaming, outside the tags case.
		/// </summary>
		static readonly bool UsePositiveQueries = Properties.Settings.Default.Filters_UsePositiveQueries;
		static readonly bool UsePositiveQueriesForCubes = Properties.Settings.Default.Filters_UsePositiveQueriesForCubes;

		[DoNotUseOutsideAssembly]
		internal CheckBoxFilter(DataColumn dataColumn)
			: base(dataColumn)
		{
			// Defaults are empty values included and nothing unchecked, so a new filter lets every
			// row through.
			CreateProperty(PropertyNames.IncludeEmpty, out includeEmpty, true);
			CreateProperty(PropertyNames.UncheckedValues, out uncheckedValues, new ImmutableList<object>());
			// Runs after the undoable properties exist, because the runtime computations and
			// triggers read them.
			InitRuntimeProperties(out filteredRows, out selectedByOthers, out values);
		}

		private CheckBoxFilter(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Documents persisted at version 0.3 or lower stored the unchecked values as an
			// UncheckedValueCollection and take the first branch.
			PersistenceVersionAttribute persistedVersion = GetPersistedVersion(info, context, typeof(CheckBoxFilter));
			if (persistedVersion.IsLessThanOrEqual(0, 3))
			{
				UncheckedValueCollection uncheckedValueCollection;
				DeserializeReadOnlyProperty(info, context, PropertyNames.UncheckedValues, out uncheckedValueCollection);
				// The old collection is parked as a compatibility item and converted later in
				// ResolveCompatibility. Until then the list starts empty.
				AddCompatibilityItem(context, "OldUncheckedValueCollection", uncheckedValueCollection);
				CreateProperty(PropertyNames.UncheckedValues, out uncheckedValues, new ImmutableList<object>());
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.UncheckedValues, out uncheckedValues);
			}
			DeserializeProperty(info, context, PropertyNames.IncludeEmpty, out includeEmpty);
			InitRuntimeProperties(out filteredRows, out selectedByOthers, out values);
		}

		/// <inheritdoc />
		[ApiVersion("2.0")]
		public bool IncludeEmpty
		{
			get { return includeEmpty.Value; }
			set 
			{
				// Every assignment counts as a filter change, including one that sets the current
				// value again.
				CorePerformanceCounters.Filter.IncrementCheckBoxFilterChangeCount();
				includeEmpty.Value = value;
			}
		}

		/// <inheritdoc />
		[ApiVersion("2.0")]
		public override TypeIdentifier TypeId
		{
			get { return FilterTypeIdentifiers.CheckBoxFilter; }
		}

		/// <inheritdoc />
		[ApiVersion("2.0")]
		public IList Values
		{
			get
			{
				TraceLogger.Trace(Logger, "Retrieving values from checkbox filter.");
				return values.Value;
			}
		}

		/// <summary>
		/// Get the FilterSelection runtime property of this filter.
		/// </summary>
		internal override Selections.Selection FilterSelection
		{
			get { return filteredRows.Value; }
		}

		internal CheckBoxFilteredByOthers FilteredByOthers
		{
			get { return selectedByOthers.Value; }
		}

		/// <summary>
		/// Yields the values in distinct-key order, skipping the unchecked ones, lazily on each
		/// enumeration. The empty checkbox is not part of this sequence, so callers check
		/// IncludeEmpty separately, as ToString does.
		/// </summary>
		internal IEnumerable<object> IncludedValues
		{
			get
			{
				Logger.Debug("Retrieving included values.");
				foreach (object value in Values)
				{
					if (uncheckedValues.Value.Contains(value))
					{
						continue;
					}
					yield return value;
				}
			}
		}

		internal override bool ModifiedSymbols
		{
			// True once the filter deviates from its defaults, for example with one unchecked
			// value, or with IncludeEmpty false and nothing unchecked.
			get { return uncheckedValues.Value.Count > 0 || !IncludeEmpty; }
		}

		IEnumerable<object> ICheckBoxFilter.UncheckedValues
		{
			get { return uncheckedValues.Value; }
			set
			{
				CorePerformanceCounters.Filter.IncrementCheckBoxFilterChangeCount();
				// Replaces the whole list with one built from the given sequence, without the type
				// check that Check and Uncheck apply.
				uncheckedValues.Value = new ImmutableList<object>(value);
			}
		}

		/// <inheritdoc />
		[ApiVersion("2.0")]
		public void Check(object value)
		{
			// Null passes this check, so null can be checked or unchecked like any other value.
			// Any other value must have exactly the column's representation type, because the
			// comparison is on GetType and not on assignability.
			if (value != null && value.GetType() != DataColumnValues.DataType.RepresentationType)
			{
				throw new ArgumentException("The specified value does not have the same type as the values available for the CheckboxFilter.");
			}
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Checking value: {0}.", value);
			}
			// Nothing is changed or counted when the value is already checked, so repeated calls
			// leave the property untouched.
			if (uncheckedValues.Value.Contains(value))
			{
				CorePerformanceCounters.Filter.IncrementCheckBoxFilterChangeCount();
				// The immutable list is rebuilt and assigned as a whole, so the undoable property
				// records a single change.
				var builder = new ImmutableListBuilder<object>();
				builder.AddRange(uncheckedValues.Value);
				builder.Remove(value);
				uncheckedValues.Value = builder.Build();
			}
		}

		/// <inheritdoc />
		[ApiVersion("2.0")]
		public bool IsChecked(object value)
		{
			if (value != null && value.GetType() != DataColumnValues.DataType.RepresentationType)
			{
				throw new ArgumentException("The specified value does not have the same type as the values available for the CheckboxFilter.");
			}
			// A value of the right type counts as checked whenever it is not in the unchecked
			// list, even if it is not among the current distinct keys.
			return !uncheckedValues.Value.Contains(value);
		}

		/// <inheritdoc />
		[ApiVersion("2.0")]
		public override void Reset()
		{
			TraceLogger.Trace(Logger, "Resetting filter.");
			// Both assignments run inside one transaction. The change counter is incremented here
			// and again by the IncludeEmpty setter.
			Transactions.ExecuteTransaction(delegate
			{
				CorePerformanceCounters.Filter.IncrementCheckBoxFilterChangeCount();
				IncludeEmpty = true;
				uncheckedValues.Value = new ImmutableList<object>();
			});
		}

		/// <inheritdoc />
		[ApiVersion("2.0")]
		public override string ToString()
		{
			// Builds the filter name, the resource text, then the checked values in parentheses.
			// Example: values a, b, c with b unchecked and empty values present and included give
			// "(a, c, <empty text>)". Without distinct keys the parenthesized part is left out.
			DistinctKeys distinctKeys = DataColumnValues.DistinctKeys2;
			string includedValuesString = string.Empty;
			if (distinctKeys != null)
			{
				IDataFormatter formatter = Formatter;
				var formattedIncludedValues = new List<string>();
				foreach (object includedValue in IncludedValues)
				{
					// Prefer the formatted value of the distinct key, otherwise use the column formatter on the value.
					string formattedValue = distinctKeys.GetFormattedValueForKey(includedValue) ?? formatter.Format(includedValue);
					formattedIncludedValues.Add(formattedValue);
				}
				if (includeEmpty.Value && distinctKeys.HasEmptyValues)
				{
					formattedIncludedValues.Add(Resources.EmptySelectedOptionText);
				}
				string[] valuesArray = formattedIncludedValues.ToArray();
				includedValuesString = "(" + string.Join(", ", valuesArray) + ")";
			}
			// The name comes from the nearest ancestor Filter, not from this node.
			return Context.GetAncestor<Filter>().Name + Resources.CheckBoxToString + includedValuesString;
		}

		/// <inheritdoc />
		[ApiVersion("2.0")]
		public void Uncheck(object value)
		{
			if (value != null && value.GetType() != DataColumnValues.DataType.RepresentationType)
			{
				throw new ArgumentException("The specified value does not have the same type as the values available for the CheckboxFilter.");
			}
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Unchecking value: {0}.", value);
			}
			// Adding only when absent keeps this method from creating duplicates, so a later Check
			// removes the value in one step.
			if (!uncheckedValues.Value.Contains(value))
			{
				CorePerformanceCounters.Filter.IncrementCheckBoxFilterChangeCount();
				var builder = new ImmutableListBuilder<object>();
				builder.AddRange(uncheckedValues.Value);
				builder.Add(value);
				uncheckedValues.Value = builder.Build();
			}
		}

		/// <inheritdoc />
		[ApiVersion("7.10.0")]
		public void UncheckAll()
		{
			// Replaces the list with every current distinct value. IncludeEmpty is left unchanged,
			// so empty rows still pass unless that flag is cleared too. The counter is incremented
			// even when the list is already full.
			Logger.Debug("Unchecking all values.");
			var builder = new ImmutableListBuilder<object>();
			foreach (object value in Values)
			{
				builder.Add(value);
			}
			CorePerformanceCounters.Filter.IncrementCheckBoxFilterChangeCount();
			uncheckedValues.Value = builder.Build();
		}

		internal override Func<DataColumnValues, StreamingSubscriptionHandle> GetSubscriptionDelegate()
		{
			// The filter reads the column's distinct keys, so its data subscription asks for them.
			return delegate(DataColumnValues dcv) { return dcv.SubscribeToDistinctKeys(); };
		}

		/// <summary>
		/// Clears the list in one assignment. Like UncheckAll, it leaves IncludeEmpty alone, unlike
		/// Reset.
		/// </summary>
		internal void CheckAll()
		{
			Logger.Debug("Checking all values.");
			CorePerformanceCounters.Filter.IncrementCheckBoxFilterChangeCount();
			uncheckedValues.Value = new ImmutableList<object>();
		}

		internal override int GetClientHeightCore()
		{
			// Returns -1 without distinct keys, a fixed 80 when they carry an error, and otherwise
			// 20 per checkbox row. Example: with 250 distinct values and empty values present, the
			// count is clamped to 101, plus 1 for the empty row, giving 102 * 20 = 2040.
			DistinctKeys distinctKeys = DataColumnValues.DistinctKeys2;

			if (distinctKeys == null)
			{
				return -1;
			}
			int uniqueValuesCount = distinctKeys.GetUniqueCountWithLimit(MaxClientCount + 1);
			var checkboxCount = Math.Min(MaxClientCount + 1, uniqueValuesCount) + (distinctKeys.HasEmptyValues ? 1 : 0);

			if (distinctKeys.Error != null)
			{
				return 80;
			}
			return checkboxCount * 20;
		}

		internal override Trigger GetClientHeightTriggerCore()
		{
			// The height is recomputed when the referenced column's distinct keys change.
			return Trigger.CreateMutablePropertyTrigger<DataColumn>(this, PropertyNames.DataColumnReference, DataColumn.PropertyNames.DistinctKeys2);
		}

		internal override IEnumerable<KeyValuePair<DocumentNode, PropertyName>> GetEventTargets(DocumentNode changedNode, PropertyName propertyName)
		{
			IEnumerable<KeyValuePair<DocumentNode, PropertyName>> eventTargets = base.GetEventTargets(changedNode, propertyName);
			foreach (KeyValuePair<DocumentNode, PropertyName> eventTarget in eventTargets)
			{
				yield return eventTarget;
			}
			// A new implementation column or hierarchy changes the distinct values, so a Values
			// change is signaled.
			if (propertyName == DataColumn.PropertyNames.ImplementationColumn ||
				propertyName == DataColumn.PropertyNames.ImplementationHierarchy)
			{
				TraceLogger.Trace(Logger, "Relaying column changed event.");
				yield return new KeyValuePair<DocumentNode, PropertyName>(this, PropertyNames.Values);
			}
			// CheckedValues has no backing property. It derives from the distinct keys and the
			// unchecked list, so a change to either is relayed as a CheckedValues change, which
			// GetUpdateTrigger listens for.
			if (propertyName == DataColumn.PropertyNames.ImplementationColumn ||
				propertyName == DataColumn.PropertyNames.ImplementationHierarchy ||
				propertyName == DataColumn.PropertyNames.DistinctKeys2 ||
				propertyName == PropertyNames.UncheckedValues)
			{
				TraceLogger.Trace(Logger, "Relaying checked values event.");
				yield return new KeyValuePair<DocumentNode, PropertyName>(this, PropertyNames.CheckedValues);
			}
		}

		internal override Trigger GetAdditionalDescriptionTrigger()
		{
			// The description from ToString depends on the column's data and distinct keys, so it
			// is refreshed when those change.
			return Trigger.CreateMutablePropertyTrigger<DataColumn>(this, PropertyNames.DataColumnReference, DataColumn.PropertyNames.RowValues, DataColumn.PropertyNames.DistinctKeys2);
		}

		internal override string GetFilteringDescription()
		{
			return ToString();
		}

		internal override Trigger GetUpdateTrigger()
		{
			// The client is re-rendered when the derived checked set or the empty flag changes.
			// Changes to UncheckedValues reach this trigger through the CheckedValues relay.
			return Trigger.CreatePropertyTrigger(this, PropertyNames.CheckedValues, PropertyNames.IncludeEmpty);
		}

		internal override Trigger GetUpdateDimmingTrigger()
		{
			// Both names are the same name object, fired by the event relay that
			// InitRuntimeProperties sets up for the others' selection.
			return Trigger.CreatePropertyTrigger(this, PropertyNames.ValuesSelectedByOthers, PropertyNames.EmptyDeselectedByOthers);
		}

		internal override void Initialize(StringBuilder scriptBuilder, string id, RenderPurpose renderPurpose, long token)
		{
			base.Initialize(scriptBuilder, id, renderPurpose, token);
			// The settings carry the items and the token. The updateMask call follows, and the
			// mask itself is served by Read under the GetUpdateMask method.
			JsonBundle settings = CreateSettings(this);
			settings["token"] = token;
			scriptBuilder.AppendFormat("Elteno.Filters.ColumnFilter.create('{0}', 'checkbox', {1});", id, settings.ToJson());
			UpdateFilteredByOthers(scriptBuilder, id);
		}

		[Protected]
		internal override PropertyName LookupPropertyNameCore(string name)
		{
			// Lets clients address Values and CheckedValues by their string names. Other names
			// fall back to the base lookup.
			if (name == PropertyNames.Values.Internals.Name)
			{
				return PropertyNames.Values;
			}
			if (name == PropertyNames.CheckedValues.Internals.Name)
			{
				return PropertyNames.CheckedValues;
			}
			return base.LookupPropertyNameCore(name);
		}

		internal override Action CreateModifyAction(string arguments, FilterViewContext viewContext)
		{
			// "value" holds one bool per checkbox in client order: one entry per distinct key
			// shown, then one entry for the empty item when empty values exist.
			var jsonBundle = JsonBundle.Deserialize(arguments);
			var values = jsonBundle.GetBoolArray("value");
			var distinctKeys = DataColumnValues.DistinctKeys2;
			bool hasEmptyValues = distinctKeys != null && distinctKeys.HasEmptyValues;
			// The keys and the empty-value flag are captured when the action is created. Indexes
			// are resolved against them when the action later runs on the live node.
			List<object> values2 = distinctKeys != null ? new List<object>(distinctKeys.GetKeys(null)) : new List<object>();

			return CreateAction<CheckBoxFilter>(liveNode => liveNode.InternalTransaction(delegate
			                                                                             {
			                                                                             	// Example: keys [a, b, c] with empty values present
			                                                                             	// and value [true, false, true, false] check a,
			                                                                             	// uncheck b, check c and set IncludeEmpty to false.
			                                                                             	// An index at or past the key count that is not the
			                                                                             	// empty slot throws.
			                                                                             	int guiValueCount = values2.Count;
			                                                                             	for (int i = 0; i < values.Length; i++)
															{
																// The last position is the empty item only when
																// empty values exist, matching the order
																// CreateSettings sends.
																if (hasEmptyValues && i == values.Length - 1)
																{
																	liveNode.IncludeEmpty = values[i];
																}
																else if (i < guiValueCount)
																{
																	if (values[i])
																	{
																		liveNode.Check(values2[i]);
																	}
																	else
																	{
																		liveNode.Uncheck(values2[i]);
																	}
																}
																else
																{
																	throw ExceptionHelper.Argument("Cannot modify filter.");
																}
															}
			                                                                             }));
		}

		internal override JsonBundle Read(string arguments, FilterViewContext viewContext, Snapshot<FilterBase> otherSnapshot, Action<bool> invalidCallback)
		{
			var args = JsonBundle.Deserialize(arguments);
			var method = args.GetString("method");
			if ("GetUpdateMask".Equals(method, StringComparison.Ordinal))
			{
				// The mask comes from the others' selection, read from the snapshot when one is
				// given. Other methods go to the base class.
				var result = new JsonBundle { { "mask", CreateFilteredByOthersMask(this, otherSnapshot, invalidCallback) } };
				return result;
			}
			return base.Read(arguments, viewContext, otherSnapshot, invalidCallback);
		}

		internal override ReadCancellationStrategy GetReadCancellationStrategy(string arguments)
		{
			JsonBundle args = JsonBundle.Deserialize(arguments);
			string method = args.GetString("method");
			if ("GetUpdateMask".Equals(method, StringComparison.Ordinal))
			{
				// Mask reads are tied to dimming, so they are cancelled when the dimming changes.
				return ReadCancellationStrategy.CancelOnDimmingChange;
			}
			return base.GetReadCancellationStrategy(arguments);
		}

		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItemCollection, CompatibilityCallbackCollection compatibilityCallbackCollection)
		{
			base.ResolveCompatibility(compatibilityItemCollection, compatibilityCallbackCollection);

			// Converts the list parked by the deserializing constructor for old documents.
			var oldUncheckedValueCollection = (UncheckedValueCollection)compatibilityItemCollection.Get(this, "OldUncheckedValueCollection");
			if (oldUncheckedValueCollection != null)
			{
				uncheckedValues.Value = new ImmutableList<object>(oldUncheckedValueCollection);
			}

			if (DataColumnReference != null)
			{
				// Drops entries whose type no longer matches the column's representation type, so
				// the remaining entries match what Check and Uncheck accept.
				if (uncheckedValues.Value.Count > 0)
				{
					TraceLogger.Trace(Logger, "Performing compatibility type check.");
					Type expectedType = DataColumnReference.DataType.RepresentationType;
					var validValues = new ImmutableListBuilder<object>();
					foreach (object value in uncheckedValues.Value)
					{
						// A null entry is kept, as Check and Uncheck accept null like any other value.
						if (value == null || expectedType == value.GetType())
						{
							validValues.Add(value);
						}
					}
					uncheckedValues.Value = validValues.Build();
				}
			}
		}

		internal override void Update(StringBuilder scriptBuilder, string id, UrlGenerator urlGenerator, int clientGeneration, long token, bool isStreaming)
		{
			base.Update(scriptBuilder, id, urlGenerator, clientGeneration, token, isStreaming);
			// Each update resends the full item list and the token to the client.
			JsonBundle settings = CreateSettings(this);
			settings["token"] = token;
			scriptBuilder.AppendFormat("Elteno.Filters.ColumnFilter.update('{0}', {1});", id, settings.ToJson());
		}

		internal override void UpdateDimming(StringBuilder scriptBuilder, string id)
		{
			base.UpdateDimming(scriptBuilder, id);
			// After the base dimming update, asks the client to refresh the mask.
			UpdateFilteredByOthers(scriptBuilder, id);
		}

		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Only the two undoable properties are persisted. Runtime properties are rebuilt after
			// loading.
			SerializeProperty(info, context, uncheckedValues);
			SerializeProperty(info, context, includeEmpty);
		}

		/// <inheritdoc />
		protected override void OnConfigure()
		{
			// Prunes unchecked values that are no longer distinct values, so a value that
			// disappears and later reappears comes back checked. Example: unchecked [x, y] with
			// Values [x, z] leaves [x]. Pruning is skipped without a valid non-hierarchy column
			// and for continuously streaming tables.
			if (uncheckedValues.Value.Count > 0)
			{
				Logger.Debug("Configuring checkbox filter.");
				if (DataColumnReference == null || !DataColumnReference.IsValid || DataColumnReference.IsHierarchyColumn)
				{
					Logger.Debug("Stopping configuring, has no column.");
					return;
				}
				if (DataColumnReference.Context.GetAncestor<DataTable>().IsContinuousStreaming)
				{
					return;
				}

				var set = new Set<object>((ICollection<object>)Values);
				List<object> removeList = new List<object>();
				foreach (object unchecked_value in uncheckedValues.Value)
				{
					if (set.Contains(unchecked_value))
					{
						continue;
					}
					removeList.Add(unchecked_value);
				}
				if (removeList.Count > 0)
				{
					Logger.Debug("Removing non value set columns.");
					// All removals go into one rebuilt list, so the property changes once.
					var builder = new ImmutableListBuilder<object>();
					builder.AddRange(uncheckedValues.Value);
					foreach (object remove_value in removeList)
					{
						builder.Remove(remove_value);
					}
					uncheckedValues.Value = builder.Build();
				}
			}
			base.OnConfigure();
		}

		private static Selections.Selection ComputeFilteredRows(DocumentNode node)
		{
			TraceLogger.Trace(Logger, "Calculating filtered rows.");
			// Chooses among three strategies: an index-set selection for tags columns that filter
			// to marked or unmarked rows, a positive IN query, or the default NOT IN query.
			// Outside the tags case, continuously streaming tables always get the NOT IN query.
			var inspectorCategorialFilter = (CheckBoxFilter)node;
			DataColumn dataColumn = inspectorCategorialFilter.DataColumnReference;
			DataTable dataTable = dataColumn.Context.GetAncestor<DataTable>();

			const string ColumnOriginPropertyKey = "Origin";
			string columnOrigin;
			if (dataColumn.Properties.ColumnType == DataColumnType.Tags &&
				dataColumn.Properties.TryGetProperty(ColumnOriginPropertyKey, out columnOrigin) &&
				(columnOrigin == Resources.FilterToMarkedRows || columnOrigin == Resources.FilterToUnmarkedRows))
			{
				// With nothing unchecked every row passes, and with every tag unchecked none does.
				// Otherwise the tags column resolves the checked tag names to rows. Values are
				// read as strings here.
				ImmutableList<object> uncheckedValues = inspectorCategorialFilter.uncheckedValues.Value;
				if (uncheckedValues.Count == 0)
				{
					return Selections.Selection.CreateFull();
				}

				var checkedValues = new List<string>();
				foreach (string value in inspectorCategorialFilter.Values)
				{
					if (!uncheckedValues.Contains(value))
					{
						checkedValues.Add(value);
					}
				}

				if (checkedValues.Count == 0)
				{
					return Selections.Selection.CreateEmpty();
				}
				return dataColumn.As<TagsColumn>().GetIndexSetSelection(checkedValues);
			}

			if (!dataTable.IsContinuousStreaming)
			{
				if (UsePositiveQueries || (UsePositiveQueriesForCubes && dataTable.Capabilites.PerformsImplicitAggregation))
				{
					return inspectorCategorialFilter.ComputePositiveFilterQueryImpl();
				}

				if (dataTable.Capabilites.PositiveFilteringThreshold > 0d)
				{
					int uncheckedValuesCount = inspectorCategorialFilter.uncheckedValues.Value.Count;

					// Example: 10 values, 3 unchecked and a threshold of 2.5 give 7 checked <=
					// 7.5, so the IN query is used. With 2 unchecked, 8 > 5 and the NOT IN query
					// is used. A threshold of zero or less disables this choice.
					if (inspectorCategorialFilter.Values.Count - uncheckedValuesCount <= uncheckedValuesCount * dataTable.Capabilites.PositiveFilteringThreshold)
					{
						return inspectorCategorialFilter.ComputePositiveFilterQueryImpl();
					}
				}
			}
			return inspectorCategorialFilter.ComputeFilteredRowsImpl();
		}

		private Selections.Selection ComputeFilteredRowsImpl()
		{
			// Builds "key NOT IN (c1, c2, ...)" from the unchecked values, skipping null and
			// values of another type. Example: unchecked [a, b] with IncludeEmpty true gives "key
			// NOT IN (a, b) OR column IS NULL". With nothing usable unchecked, IncludeEmpty false
			// gives "column IS NOT NULL" and true gives the full selection.
			DataColumnValues distributionSource = DataColumnValues;
			DataTable dataTable = distributionSource.Context.GetAncestor<DataTable>();
			QualifiedName qualifiedName = DataColumnReference.QualifiedName;
			DataType dataType = distributionSource.DataType;
			Type uncheckedValuesType = dataType.RepresentationType;

			var whereStatement = new StringBuilder();
			bool hasUncheckedValues = false;
			// The opening text precedes the first value and is then replaced by ", ", so the list
			// has no leading or trailing separator.
			string notInStatement = dataTable.GetKeyExpression(qualifiedName) + " NOT IN (";
			foreach (object uncheckedValue in uncheckedValues.Value)
			{
				if (uncheckedValue == null || uncheckedValue.GetType() != uncheckedValuesType)
				{
					continue;
				}
				var visitor = new FormatConstantVisitor(uncheckedValue);
				whereStatement.Append(notInStatement);
				notInStatement = ", ";
				whereStatement.Append(dataType.Accept(visitor));
				hasUncheckedValues = true;
			}
			if (hasUncheckedValues)
			{
				whereStatement.Append(")");
				// Empty rows are added back explicitly with IS NULL when they are included.
				if (IncludeEmpty)
				{
					whereStatement.Append(" OR ");
					whereStatement.AppendIdentifier(qualifiedName);
					whereStatement.Append(" IS NULL");
				}
			}
			else if (!IncludeEmpty)
			{
				whereStatement.AppendIdentifier(qualifiedName);
				whereStatement.Append(" IS NOT NULL");
				// Setting the flag here sends this single condition through the query path below.
				hasUncheckedValues = true;
			}

			if (hasUncheckedValues)
			{
				return Selections.Selection.CreateFromQuery(whereStatement.ToString(), dataTable, 1);
			}
			return Selections.Selection.CreateFull();
		}
		private Selections.Selection ComputePositiveFilterQueryImpl()
		{
			// Lists the keys that stay checked: the distinct keys minus the usable unchecked ones.
			// Example: keys [a, b, c], unchecked [b] and IncludeEmpty false give "key IN (a, c)".
			// If every key is unchecked, the result is "column IS NULL" when empty rows are
			// included and an empty selection otherwise.
			DataColumnValues distributionSource = DataColumnValues;
			DataTable dataTable = distributionSource.Context.GetAncestor<DataTable>();
			QualifiedName qualifiedName = DataColumnReference.QualifiedName;
			DataType dataType = distributionSource.DataType;
			Type uncheckedValuesType = dataType.RepresentationType;

			var validValues = new HashSet<object>(distributionSource.DistinctKeys2.GetKeys(null));

			bool hasValidValues = false;
			foreach (object uncheckedValue in uncheckedValues.Value)
			{
				if (uncheckedValue == null || uncheckedValue.GetType() != uncheckedValuesType)
				{
					continue;
				}
				hasValidValues = true;
				validValues.Remove(uncheckedValue);
			}

			var whereStatement = new StringBuilder();
			// With no usable unchecked value, the result matches the NOT IN path: the full
			// selection, or IS NOT NULL when empty rows are excluded.
			if (!hasValidValues)
			{
				if (IncludeEmpty == false)
				{
					whereStatement.AppendIdentifier(qualifiedName);
					whereStatement.Append(" IS NOT NULL");
					return Selections.Selection.CreateFromQuery(whereStatement.ToString(), dataTable, 1);
				}
				return Selections.Selection.CreateFull();
			}

			string notInStatement = dataTable.GetKeyExpression(qualifiedName) + " IN (";
			foreach (object uncheckedValue in validValues)
			{
				// Each remaining checked key is formatted as a constant of the column's data type.
				var visitor = new FormatConstantVisitor(uncheckedValue);
				whereStatement.Append(notInStatement);
				notInStatement = ", ";
				whereStatement.Append(dataType.Accept(visitor));
			}
			if (whereStatement.Length > 0)
			{
				whereStatement.Append(")");
				if (IncludeEmpty)
				{
					whereStatement.Append(" OR ");
					whereStatement.AppendIdentifier(qualifiedName);
					whereStatement.Append(" IS NULL");
				}
			}
			else if (IncludeEmpty)
			{
				whereStatement.AppendIdentifier(qualifiedName);
				whereStatement.Append(" IS NULL");
			}

			return whereStatement.Length > 0 ? Selections.Selection.CreateFromQuery(whereStatement.ToString(), dataTable, 1) : Selections.Selection.CreateEmpty();
		}

		private static CheckBoxFilteredByOthers ComputeSelectedByOthers(DocumentNode node)
		{
			TraceLogger.Trace(Logger, "Calculating selected by others.");
			// Computes the values still present under the other filters and whether empty values
			// are among them. When filtered-by-others display is off, every distinct key counts
			// and empty is not treated as deselected.
			var inspectorCategorialFilter = (CheckBoxFilter)node;

			DataColumnValues values = inspectorCategorialFilter.DataColumnValues;
			QualifiedName qualifiedName = inspectorCategorialFilter.DataColumnReference.QualifiedName;
			DataTable dataTable = values.Context.GetAncestor<DataTable>();

			ImmutableSetBuilder includedValuesBuilder = new ImmutableSetBuilder();
			bool emptyDeselectedByOthers;
			if (!ShowFilterByOthers(dataTable))
			{
				emptyDeselectedByOthers = false;
				foreach (object obj in inspectorCategorialFilter.DataColumnValues.DistinctKeys2?.GetKeys(null) ?? new object[0])
				{
					includedValuesBuilder.Add(obj);
				}
			}
			else
			{
				// The others' selection is looked up by the ancestor Filter's name, so
				// GetSelectedByOthersTrigger needs both the collection and that ancestor.
				Selections.Selection markingSelection = inspectorCategorialFilter.FilterCollection.FilteredByOthers[inspectorCategorialFilter.Context.GetAncestor<Filter>().Name];
				// Resources registered while building the where query are disposed after both
				// queries run.
				using (var disposables = new DisposableCollection())
				{
					string whereStatement = markingSelection.GetWhereQuery(dataTable, disposables);
					// A fresh GUID alias gives each query a result column name distinct from the
					// table's column names.
					string alias = Guid.NewGuid().ToString();
					string keyExpression = dataTable.GetKeyExpression(qualifiedName);
					var sb = new StringBuilder();
					// The query reads SELECT key AS alias FROM table WHERE (others) AND key IS NOT
					// NULL GROUP BY key ORDER BY alias ASC. This yields the sorted distinct
					// non-empty values in the others' selection.
					sb.Append("SELECT ");
					sb.Append(keyExpression);
					sb.Append(" as ");
					sb.Append(ExpressionUtilities.EscapeIdentifier(alias));
					sb.Append(" FROM ");
					sb.Append(dataTable.NameEscapedForExpression);
					sb.Append(" WHERE ");
					sb.Append("(");
					sb.Append(whereStatement);
					sb.Append(")");
					sb.Append(" AND ");
					sb.Append(keyExpression);
					sb.Append(" IS NOT NULL");
					sb.Append(" GROUP BY ");
					sb.Append(keyExpression);
					sb.Append(" ORDER BY ");
					sb.Append(ExpressionUtilities.EscapeIdentifier(alias));
					sb.Append(" ASC ");

					// External columns use the external executor, where rows without a valid value
					// become null.
					IEnumerable<object> distinctValues = inspectorCategorialFilter.DataColumnValues.IsExternal
					                                     	? ExternalQueryExecutionUtilities.CalculateSingleColumnValues(sb.ToString(), dataTable, "Filtered by others CheckBoxFilter").Select(dv => dv.HasValidValue ? dv.ValidValue : null)
					                                     	: (IEnumerable<object>)QueryExecutionUtilities.CalculateSingleColumnValues(sb.ToString(), dataTable);

					includedValuesBuilder.AddRange(distinctValues);

					string hasEmptyValuesAlias = Guid.NewGuid().ToString();
					// Max over "key IS NULL" is true when at least one row in the others'
					// selection has an empty value.
					var sb2 = new StringBuilder();
					sb2.Append("SELECT ");
					sb2.Append("Max(");
					sb2.Append(keyExpression);
					sb2.Append(" IS NULL ");
					sb2.Append(")");
					sb2.Append(" as ");
					sb2.AppendIdentifier(hasEmptyValuesAlias);
					sb2.Append(" FROM ");
					sb2.Append(dataTable.NameEscapedForExpression);
					sb2.Append(" WHERE ");
					sb2.Append(whereStatement);

					object hasEmptyValuesObj = inspectorCategorialFilter.DataColumnValues.IsExternal
					                           	? ExternalQueryExecutionUtilities.CalculateSingleColumnValues(sb2.ToString(), dataTable, "Filtered by others CheckBoxFilter EmptyValues").Select(dv => dv.HasValidValue ? dv.ValidValue : null).FirstOrDefault()
					                           	: ((IEnumerable<object>)QueryExecutionUtilities.CalculateSingleColumnValues(sb2.ToString(), dataTable)).FirstOrDefault();

					// No result, or false, both mean no empty row remains under the other filters.
					// The constructor receives the inverse as its empty flag.
					emptyDeselectedByOthers = hasEmptyValuesObj == null || (bool)hasEmptyValuesObj == false;
				}
			}
			ImmutableSet markedValues = includedValuesBuilder.Build();

			return new CheckBoxFilteredByOthers(!emptyDeselectedByOthers, markedValues);
		}

		private static ImmutableList<object> ComputeValues(DocumentNode node)
		{
			// Copies the distinct keys, in their order, into an immutable list. Missing distinct
			// keys give an empty list.
			var inspectorCategorialFilter = (CheckBoxFilter)node;
			var uncheckedValuesBuilder = new ImmutableListBuilder<object>();
			foreach (object obj in inspectorCategorialFilter.DataColumnValues.DistinctKeys2?.GetKeys(null) ?? new object[0])
			{
				uncheckedValuesBuilder.Add(obj);
			}
			return uncheckedValuesBuilder.Build();
		}

		private static bool[] CreateFilteredByOthersMask(CheckBoxFilter filter, Snapshot<FilterBase> snapshotNode, Action<bool> invalidCallback)
		{
			ImmutableSet includedValues = null;
			bool hasEmptyValues = false;
			// Without a snapshot, the live filter's cached result is used. With a snapshot,
			// invalidCallback is passed to the snapshot read.
			if (snapshotNode == null)
			{
				includedValues = filter.FilteredByOthers.IncludedValues;
				hasEmptyValues = filter.FilteredByOthers.HasEmptyValues;
			}
			else
			{
				snapshotNode.Read(delegate(FilterBase fb)
				                  	{
				                  		CheckBoxFilter checkBoxFilter = (CheckBoxFilter)fb;
				                  		includedValues = checkBoxFilter.FilteredByOthers.IncludedValues;
				                  		hasEmptyValues = checkBoxFilter.FilteredByOthers.HasEmptyValues;
				                  	}, invalidCallback);
			}

			IList values = filter.Values;
			var includedMask = new List<bool>();
			// Builds one entry per item the client shows, in the same order and with the same 100
			// cap as CreateSettings. An entry is true when the value is not among those found
			// under the other filters. Example: values [a, b, c] with others found [a, c] give
			// [false, true, false].
			for (int count = Math.Min(MaxClientCount, values.Count), index = 0; index < count; index++)
			{
				bool included = !includedValues.Contains(values[index]);
				includedMask.Add(included);
			}
			// The trailing entry exists only when the column has empty values, matching the empty
			// item in CreateSettings. It is true when the others' selection holds no empty value.
			if (filter.DataColumnValues.DistinctKeys2?.HasEmptyValues ?? false)
			{
				var selected = !hasEmptyValues;
				includedMask.Add(selected);
			}
			return includedMask.ToArray();
		}

		private static JsonBundle CreateSettings(CheckBoxFilter filter)
		{
			// Each item carries its checked state and its formatted text, cut to
			// MaxFormattedValueLength. With 250 keys, only the first 100 are sent and isTruncated
			// is set. The empty item, when present, comes after them. Without distinct keys, the
			// bundle has no items and signals that a streaming update is awaited.
			var bundle = new JsonBundle();
			var items = new List<JsonBundle>();
			var distinctKeys = filter.DataColumnValues.DistinctKeys2;
			if (distinctKeys != null)
			{
				var n = Math.Min(MaxClientCount, distinctKeys.Count);
				foreach (var keyAndFormattedValue in distinctKeys.GetKeysAndFormattedValues(null).Take(n))
				{
					object key = keyAndFormattedValue.Key;
					string formattedValue = keyAndFormattedValue.Value;
					var item = new JsonBundle();
					item["isChecked"] = filter.IsChecked(key);
					item["text"] = Strings.Truncate(formattedValue, MaxFormattedValueLength);
					items.Add(item);
				}
				if (distinctKeys.HasEmptyValues)
				{
					var item = new JsonBundle();
					item["isChecked"] = filter.IncludeEmpty;
					item["text"] = Resources.EmptySelectedOptionText;
					items.Add(item);
				}
				if (n < distinctKeys.Count)
				{
					bundle["isTruncated"] = true;
				}
				var error = distinctKeys.Error;
				if (error != null)
				{
					bundle["Error"] = FilterError.CreateJsonBundle(error);
				}
			}
			else
			{
				bundle["IsAwaitingStreamingUpdate"] = true;
			}
			bundle["items"] = items.ToArray();
			return bundle;
		}

		private static Trigger GetFilteredRowsTrigger(DocumentNode node)
		{
			// Filtered rows are recomputed on a table rename, on a change to the column's row
			// values, or on a change to the unchecked list, the old column reference or the empty
			// flag.
			var columnFilter = (ColumnFilter)node;
			var filterTrigger = Trigger.CreateMutablePropertyTrigger<DataColumn>(columnFilter, PropertyNames.DataColumnReference, DataColumn.PropertyNames.RowValues);
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(columnFilter.DataTable, DataTable.PropertyNames.Name),
				filterTrigger,
				Trigger.CreatePropertyTrigger(columnFilter, PropertyNames.UncheckedValues, PropertyNames.OldDataColumn, PropertyNames.IncludeEmpty));
		}

		private static Trigger GetSelectedByOthersTrigger(DocumentNode node)
		{
			var columnFilter = (ColumnFilter)node;
			// Without a filter collection or ancestor Filter, there is nowhere to look up the
			// others' selection, so the property gets a trigger that never fires.
			if (columnFilter.FilterCollection == null || columnFilter.Context.GetAncestor<Filter>() == null)
			{
				return Trigger.NeverTrigger;
			}
			Trigger dimmingTrigger = Trigger.CreateMutablePropertyTrigger<DataColumn>(columnFilter, PropertyNames.DataColumnReference, DataColumn.PropertyNames.RowValues, DataColumn.PropertyNames.DistinctKeys2);
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(columnFilter.FilterCollection, FilterCollection.PropertyNames.FilteredByOthers),
				Trigger.CreatePropertyTrigger(columnFilter, PropertyNames.OldDataColumn),
				dimmingTrigger,
				Trigger.CreatePropertyTrigger(columnFilter.Context.GetAncestor<Filter>(), Filter.PropertyNames.Name));
		}

		private static Trigger GetValuesTrigger(DocumentNode node)
		{
			var columnFilter = (ColumnFilter)node;
			// Values follow the column's row values and distinct keys, and changes of the old
			// column reference.
			Trigger dataColumnTrigger = Trigger.CreateMutablePropertyTrigger<DataColumn>(columnFilter, PropertyNames.DataColumnReference, DataColumn.PropertyNames.RowValues, DataColumn.PropertyNames.DistinctKeys2);
			return Trigger.CreateCompositeTrigger(
				dataColumnTrigger,
				Trigger.CreatePropertyTrigger(columnFilter, PropertyNames.OldDataColumn));
		}

		private void InitRuntimeProperties(out RuntimeProperty<Selections.Selection> filteredRowsRtp,
			out RuntimeProperty<CheckBoxFilteredByOthers> selectedByOthersRtp,
			out RuntimeProperty<ImmutableList<object>> valuesRtp)
		{
			// The event relay and the private runtime property share one trigger. A change in the
			// others' selection therefore both signals the public dimming names and causes the
			// cached result to be recomputed.
			CreateRuntimeProperty(PropertyNames.FilteredRows, out filteredRowsRtp, FilteredRowsTrigger, FilteredRowsCompute);
			CreateEventRelay(PropertyNames.ValuesSelectedByOthers, SelectedByOthersTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateRuntimeProperty(PrivatePropertyNames.ValuesSelectedByOthers, out selectedByOthersRtp, SelectedByOthersTrigger, SelectedByOthersCompute);
			CreateRuntimeProperty(PropertyNames.Values, out valuesRtp, ValuesTrigger, ValuesCompute);
		}

		private static void UpdateFilteredByOthers(StringBuilder scriptBuilder, string id)
		{
			// Only asks the client to refresh its mask. The mask data itself is fetched through
			// Read.
			scriptBuilder.AppendFormat("Elteno.Filters.ColumnFilter.updateMask('{0}');", id);
		}

		/// <summary>
		/// These delegates are created once and shared by every instance. Each one receives the
		/// node and casts it back, so they hold no per-instance state.
		/// </summary>
		private static readonly StatelessPropertyComputer<Selections.Selection> FilteredRowsCompute = ComputeFilteredRows;
		private static readonly StatelessDependencyDeclarer FilteredRowsTrigger = GetFilteredRowsTrigger;
		private static readonly ILog Logger = LogManager.GetLogger(typeof(CheckBoxFilter));
		private static readonly StatelessPropertyComputer<CheckBoxFilteredByOthers> SelectedByOthersCompute = ComputeSelectedByOthers;
		private static readonly StatelessDependencyDeclarer SelectedByOthersTrigger = GetSelectedByOthersTrigger;
		private static readonly StatelessPropertyComputer<ImmutableList<object>> ValuesCompute = ComputeValues;
		private static readonly StatelessDependencyDeclarer ValuesTrigger = GetValuesTrigger;
	}
}
