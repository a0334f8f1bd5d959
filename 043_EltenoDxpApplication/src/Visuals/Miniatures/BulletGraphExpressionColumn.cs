using System;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    /// <summary>
    /// Composite representation of an expression providing extended functionality to check for changes
    /// outside of the direct containing expression (This enables relaying states across several layers).
    /// </summary>
    [Serializable]
    [PersistenceVersion(10, 10)]
    internal sealed class BulletGraphExpressionColumn : ExpressionColumn
    {
        /// <summary>
        /// Marked for use only inside this assembly; ranges create it with an empty expression.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal BulletGraphExpressionColumn(string expression)
            : base(expression) { }

        /// <summary>
        /// Binary deserialization constructor
        /// </summary>
        /// <param name="info"> The SerializationInfo object that holds all the information required to serialize the object. </param>
        /// <param name="context"> The StreamingContext struct that holds the additional serialization information. </param>
        BulletGraphExpressionColumn(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// Only numeric data types are accepted for the expression, which matches the numeric
        /// cursors the collection builds from it.
        /// </summary>
        internal override bool IsSupportedDataTypeCore(DataType dataType)
        {
            return dataType.IsNumeric;
        }
    }
}
