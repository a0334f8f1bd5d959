using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Tables
{
    /// <summary>
    /// <para>Defines what additional information will be returned when requesting table cells.</para>
    /// <para>
    /// Requesting additional information for a specific cell can incur a significant performance cost so client code
    /// should only request what they need and avoid using All.
    /// </para>
    /// </summary>
    [Flags]
    [DoNotUseOutsideAssembly]
    internal enum AdditionalCellInformation
    {
        /// <summary>
        /// No additional information.
        /// </summary>
        None = 0,

        /// <summary>
        /// Provides the client with the formatted value for the raw value provided from the server.
        /// </summary>
        FormattedValue = 0x01,

        /// <summary>
        /// Indicate if the cell has customer highlighting.
        /// </summary>
        Highlight = 0x02,

        /// <summary>
        /// Request all additional information. This can affect performance and should only be used when it's really
        /// neccessary.
        /// </summary>
        All = FormattedValue | Highlight
    }
}
