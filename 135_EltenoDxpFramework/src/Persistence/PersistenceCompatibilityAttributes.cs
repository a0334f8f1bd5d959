using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Elteno.Dxp.Framework.Persistence
{
    /// <summary>
    /// Used for marking classes that should not be served with their documents
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class PersistanceCompatibilityDocumentIndependentAttribute : Attribute
    {
        /// <summary>
        /// Checks if the specified type is marked to be document independent
        /// </summary>
        /// <param name="type">The type to check</param>
        /// <returns>True if type should not be loaded from each document</returns>
        [DoNotUseOutsideAssembly]
        internal static bool IsDocumentIndependent(Type type)
        {
            // Only attributes declared directly on the type count; inheritance is false.
            return type.GetCustomAttributes(typeof(PersistanceCompatibilityDocumentIndependentAttribute), false).Length > 0;
        }
    }

    /// <summary>
    /// Marker used to indicate compatibility backsupport for an added enum value
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum, AllowMultiple = true)]
    internal sealed class PersistenceCompatibilityEnumValueAddedAttribute : Attribute
    {
        private readonly int majorVersion;
        private readonly int minorVersion;
        private readonly string name;

        /// <summary>
        /// Used to mark what enum value was added
        /// </summary>
        /// <param name="majorVersion">Document major version of the change</param>
        /// <param name="minorVersion">Document minor version of the change</param>
        /// <param name="name">The name of the enum constant</param>
        public PersistenceCompatibilityEnumValueAddedAttribute(int majorVersion, int minorVersion, string name)
        {
            this.majorVersion = majorVersion;
            this.minorVersion = minorVersion;
            this.name = name;
        }

        /// <summary>
        /// The name of the enum value
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// The document major version
        /// </summary>
        public int MajorVersion
        {
            get
            {
                return this.majorVersion;
            }
        }

        /// <summary>
        /// The document minor version
        /// </summary>
        public int MinorVersion
        {
            get
            {
                return this.minorVersion;
            }
        }

        /// <summary>
        /// Locates a PersistenceCompatibilityEnumValueAddedAttribute for the given value name
        /// </summary>
        internal static PersistenceCompatibilityEnumValueAddedAttribute Get(string name, Type type)
        {
            // Matching is ordinal and case-sensitive. If several attributes use the same name, the
            // first one returned wins, and that order is not guaranteed.
            return type.GetCustomAttributes(typeof(PersistenceCompatibilityEnumValueAddedAttribute), false)
                .Cast<PersistenceCompatibilityEnumValueAddedAttribute>()
                .FirstOrDefault(a => name.EqualsOrdinal(a.Name));
        }
    }

    /// <summary>
    /// Marker used to indicate compatibility backsupport for an added field
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true, Inherited = false)]
    internal sealed class PersistenceCompatibilityFieldAddedAttribute : Attribute
    {
        private readonly string fieldName;
        private readonly Type fieldType;
        private readonly int majorVersion;
        private readonly int minorVersion;

        /// <summary>
        /// Used to mark what field was added
        /// </summary>
        /// <param name="majorVersion">Document major version of the change</param>
        /// <param name="minorVersion">Document minor version of the change</param>
        /// <param name="fieldName">The name of the field</param>
        /// <param name="fieldType">The type of the field</param>
        public PersistenceCompatibilityFieldAddedAttribute(int majorVersion, int minorVersion, string fieldName, Type fieldType)
        {
            this.majorVersion = majorVersion;
            this.minorVersion = minorVersion;
            this.fieldName = fieldName;
            this.fieldType = fieldType;
        }

        /// <summary>
        /// The name of the field
        /// </summary>
        public string FieldName
        {
            get
            {
                return this.fieldName;
            }
        }

        /// <summary>
        /// The type of the field
        /// </summary>
        public Type FieldType
        {
            get
            {
                return this.fieldType;
            }
        }

        /// <summary>
        /// The document major version
        /// </summary>
        public int MajorVersion
        {
            get
            {
                return this.majorVersion;
            }
        }

        /// <summary>
        /// The document minor version
        /// </summary>
        public int MinorVersion
        {
            get
            {
                return this.minorVersion;
            }
        }

        /// <summary>
        /// Locates a PersistenceCompatibilityFieldAddedAttribute for the given field name
        /// </summary>
        internal static PersistenceCompatibilityFieldAddedAttribute Get(string fieldName, Type type)
        {
            // Looks only at the type itself; use GetAttributesInTypeHierarchy to include base
            // types.
            return type.GetCustomAttributes(typeof(PersistenceCompatibilityFieldAddedAttribute), false)
                .Cast<PersistenceCompatibilityFieldAddedAttribute>()
                .FirstOrDefault(a => fieldName.EqualsOrdinal(a.FieldName));
        }

        /// <summary>
        /// Locates all PersistenceCompatibilityFieldAddedAttribute in the type hierarchy.
        /// </summary>
        internal static IEnumerable<PersistenceCompatibilityFieldAddedAttribute> GetAttributesInTypeHierarchy(Type type)
        {
            // AttributeUsage has Inherited = false, so each type in the hierarchy is queried
            // for its own declared attributes.
            var attributes = new List<PersistenceCompatibilityFieldAddedAttribute>();
            for (Type current = type; current != null; current = current.BaseType)
            {
                attributes.AddRange(current.GetCustomAttributes(typeof(PersistenceCompatibilityFieldAddedAttribute), false).Cast<PersistenceCompatibilityFieldAddedAttribute>());
            }
            return attributes;
        }
    }

    /// <summary>
    /// Marker used to indicate compatibility backsupport for a removed field
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true, Inherited = false)]
    internal sealed class PersistenceCompatibilityFieldRemovedAttribute : Attribute
    {
        private readonly string fieldName;
        private readonly Type fieldType;
        private readonly int majorVersion;
        private readonly int minorVersion;

        /// <summary>
        /// Used to mark what field was removed
        /// </summary>
        /// <param name="majorVersion">Document major version of the change</param>
        /// <param name="minorVersion">Document minor version of the change</param>
        /// <param name="fieldName">The name of the field</param>
        /// <param name="fieldType">The type of the field</param>
        public PersistenceCompatibilityFieldRemovedAttribute(int majorVersion, int minorVersion, string fieldName, Type fieldType)
        {
            this.majorVersion = majorVersion;
            this.minorVersion = minorVersion;
            this.fieldName = fieldName;
            this.fieldType = fieldType;
        }

        /// <summary>
        /// The name of the field
        /// </summary>
        public string FieldName
        {
            get
            {
                return this.fieldName;
            }
        }

        /// <summary>
        /// The type of the field
        /// </summary>
        public Type FieldType
        {
            get
            {
                return this.fieldType;
            }
        }

        /// <summary>
        /// The document major version
        /// </summary>
        public int MajorVersion
        {
            get
            {
                return this.majorVersion;
            }
        }

        /// <summary>
        /// The document minor version
        /// </summary>
        public int MinorVersion
        {
            get
            {
                return this.minorVersion;
            }
        }

        /// <summary>
        /// Locates a PersistenceCompatibilityFieldRemovedAttribute for the given field name
        /// </summary>
        internal static PersistenceCompatibilityFieldRemovedAttribute Get(string fieldName, Type type)
        {
            // Ordinal, case-sensitive match against the type's own attributes only, returning the
            // first one found.
            return type.GetCustomAttributes(typeof(PersistenceCompatibilityFieldRemovedAttribute), false)
                .Cast<PersistenceCompatibilityFieldRemovedAttribute>()
                .FirstOrDefault(a => fieldName.EqualsOrdinal(a.FieldName));
        }

        /// <summary>
        /// Locates all PersistenceCompatibilityFieldRemovedAttribute in the type hierarchy.
        /// </summary>
        internal static IEnumerable<PersistenceCompatibilityFieldRemovedAttribute> GetAttributesInTypeHierarchy(Type type)
        {
            // As with the field-added marker, Inherited = false in AttributeUsage, so each type in
            // the hierarchy is queried for its own declared attributes.
            var attributes = new List<PersistenceCompatibilityFieldRemovedAttribute>();
            for (Type current = type; current != null; current = current.BaseType)
            {
                attributes.AddRange(current.GetCustomAttributes(typeof(PersistenceCompatibilityFieldRemovedAttribute), false).Cast<PersistenceCompatibilityFieldRemovedAttribute>());
            }
            return attributes;
        }
    }
}
