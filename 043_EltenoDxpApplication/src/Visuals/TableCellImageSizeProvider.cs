using Elteno.Dxp.Internal;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals
{
    ///<summary>
    /// Represents a method that takes a <see cref="TableCell"/> and returns a <see cref="Size"/>.
    ///</summary>
    ///<param name="cell">The <see cref="TableCell"/>. May be null to request the default size.</param>
    ///<returns>The requested size of <paramref name="cell"/>.</returns>
    [ApiVersion("3.0.0")]
	public delegate Size TableCellImageSizeProvider(TableCell cell);
}
