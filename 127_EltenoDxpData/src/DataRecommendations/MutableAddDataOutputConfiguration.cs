using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.DataRecommendations
{
	internal abstract partial class MutableAddDataOutputConfiguration
	{
		/// <summary>
		/// Changes an existing action, replacing it with one that adds new columns to a table.
		/// </summary>
		/// <param name="collection">The collection/flow.</param>
		/// <param name="index">The index of the configuration with the action to replace.</param>
		/// <param name="dataTable">The new data table to add the columns to.</param>
		/// <param name="inputIndexToAdaptSelectionsFrom">The index to adapt selections from, or negative if no selections should be adapted.</param>
		/// <param name="engine">The engine doing the operation.</param>
		/// <param name="makeUniqueName">A delegate that can be used to create unique names.</param>
		public MutableDataFunctionSpecificOutputConfiguration ChangeActionToCalculatedColumns(MutableAddDataOutputConfigurationCollection collection, int index, DataTable dataTable, int inputIndexToAdaptSelectionsFrom, Access.AddData.IAddDataEngine engine, UniqueNameCreator makeUniqueName)
		{
			// Disposing this collection at the end releases the removed item's cloned input
			// metadata and this caller's reference to the input, after the new configuration has
			// taken its own references.
			using (DisposableCollection toDispose = new DisposableCollection())
			{
				// The parameter list is read before the item is removed, because removal disposes
				// the item and its input may then lose its last reference.
				IList<InputParameter> dataFunctionParams = ConfigurationItems[index].Input.GetDataFunctionInputParametersWithSelections();
				InputParameter fromParamToAdaptSelections = null;
				// A negative index means no selections are adapted, so the adapting parameter
				// stays null.
				if (inputIndexToAdaptSelectionsFrom >= 0)
				{
					fromParamToAdaptSelections = dataFunctionParams[inputIndexToAdaptSelectionsFrom];
				}

				// The item is removed from this output first, so a later invalidation here no
				// longer sees it; the new configuration takes its own reference to the returned
				// input.
				return MutableDataFunctionSpecificOutputConfiguration.CreateWithClonedInput(
					HandleChangingActionToOtherOutput(collection, index, engine, makeUniqueName, false, toDispose),
					new AddCalculatedColumnsAction(engine.DataManager, dataTable, dataFunctionParams, fromParamToAdaptSelections), engine.DataManager);
			}
		}

		/// <summary>
		/// Changes an existing action, replacing it with one that sets document property.
		/// </summary>
		/// <param name="collection">The collection/flow.</param>
		/// <param name="index">The index of the configuration with the action to replace.</param>
		/// <param name="propertyName">The name of the document property to change.</param>
		/// <param name="engine">The engine doing the operation.</param>
		/// <param name="makeUniqueName">A delegate that can be used to create unique names.</param>
		public MutableDataFunctionSpecificOutputConfiguration ChangeActionToDocumentProperty(MutableAddDataOutputConfigurationCollection collection, int index, string propertyName, Access.AddData.IAddDataEngine engine, UniqueNameCreator makeUniqueName)
		{
			// The input returned by removal is cloned by the new configuration, so the references
			// taken during removal are released when this block ends.
			using (DisposableCollection toDispose = new DisposableCollection())
			{
				return MutableDataFunctionSpecificOutputConfiguration.CreateWithClonedInput(
					HandleChangingActionToOtherOutput(collection, index, engine, makeUniqueName, false, toDispose),
					new SetDocumentPropertyAction(engine.DataManager, propertyName), engine.DataManager);
			}
		}

		/// <summary>
		/// Changes an existing action, replacing it with one that sets a data table property.
		/// </summary>
		/// <param name="collection">The collection/flow.</param>
		/// <param name="index">The index of the configuration with the action to replace.</param>
		/// <param name="propertyName">The name of the data table property to change.</param>
		/// <param name="dataTable">The data table to set the property on.</param>
		/// <param name="engine">The engine doing the operation.</param>
		/// <param name="makeUniqueName">A delegate that can be used to create unique names.</param>
		public MutableDataFunctionSpecificOutputConfiguration ChangeActionToDataTableProperty(MutableAddDataOutputConfigurationCollection collection, int index, string propertyName, DataTable dataTable, Access.AddData.IAddDataEngine engine, UniqueNameCreator makeUniqueName)
		{
			// Same ownership rule as the other changes: removal hands back counted references that
			// this collection drops once the new configuration holds its own.
			using (DisposableCollection toDispose = new DisposableCollection())
			{
				return MutableDataFunctionSpecificOutputConfiguration.CreateWithClonedInput(
					HandleChangingActionToOtherOutput(collection, index, engine, makeUniqueName, false, toDispose),
					new SetDataTablePropertyAction(engine.DataManager, propertyName, dataTable), engine.DataManager);
			}
		}

		/// <summary>
		/// Changes an existing action, replacing it with one that sets a data column property.
		/// </summary>
		/// <param name="collection">The collection/flow.</param>
		/// <param name="index">The index of the configuration with the action to replace.</param>
		/// <param name="propertyName">The name of the data column property to change.</param>
		/// <param name="dataColumn">The data column to set the property on.</param>
		/// <param name="engine">The engine doing the operation.</param>
		/// <param name="makeUniqueName">A delegate that can be used to create unique names.</param>
		public MutableDataFunctionSpecificOutputConfiguration ChangeActionToDataColumnProperty(MutableAddDataOutputConfigurationCollection collection, int index, string propertyName, DataColumn dataColumn, Access.AddData.IAddDataEngine engine, UniqueNameCreator makeUniqueName)
		{
			// The column is passed through unchanged; only the input of the removed item moves to
			// the new configuration.
			using (DisposableCollection toDispose = new DisposableCollection())
			{
				return MutableDataFunctionSpecificOutputConfiguration.CreateWithClonedInput(
					HandleChangingActionToOtherOutput(collection, index, engine, makeUniqueName, false, toDispose),
					new SetDataColumnPropertyAction(engine.DataManager, propertyName, dataColumn), engine.DataManager);
			}
		}
	}
}
