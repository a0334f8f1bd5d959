using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Explicit values pin each member; Solid = 0 is also the default.
    /// </summary>
    [ApiVersion("3.0.0")]
	public enum TableCellBorderStyle {
            
        ///<summary>
        /// Draw a solid line.
        ///</summary>
        [ApiVersion("3.0.0")]
		Solid = 0,
            
        ///<summary>
        /// No border.
        ///</summary>
        [ApiVersion("3.0.0")]
		None = 1,
    }
}
