using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

using Elteno.Dxp.Application.Visuals.Components3D;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents a categorical axis.
    /// </summary>
    /// <remarks><para>A Categorical Axis is an axis of operation that effects the flow of the Visualization
    /// data.  Tables on this axis will be partitioned by their categories.  For more information on
    /// categorical partitioning, see the scatter plot visualization type.</para>
    /// </remarks>
    /// <since>8.0</since>
    [Serializable]
    [ApiVersion("2.0")]
    //Persistence version log:
    //2.10 07.05.2009: Schema change
    [PersistenceVersion(2, 10)]
    public sealed class CategoricalAxis : CategoricalAxisBase
    {
        /// <summary>
        /// This axis adds no state of its own. Everything is created and persisted by
        /// CategoricalAxisBase.
        /// </summary>
        internal CategoricalAxis(string name) : base(name) { }

        internal CategoricalAxis(string name, AxisConfiguration configuration) : base(name, configuration) { }

        #region ISerializable Members

        #region Constructor

        /// <summary>
        /// The serialization constructor just delegates, so the persisted data for this type is
        /// exactly that of the base class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private CategoricalAxis(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        [EditorBrowsable(EditorBrowsableState.Never)]
        [SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Nothing is added here. Any new field must be written here and read in the
            // serialization constructor under a new persistence version.
            base.GetObjectData(info, context);
        }

        #endregion
    }
}
