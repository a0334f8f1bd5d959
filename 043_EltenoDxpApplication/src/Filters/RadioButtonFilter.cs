/*
 * A column filter that shows a column's distinct values as radio buttons and drives a client
 * script control. Initialize and Update build the item list with CreateItemSettings and emit
 * create or update calls, and CreateModifyAction maps a clicked row index back to a filter value.
 * UpdateDimming asks the client to refresh its mask, and the client's GetUpdateMask read goes
 * through Read to CreateFilteredByOthersMask. The height, the mask and the item list use the same
 * row order (All, distinct values, Empty, None) and the same MaxClientCount cap, so that row
 * positions agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using System.Text;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.Tools;

namespace Elteno.Dxp.Application.Filters {
	/// <summary>
	/// A radio button filter showing all possible values in radio buttons.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	[ApiVersion("2.0")]
	[Tools.ToolContext]
	public sealed class RadioButtonFilter : SingleValueColumnFilter, IRadioButtonFilter
	{
		#region IFilterBase Overrides
		/// <summary>
		/// Gets the <see cref="Framework.DocumentModel.TypeIdentifier"/> for this class.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is used to uniquely identify a particular type/class.
		/// It is meant to be overridden in all types that are visible from the API.
		/// </para>
		/// </remarks>
		[ApiVersion("2.0")]
		public override TypeIdentifier TypeId
		{
			get { return FilterTypeIdentifiers.RadioButtonFilter; }
		}

		/// <summary>
		/// Returns the name of the filter enclosed in.
		/// </summary>
		/// <returns>The string that represents this object.</returns>
		[ApiVersion("2.0")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods.", Justification = "dataColumn is always not null because it is constructed using a dataColumn")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods.", Justification = "By design a filter always have a context in which it operates.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods.", Justification = "By design a filter always have a Value property")]
		public override string ToString()
		{
			// Joins the name of the nearest ancestor Filter, a resource separator and the
			// formatted current value. GetFilteringDescription reuses this text.
			return this.Context.GetAncestor<Filter>().Name + Resources.RadioButtonToString + this.FormattedValue;
		}
		#endregion

		#region IColumnFilter Overrides

		/// <summary>
		/// Caps the number of rows sent to the client. The height, the mask and the item list all
		/// apply it, so mask entries stay aligned with the rendered items.
		/// </summary>
		private const int MaxClientCount = 100;

		/// <summary>
		/// Gives 20 DIPs per row. It returns -1 while the distinct keys are not yet available, and
		/// a fixed 80 when they carry an error. Example: AllowAll, ShowNone, empty values and 5
		/// distinct values give 3 + 5 = 8 rows and a height of 160. With 500 distinct values the
		/// count is limited to 101, Min(101, 104) is 101, and the height is 2020.
		/// </summary>
		internal override int GetClientHeightCore()
		{
			DistinctKeys dataColumnDistinctKeys = this.DataColumnValues.DistinctKeys2;
			if (dataColumnDistinctKeys == null)
				return -1;
			if (dataColumnDistinctKeys.Error != null)
				return 80;
			var headerCount = this.AllowAll ? 1 : 0;
			headerCount += this.ShowNone ? 1 : 0;
			headerCount += dataColumnDistinctKeys.HasEmptyValues ? 1 : 0;

			var clientCount = dataColumnDistinctKeys.GetUniqueCountWithLimit(MaxClientCount + 1);

			var clientHeightInDips = 20 * System.Math.Min(MaxClientCount + 1, headerCount + clientCount);
			return clientHeightInDips;
		}

		/// <summary>
		/// Fires when AllowAll, ShowNone or the referenced column's DistinctKeys2 change. These are
		/// exactly the inputs that GetClientHeightCore reads.
		/// </summary>
		internal override Trigger GetClientHeightTriggerCore()
		{
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(this, PropertyNames.AllowAll,
				PropertyNames.ShowNone),
				Trigger.CreateMutablePropertyTrigger<DataColumn>(this, ColumnFilter.PropertyNames.DataColumnReference,
				 DataColumn.PropertyNames.DistinctKeys2)
			);
		}

		internal override Trigger GetAdditionalDescriptionTrigger()
		{
			return Trigger.CreatePropertyTrigger(
				this,
				PropertyNames.AllowAll);
		}

		internal override string GetFilteringDescription()
		{
			return this.ToString();
		}

		/// <summary>
		/// Covers Value, Values, AllowAll and ShowNone, which are what CreateItemSettings reads to
		/// build the item list.
		/// </summary>
		internal override Trigger GetUpdateTrigger()
		{
			return Trigger.CreatePropertyTrigger(
				this,
				SingleValueColumnFilter.PropertyNames.Value,
				SingleValueColumnFilter.PropertyNames.Values,
				SingleValueColumnFilter.PropertyNames.AllowAll,
				SingleValueColumnFilter.PropertyNames.ShowNone);
		}

		/// <summary>
		/// The dimming mask depends only on ValuesSelectedByOthers, so only that property triggers
		/// a refresh.
		/// </summary>
		internal override Trigger GetUpdateDimmingTrigger()
		{
			return Trigger.CreatePropertyTrigger(
				this,
				SingleValueColumnFilter.PropertyNames.ValuesSelectedByOthers);
		}
		#endregion

		#region SingleValueColumnFilter Overrides
		internal override void Initialize(StringBuilder scriptBuilder, string id, RenderPurpose renderPurpose, long token)
		{
			base.Initialize(scriptBuilder, id, renderPurpose, token);

			JsonBundle filterSettings = CreateItemSettings(this);
			// The token is passed to the client together with the item settings.
			filterSettings["token"] = token;

			scriptBuilder.AppendFormat("Elteno.Filters.ColumnFilter.create('{0}', 'radio', {1});", id, filterSettings.ToJson());
		}

		internal override void LogValueChanged()
		{
			CorePerformanceCounters.Filter.IncrementRadioButtonFilterChangeCount();
		}

		/// <summary>
		/// Turns the zero-based row index sent by the client into a filter value. When AllowAll is
		/// off the client has no All row, so the index is shifted by one and 0 always means All.
		/// Example: with AllowAll off, 3 values and no empty values, client index 0 becomes 1 and
		/// selects Values[0]. Client index 3 becomes 4, which is valueCount + 1, and selects None.
		/// </summary>
		internal override Action CreateModifyAction(string arguments, FilterViewContext viewContext)
		{
			var jd = JsonBundle.Deserialize(arguments);
			jd.TryGet<int>("value", out var index);

			var dataColumnValues = this.DataColumnValues.DistinctKeys2;
			var valueCount = dataColumnValues?.Count ?? 0;

			object value = null;

			if (!this.AllowAll)
			{
				++index;
			}

			var hasEmptyValues = dataColumnValues != null && dataColumnValues.HasEmptyValues;
			if (index == 0)
			{
				value = ItemFiltering.All;
			}
			else if (index <= valueCount)
			{
				value = this.Values[index - 1];
			}
			else if (index == valueCount + 1)
			{
				// The row right after the values is Empty when the column has empty values.
				// Otherwise it is None, following the order of the item list.
				value = (hasEmptyValues ? ItemFiltering.Empty : ItemFiltering.None);
			}
			else if (index == valueCount + 2)
			{
				value = ItemFiltering.None;
			}

			// An index past valueCount + 2 leaves value null. In that case the action does not
			// touch the live node.
			return CreateAction<RadioButtonFilter>(liveNode =>
			{
				if (value != null)
				{
					liveNode.Value = value;
				}
			});
		}

		/// <summary>
		/// Only the GetUpdateMask method is handled here, and it returns the mask as an array of
		/// booleans. Every other method goes to the base class.
		/// </summary>
		internal override JsonBundle Read(String arguments, FilterViewContext viewContext, Snapshot<FilterBase> otherSnapshot, Action<bool> invalidCallback)
		{
			JsonBundle jd = JsonBundle.Deserialize(arguments);

			if ("GetUpdateMask".Equals(jd.GetString("method"), StringComparison.Ordinal))
			{
				var mask = CreateFilteredByOthersMask(this, otherSnapshot, invalidCallback);
				return new JsonBundle {{"mask", mask}};
			}

			return base.Read(arguments, viewContext, otherSnapshot, invalidCallback);
		}

		internal override FilterBase.ReadCancellationStrategy GetReadCancellationStrategy(String arguments)
		{
			JsonBundle jd = JsonBundle.Deserialize(arguments);

			// The mask is computed from ValuesSelectedByOthers, so a pending mask read is
			// cancelled when the dimming changes.
			if ("GetUpdateMask".Equals(jd.GetString("method"), StringComparison.Ordinal))
				return ReadCancellationStrategy.CancelOnDimmingChange;
			return base.GetReadCancellationStrategy(arguments);
		}

		internal override void Update(StringBuilder scriptBuilder, string id, UrlGenerator urlGenerator, int clientGeneration, long token, bool isStreaming)
		{
			base.Update(scriptBuilder, id, urlGenerator, clientGeneration, token, isStreaming);

			JsonBundle filterSettings = RadioButtonFilter.CreateItemSettings(this);
			filterSettings["token"] = token;

			scriptBuilder.AppendFormat("Elteno.Filters.ColumnFilter.update('{0}', {1});", id, filterSettings.ToJson());
		}

		internal override void UpdateDimming(StringBuilder scriptBuilder, String id)
		{
			base.UpdateDimming(scriptBuilder, id);
			// Emitted after the base dimming script. It tells the client that its mask needs
			// refreshing.
			scriptBuilder.AppendFormat("Elteno.Filters.ColumnFilter.updateMask('{0}');", id);
		}

		/// <summary>
		/// Builds one flag per rendered row, where true means the row is dimmed.
		/// ValuesSelectedByOthers and Values are read from the snapshot when one is given, and from
		/// the live filter otherwise.
		/// </summary>
		private static bool[] CreateFilteredByOthersMask(RadioButtonFilter filter, Snapshot<FilterBase> currentSnapshot,
			Action<bool> invalidPropertyReadCallback)
		{
			var columnHasEmptyValues = (filter.DataColumnValues.DistinctKeys2?.HasEmptyValues ?? false);

			SingleValueColumnFilterValuesSelectedByOthers valuesSelectedByOthers = null;
			System.Collections.IList currentValues = new List<object>();

			if (currentSnapshot == null)
			{
				valuesSelectedByOthers = filter.ValuesSelectedByOthers;
				currentValues = filter.Values;
			}
			else
			{
				currentSnapshot.Read(fb =>
				{
					var radioFilter = (RadioButtonFilter)fb;
					valuesSelectedByOthers = radioFilter.ValuesSelectedByOthers;
					currentValues = radioFilter.Values;
				}, invalidPropertyReadCallback);
			}

			// All is dimmed unless the other filters include all, and Empty is dimmed unless they
			// include empty. None is never dimmed. A value is dimmed unless its position in
			// currentValues is in the index set of the other filters. An ItemFiltering outside
			// these three cases throws.
			Func<object, bool> dimmCalculator = (value) =>
			{
				bool selected = false;

				if (value is ItemFiltering)
				{
					switch ((ItemFiltering)value)
					{
						case ItemFiltering.All:
							selected = valuesSelectedByOthers.IncludeAll;
							break;
						case ItemFiltering.Empty:
							selected = valuesSelectedByOthers.IncludeEmpty;
							break;
						case ItemFiltering.None:
							selected = true;
							break;
						default:
							throw new ArgumentOutOfRangeException(nameof(value));
					}
				}
				else
				{
					var indexSet = valuesSelectedByOthers.DistinctValues;

					if (indexSet != null && currentValues != null)
					{
						int index = currentValues.IndexOf(value);
						if (index != -1 && indexSet.HasIndex(index))
						{
							selected = true;
						}
					}
				}

				return !selected;
			};

			var resultList = new List<bool>();
			if (filter.AllowAll)
			{
				resultList.Add(dimmCalculator(ItemFiltering.All));
			}
			// The rows are taken from the filter's own Values, while the lookups in the calculator
			// use currentValues.
			var values = filter.Values;
			// Example: with AllowAll on and 150 values, 99 value rows are added. Together with All
			// this reaches 100, so the Empty and None rows are left out.
			var valuesToReturn = System.Math.Min(MaxClientCount - (filter.AllowAll ? 1 : 0), values != null ? values.Count : 0);
			for (var i = 0; i < valuesToReturn; i++)
			{
				resultList.Add(dimmCalculator(values[i]));
			}
			if (columnHasEmptyValues && resultList.Count < MaxClientCount)
			{
				resultList.Add(dimmCalculator(ItemFiltering.Empty));
			}
			// The None row is added whenever space remains, whether or not ShowNone is set.
			if (resultList.Count < MaxClientCount)
			{
				resultList.Add(dimmCalculator(ItemFiltering.None));
			}
			return resultList.ToArray();
		}

		/// <summary>
		/// Builds the JSON for the client. Each item has its display text truncated to
		/// MaxFormattedValueLength, and isChecked is set when its key equals the filter's Value.
		/// When the distinct keys are null, only the All item (if AllowAll is on) is sent, together
		/// with IsAwaitingStreamingUpdate.
		/// </summary>
		private static JsonBundle CreateItemSettings(RadioButtonFilter filter)
		{
			Func<object, string, JsonBundle> creator = (key, value) =>
			{
				var bundle = new JsonBundle { { "text", Strings.Truncate(value, MaxFormattedValueLength) } };
				if (filter.Value.Equals(key))
				{
					bundle["isChecked"] = true;
				}
				return bundle;
			};

			var resultSet = new JsonBundle();

			var items = new List<JsonBundle>();

			if (filter.AllowAll)
			{
				items.Add(creator(ItemFiltering.All, Resources.AllSelectedOptionText));
			}

			var columnDistinctKeys = filter.DataColumnValues.DistinctKeys2;
			if (columnDistinctKeys != null)
			{
				// Takes one fewer value when the All row is present, so that the total stays
				// within MaxClientCount.
				foreach (var kvp in columnDistinctKeys.GetKeysAndFormattedValues(null).Take(MaxClientCount - (filter.AllowAll ? 1 : 0)))
				{
					var key = kvp.Key;
					var value = kvp.Value;
					items.Add(creator(key, value));
				}
				if (columnDistinctKeys.HasEmptyValues && items.Count < MaxClientCount)
				{
					// The Empty row's text comes from formatting a null value.
					items.Add(creator(ItemFiltering.Empty, filter.Format(null)));
				}
				if (items.Count < MaxClientCount && filter.ShowNone)
				{
					items.Add(creator(ItemFiltering.None, Resources.NoneSelectedOptionText));
				}

				// Tells the client that the column has more distinct values than MaxClientCount,
				// so some values are not shown.
				if (MaxClientCount < columnDistinctKeys.Count)
				{
					resultSet["isTruncated"] = true;
				}

				var error = columnDistinctKeys.Error;
				if (error != null)
				{
					resultSet["Error"] = FilterError.CreateJsonBundle(error);
				}
			}
			else
			{
				resultSet["IsAwaitingStreamingUpdate"] = true;
			}

			resultSet["items"] = items.ToArray();

			return resultSet;
		}
		#endregion

		#region Constructors
		internal RadioButtonFilter(DataColumn dataColumn)
			: base(dataColumn)
		{
		}

		/// <summary>
		/// Deserialization constructor, used when a persisted filter is restored.
		/// </summary>
		RadioButtonFilter(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		#endregion

		#region PropertyNames Inner Class
		/// <summary>
		/// Specifies the unique names of the <see cref="FilterBase"/> properties.
		/// </summary>
		/// <seealso cref="DocumentNode.GetProperty(Framework.DocumentModel.PropertyName)"/>
		/// <seealso cref="DocumentNode.SetProperty(Framework.DocumentModel.PropertyName, Object)"/>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : SingleValueColumnFilter.PropertyNames
		{
			/// <summary> Should not be constructed </summary>
			protected PropertyNames()
			{
				// Do not allow constructing
			}
		}
		#endregion
	}
}
