/*
 * Shared base for recommendation outputs that write the added data into a named data property of a
 * given class instead of into a table. It stores the property name and class, and reaches the data
 * manager through a handle on every access. It seals the members that no property action may vary:
 * cloning by confidence, prompt UI and metadata computation all throw, the add-rows origin column
 * is never reported, and loading wraps the input view without owning it. Validate matches hard
 * dependencies against a managed property of the same class and name, and IsExistingProperty lets
 * subclasses report whether that property is already present.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.DataRecommendations
{
    internal abstract class PropertyAction : DataFunctionSpecificOutputAction
    {
        /// <summary>
        /// Stored as a handle, not as the manager itself; the DataManager property reads the
        /// handle's Node each time it is used.
        /// </summary>
        private readonly DocumentNodeHandle<DataManager> dataManagerHandle;

        protected PropertyAction(AddDataOutputType outputType, DataManager dataManager, DataPropertyClass propertyClass, string propertyName, string progressName)
            : base(outputType, dataManager, propertyName, progressName)
        {
            this.dataManagerHandle = new DocumentNodeHandle<DataManager>(dataManager);

            this.PropertyName = propertyName;
            this.PropertyClass = propertyClass;
        }

        protected string PropertyName { get; }

        private DataPropertyClass PropertyClass { get; }

        protected DataManager DataManager { get { return this.dataManagerHandle.Node; } }

        /// <summary>
        /// Sealed so that no property action can be copied with another confidence; any call
        /// throws.
        /// </summary>
        public sealed override AddDataOutputAction CloneWithNewConfidence(ushort newConfidence)
        {
            throw new InvalidOperationException("Unexpected call to CloneWithNewConfidence");
        }

        public sealed override bool TryGetAddRowsOriginColumn(out string columnName)
        {
            columnName = null;
            return false;
        }

        /// <summary>
        /// Target must be null because a property action writes to no existing view. The input view
        /// is wrapped without taking ownership, together with the pending view requests tracker
        /// from the manager's context.
        /// </summary>
        public sealed override LoadingView CreateLoadingView(LoadingView input, LoadingView target, DataManager dataManager)
        {
            Elteno.Dxp.Internal.Utilities.Robustness.Validate(target == null, "Should not have target");
            return new NonOwningLoadingViewWrapper(input, dataManager.Context.GetService<IPendingViewRequestsTrackerService>());
        }

        public sealed override AddDataValidation Validate(AddDataInput addedData,  ICollection<IDependentComponent> targetHardDependencies,  DataColumnProducer targetExistingProducer,  DataManager dataManager)
        {
            // Gives ConfirmSelfJoin a predicate that flags a dependency only if it is a managed
            // data property of this class whose name equals PropertyName ignoring case. For
            // example, "Total" and "TOTAL" count as the same property.
            return ConfirmSelfJoin(targetHardDependencies, candidate =>
            {
                var dataProperty = candidate as ManagedDataProperty;
                if (dataProperty != null && dataProperty.DataPropertyClass == this.PropertyClass
                                         && dataProperty.Metadata.Name.Equals(this.PropertyName, StringComparison.OrdinalIgnoreCase))
                    return true;

                return false;
            }, addedData);
        }

        /// <summary>
        /// Property actions have no metadata of their own, so any call throws instead of producing
        /// a view.
        /// </summary>
        public sealed override CxxViewResult ComputeMetadataAndConfigurationIssues(CxxViewResult input, CxxViewResult target, DataManager dataManager, out DataExecutionInfo info)
        {
            throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Should not compute metadata for a property action.");
        }

        public override bool IsDependentOnInputDataForConfigurationIssues()
        {
            return false;
        }

        public sealed override DataRecommendationPromptModel CreatePromptModel(DataManager dataManager, CxxViewResult originalViewResult, CxxViewResult addedViewResult, AddDataInput input)
        {
            throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Should not show any ui for editing add data table recommendation");
        }

        public sealed override AddDataOutputAction CloneWithNewSettings(DataRecommendationPromptModel promptControl)
        {
            throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Should not show any ui for editing add data table recommendation");
        }

        /// <summary>
        /// Queries the manager's current property collection by class and name, so the answer
        /// reflects the document when called, not when the action was built.
        /// </summary>
        protected bool IsExistingProperty()
        {
            return this.DataManager.Properties.ContainsProperty(this.PropertyClass, PropertyName);
        }
    }
}
