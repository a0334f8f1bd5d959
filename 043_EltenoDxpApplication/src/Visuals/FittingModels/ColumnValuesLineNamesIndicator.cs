using System;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// This enumeration represents the different source types of values used
    /// in the display of line names.
    /// </summary>
    [Serializable]
    [PersistenceVersion(6, 0)]
    [DoNotUseOutsideAssembly]
    internal enum ColumnValuesLineNamesIndicator
    {
        /// <summary>
        /// No explicit numbers, so values follow declaration order from 0; with persistence
        /// applied, reordering or inserting members would change how stored values read back.
        /// </summary>
        DataTableIndicator, XValuesColumnIndicator, YValuesColumnIndicator, SortColumnIndicator,
    }
}
