using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.Persistence
{
    internal static class StandInHelper
    {
        /// <summary>
        /// Deserialize reads the type that declares the bound method and uses it as the type of the
        /// SerializationInfo the method fills.
        /// </summary>
        internal delegate void GetObjectDataMethod(SerializationInfo info, StreamingContext context);

        internal static void Serialize(SerializationInfo info, StreamingContext context, MissingExtension missingExtension)
        {
            // Outside snapshot mode, the extension writes its fields straight into the caller's
            // info, mixed in with the caller's own fields.
            if (context.IsSnapshotSerialization())
            {
                info.AddValue("$MissingExtension", missingExtension, typeof(MissingExtension));
            }
            else
            {
                missingExtension.GetObjectData(info, context);
            }
        }

        internal static MissingExtension Deserialize(SerializationInfo info, StreamingContext context, GetObjectDataMethod getObjectDataMethodOfBaseClass)
        {
            if (context.IsSnapshotSerialization())
            {
                return (MissingExtension)info.GetValue("$MissingExtension", typeof(MissingExtension));
            }

            var typeOfBaseClass = getObjectDataMethodOfBaseClass.Method.DeclaringType;
            // Outside snapshot mode, context.Context must hold a DeserializationContext, or this
            // cast throws InvalidCastException.
            var deserializationContext = (DeserializationContext)context.Context;
            var serializedType = deserializationContext.GetSerializedType(info);
            var info2 = new SerializationInfo(typeOfBaseClass, PersistenceManager.FormatterConverter);
            // The new SerializationContext keeps the original State and service provider, so the
            // base class's GetObjectData runs as a serialization inside a deserialization.
            var context2 = new StreamingContext(context.State, new SerializationContext(deserializationContext.ServiceProvider, null, null));

            getObjectDataMethodOfBaseClass(info2, context2);

            return new MissingExtension(info, serializedType, info2);
        }

        internal static object Clone(ISerializable obj, CloneDict dict, PersistenceContextState targetState, StreamingContext sContext, StreamingContext dContext)
        {
            object clone;
            var type = obj.GetType();
            var node = obj as Node;
            var unknownOriginal = default(object);

            // Nodes are tracked in OriginalToCloneMap and other reference types in
            // UnknownOriginalToCloneMap. Value types are not tracked, because unknownOriginal is
            // reset to null for them.
            if (node != null)
            {
                Node origClone = null;
                if (dict.OriginalToCloneMap.TryGetValue(node, out origClone))
                {
                    return origClone;
                }

                // The node is mapped to itself as a placeholder. If a cycle reaches this node
                // again while its info is being cloned, the lookup above returns the original
                // instead of recursing without end.
                dict.OriginalToCloneMap.Add(node, node);
            }
            else
            {
                unknownOriginal = obj;
                if (unknownOriginal.GetType().IsValueType)
                {
                    unknownOriginal = null;
                }
                else
                {
                    object origClone = null;
                    if (dict.UnknownOriginalToCloneMap.TryGetValue(unknownOriginal, out origClone))
                    {
                        return origClone;
                    }

                    dict.UnknownOriginalToCloneMap.Add(unknownOriginal, unknownOriginal);
                }
            }

            var serInfo = new SerializationInfo(type, PersistenceManager.FormatterConverter);
            obj.GetObjectData(serInfo, sContext);

            if (node != null)
            {
                // The push before CloneSerializationInfo and the pop after instantiation bracket
                // the cloning of this node's fields.
                dict.PushNodeToClone(node);
            }

            var cloneSerInfo = Node.CloneSerializationInfo(serInfo, type, dict, targetState, sContext, dContext, true);
            var instantiator = CloneInstantiatorCache.GetCloneInstantiator(type);

            clone = instantiator(cloneSerInfo, dContext);

            if (node != null)
            {
                dict.PopNodeToClone(node);
            }

            if (node != null)
            {
                // The placeholder entry is removed before the real clone is added, because Add
                // throws on a key that already exists.
                dict.OriginalToCloneMap.Remove(node);
                dict.OriginalToCloneMap.Add(node, (Node)clone);
            }
            else if (unknownOriginal != null)
            {
                dict.UnknownOriginalToCloneMap.Remove(unknownOriginal);
                dict.UnknownOriginalToCloneMap.Add(unknownOriginal, clone);
            }

            return clone;
        }

        /// <summary>
        /// A Node is replaced only if the dict has a clone recorded for it, and it is never
        /// recursed into. Any other value with a recorded clone is replaced. Remaining values are
        /// asked to update their own references if they are IExplicitlyClonable.
        /// </summary>
        internal static void UpdateReferences(KeyValuePair<string, object>[] fields, CloneDict dict)
        {
            for (int i = 0; i < fields.Length; i++)
            {
                var value = fields[i].Value;
                var node = value as Node;

                Node clone = null;
                if (node != null)
                {
                    if (dict.OriginalToCloneMap.TryGetValue(node, out clone))
                    {
                        fields[i] = new KeyValuePair<string, object>(fields[i].Key, clone);
                    }
                }
                else if (value != null && dict.UnknownOriginalToCloneMap.TryGetValue(value, out var unknownClone))
                {
                    fields[i] = new KeyValuePair<string, object>(fields[i].Key, unknownClone);
                }
                else if (value is IExplicitlyClonable explicitlyClonable)
                {
                    explicitlyClonable.UpdateReferences(dict);
                }
            }
        }
    }
}
