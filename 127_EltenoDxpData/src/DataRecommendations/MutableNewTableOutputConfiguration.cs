/*
 * Models output that creates a new table from one or more configuration items. The factories give
 * the first item an AddTableAction, and when the first item is removed the next item takes over
 * that action. The stored name comes from the caller's uniqueness function applied to the input's
 * suggested table name. Conversion to and from NewTableOutputConfiguration copies every item plus
 * the name, the user-defined-name flag, and the excluded and recommended flags.
 */
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.DataRecommendations
{
    internal class MutableNewTableOutputConfiguration : MutableAddDataOutputConfiguration
    {
        internal MutableNewTableOutputConfiguration(IEnumerable<MutableConfigurationItem> items, bool isExcluded, string uniqueTableName, bool hasUserDefinedName, bool isRecommended)
            :base(items, isExcluded, uniqueTableName, hasUserDefinedName, isRecommended)
        {
        }

        public static MutableNewTableOutputConfiguration Create(AddDataInput input, DataManager dataManager, Func<string, string> makeUniqueTableName, bool isExcluded = false)
        {
            // The item is created with a null target, which matches CreateInitialTarget returning
            // null.
            MutableConfigurationItem configurationItem = MutableConfigurationItem.Create(input, new AddTableAction(dataManager, 100), null, dataManager);
            // makeUniqueTableName turns the input's suggested name into the stored unique name.
            // The configuration starts with no user-defined name and not recommended.
            return new MutableNewTableOutputConfiguration(new[] { configurationItem }, isExcluded, makeUniqueTableName.Invoke(input.SuggestedTableName), false, false);
        }

        public static MutableNewTableOutputConfiguration CreateEmpty(string uniqueTableName)
        {
            // A configuration that has only a name. Items are added afterwards, as
            // MutableExistingTableOutputConfiguration does when it moves items off an external
            // table.
            return new MutableNewTableOutputConfiguration(Array.Empty<MutableConfigurationItem>(), false, uniqueTableName, false, false);
        }

        public static MutableNewTableOutputConfiguration CreateWithClonedInput(Pair<ReferenceCounted<AddDataInput>, Persistence.CxxViewResult> inputAndOptionalMetadata, DataManager dataManager, Func<string, string> makeUniqueTableName, bool isExcluded = false)
        {
            MutableConfigurationItem configurationItem = MutableConfigurationItem.CreateWithClonedInput(inputAndOptionalMetadata, new AddTableAction(dataManager, 100), null, dataManager);
            // The suggested name is read from the reference-counted input in the pair.
            return new MutableNewTableOutputConfiguration(new[] { configurationItem }, isExcluded, makeUniqueTableName.Invoke(inputAndOptionalMetadata.First.Value.SuggestedTableName), false, false);
        }

        public override AddDataOutputConfiguration CreateImmutableClone()
        {
            return NewTableOutputConfiguration.CloneFromMutable(this);
        }

        public static MutableNewTableOutputConfiguration CloneFromImmutable(NewTableOutputConfiguration configuration)
        {
            List<MutableConfigurationItem> outputItems = new List<MutableConfigurationItem>();
            foreach (var item in configuration.ConfigurationItems)
            {
                outputItems.Add(item.CreateMutableClone());
            }
            return new MutableNewTableOutputConfiguration(outputItems, configuration.IsExcluded, configuration.UniqueTableName, configuration.HasUserDefinedName, configuration.IsRecommended);
        }

        public override bool CreatesNewTable => true;

        /// <summary>
        /// Together with CreatesNewTable, this reports that the configuration makes a table and
        /// should be dropped once it holds no items.
        /// </summary>
        public override bool ShouldBeRemovedIfEmpty => true;

        protected override AddDataTarget CreateInitialTarget()
        {
            return null;
        }

        protected override void HandleFirstConfigurationItemRemoved(Access.AddData.IAddDataEngine engine, MutableAddDataOutputConfigurationCollection collection, UniqueNameCreator makeUniqueName, MutableConfigurationItem removedItem, DisposableCollection toDispose)
        {
            // If any items remain, the new first item takes over creating the table.
            if (this.ConfigurationItems.Count > 0)
            {
                AddTableAction action = new AddTableAction(engine.DataManager, 100);
                //if table name was not set by the user, update it to match the first row
                if (!HasUserDefinedName)
                {
                    // A name the user did not set follows the new first input. Example: after the
                    // first input is removed, the table is renamed from the next input's suggested
                    // name, made unique with this configuration passed in.
                    this.UniqueTableName = makeUniqueName.Invoke(engine.DataManager, this, this.ConfigurationItems[0].Input.SuggestedTableName);
                }
                // The promoted item's previous action is replaced, so the configuration still
                // starts by adding a table.
                this.ConfigurationItems[0].ReplaceOutputAction(action);
            }
        }
    }
}
