using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Container of a CurveFit result, containing the result of a single category for serialization purposes.
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    [PersistenceVersion(14, 0)]
    internal sealed class LazyCurveFitResultContainer : CurveFitResultContainer
    {
        private static readonly StatelessDependencyDeclarer ResultTriggerDeclarer = ResultTriggerDeclarer_;

        /// <summary>
        /// The trigger never fires, so the result is not recomputed because of dependency changes.
        /// It is only computed when the runtime property asks for it.
        /// </summary>
        private static Trigger ResultTriggerDeclarer_(DocumentNode node)
        {
            // The trigger cannot return anything useful because the trigger must also return
            // locations and capabilities which we would rather not compute for each refresh operation.
            return Trigger.NeverTrigger;
        }

        //
        // It is important that the runtime properties are immutable i.e.
        // that the ref types are.
        //
        [NonSerialized]
        readonly RuntimeProperty<CurveFitResult> result;
        /// <summary>
        /// The result is computed from the ancestor FittingModel for this container's category. The
        /// container has to sit inside a fitting model before Result is read.
        /// </summary>
        private static readonly StatelessPropertyComputer<CurveFitResult> ResultComputer =
            node =>
            {
                CurveFitResultContainer container = (CurveFitResultContainer) node;
                FittingModel fittingModel = node.Context.GetAncestor<FittingModel>();
                using (Timing.BeginBlock("InternalEvaluate(category)"))
                {
                    return fittingModel.InternalEvaluate(container.Category);
                }
            };

        /// <summary> The result of the calculation. </summary>
        [DoNotUseOutsideAssembly]
        public override CurveFitResult Result
        {
            get { return result.Value; }
        }

        /// <summary>
        /// The constructor used when the fitting model generates the result for new categories.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal LazyCurveFitResultContainer(int category, TrellisPanelInfo trellisPanelInfo)
            : base(category, trellisPanelInfo)
        {
            // The runtime property is rebuilt in both constructors because it is NonSerialized. A
            // deserialized container recomputes its result when it is needed.
            this.InitRuntimeProperties(out result);
        }

        private void InitRuntimeProperties(out RuntimeProperty<CurveFitResult> result)
        {
            this.CreateRuntimeProperty(PropertyNames.Result, out result, ResultTriggerDeclarer, ResultComputer);
        }

        #region Serialization

        // Serialization constructor
        private LazyCurveFitResultContainer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Nothing about the result is restored here. It is computed again on demand after
            // loading.
            this.InitRuntimeProperties(out this.result);
        }

        #endregion
    }
}
