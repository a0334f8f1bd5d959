using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.Persistence
{
    /// <summary>
    /// Class that store information about how System types should be serialized.
    /// </summary>
    internal class SystemTypeSerializationSettings
    {
        /// <summary>
        /// Gets whether ClaimsIdentity is allowed in serialization.
        /// </summary>
        public bool AllowClaimsIdentity { get; private set; }

        /// <summary>
        /// A List with System types that determine which System types should not be serialized.
        /// </summary>
        public HashSet<string> TypesNotAllowedToBePersisted { get; private set; }

        /// <summary>
        /// The default allows no ClaimsIdentity and blocks no type names.
        /// </summary>
        public SystemTypeSerializationSettings() : this(false, Array.Empty<string>()) { }
        public SystemTypeSerializationSettings(bool allowClaimsIdentity, IEnumerable<string> typesNotAllowedToBePersisted)
        {
            AllowClaimsIdentity = allowClaimsIdentity;
            // Names are copied into a new set, so later changes to the caller's sequence have no
            // effect and duplicates collapse.
            TypesNotAllowedToBePersisted = new HashSet<string>();
            TypesNotAllowedToBePersisted.AddRange(typesNotAllowedToBePersisted);
        }
    }
}
