using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Calculations;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// A base implementation of a Elteno calculation that is a custom extension.
    /// </summary>
    /// <remarks>
    /// Extends <see cref="Calculation{TSettings,TResults}"/> and calls the overridable SetupCore, CalculateCore, and EnsureSetupMatchesSourceCore methods when calculating.
    /// </remarks>
    /// <typeparam name="TSettings">And extension of CalculationSettings or ExtensionCalculationSettings.</typeparam>
    /// <typeparam name="TResults">An extenstion of CalculationResults.</typeparam>
    [Serializable]
    [ApiExtendable]
    [ApiVersion(ApiVersions.Version20)]
    [PersistenceVersion(2, 0)]
    [Obsolete("Use data functions instead")]
    public abstract class CustomCalculation<TSettings, TResults> : Calculation<TSettings, TResults>
        where TSettings : CalculationSettings, new()
        where TResults : CalculationResults, new()
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomCalculation{TSettings,TResults}"/> class.
        /// </summary>
        [ApiVersion(ApiVersions.Version20)]
        protected CustomCalculation() : 
            base(new TSettings(), new TResults())
        {
        }

        /// <summary>
        /// Deserializes a CustomCalculation from a serialization stream.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        [ApiVersion(ApiVersions.Version20)]
        protected CustomCalculation(SerializationInfo info, StreamingContext context) : base(info, context)
        {            
        }

        /// <summary>
        /// Gets the data pool reference type.
        /// </summary>
        internal override DataPoolReferenceType DataPoolReferenceType
        {
            // Marks references from the data pool as coming from a custom calculation rather than
            // a built-in one.
            get { return DataPoolReferenceType.CustomCalculation; }
        }

        /// <summary>
        /// Gets a value indicating whether the calculation is a custom.
        /// </summary>
        internal override bool IsCustom
        {
            // Always true for every subclass; code inside the assembly uses this to treat the
            // calculation as an extension.
            get { return true; }
        }

        internal override DataSourceNode GetDataOverviewDataSourceNode()
        {
            // The data overview node uses a fixed calculation icon and the type's display name as
            // its label.
            return DataSourceNode.Create("Calculation.svg", TypeId.DisplayName);
        }

        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The destination SerializationInfo to populate.</param>
        /// <param name="context">The streaming context.</param>
        [ApiVersion(ApiVersions.Version20)]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the base state is written; subclasses that add fields must override this and
            // call it, and must also read those fields back in their serialization constructor.
            base.GetObjectData(info, context);
        }
    }
}
