using System;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Styles
{
	/// <summary>
	/// The direction of text.
	/// </summary>
	[Serializable]
	[ApiVersion("14.6.1")]
	[PersistenceVersion(68, 0)]
	[PersistenceCompatibilityTypeAdded(68, 0)]
	public enum TextDirection
	{
		/// <summary>
		/// Text runs from left to right.
		/// </summary>
		[ApiVersion("14.6.1")]
		LeftRight = 0,

		/// <summary>
		/// Text runs from top to bottom.
		/// </summary>
		[ApiVersion("14.6.1")]
		TopDown = 1,

		/// <summary>
		/// Text runs from bottom to top.
		/// </summary>
		[ApiVersion("14.6.1")]
		BottomUp = 2
	}
}
