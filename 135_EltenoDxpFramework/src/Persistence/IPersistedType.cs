using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Persistence
{
    /// <summary>
    /// A base for other types that are to be persisted to and loaded
    /// from persistence data streams.
    /// </summary>
    [ApiVersion("2.0")]
    [ActionModsApi("2.0", ActionModsApproval.Approved, ActionModCapability.NotApplicable, "Serialization/deserialization not applicable in scripts.")]
    public interface IPersistedType
    {
        /// <summary>
        /// Get the name of the assembly this type is defined within.
        /// </summary>
        [ApiVersion("2.0")]
        string AssemblyName
        {
            // Part of the persisted identity of the type, together with the full type name.
            [ApiVersion("2.0")] get;
        }

        /// <summary>
        /// Gets the full persisted name of this type.
        /// </summary>
        [ApiVersion("2.0")]
        string FullTypeName
        {
            // Name under which the type is recorded in persistence data, which may differ from the
            // CLR name.
            [ApiVersion("2.0")] get;
        }

        /// <summary>
        /// Gets an object describing the current version of the persisted type.
        /// </summary>
        [ApiVersion("2.0")]
        PersistenceVersionAttribute PersistenceVersion
        {
            // Version stamped on data written for this type; loaders compare it with the version
            // found in a stream.
            [ApiVersion("2.0")] get;
        }

        /// <summary>
        /// Gets a value indicating if this is a system type or not.
        /// </summary>
        [ApiVersion("2.0")]
        bool IsSystemType
        {
            // Distinguishes system types from custom ones.
            [ApiVersion("2.0")] get;
        }

        /// <summary>
        /// If the type is derived from some other persisted type, indicate it here.
        /// </summary>
        [ApiVersion("2.0")]
        IPersistedType BaseType
        {
            // Null when the type derives from no other persisted type; otherwise walk this chain
            // to reach every base type.
            [ApiVersion("2.0")] get;
        }
    }
}
