using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Filters {
    /// <summary>
    /// Used by relational filters to keep track of the unchecked values. Each Column in the hierarchy
    /// will add a Node to keep track of its unchecked items.
    /// <para>Prior to 3.3 it was a sparse list of "checked" members in the hierarchy. This worked since it was built up using
    /// only check, uncheck operations where items remain checked/selected. With the advent of shrink and highlight the checked items
    /// are far less numerious and sparseness can no longer be relied upon.</para>
    /// </summary>
    [DoNotUseOutsideAssembly]
    [Serializable, PersistenceVersion(2, 0)]
    internal sealed class UncheckedHierarchyNode : DocumentNode {
        #region Private data

        /// <summary>
        /// Created once in the constructors and never replaced, so callers can hold on to the
        /// collection reference.
        /// </summary>
        private readonly UncheckedHierarchyNodeCollection uncheckedChildren;

        #endregion

        #region Constructors/Destructors
        public UncheckedHierarchyNode() {
            // Registering the collection as a read-only property makes it part of this document
            // node, so it is saved and restored with the node.
            CreateReadOnlyProperty(PrivatePropertyNames.UncheckedChildren, new UncheckedHierarchyNodeCollection(), out uncheckedChildren);
        }

        private UncheckedHierarchyNode(SerializationInfo info, StreamingContext context) : base(info, context) {
            // Must read the same property name that GetObjectData writes, or a saved document will
            // not restore its unchecked children.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.UncheckedChildren, out uncheckedChildren);            
        }
        #endregion

        /// <summary>
        /// Keeps track of decendant hieararchy nodes of unchecked items.
        /// </summary>
        /// <remarks>Key is a DataValue instance of the root.</remarks>
        public UncheckedHierarchyNodeCollection UncheckedChildren
        {
            // Each key is a distinct value that has unchecked items below it, and each value is
            // the node tracking that value's own unchecked descendants.
            get { return uncheckedChildren; }
        }


        /// <inheritdoc />
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data goes first so the node's own state is in place before this class adds
            // its property.
            base.GetObjectData(info, context);
            // The collection is always written, even when it is empty.
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.UncheckedChildren, uncheckedChildren);
        }

        #region Property names

        /// <summary>
        /// Defines common property names for the unchecked hierarchy node classes. The property names included here are only valid
        /// for the classes that have exposed the document node as a public document object. Subclass
        /// these to guarantee that resolution of property names is correct.
        /// </summary>
        public abstract class PropertyNames : DocumentNode.PropertyNames {
            /// <summary>
            /// Initializes a new instance of the <see cref="PropertyNames"/> class.
            /// </summary>
            protected PropertyNames() {
            }
        }

        /// <summary>
        /// Exposes all known property names to be used inside this assembly.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
            /// <summary>
            /// The unchecked hierarchy.
            /// </summary>
            public static readonly PropertyName UncheckedChildren =
                DocumentNode.PropertyNames.CreatePropertyName("UncheckedChildren");
        }

        #endregion
    }
}
