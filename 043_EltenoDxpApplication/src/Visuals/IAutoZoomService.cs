using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Interface for querying information about AutoZoom state for <see cref="IPlot2dView"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IAutoZoomService
    {
        /// <summary>
        /// Gets a value indicating whether AutoZoom is enabled.
        /// </summary>
        /// <value><see langword="true"/> if AutoZoom is enabled, <see langword="false"/> otherwise.</value>
        bool AutoZoom { get; }
    }
}
