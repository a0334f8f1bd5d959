/*
 * Concrete, sealed continuous axis that adds nothing of its own to ContinuousAxisBase: each
 * constructor forwards straight to the base, and saving and loading are left wholly to it.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents an axis for a scatter plot containing continuous data.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 10)]
    [ApiVersion("2.0")]
    public sealed class ContinuousAxis : ContinuousAxisBase
    {
        /// <summary>
        /// With only a name, the base supplies the default continuous configuration.
        /// </summary>
        [DoNotUseOutsideAssembly]
        [ReflectionHelper.Required]
        internal ContinuousAxis(string name)
            : base(name)
        { }

        [DoNotUseOutsideAssembly]
        [ReflectionHelper.Required]
        internal ContinuousAxis(string name, AxisConfiguration configuration)
            : base(name, configuration)
        { }

        private ContinuousAxis(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Gets the object data.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // No fields are declared here, so the base writes all saved state.
            base.GetObjectData(info, context);
        }
    }
}
