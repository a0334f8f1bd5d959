/*
 * Immutable description of output that creates one new table; it is built from a mutable
 * configuration and can be turned back into one. CreateAndAttachToDocument runs the item actions
 * in order, passes each action the producer added by the one before it, and returns the table that
 * was created.
 */
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Internal.Utilities;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.DataRecommendations
{
    internal class NewTableOutputConfiguration : AddDataOutputConfiguration
    {
        public NewTableOutputConfiguration(List<ConfigurationItem> items, bool isExcluded, string uniqueTableName, bool hasUserDefinedName, bool canAddInput, bool isRecommended) :
            base(items, isExcluded, canAddInput, true, isRecommended)
        {
            UniqueTableName = uniqueTableName;
            HasUserDefinedName = hasUserDefinedName;
        }

        public string UniqueTableName { get; }
        public bool HasUserDefinedName { get; }

        public override string ConfigurationName => UniqueTableName;

        public override string ProgressName => UniqueTableName;

        public override MutableAddDataOutputConfiguration CreateMutableClone()
        {
            return MutableNewTableOutputConfiguration.CloneFromImmutable(this);
        }

        public static NewTableOutputConfiguration CloneFromMutable(MutableNewTableOutputConfiguration configuration)
        {
            List<ConfigurationItem> outputItems = new List<ConfigurationItem>();
            foreach (var item in configuration.ConfigurationItems)
            {
                outputItems.Add(item.CreateImmutableClone());
            }
            // Whether further inputs can be combined into this table is decided by the first
            // item's input.
            bool canAddInput = configuration.ConfigurationItems[0].Input.CanBeCombined;
            return new NewTableOutputConfiguration(outputItems, configuration.IsExcluded, configuration.UniqueTableName, configuration.HasUserDefinedName, canAddInput, configuration.IsRecommended);
        }

        public override AddDataOutputExecutionResult CreateAndAttachToDocument(bool autoCreateFilters, DataFunctionContextProvider dataFunctionContextProvider)
        {
            DataTable resultTable = null;
            DataColumnProducer lastAddedProducer = null;

            foreach (var item in ConfigurationItems)
            {
                // Each action gets the item's input and that input's full view, the item's own
                // loading view, the producer added by the previous item, and settings carrying the
                // table name and the filter option.
                var result = item.OutputAction.Execute(item.Input, item.Input.GetLoadingView().FullView, item.LoadingView.FullView, lastAddedProducer, new AddDataOutputAction.ExecuteSettings(UniqueTableName, autoCreateFilters), dataFunctionContextProvider);
                // A later item that reports a table overwrites the result, so the last reported
                // table is returned; items that report none keep the earlier table.
                if (result.DataTable != null)
                {
                    resultTable = result.DataTable;
                }
                lastAddedProducer = result.LastAddedProducer;
            }

            // At least one item must have produced a table.
            Robustness.Validate(resultTable != null, "Should have added a table");
            return new AddDataOutputExecutionResult(resultTable, lastAddedProducer, true);
        }

        protected override bool SupportsRowsOrColumns(int inputIndex)
        {
            // Item 0 defines the new table, so it can never add rows or columns; later items can
            // do so only when CanAddInput allows it.
            if (inputIndex == 0)
            {
                return false;
            }
            return CanAddInput;
        }
    }
}
