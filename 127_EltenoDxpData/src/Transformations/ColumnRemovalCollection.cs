using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Transformations
{
    /// <summary>
    /// The remove columns operations of an <see cref="ExpressionTransformation">Expression Transformation</see>, in order.
    /// </summary>
    [Serializable()]
    [ApiVersion("2.1.0")]
    public sealed class ColumnRemovalCollection : Collection<ColumnRemoval>
    {
        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        internal ColumnRemovalCollection()
        {
        }

        /// <summary>
        /// Creates a collection holding the operations of another one.
        /// </summary>
        internal ColumnRemovalCollection(IEnumerable<ColumnRemoval> other)
            : base(new List<ColumnRemoval>(other))
        {
        }

        /// <summary>
        /// Adds the removal of the selected columns.
        /// </summary>
        [ApiVersion("2.1.0")]
        public void Add(ColumnSelection columnSelection) => this.Add(new ColumnRemoval(columnSelection));
    }
}
