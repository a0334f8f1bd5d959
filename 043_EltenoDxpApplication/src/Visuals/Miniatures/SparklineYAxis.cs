namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    using System;
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Application.Properties;
    using Elteno.Dxp.Application.Extension;
    
    /// <summary>
    /// Represents the y axis of a sparkline.
    /// </summary>
    [PersistenceVersion(25,0)]
    [ApiVersion("4.0.0")]
    [Serializable]
    public sealed class SparklineYAxis : SparklineYAxisBase
    {
        /// <summary>
        /// Instances are created only inside the assembly; all settings start with the base
        /// defaults, with individual scaling off.
        /// </summary>
        internal SparklineYAxis()
        {
        }

        /// <summary>
        /// Deserialization constructor; all persisted fields are read by the base class.
        /// </summary>
        private SparklineYAxis (SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// With individual scaling on, the scale is computed per table row; the single "Rows" entry
        /// names that split.
        /// </summary>
        internal override IEnumerable<string> FeatureMapAxes
        {
            get
            {
                return new List<string>()
                {
                    "Rows"
                };
            }
        }

        /// <summary>
        /// Lists the names of all "public" properties that will get a localized display name by the Elteno Platform.
        /// Among other things this means that the display names will show up for scripting.
        /// </summary>
        [ApiVersion("4.0.0")]
        public new abstract class PropertyNames : SparklineYAxisBase.PropertyNames
        {
            /// <summary>
            /// Protected constructor to prevent instansiation.
            /// </summary>
            protected PropertyNames()
            {
            }
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }
        }
    }
}
