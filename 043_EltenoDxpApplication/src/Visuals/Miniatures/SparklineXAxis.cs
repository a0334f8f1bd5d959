namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    using System;
    using System.Runtime.Serialization;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Application.Properties;
    using Elteno.Dxp.Application.Extension;
    
    /// <summary>
    /// Represents the x axis of a sparkline.
    /// </summary>
    [PersistenceVersion(25,0)]
    [ApiVersion("4.0.0")]
    [Serializable]
    public sealed class SparklineXAxis : SparklineXAxisBase
    {
        /// <summary>
        /// Instances are created only inside the assembly; the base constructor sets up both the
        /// categorical and the continuous sub-axis.
        /// </summary>
        internal SparklineXAxis() 
        {
        }

        /// <summary>
        /// Deserialization constructor; all persisted state, including both sub-axes, is read by
        /// the base class.
        /// </summary>
        private SparklineXAxis (SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Lists the names of all "public" properties that will get a localized display name by the Elteno Platform.
        /// Among other things this means that the display names will show up for scripting.
        /// </summary>
        [ApiVersion("4.0.0")]
        public new abstract class PropertyNames : SparklineXAxisBase.PropertyNames
        {
            /// <summary>
            /// Protected constructor to prevent instansiation.
            /// </summary>
            protected PropertyNames()
            {
            }
        }

        /// <summary>
        /// Declares no names yet; new persisted fields for this type would get their property names
        /// here, kept out of the public scripting list.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }
        }
    }
}
