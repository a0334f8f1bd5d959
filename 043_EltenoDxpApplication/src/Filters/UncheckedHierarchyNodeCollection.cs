using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Filters
{
    /// <summary>
    /// Defines a collection of <see cref="UncheckedHierarchyNode"/> objects.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [Serializable, PersistenceVersion(2, 0)]
    internal sealed class UncheckedHierarchyNodeCollection : DocumentNodeDictionary<DistinctDataValue, UncheckedHierarchyNode>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UncheckedHierarchyNodeCollection"/> class.
        /// </summary>
        internal UncheckedHierarchyNodeCollection() { }

        /// <summary>
        /// Needed so the serializer can rebuild the collection from a saved document; all keys and
        /// nodes are restored by the base dictionary.
        /// </summary>
        private UncheckedHierarchyNodeCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #region Property names

        /// <summary>
        /// Defines common property names for the unchecked hierarchy node classes. The property names included here are only valid
        /// for the classes that have exposed the document node as a public document object. Subclass
        /// these to guarantee that resolution of property names is correct.
        /// </summary>
        public abstract class PropertyNames : DocumentNodeDictionary<DistinctDataValue, UncheckedHierarchyNode>.PropertyNames {
            /// <summary>
            /// Initializes a new instance of the <see cref="PropertyNames"/> class.
            /// </summary>
            protected PropertyNames() {
            }
        }
        #endregion
    }
}
