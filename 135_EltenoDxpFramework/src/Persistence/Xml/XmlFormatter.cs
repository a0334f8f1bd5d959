/*
 * Static entry points that wrap a stream in an XML text writer or reader and hand the whole object
 * graph to a serialization or deserialization formatter. The optional pruner, compatibility table,
 * excluded item ids and system type settings pass through unchanged.
 */
using System.IO;

using Elteno.Dxp.Internal.Utilities.Collections;

using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Framework.Persistence.Xml
{
    internal static class XmlFormatter
    {
        public static System.Runtime.Serialization.ObjectIDGenerator Serialize(Stream serializationStream, object graph, System.Runtime.Serialization.StreamingContext context, PrunerBase pruner = null, SystemTypeSerializationSettings systemTypeSerializationSettings = null, CompatibilityTable compatibilityTable = null)
        {
            // The newline is fixed to "\n", so the written bytes do not depend on the platform's
            // line ending.
            var xmlWriter = new System.Xml.XmlTextWriter(new StreamWriter(serializationStream) { NewLine = "\n" });
            var formatter = new SerializationFormatter(context, pruner, xmlWriter, compatibilityTable, systemTypeSerializationSettings);
            return formatter.Serialize(graph);
        }

        public static object Deserialize(Stream serializationStream, System.Runtime.Serialization.StreamingContext context)
        {
            // Overload with no compatibility table and no excluded items.
            return Deserialize(serializationStream, context, null, null);
        }

        public static object Deserialize(Stream serializationStream, System.Runtime.Serialization.StreamingContext context, CompatibilityTable compatibilityTable, Set<long> excludedItems, SystemTypeSerializationSettings systemTypeSerializationSettings = null)
        {
            var xmlReader = SafeXmlHelper.CreateTextReader(new StreamReader(serializationStream));
            var formatter = new DeserializationFormatter(context, compatibilityTable, xmlReader, excludedItems, systemTypeSerializationSettings);
            var returnValue = formatter.Deserialize();
            return returnValue;
        }
    }
}
