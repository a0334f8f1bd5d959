namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    using System;
    using System.Runtime.Serialization;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Framework.Persistence;
    
    /// <summary>
    /// Represents a sparkline miniature visualization.
    /// </summary>
    [PersistenceVersion(9,0)]
    [ApiVersion("4.0.0")]
    [Serializable]
    public sealed class SparklineMiniatureVisualizationDetails : MiniatureVisualizationDetails
    {
        #region Constructors

        /// <summary>
        /// Creates the details with the base defaults; sparkline-specific state lives in the axes
        /// rather than in this class.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal SparklineMiniatureVisualizationDetails () : base()
        {
        }

        /// <summary>
        /// Deserialization constructor, reached through the serialization formatter; it reads no
        /// fields of its own, so everything persisted belongs to the base class.
        /// </summary>
        private SparklineMiniatureVisualizationDetails (SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion
        
        #region Property names class

        /// <summary>
        /// Lists the names of all "public" properties that will get a localized display name by the Elteno Platform.
        /// Among other things this means that the display names will show up for scripting.
        /// </summary>
        [ApiVersion("4.0.0")]
        public abstract new class PropertyNames : MiniatureVisualizationDetails.PropertyNames
        {
            /// <summary>
            /// Protected constructor to prevent instansiation.
            /// </summary>
            protected PropertyNames()
            {
            }
        }
        #endregion
    }
}
