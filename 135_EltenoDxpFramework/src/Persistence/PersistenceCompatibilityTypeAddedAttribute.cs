using System;
using System.Linq;

namespace Elteno.Dxp.Framework.Persistence
{
    /// <summary>
    /// Marker used to indicate the document version in which a persisted type was added. Such a
    /// type may not be serialized for an older persistence version.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum, AllowMultiple = false, Inherited = false)]
    internal sealed class PersistenceCompatibilityTypeAddedAttribute : Attribute
    {
        /// <summary>
        /// Used to mark when the type was added
        /// </summary>
        /// <param name="majorVersion">Document major version of the change</param>
        /// <param name="minorVersion">Document minor version of the change</param>
        public PersistenceCompatibilityTypeAddedAttribute(int majorVersion, int minorVersion)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }

        /// <summary>
        /// Marks the type as added in the given major version, minor version 0.
        /// </summary>
        public PersistenceCompatibilityTypeAddedAttribute(int majorVersion)
            : this(majorVersion, 0)
        {
        }

        /// <summary>
        /// The document major version
        /// </summary>
        public int MajorVersion { get; }

        /// <summary>
        /// The document minor version
        /// </summary>
        public int MinorVersion { get; }

        /// <summary>
        /// Locates the PersistenceCompatibilityTypeAddedAttribute of the given type, or null when the type has none
        /// </summary>
        internal static PersistenceCompatibilityTypeAddedAttribute Get(Type type)
        {
            return type.GetCustomAttributes(typeof(PersistenceCompatibilityTypeAddedAttribute), false)
                .Cast<PersistenceCompatibilityTypeAddedAttribute>()
                .FirstOrDefault();
        }
    }
}
