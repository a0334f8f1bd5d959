using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// Base class for custom preference implementations. Extend this class, declare and implement
    /// a proper constructor and so on, and usually also define the [Serializable]
    /// attribute for the class. Classes derived from this class does not have to implement the ISerializable
    /// interface unless special care has to be taken at serialization time.
    /// </summary>
    [ApiExtendable]
    [ApiVersion("2.0")]
    public abstract class CustomPreference : PreferenceBase
    {
        /// <summary>
        /// Create a new custom preference.
        /// </summary>
        [ApiVersion("2.0")]
        protected CustomPreference()
        {
        }
    }
}
