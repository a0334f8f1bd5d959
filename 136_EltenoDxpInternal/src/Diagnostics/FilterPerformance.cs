/*
 * Counts how often each of seven filter kinds is changed, using one count counter per kind: text,
 * range, radio button, list box, check box hierarchy, check box and item. GetCounterCreationData
 * supplies the definitions, the constructor always requests them all, and CreateCounters binds a
 * value producer to each one. The increment methods do nothing until CreateCounters has run,
 * because the producer fields stay null and every update uses a null-conditional call.
 */
#nullable disable
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Internal.Diagnostics
{
    internal class FilterPerformance : PerformanceObject
    {
        const string CheckBoxFilterChangeCount = "# check box filterings";
        const string ItemFilterChangeCount = "# item filterings";
        const string CheckBoxHierarchyFilterChangeCount = "# check box hierarchy filterings";
        const string ListBoxFilterChangeCount = "# list box filterings";
        const string RadioButtonFilterChangeCount = "# radio button filterings";
        const string RangeFilterChangeCount = "# range filterings";
        const string TextFilterChangeCount = "# text filterings";
        const EltenoPerformanceCounterType Count = EltenoPerformanceCounterType.Count;

        PerformanceCounterValueProducer checkBoxFilterChangeCount;
        PerformanceCounterValueProducer itemFilterChangeCount;
        PerformanceCounterValueProducer checkBoxHierarchyFilterChangeCount;
        PerformanceCounterValueProducer listBoxFilterChangeCount;
        PerformanceCounterValueProducer radioButtonFilterChangeCount;
        PerformanceCounterValueProducer rangeFilterChangeCount;
        PerformanceCounterValueProducer textFilterChangeCount;

		/// <summary>
		/// AvailabilityLevel.All is always passed, so the base class receives all seven
		/// definitions.
		/// </summary>
		[DoNotUseOutsideAssembly]
        public FilterPerformance(string categoryName) : base(categoryName, GetCounterCreationData(AvailabilityLevel.All))
        {            
        }

		[DoNotUseOutsideAssembly]
		internal static CounterCreationDataCollectionWrapper GetCounterCreationData(AvailabilityLevel availability)
		{
			var collection = new CounterCreationDataCollectionWrapper();
			// Definitions exist only at AvailabilityLevel.All, so any lower level returns an empty
			// collection.
			if (availability >= AvailabilityLevel.All)
			{
				// Each of these seven name constants is also passed to CreatePerformanceCounter in
				// CreateCounters. Renaming a constant changes both places together, while adding a
				// filter kind needs an entry in both methods.
				collection.Add(new EltenoCounterCreationData(TextFilterChangeCount, Count));
				collection.Add(new EltenoCounterCreationData(RangeFilterChangeCount, Count));
				collection.Add(new EltenoCounterCreationData(RadioButtonFilterChangeCount, Count));
				collection.Add(new EltenoCounterCreationData(ListBoxFilterChangeCount, Count));
				collection.Add(new EltenoCounterCreationData(CheckBoxHierarchyFilterChangeCount, Count));
				collection.Add(new EltenoCounterCreationData(CheckBoxFilterChangeCount, Count));
				collection.Add(new EltenoCounterCreationData(ItemFilterChangeCount, Count));
			}

			return collection;
		}

		[DoNotUseOutsideAssembly]
		internal void CreateCounters()
		{
			// The first counter is created without a flag, and its CategoryExists result is passed
			// to the remaining six. This way, all seven follow one category check.
			checkBoxFilterChangeCount = CreatePerformanceCounter(CheckBoxFilterChangeCount);
			CategoryExists = checkBoxFilterChangeCount.CategoryExists;
			itemFilterChangeCount = CreatePerformanceCounter(ItemFilterChangeCount, CategoryExists);
			checkBoxHierarchyFilterChangeCount = CreatePerformanceCounter(CheckBoxHierarchyFilterChangeCount, CategoryExists);
			listBoxFilterChangeCount = CreatePerformanceCounter(ListBoxFilterChangeCount, CategoryExists);
			radioButtonFilterChangeCount = CreatePerformanceCounter(RadioButtonFilterChangeCount, CategoryExists);
			rangeFilterChangeCount = CreatePerformanceCounter(RangeFilterChangeCount, CategoryExists);
			textFilterChangeCount = CreatePerformanceCounter(TextFilterChangeCount, CategoryExists);
		}


		/// <summary>
		/// None of the filter counters is ever decremented, so each one is a cumulative count of
		/// changes for its filter kind.
		/// </summary>
		public void IncrementTextFilterChangeCount()
        {
            textFilterChangeCount?.Increment();
        }

        public void IncrementRangeFilterChangeCount()
        {
            rangeFilterChangeCount?.Increment();
        }

        public void IncrementRadioButtonFilterChangeCount()
        {
            radioButtonFilterChangeCount?.Increment();
        }

        public void IncrementListBoxFilterChangeCount()
        {
            listBoxFilterChangeCount?.Increment();
        }

        public void IncrementCheckBoxHierarchyFilterChangeCount()
        {
            checkBoxHierarchyFilterChangeCount?.Increment();
        }
        public void IncrementItemFilterChangeCount()
        {
            itemFilterChangeCount?.Increment();
        }

        public void IncrementCheckBoxFilterChangeCount()
        {
            checkBoxFilterChangeCount?.Increment();
        }
    }
}
