/*
 * Records one property change on a document node, optionally tied to a document view key, together
 * with a trigger trace extended by this node and property. Equality and hashing use only the node,
 * the property name and the view key. Instances can therefore act as set or dictionary keys that
 * merge repeated changes whatever their traces.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.Commands
{
    [DebuggerDisplay("ChangedProperty: ({node.GetType().Name}, {propertyName})")]
    internal class ChangedProperty
    {
        private readonly DocumentNode node;
        private readonly PropertyName propertyName;
        private readonly StreamingTriggerTrace trace;
        private readonly DocumentViewKey documentViewKey;
        
        public ChangedProperty(DocumentNode node, PropertyName propertyName, DocumentViewKey documentViewKey, StreamingTriggerTrace triggerTrace)
        {
            this.node = node;
            this.propertyName = propertyName;
            this.documentViewKey = documentViewKey;
            // The trace is not stored as given; it is built from the incoming trace plus this node
            // and property.
            this.trace = StreamingTriggerTrace.Push(triggerTrace, node, propertyName);
        }

        public ChangedProperty(DocumentNode node, PropertyName propertyName)
            : this(node, propertyName, null, null)
        {
        }

        public DocumentNode Node => node;

        public IDocumentNode IDocumentNode => node;

        public PropertyName PropertyName => propertyName;

        public DocumentViewKey DocumentViewKey => documentViewKey;

        public StreamingTriggerTrace Trace => trace;

        public override bool Equals(object otherObj)
        {
            ChangedProperty otherProperty = otherObj as ChangedProperty;
            // The object casts force reference comparison, so distinct but equal-valued property
            // names or keys count as different; the trace is ignored.
            return otherProperty != null && (object)Node == otherProperty.Node && (object)PropertyName == otherProperty.PropertyName && (object)documentViewKey == otherProperty.documentViewKey;
        }

        public override int GetHashCode()
        {
            // Mixes the same parts as Equals; RuntimeHelpers gives the identity hash, which
            // matches reference equality. With a null view key the result is (851 + node hash) *
            // 37 + name hash.
            int hashCode = 23;
            hashCode = hashCode * 37 + RuntimeHelpers.GetHashCode(Node);
            hashCode = hashCode * 37 + PropertyName.GetHashCode();
            if (documentViewKey != null)
            {
                hashCode = hashCode * 37 + documentViewKey.GetHashCode();
            }
            return hashCode;
        }
    }
}
