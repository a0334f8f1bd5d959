using System;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.DataRecommendations
{
	internal abstract partial class MutableAddDataOutputConfiguration
	{
		/// <summary>
		/// Changes an existing action, replacing it with one that adds rows to another output.
		/// </summary>
		/// <param name="collection">The collection/flow.</param>
		/// <param name="index">The index of the configuration with the action to replace.</param>
		/// <param name="otherOutput">The other output configuration to add rows to.</param>
		/// <param name="engine">The engine doing the operation.</param>
		/// <param name="makeUniqueName">A delegate that can be used to create unique names.</param>
		public void ChangeActionToAddRowsToOtherOutput(MutableAddDataOutputConfigurationCollection collection, int index, MutableAddDataOutputConfiguration otherOutput, Access.AddData.IAddDataEngine engine, UniqueNameCreator makeUniqueName)
		{
			// The collection drops this method's reference after the other output has added its
			// own, so the input survives only through the other output.
			using (DisposableCollection toDispose = new DisposableCollection())
			{
				// Passing true converts an in-database input into an imported one, since such an
				// input cannot be combined with other data.
				var input = HandleChangingActionToOtherOutput(collection, index, engine, makeUniqueName, true, toDispose);

				//clone the input because the other configuration might be removed or requires its own copy
				otherOutput.InsertAddRowsConfiguration(input, engine, otherOutput.Count);
			}
		}

		/// <summary>
		/// Changes an existing action, replacing it with one that adds columns to another output.
		/// </summary>
		/// <param name="collection">The collection/flow.</param>
		/// <param name="index">The index of the configuration with the action to replace.</param>
		/// <param name="otherOutput">The other output to add columns to.</param>
		/// <param name="engine">The engine doing the operation.</param>
		/// <param name="makeUniqueName">A delegate that can be used to create unique names.</param>
		public void ChangeActionToAddColumnsToOtherOutput(MutableAddDataOutputConfigurationCollection collection, int index, MutableAddDataOutputConfiguration otherOutput, Access.AddData.IAddDataEngine engine, UniqueNameCreator makeUniqueName)
		{
			using (DisposableCollection toDispose = new DisposableCollection())
			{
				var input = HandleChangingActionToOtherOutput(collection, index, engine, makeUniqueName, true, toDispose);

				// The new item is appended after all existing items of the other output, so its
				// target is built from every earlier step.
				otherOutput.InsertAddColumnsConfiguration(input, engine, otherOutput.Count);
			}

		}

		/// <summary>
		/// Changes an existing action, replacing the data table in the other output.
		/// </summary>
		/// <param name="collection">The collection/flow.</param>
		/// <param name="index">The index of the configuration with the action to replace.</param>
		/// <param name="otherOutput">The other output whose data table is replaced.</param>
		/// <param name="engine">The engine doing the operation.</param>
		/// <param name="makeUniqueName">A delegate that can be used to create unique names.</param>
		public void ChangeActionToReplaceDataTableOfOtherOutput(MutableAddDataOutputConfigurationCollection collection, int index, MutableAddDataOutputConfiguration otherOutput, Access.AddData.IAddDataEngine engine, UniqueNameCreator makeUniqueName)
		{
			// False is passed because a replaced table does not need combinable data, so an
			// in-database input is kept as it is.
			using (DisposableCollection toDispose = new DisposableCollection())
			{
				var input = HandleChangingActionToOtherOutput(collection, index, engine, makeUniqueName, false, toDispose);

				//current output will be lost so we can move the input directly to the other output
				otherOutput.SetReplaceDataTableAction(input, engine.DataManager);
			}
		}

		/// <summary>
		/// This takes ownership of the metadata.
		/// </summary>
		protected virtual void SetReplaceDataTableAction(Pair<ReferenceCounted<AddDataInput>, CxxViewResult> inputAndOptionalMetadata, DataManager dataManager)
		{
			// Only configurations that support replacing a table override this; all others reject
			// the change.
			throw new InvalidOperationException("Replace data table not supported for this type of configuration.");
		}


		/// <summary>
		/// Changes an existing action, replacing it with one that creates a new table.
		/// </summary>
		/// <param name="collection">The collection/flow.</param>
		/// <param name="index">The index of the configuration with the action to replace.</param>
		/// <param name="engine">The engine doing the operation.</param>
		/// <param name="makeUniqueName">A delegate that can be used to create unique names.</param>
		/// <param name="isExcluded">The value of <see cref="MutableNewTableOutputConfiguration.IsExcluded"/> for the new output.</param>
		public MutableNewTableOutputConfiguration ChangeActionToNewTable(MutableAddDataOutputConfigurationCollection collection, int index, Access.AddData.IAddDataEngine engine, UniqueNameCreator makeUniqueName, bool isExcluded)
		{
			// The removed input is released when the block ends, after the new table configuration
			// has cloned it.
			using (DisposableCollection toDispose = new DisposableCollection())
			{
				// In-database inputs are kept as they are, because a new table does not combine
				// them with other data.
				var input = HandleChangingActionToOtherOutput(collection, index, engine, makeUniqueName, false, toDispose);

				//user cannot change the name of this new table because in this case it would be wrongly assumed that it is a new table
				return MutableNewTableOutputConfiguration.CreateWithClonedInput(input, engine.DataManager, suggested => makeUniqueName(engine.DataManager, null, suggested), isExcluded);
			}
		}
	}
}
