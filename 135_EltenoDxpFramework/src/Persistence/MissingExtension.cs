/*
 * Keeps the serialized fields of an object that belong to info but not to extensionBaseInfo, so
 * that they can be written back when the document is saved again. The constructor gathers the
 * entry names of extensionBaseInfo into a set, then copies every other name/value pair from info,
 * in enumeration order. GetObjectData re-adds those pairs and records typeInfo through the
 * serialization context. UpdateReferences passes the same pairs to StandInHelper with a clone
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.Persistence
{
    [Serializable]
    [NotPersisted]
    internal sealed class MissingExtension
    {
        /// <summary>
        /// Only the entries that the base info lacks.
        /// </summary>
        private KeyValuePair<string, object>[] fields;

        [NonSerialized]
        private SerializedTypeInfo typeInfo;

        public MissingExtension(SerializationInfo info, SerializedTypeInfo serializedTypeInfo, SerializationInfo extensionBaseInfo)
        {
            typeInfo = serializedTypeInfo;

            var enumerator = extensionBaseInfo.GetEnumerator();
            // Example: if the base info holds A and B and info holds A, B and C, only C ends up in
            // fields.
            var extensionFields = new Set<string>();

            while (enumerator.MoveNext())
            {
                extensionFields.Add(enumerator.Name);
            }

            var fieldsthatShouldBeKept = new List<KeyValuePair<string, object>>();
            var missingExtensionEnumerator = info.GetEnumerator();

            while (missingExtensionEnumerator.MoveNext())
            {
                if (!extensionFields.Contains(missingExtensionEnumerator.Name))
                {
                    fieldsthatShouldBeKept.Add(new KeyValuePair<string, object>(missingExtensionEnumerator.Name, missingExtensionEnumerator.Value));
                }
            }

            fields = fieldsthatShouldBeKept.ToArray();
        }

        /// <summary>
        /// Falls back to the full type name when the extension name is null or empty.
        /// </summary>
        public string MissingExtensionName
        {
            get
            {
                string extensionName = typeInfo.NonSystemTypeInfo.ExtensionName;
                if (string.IsNullOrEmpty(extensionName))
                {
                    extensionName = typeInfo.FullName;
                }

                return extensionName;
            }
        }

        /// <summary>
        /// Requires context.Context to be a SerializationContext, because the cast below throws
        /// otherwise. Each kept pair is re-added under its original name.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            Array.ForEach(fields, field =>
                {
                    info.AddValue(field.Key, field.Value);
                });

            //make sure that saving an unknown extension for a document version prior to 4.5.1 sets the RecursionState correctly on load so as not to throw
            //an invalid operation exception
            ((SerializationContext)context.Context).RecordSerializedType(info, typeInfo);
        }

        /// <summary>
        /// Lets StandInHelper update the kept values against the clone dictionary.
        /// </summary>
        public void UpdateReferences(CloneDict dict)
        {
            StandInHelper.UpdateReferences(fields, dict);
        }
    }
}
