/*
 * Keeps a fitting model whose defining extension is unavailable: deserialization records the
 * missing extension through StandInHelper, serialization and cloning hand that record back to the
 * same helper, and any fit attempt only reports an error naming the missing extension.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    [Serializable]
    [DoNotUseOutsideAssembly]
    [ExtensionStandIn]
    [PersistenceVersion(4, 0)]
    internal sealed class FittingModelStandIn : FittingModel, IExplicitlyClonable
    {
        private readonly MissingExtension missingExtension;

        private FittingModelStandIn(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.missingExtension = StandInHelper.Deserialize(info, context, base.GetObjectData);
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Runs after the base data is written, so the extension record is saved alongside the
            // inherited model state.
            StandInHelper.Serialize(info, context, this.missingExtension);
        }

        object IExplicitlyClonable.Clone(CloneDict dict, PersistenceContextState targetState, StreamingContext sContext, StreamingContext dContext)
        {
            return StandInHelper.Clone(this, dict, targetState, sContext, dContext);
        }

        void IExplicitlyClonable.UpdateReferences(CloneDict dict)
        {
            // Lets the extension record resolve its references against the clone dictionary.
            this.missingExtension.UpdateReferences(dict);
        }

        protected override void Fit(FittingModelData data, FittingModelOutput output)
        {
            // SetError clears earlier error messages, so the output keeps just this one.
            output.SetError(Localization.Format(Properties.Resources.FittingModelMissing, this.missingExtension.MissingExtensionName));
        }

        /// <summary>
        /// Configures nothing, so this model adds no result variables, expressions or details.
        /// </summary>
        protected override void ConfigureModelCore(FittingModelConfigurator configurator)
        {
        }
    }
}
