/*
 * Holds a chart's initial zoom range and a flag recording whether the range was computed. Both
 * values are readonly and are set only in a constructor. A new instance starts uncomputed with
 * AxisRange.DefaultRange. Both fields are marked NonSerialized and are instead written by hand in
 * GetObjectData, then read back by the serialization constructor under the keys "Computed" and
 * "Value".
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Holds the intitial zoom range for a chart.
    /// </summary>
    [Serializable]
    [PersistenceVersion(11)]
    [DoNotUseOutsideAssembly]
    internal sealed class InitialZoomRange : DocumentNode
    {
        [NonSerialized]
        private readonly AxisRange range;
        [NonSerialized]
        private readonly bool computed;

        public InitialZoomRange()
        {
            computed = false;
            range = AxisRange.DefaultRange;
        }

        private InitialZoomRange(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // These key names must match the ones written in GetObjectData, or restoring fails.
            computed = info.GetBoolean("Computed");
            range = (AxisRange)info.GetValue("Value", typeof(AxisRange));
        }

        public bool Computed
        {
            get { return computed; }
        }

        public AxisRange Range
        {
            get { return range; }
        }

        /// <summary>
        /// Get the object data for serialization
        /// </summary>
        /// <param name="info">The serialization info object</param>
        /// <param name="context">The streaming context</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Computed", Computed);
            info.AddValue("Value", Range);
            // The base call runs after this node's own values are added, so the base node's state
            // is saved along with them.
            base.GetObjectData(info, context);
        }
    }
}
