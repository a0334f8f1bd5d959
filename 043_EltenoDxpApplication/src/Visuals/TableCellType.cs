using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals {
    /// <summary>
    /// Explicit values; Value = 0, so an unset cell type reads as Value.
    /// </summary>
    [ApiVersion("3.0.0")]
	public enum TableCellType {
        
        ///<summary>
        /// Regular (non-header) value.
        ///</summary>
        [ApiVersion("3.0.0")]
		Value = 0,
        
        ///<summary>
        /// Header.
        ///</summary>
        [ApiVersion("3.0.0")]
		Header = 1,
    }
}
