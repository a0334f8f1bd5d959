using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Specifies what type of transformation that will be performed on an axis.
	/// </summary>
	[PersistenceVersion(3, 0)]
    [ApiVersion("2.1.0")]
    public enum AxisTransformType
	{
		/// <summary>
		/// This value specifies that no transformation should be performed.
		/// </summary>
		[ApiVersion("2.1.0")]
        None = 0,
        
        /// <summary>
		/// This value specifies that a logarithmical transformation with the base 10 should be performed.
		/// </summary>
        [ApiVersion("2.1.0")]
        Log10 = 1
	}
}
