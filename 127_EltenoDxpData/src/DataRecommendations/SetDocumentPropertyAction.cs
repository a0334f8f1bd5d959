/*
 * Recommendation output that writes the added data into a document-level property of the Analysis
 * class. It holds no state beyond what PropertyAction keeps. Execute requires a null target, has
 * the input set the property by name, and returns neither a table nor a column.
 * GetActionConfiguration reports the property name and whether the property already exists.
 */
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.DataRecommendations
{
    internal sealed class SetDocumentPropertyAction : PropertyAction
    {
        public SetDocumentPropertyAction(DataManager dataManager, string propertyName)
            : base(AddDataOutputType.DocumentProperty, dataManager, DataPropertyClass.Analysis, propertyName, GetProgressName(propertyName))
        {
        }

        /// <summary>
        /// Localized progress text built from the property name alone, since no table or column is
        /// involved.
        /// </summary>
        private static string GetProgressName(string propertyName)
        {
            return Localization.Format(Properties.Resources.SummaryView_DocumentPropertyProgressName,
                propertyName);
        }

        /// <summary>
        /// Only the Analysis class yields the name; every other class gets false and null.
        /// </summary>
        public override bool TryGetPropertyName(DataPropertyClass propertyClass, out string propertyName)
        {
            if (propertyClass == DataPropertyClass.Analysis)
            {
                propertyName = this.PropertyName;
                return true;
            }

            propertyName = null;
            return false;
        }

        public override AddDataOutputExecutionResult Execute(AddDataInput input, CxxViewResult inputResult, CxxViewResult actionResult, DataColumnProducer target, ExecuteSettings settings, DataFunctionContextProvider dataFunctionContextProvider)
        {
            Elteno.Dxp.Internal.Utilities.Robustness.Validate(target == null, "Should not have a target");

            input.SetDocumentProperty(this.DataManager, this.PropertyName, inputResult, dataFunctionContextProvider);
            // Nothing tied to a table is produced, so both outputs are null.
            return new AddDataOutputExecutionResult(null, null, false);
        }

        public override bool OutputCanHaveTransformations
        {
            get { return false; }
        }

        public override JsonBundle GetActionConfiguration()
        {
            return new JsonBundle
            {
                {"propertyName", this.PropertyName},
                {"isExistingProperty", IsExistingProperty()}
            };
        }
    }
}
