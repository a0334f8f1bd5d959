using Elteno.Dxp.Application.Properties;
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Filters
{
	/// <summary>
	/// Slider positions, in order: All at -1 when allowed, then the filtered distinct values, with
	/// a value missing from them inserted at its sorted place, then Empty if there are empty
	/// values, then None.
	/// </summary>
	internal sealed class ItemFilterState
	{
		private readonly DistinctKeys distinctKeys;
		private readonly bool hasEmptyValues;
		private readonly IndexSet filteredValues;
		private int currentDistinctValueIndex;
		private int currentSliderIndex;
		private bool selectedIndexIsMissing;
		private Object missingKey;
		private readonly bool allowAll;
		private readonly bool showNone;

		/* The selectedIndex has to deal with two cases. In the first case, everything is as
		 * expected and we know the sorted position of the currently selected item (e,g.
		 * int sliderIndex). The second case is more unusual and occurs because the selected
		 * item is not present in the list of selectable items. This usually happens when
		 * "selecting by expression". This means that we do not know sorted position of the
		 * item and have to do a lot of work to compute the position. We also need to keep
		 * a bit in mind that it all works. this bit is the field selectedIndexIsMissing. */

		private ItemFilterState(DistinctKeys distinctKeys, IndexSet filteredValues, bool hasEmptyValues,
			int currentDistinctValueIndex, int currentSliderIndex,
			bool selectedIndexIsMissing, Object missingKey, bool allowAll, bool showNone)
		{
			this.distinctKeys = distinctKeys;
			this.filteredValues = filteredValues;
			this.hasEmptyValues = hasEmptyValues;
			this.currentDistinctValueIndex = currentDistinctValueIndex;
			this.currentSliderIndex = currentSliderIndex;
			this.selectedIndexIsMissing = selectedIndexIsMissing;
			this.missingKey = missingKey;
			this.allowAll = allowAll;
			this.showNone = showNone;
		}

		/// <summary>
		/// The number of possible filtered values.
		/// </summary>
		public int Count
		{
			get
			{
				int selectedCount = filteredValues.Count + (hasEmptyValues ? 1 : 0) + (selectedIndexIsMissing ? 1 : 0);
				// None is counted when it is shown, or when the slider already stands past the
				// values and Empty.
				bool includeNoneText = showNone || currentSliderIndex >= selectedCount;
				return selectedCount + (allowAll ? 1 : 0) + (includeNoneText ? 1 : 0);
			}
		}

		public object CurrentValue
		{
			get
			{
				// A missing value takes precedence over every slider position.
				if (selectedIndexIsMissing)
				{
					return missingKey;
				}

				if (currentSliderIndex == -1)
				{
					return ItemFiltering.All;
				}

				if (currentDistinctValueIndex != -1)
				{
					return distinctKeys.GetKey(currentDistinctValueIndex);
				}

				// With 5 filtered values, slider position 5 is Empty if empty values exist, and
				// None otherwise.
				if (currentSliderIndex == filteredValues.Count)
				{
					return hasEmptyValues ? ItemFiltering.Empty : ItemFiltering.None;
				}

				return ItemFiltering.None;
			}
		}

		public static ItemFilterState Create(ItemFilter filter)
		{
			if (filter.Values == null)
			{
				return null;
			}

			int missingSelectedValueIndex = filter.MissingSelectedValueIndex;
			SingleValueColumnFilterValuesSelectedByOthers valuesSelectedByOthers = filter.ValuesSelectedByOthers;
			bool hasEmptyValues = valuesSelectedByOthers.IncludeEmpty;
			IndexSet filteredValues = valuesSelectedByOthers.DistinctValues;

			// The filtered set must have one bit per distinct value, or the positions computed
			// from it would point at the wrong keys.
			if (filteredValues.Capacity != filter.Values.Count)
			{
				throw new ArgumentException("Filtered values IndexSet has different capacity than column's distinct value count");
			}

			bool selectedIndexIsMissing = (missingSelectedValueIndex != -1);
			int selectedCount = filteredValues.Count + (selectedIndexIsMissing ? 1 : 0);
			int currentDistinctValueIndex = -1;
			int currentSliderIndex = -1;

			object o = filter.Value;
			if (o is ItemFiltering filtering)
			{
				if (filtering == ItemFiltering.All)
				{
					currentSliderIndex = -1;
				}
				else if (filtering == ItemFiltering.Empty)
				{
					// Empty sits right after the values. None follows it, one position later, when
					// empty values exist.
					currentSliderIndex = selectedCount;
				}
				else if (hasEmptyValues)
				{
					currentSliderIndex = selectedCount + 1;
				}
				else
				{
					currentSliderIndex = selectedCount;
				}
			}
			else
			{
				// For a missing value, the computed index is a sorted insertion point and not a
				// real key index.
				int indexInDistinctValues = selectedIndexIsMissing ? missingSelectedValueIndex : filter.Values.IndexOf(filter.Value);
				if (indexInDistinctValues != -1)
				{
					currentDistinctValueIndex = indexInDistinctValues;
					if (!selectedIndexIsMissing && !filteredValues[currentDistinctValueIndex])
					{
						//Make the selected key/value pair selectable after all
						//by including it to subset of filtered values
						filteredValues = new IndexSet(filteredValues);
						filteredValues[currentDistinctValueIndex] = true;
					}

					// Position equals the number of filtered values before the key. For set bits
					// {1,3,4} and key index 4, the position is 2.
					currentSliderIndex = GetPositionIndex(currentDistinctValueIndex, filteredValues);
					int positionOffset = filteredValues.Capacity + (selectedIndexIsMissing ? 1 : 0);
					if (currentSliderIndex >= positionOffset)
					{
						if (hasEmptyValues)
						{
							currentSliderIndex = positionOffset + 1; //Position of "<None>"-value
						}
						else
						{
							currentSliderIndex = positionOffset; //Position of "<None>"-value
						}
					}
				}
			}
			return new ItemFilterState(filter.DataColumnValues.DistinctKeys2, filteredValues, hasEmptyValues,
										currentDistinctValueIndex,
										currentSliderIndex,
										selectedIndexIsMissing, selectedIndexIsMissing ? filter.Value : null,
										filter.AllowAll, filter.ShowNone);
		}

		public T[] SampleValues<T>(int maxNumberOfItems, object currentValue, Func<int, string, T> func, out int selectedIndex)
		{
			List<T> result = new List<T>();
			int i = allowAll ? -1 : 0;
			selectedIndex = -1;
			// Step is about Count / max, rounded, and at least 1. Count 300 with a max of 75 gives
			// a step of 4. The special choices and the selected value are always kept.
			int step = (int) Math.Max(1.0, ((double) Count)/maxNumberOfItems + 0.5);
			foreach (var tuple in GetFilteredValues())
			{
				object key = tuple.Key;
				string formattedValue = tuple.Value;

				bool isSelected = key.Equals(currentValue);
				if (key is ItemFiltering || isSelected || i%step == 0)
				{
					if (isSelected)
					{
						selectedIndex = result.Count;
					}

					result.Add(func.Invoke(i, formattedValue));
				}
				i++;
			}
			return result.ToArray();
		}
		
		public void SetSliderIndex(int index)
		{
			if (index == currentSliderIndex)
			{
				return;
			}
			// The missing value takes up one position that disappears once it is deselected, so
			// indexes above it shift down by one.
			if (selectedIndexIsMissing && index > currentSliderIndex)
			{
				//Skip the visible reprensentation of the selected value
				index--;
			}
			int maxDistinctValues = filteredValues.Count;
			if (index >= maxDistinctValues || index == -1)
			{
				currentDistinctValueIndex = -1;
			}
			else
			{
				// NthSmallestIndex is given a 1-based rank, so slider position 0 maps to the first
				// set bit.
				currentDistinctValueIndex = filteredValues.NthSmallestIndex(index + 1);
			}
			currentSliderIndex = index;
			selectedIndexIsMissing = false;
			missingKey = null;
		}
		
		public void Step(bool stepUp)
		{
			int selectableCount = filteredValues.Count + (selectedIndexIsMissing ? 1 : 0);
			if (stepUp)
			{
				int newDistinctValueIndex = -1;
				if (currentSliderIndex == -1)
				{
					// The first selectable value is "All", we need to take the second item (if it exists).
					if (filteredValues.Count > 0)
					{
						newDistinctValueIndex = filteredValues.First;
					}
				}
				else if (currentSliderIndex < selectableCount - 1)
				{
					// The next value isn't after "None" or "<Empty>", so we need to increment the selected index.
					newDistinctValueIndex = filteredValues.GetNextIndex(currentDistinctValueIndex + (selectedIndexIsMissing ? -1 : 0));
				}
				else
				{
					// We're at the end already.
					if (!showNone && !hasEmptyValues)
					{
						return;
					}
					if (currentSliderIndex == selectableCount)
					{
						// The next value is either "<Empty>" or "None" or nothing.
						if (hasEmptyValues && showNone)
						{
							// Step to "<None>"
						}
						else
						{
							// No where to step
							return;
						}
					}
					else if (currentSliderIndex > selectableCount)
					{
						// We're at the end already.
						return;
					}
				}
				if (newDistinctValueIndex >= 0)
				{
					currentDistinctValueIndex = newDistinctValueIndex;
				}
				else
				{
					currentDistinctValueIndex = -1;
				}
				// Leaving a missing value drops its slot, so the index of the next value equals
				// the current slider index.
				if (!selectedIndexIsMissing)
				{
					currentSliderIndex++;
				}
			}
			else // !stepUp
			{
				int newDistinctValueIndex = -1;

				// The last position, None past Empty, always steps back. Its distinct index
				// becomes -1, which shows Empty.
				if (currentSliderIndex != selectableCount + 1)
				{
					// There is an item to step backwards to.
					if (currentSliderIndex == selectableCount)
					{
						// The next value is the last distinct value in list (if it exists).
						if (selectableCount > 0)
						{
							newDistinctValueIndex = filteredValues.Last;
						}
					}
					else if (currentSliderIndex > 0)
					{
						// The next value is the previous distinct value.
						newDistinctValueIndex = filteredValues.GetPreviousIndex(currentDistinctValueIndex);
					}
					else
					{
						// We're at the beginning already.
						if (!allowAll)
						{
							return;
						}
						if (currentSliderIndex == -1)
						{
							// Stepping back is an empty set
							return;
						}
					}
				}
				if (newDistinctValueIndex >= 0)
				{
					currentDistinctValueIndex = newDistinctValueIndex;
				}
				else
				{
					currentDistinctValueIndex = -1;
				}
				currentSliderIndex--;
			}
			// Any step leaves the missing value for good, because it cannot be returned to by
			// stepping.
			selectedIndexIsMissing = false;
			missingKey = null;
		}

		private static int GetPositionIndex(int distinctValueIndex, IndexSet filteredValues)
		{
			var result = 0;
			if (distinctValueIndex > 0)
			{
				// This counts the set bits in the range 0 to index-1.
				result = filteredValues.GetSubsetCount(0, distinctValueIndex - 1);
			}

			return result;
		}

		private IEnumerable<KeyValuePair<object, string>> GetFilteredValues()
		{
			if (allowAll)
			{
				yield return new KeyValuePair<object, string>(ItemFiltering.All, Resources.AllSelectedOptionText);
			}
			int pos = -1;
			if(selectedIndexIsMissing)
			{
				pos = GetPositionIndex(currentDistinctValueIndex, filteredValues);
			}

			int i = 0;
			foreach (KeyValuePair<object, string> kvp in distinctKeys.GetKeysAndFormattedValues(filteredValues))
			{
				if (selectedIndexIsMissing)
				{
					// The missing value is yielded just before the filtered value at its sorted
					// position.
					if (i++ == pos)
					{
						yield return new KeyValuePair<object,string>(missingKey, distinctKeys.Format(missingKey));
					}
				}
				yield return kvp;
			}
			// If the insertion point is after the last filtered value, the missing value is
			// yielded at the end.
			if(selectedIndexIsMissing && i == pos)
			{
				yield return new KeyValuePair<object, string>(missingKey, distinctKeys.Format(missingKey));
			}

			if (hasEmptyValues)
			{
				yield return new KeyValuePair<object, string>(ItemFiltering.Empty, distinctKeys.Format(null));
			}

			// None is listed when it is currently selected even if it is hidden, so the client can
			// show the selection.
			if (showNone || Object.Equals(CurrentValue, ItemFiltering.None))
			{
				yield return new KeyValuePair<object, string>(ItemFiltering.None, Resources.NoneSelectedOptionText);
			}
		}
	}
}
