/*
 * Builds mutable output configurations that apply a data function output to a document property, a
 * table property, a column property, calculated columns or updated data, rather than to a table.
 * Each factory wraps exactly one MutableConfigurationItem with a null target. Each resulting
 * instance has an empty table name, no user-defined name and is not recommended. Conversion to and
 * from the immutable DataFunctionSpecificOutputConfiguration carries only the first configuration
 * item and the excluded flag.
 */
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.DataRecommendations
{
    internal class MutableDataFunctionSpecificOutputConfiguration : MutableAddDataOutputConfiguration
    {
        /// <summary>
        /// Always passes a single-item array and an empty name. The two false flags fill the base's
        /// hasUserDefinedName and isRecommended slots, in the same parameter order used by the
        /// new-table subclass.
        /// </summary>
        internal MutableDataFunctionSpecificOutputConfiguration(MutableConfigurationItem item, bool isExcluded)
            : base(new[] { item }, isExcluded, string.Empty, false, false)
        {
        }

        public static MutableDataFunctionSpecificOutputConfiguration CreateDocumentProperty(DataFunctionAddDataInput input, string propertyName, DataManager dataManager)
        {
            return new MutableDataFunctionSpecificOutputConfiguration(MutableConfigurationItem.Create(input, new SetDocumentPropertyAction(dataManager, propertyName), null, dataManager), false);
        }

        /// <summary>
        /// Unlike the other factories, this one takes a reference-counted input paired with
        /// optional view metadata and an action chosen by the caller.
        /// MutableConfigurationItem.CreateWithClonedInput builds the item from them.
        /// </summary>
        public static MutableDataFunctionSpecificOutputConfiguration CreateWithClonedInput(Pair<ReferenceCounted<AddDataInput>, Persistence.CxxViewResult> inputAndOptionalMetadata, DataFunctionSpecificOutputAction action, DataManager dataManager)
        {
            return new MutableDataFunctionSpecificOutputConfiguration(MutableConfigurationItem.CreateWithClonedInput(inputAndOptionalMetadata, action, null, dataManager), false);
        }

        public static MutableDataFunctionSpecificOutputConfiguration CreateDataTableProperty(DataFunctionAddDataInput input, string propertyName, DataTable dataTable, DataManager dataManager)
        {
            return new MutableDataFunctionSpecificOutputConfiguration(MutableConfigurationItem.Create(input, new SetDataTablePropertyAction(dataManager, propertyName, dataTable), null, dataManager), false);
        }

        public static MutableDataFunctionSpecificOutputConfiguration CreateDataColumnProperty(DataFunctionAddDataInput input, string propertyName, DataColumn dataColumn, DataManager dataManager)
        {
            return new MutableDataFunctionSpecificOutputConfiguration(MutableConfigurationItem.Create(input, new SetDataColumnPropertyAction(dataManager, propertyName, dataColumn), null, dataManager), false);
        }

        public static MutableDataFunctionSpecificOutputConfiguration CreateCalculatedColumns(DataFunctionAddDataInput input, DataTable dataTable, DataManager dataManager, InputParameter inputToAdaptSelectionsFrom)
        {
            // The action receives the input's data function parameters that carry selections, plus
            // the parameter from which selections should be adapted.
            return new MutableDataFunctionSpecificOutputConfiguration(MutableConfigurationItem.Create(input, new AddCalculatedColumnsAction(dataManager, dataTable, input.GetDataFunctionInputParametersWithSelections(), inputToAdaptSelectionsFrom), null, dataManager), false);
        }

        public static MutableDataFunctionSpecificOutputConfiguration CreateUpdateData(DataFunctionAddDataInput input, DataManager dataManager)
        {
            // The configuration starts excluded and has no selection source. Both change only when
            // the data function declares an output for this input's output parameter.
            InputParameter inputToAdaptSelectionsFrom = null;
            bool isExcluded = true;

            DataFunctionOutput output;
            // Example: if the output parameter is not found in DataFunction.Outputs, the
            // configuration stays excluded and UpdateDataAction gets a null adapt-from parameter.
            if (input.DataFunction.Outputs.TryGetValue(input.OutputParameter, out output))
            {
                inputToAdaptSelectionsFrom = output.InputToAdaptSelectionFrom;
                isExcluded = false;
            }

            // The update action is keyed by the output parameter's display name.
            return new MutableDataFunctionSpecificOutputConfiguration(MutableConfigurationItem.Create(input, new UpdateDataAction(dataManager, input.OutputParameter.DisplayName, inputToAdaptSelectionsFrom), null, dataManager), isExcluded);
        }

        public override AddDataOutputConfiguration CreateImmutableClone()
        {
            return DataFunctionSpecificOutputConfiguration.CloneFromMutable(this);
        }

        public static MutableDataFunctionSpecificOutputConfiguration CloneFromImmutable(DataFunctionSpecificOutputConfiguration configuration)
        {
            // Only item 0 is cloned, because every factory here builds these configurations around
            // a single item.
            return new MutableDataFunctionSpecificOutputConfiguration(configuration.ConfigurationItems[0].CreateMutableClone(), configuration.IsExcluded);
        }

        public override bool CreatesNewTable => false;

        public override bool ShouldBeRemovedIfEmpty => true;

        protected override AddDataTarget CreateInitialTarget()
        {
            // Returns no initial target, in the same way the factories pass a null target to their
            // item.
            return null;
        }

        protected override void HandleFirstConfigurationItemRemoved(Elteno.Dxp.Data.Access.AddData.IAddDataEngine engine, MutableAddDataOutputConfigurationCollection collection, UniqueNameCreator makeUniqueName, MutableConfigurationItem removedItem, DisposableCollection toDispose)
        {
            // Since only one item is expected, removing the first item must leave the
            // configuration empty; any other state fails the robustness check.
            Robustness.Validate(IsEmpty, "Expected no other items");
        }
    }
}
