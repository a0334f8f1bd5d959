using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Filters
{
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Defines a collection of unchecked values.
    /// <para>It has been made serializable to allow
    /// for optimized bookmarks, since ordinary <see cref="DataValueCollection"/> are not optimized in
    /// any way.</para>
    /// </summary>
    [DoNotUseOutsideAssembly]
    [Serializable, PersistenceVersion(2, 0)]
    internal sealed class UncheckedValueCollection : DocumentNodeSet<object> {
        /// <summary>
        /// Initializes a new instance of the <see cref="UncheckedValueCollection"/> class.
        /// </summary>
        internal UncheckedValueCollection() { }

        /// <summary>
        /// Needed so the serializer can rebuild the set from a saved document. The set holds plain
        /// objects, so each stored value must itself be serializable for the document to save.
        /// </summary>
        private UncheckedValueCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
