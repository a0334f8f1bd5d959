/*
 * An axis built with a continuous configuration that exposes no formatting. All three Formatting
 * getters return null, and most of the other IFormattingHost and IFormattingAxis members, plus the
 * two axis-view overrides, throw NotSupportedException. Only TryGetFormattingDataType does real
 * work, by delegating to the inherited implementation. The serialization constructor passes all
 * restoring work to Axis.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents a axis with a two-step scale and no formatting.
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    [PersistenceVersion(27)]
    [PersistenceCompatibilityTypeAdded(25)]
    [PersistenceCompatibilityFieldRemoved(27, 0, "Formatting", typeof(Formatting))]
    [PersistenceCompatibilityFieldRemoved(27, 0, "DefaultFormatting", typeof(Formatting))]
    [PersistenceCompatibilityFieldRemoved(27, 0, "ContinuousAxis", typeof(Axis.ContinuousAxis))]
    [Obsolete("Use Elteno.Dxp.Application.Visuals.Maps.MapChart.TmsLayer instead.")]
    public sealed class ComparativeAxis : Axis, IFormattingAxis, IFormattingHost
    {
        /// <summary>
        /// The name is passed on unchanged, and the configuration is always the continuous kind.
        /// </summary>
        internal ComparativeAxis(string name)
            : base(name, AxisConfiguration.ContinuousAxis())
        {
        }

        // serialization constructor        
        private ComparativeAxis(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Gets the <see cref="Formatting"/> associated with this instance, or null if this instance has no associated <see cref="Formatting" />.
        /// </summary>
        /// <returns>Always null.</returns>
        public Formatting Formatting
        {
            get { return null; }
        }

        /// <summary>
        /// Returns null, like the public property, so the answer is the same whether callers go
        /// through the class or the interface.
        /// </summary>
        Formatting IFormattingHost.Formatting
        {
            get { return null; }
        }

        Formatting IFormattingHost.DefaultFormatting
        {
            get { return null; }
        }

        /// <summary>
        /// Throws for every key, including null, so no category name can be resolved through this
        /// host.
        /// </summary>
        string IFormattingHost.GetName(CategoryKey key)
        {
            throw new NotSupportedException();
        }

        IFormattingHost IFormattingAxis.GetFormattingHost()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This is the only interface member here that neither throws nor returns a fixed null; it
        /// forwards to the method inherited from Axis.
        /// </summary>
        bool IFormattingAxis.TryGetFormattingDataType(out DataType dataType)
        {
            return TryGetFormattingDataType(out dataType);
        }

        System.Collections.Generic.IEnumerable<Feature> IFormattingAxis.GetFeatures()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Callers asking this axis for a categorical view get an exception rather than null.
        /// </summary>
        internal override ICategoricalAxis GetCategoricalAxis()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This throws even though the constructor passes a continuous configuration.
        /// </summary>
        internal override IContinuousAxis GetContinuousAxis()
        {
            throw new NotSupportedException();
        }
    }
}
