using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// A base class that can be used for implementing a custom panel.
    /// </summary>
    [Serializable]
    [ApiExtendable]
    [ApiVersion("2.0")]
    [PersistenceVersion(2, 0)]
    public abstract class CustomPanel : Panel
    {
        /// <summary>
        /// Creates a new instance of the CustomPanel class.
        /// </summary>
        [ApiVersion("2.0")]
        protected CustomPanel()
        {
        }

        /// <summary>
        /// Deserializes a new instance of the CustomPanel class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        [ApiVersion("2.0")]
        protected CustomPanel(SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
