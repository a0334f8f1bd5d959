using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Persistence
{
    /// <summary>
    /// This attribute is for system enums that should not be exposed to the API users. It marks the field
    /// holding an undoable property whose value type is a copy of a system enum. When persisting for a version
    /// older than the given one, the value is serialized as the original system enum.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class PersistenceCompatibilitySystemEnumCopyAttribute : Attribute
    {
        /// <summary>
        /// The binding flags used to find the field that holds the undoable property.
        /// </summary>
        public const BindingFlags UndoableFieldsBindingAttributes = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// The two numbers are the persisting version from which the value is written as the copy
        /// type; persisting for any earlier version writes the original system enum instead.
        /// </summary>
        public PersistenceCompatibilitySystemEnumCopyAttribute(int persistenceMajorVersion, int persistenceMinorVersion)
        {
            this.PersistenceMajorVersion = persistenceMajorVersion;
            this.PersistenceMinorVersion = persistenceMinorVersion;
        }

        public int PersistenceMajorVersion { get; }

        public int PersistenceMinorVersion { get; }

        public static void SerializeProperty<T>(SerializationInfo info, StreamingContext context, DocumentNode documentNode, UndoableProperty<T> property) where T : Enum
        {
            const BindingFlags flags = UndoableFieldsBindingAttributes;
            // Outside persistence serialization the property object itself is stored, and no
            // version handling or attribute checks take place.
            if (!context.IsPersistenceSerialization())
            {
                info.AddValue(property.Name, property);
                return;
            }

            var copiedEnumType = typeof(T);
            var systemEnumCopyOf = copiedEnumType.GetCustomAttributes<SystemEnumCopy>().FirstOrDefault();
            if (systemEnumCopyOf == null)
            {
                throw ExceptionHelper.InvalidOperation(
                    "Attempt to serialize an undoable property with a value type that is not a SystemEnumCopy");
            }

            // GetValue returns object, so == compares references: the field must hold this exact
            // property instance. Only instance fields declared on the node's own runtime type are
            // searched, not those inherited from base types.
            var field = documentNode.GetType().GetFields(flags).FirstOrDefault(f => f.GetValue(documentNode) == property);
            if (field == null)
                throw ExceptionHelper.InvalidOperation(
                    "The undoable property is not a field in the declaring document node");
            var attribute
                = field.GetCustomAttributes<PersistenceCompatibilitySystemEnumCopyAttribute>().FirstOrDefault();
            if (attribute == null)
            {
                throw ExceptionHelper.InvalidOperation(
                    "Attempt to serialize an undoable property that contains an enum that is marked as SystemEnumCopy");
            }

            object value = property.Value;
            // Example: with the attribute set to (2, 5), persisting for 2.4 writes the system
            // enum, while 2.5 or later writes T.
            if (context.GetPersistingVersion().IsLessThan(attribute.PersistenceMajorVersion,
                attribute.PersistenceMinorVersion))
            {
                // The conversion goes through the member name, so every member of the copy needs a
                // same-named member in the original; Enum.Parse throws when a name is missing.
                value = Enum.Parse(systemEnumCopyOf.CopyOf, property.Value.ToString());
                copiedEnumType = systemEnumCopyOf.CopyOf;
            }

            // The declared type passed here always matches the type of the value written,
            // whichever branch ran.
            info.AddValue(property.Name, value, copiedEnumType);
        }
    }
}
