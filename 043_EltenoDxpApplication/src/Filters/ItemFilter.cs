/*
 * Implements a single-value column filter that selects one item at a time through a client-side
 * slider. A runtime property, recomputed when Value or Values change, records where the selected
 * value would sit among the sorted selectable values when it is absent; ItemFilterState builds
 * slider positions from that. Client JSON calls are handled in two places: CreateModifyAction
 * turns set, step and slider-index requests into actions on the live node, and Read returns a
 * sampled item list.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Data.Hub;

namespace Elteno.Dxp.Application.Filters
{
	/// <summary>
	/// Use an Item Filter to select a specific item in a data column. This is convenient when you are interested in examining the calculated result of an expression for only that particular item.
	/// <para>Note that there must be at least one data table imported to use this type of <see cref="Filter"/>. Also, Item Filters are only supported when visualizing data using Visualization Tools.</para>
	/// </summary>
	[Serializable]
	[PersistenceVersion(0, 1)]
	[ApiVersion("2.0")]
	[ToolContext]
	public sealed class ItemFilter : SingleValueColumnFilter, IItemFilter
	{
		/// <summary>
		/// Declares a strongly typed set of propery names available in specific IItemFilter objects.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : SingleValueColumnFilter.PropertyNames
		{
			/// <summary>
			/// For internal use only.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Name of the property indicating the index of the selected value if not present among the selectable values. Negative (-1) value indicates that the selected value is present among the selectable values.
			/// </summary>
			internal static readonly PropertyName MissingSelectedIndex = CreatePropertyName("MissingSelectedIndex");
		}

		/// <summary>
		/// Upper bound on the number of items sent by GetItems. Longer lists are sampled with a
		/// stride by ItemFilterState.SampleValues.
		/// </summary>
		private const int MaxNumberOfItems = 75;
		/// <summary>
		/// This field is not serialized. Both constructors recreate it through
		/// InitRuntimeProperties, so a deserialized filter recomputes it.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<int> missingSelectedValueIndex;
		internal ItemFilter(DataColumn dataColumn) : base(dataColumn)
		{
			InitRuntimeProperties(out missingSelectedValueIndex);
		}

		private ItemFilter(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			InitRuntimeProperties(out missingSelectedValueIndex);
		}

		/// <inheritdoc />
		[ApiVersion("2.0")]
		public override TypeIdentifier TypeId
		{
			get { return FilterTypeIdentifiers.ItemFilter; }
		}

		internal int MissingSelectedValueIndex
		{
			get { return missingSelectedValueIndex.Value; }
		}

		static readonly StatelessDependencyDeclarer MissingSelectedIndexTrigger = GetMissingSelectedValuesTrigger;
		static readonly StatelessPropertyComputer<int> MissingSelectedIndexCompute = ComputeMissingSelectedIndex;

		/// <inheritdoc />
		[ApiVersion("2.0")]
		public override string ToString()
		{
			return Context.GetAncestor<Filter>().Name + Resources.ItemFilterToString + FormattedValue;
		}

		private static Trigger GetMissingSelectedValuesTrigger(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PropertyNames.Value, PropertyNames.Values);
		}

		/// <summary>
		/// Returns -1 when the selected value is among Values, and also when the check does not
		/// apply: there are no values, the value is an ItemFiltering marker, or the table supports
		/// the key method. Otherwise it scans the values in comparer order and returns the
		/// insertion point. For example, values 10, 20, 30 with a selection of 25 give 2, and a
		/// selection of 35 gives 3, which is the count.
		/// </summary>
		private static int ComputeMissingSelectedIndex(DocumentNode node)
		{
			var itemFilter = (ItemFilter) node;
			IList values = itemFilter.Values;

			if (values == null || itemFilter.Value is ItemFiltering || itemFilter.DataTable.Capabilites.SupportsKeyMethod)
			{
				return -1;
			}

			IComparer comparer = itemFilter.DataColumnReference.Properties.Comparer;

			int index = 0;
			foreach (object key in values)
			{
				if (comparer.Compare(key, itemFilter.Value) == 0)
				{
					return -1;
				}
				// This early return relies on the values being in ascending comparer order.
				if (comparer.Compare(key, itemFilter.Value) > 0)
				{
					return index;
				}
				index++;
			}
			return index;
		}

		internal void InitRuntimeProperties(out RuntimeProperty<int> missingSelectedIndexRtp)
		{
			CreateRuntimeProperty(PropertyNames.MissingSelectedIndex, out missingSelectedIndexRtp, MissingSelectedIndexTrigger, MissingSelectedIndexCompute);
		}

		internal ItemFilterState ComputeOrderedSelectableValues()
		{
			return ItemFilterState.Create(this);
		}

		internal override int GetClientHeightCore()
		{
			return 35;
		}

		internal override Trigger GetAdditionalDescriptionTrigger()
		{
			return Trigger.CreatePropertyTrigger(this, PropertyNames.AllowAll);
		}

		internal override string GetFilteringDescription()
		{
			return ToString();
		}

		/// <summary>
		/// Refreshes the filter when its own selection settings change or when values selected by
		/// other filters change, combined into one composite trigger.
		/// </summary>
		internal override Trigger GetUpdateTrigger()
		{
			Trigger ownValueTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.Value, PropertyNames.Values, PropertyNames.AllowAll, PropertyNames.ShowNone);
			Trigger othersValueTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.ValuesSelectedByOthers);
			return Trigger.CreateCompositeTrigger(ownValueTrigger, othersValueTrigger);
		}

		internal override void Initialize(StringBuilder scriptBuilder, String id, RenderPurpose renderPurpose, long token)
		{
			base.Initialize(scriptBuilder, id, renderPurpose, token);
			var settings = CreateSettings();
			settings["Token"] = token;

			// The token is added to the settings JSON passed to the client-side create call.
			// Update emits the matching update call with the client generation added.
			scriptBuilder.AppendFormat("Elteno.Filters.ItemSlider.create('{0}', {1});", id, settings.ToJson());
		}

		internal override void LogValueChanged()
		{
			CorePerformanceCounters.Filter.IncrementItemFilterChangeCount();
		}

		internal override Action CreateModifyAction(string arguments, FilterViewContext viewContext)
		{
			JsonBundle args = JsonBundle.Deserialize(arguments);

			// Dispatches on the method name using ordinal comparison. Unknown methods fall through
			// to the base class.
			string method = args.GetString("method", null);
			if ("SetFormattedValue".Equals(method, StringComparison.Ordinal))
			{
				string formattedValue = args.GetString("value", null);

				return CreateAction((ItemFilter liveNode) =>
									{
										// Format and argument exceptions from the client's text
										// are caught and ignored, so an unparsable value raises no
										// error from the action.
										try
										{
											liveNode.FormattedValue = formattedValue;
										}
										catch (FormatException)
										{
										}
										catch (ArgumentException)
										{
										}
									});
			}
			if ("Step".Equals(method, StringComparison.Ordinal))
			{
				return CreateAction
					((ItemFilter liveNode) =>
					 {
						 // The state is computed on the live node when the action runs, and the
						 // action does nothing if there are no values yet. The boolean "value"
						 // argument chooses a step up (true) or down.
						 var state = liveNode.ComputeOrderedSelectableValues();
						 if (state == null)
						 {
							 return;
						 }
						 state.Step(args.GetBool("value", false));
						 liveNode.Value = state.CurrentValue;
					 });
			}
			if ("SetSliderIndex".Equals(method, StringComparison.Ordinal))
			{
				// Unlike Step, the slider index is resolved now against this node's state, and the
				// action only assigns the captured value. Null is returned when there are no
				// values yet.
				ItemFilterState orderedSelectableValues = ComputeOrderedSelectableValues();
				if (orderedSelectableValues == null)
				{
					return null;
				}
				orderedSelectableValues.SetSliderIndex(args.GetInt("value", 0));
				return CreateAction
					((ItemFilter liveNode) => liveNode.Value = orderedSelectableValues.CurrentValue);
			}
			return base.CreateModifyAction(arguments, viewContext);
		}

		internal override JsonBundle Read(string arguments, FilterViewContext viewContext, Snapshot<FilterBase> otherSnapshot, Action<bool> invalidCallback)
		{
			string method = JsonBundle.Deserialize(arguments).GetString("method", null);
			if ("GetItems".Equals(method, StringComparison.Ordinal))
			{
				var state = ComputeOrderedSelectableValues();
                if (state == null)
                {
	                // When Values are not yet available, the client is told it is awaiting rather
	                // than given items.
	                return new JsonBundle { ["IsAwaiting"] = true};
                }

				int selectedIndex;
                // Each sampled item carries its slider index i and its text truncated to
                // MaxFormattedValueLength. selectedIndex is the current value's position within
                // the sampled array, or -1 if it was not sampled.
                var items = state.SampleValues(MaxNumberOfItems, Value, (i, v) => new JsonBundle {["i"] = i, ["s"] = Strings.Truncate(v, MaxFormattedValueLength)}, out selectedIndex);
					return new JsonBundle {["Items"] = items, ["SelectedIndex"] = selectedIndex};
			}
			return base.Read(arguments, viewContext, otherSnapshot, invalidCallback);
		}

		internal override void Update(StringBuilder scriptBuilder, String id, Elteno.Dxp.Application.WebView.UrlGenerator urlGenerator, int clientGeneration, long token, bool isStreaming)
		{
			base.Update(scriptBuilder, id, urlGenerator, clientGeneration, token, isStreaming);
			var settings = CreateSettings();
			settings["Token"] = token;
			scriptBuilder.AppendFormat("Elteno.Filters.ItemSlider.update('{0}',{1}, {2});", id, settings.ToJson(), clientGeneration);
		}

		private JsonBundle CreateSettings()
		{
			var results = new JsonBundle {["FormattedValue"] = GetCurrentFormattedValue(), ["ShowDiscreetProgress"] = FeatureToggles.ShowDiscreetFilterProgress};
			// The distinct keys' error is reported only when Values exist. A null DistinctKeys2
			// yields no error.
			var error = this.DataColumnValues.DistinctKeys2?.Error;
			if (Values != null && error != null)
			{
				results["Error"] = FilterError.CreateJsonBundle(error);
			}
			return results;
		}

		private string GetCurrentFormattedValue()
		{
			// ItemFiltering markers are formatted directly. A value present among the selectable
			// ones (index -1) uses the distinct keys' own text; a missing value, or one with no
			// such text, falls back to Format.
			if (Value is ItemFiltering)
			{
				return Format(Value);
			}

			if (MissingSelectedValueIndex == -1)
			{
				string formattedValue = DataColumnValues.DistinctKeys2?.GetFormattedValueForKey(Value);
				if (formattedValue == null)
				{
					return Format(Value);
				}
				return formattedValue;
			}

			return Format(Value);
		}
	}
}
