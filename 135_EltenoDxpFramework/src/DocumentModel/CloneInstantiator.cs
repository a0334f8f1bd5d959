/*
 * Builds a clone object from serialization data and a streaming context, matching the argument
 * shape of a serialization constructor.
 */
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal delegate object CloneInstantiator(SerializationInfo info, StreamingContext context);
}
