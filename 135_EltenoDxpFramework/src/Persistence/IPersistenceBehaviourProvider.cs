using Elteno.Dxp.Framework.AddIn;
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Persistence
{
    /// <summary>
    /// Components used for the addition or removal of custom persistence handling.
    /// </summary>
    [Obsolete]
    interface IPersistenceBehaviourProvider : IAddIn
    {
        /// <summary>
        /// Retrieves the surrogate selector (for serialization).
        /// </summary>
        ISurrogateSelector SerializationSurrogateSelector { get; }

        /// <summary>
        /// Retrieves the surrogate selector (for deserialization).
        /// </summary>
        ISurrogateSelector DeserializationSurrogateSelector { get; }

        /// <summary>
        /// Retrieves the binder.
        /// </summary>
        SerializationBinder Binder { get; }
    }
}
