using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Container for CurveFit result, carring the result directly as an optimization
    /// in the case when the result has already been computed.
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    [PersistenceVersion(14, 0)]
    internal sealed class ExplicitCurveFitResultContainer : CurveFitResultContainer
    {
        readonly CurveFitResult result;

        /// <summary> The result of the calculation. </summary>
        [DoNotUseOutsideAssembly]
        public override CurveFitResult Result
        {
            get { return result; }
        }

        [DoNotUseOutsideAssembly]
        internal ExplicitCurveFitResultContainer(int category, TrellisPanelInfo trellisPanelInfo, CurveFitResult result)
            : base(category, trellisPanelInfo)
        {
            // A null result is rejected because Result is returned directly with no fallback
            // computation.
            Robustness.ValidateArgumentNotNull("result", result);
            this.result = result;
        }

        #region Serialization

        // Serialization constructor
        private ExplicitCurveFitResultContainer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.result = (CurveFitResult) info.GetValue("Result", typeof(CurveFitResult));
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The result is stored in full, unlike the lazy container, so no evaluation is needed
            // after loading.
            info.AddValue("Result", this.result);
        }

        #endregion
    }
}
