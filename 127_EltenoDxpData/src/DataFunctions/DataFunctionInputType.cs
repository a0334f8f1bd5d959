/*
 * Lists the kinds of input a data function can take, marked as serializable and versioned for
 * persistence.
 */
using System;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.DataFunctions
{
    [Serializable]
    [PersistenceVersion(56, 0)]
    [PersistenceCompatibilityTypeAdded(52, 0)]
    [PersistenceCompatibilityEnumValueAdded(56, 0, "Prompt")]
    [PersistenceCompatibilityEnumValueAdded(56, 0, "DataView")]
    internal enum DataFunctionInputType
    {
        /// <summary>
        /// Values are implicit and positional, so reordering members renumbers them.
        /// </summary>
        Value, ColumnProperty, DataTableProperty, DocumentProperty, Expression, Column, Columns, ColumnSearch, None, Table, Prompt, DataView
    }
}
