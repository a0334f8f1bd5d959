using System;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Styles
{
	/// <summary>
	/// The vertical alignment of text.
	/// </summary>
	[Serializable]
	[ApiVersion("14.6.1")]
	[PersistenceVersion(33, 0)]
	[PersistenceCompatibilityTypeAdded(33, 0)]
	public enum VerticalTextAlign
	{
		/// <summary>
		/// Aligned to the top.
		/// </summary>
		[ApiVersion("14.6.1")]
		Top = 0,

		/// <summary>
		/// Aligned to the middle.
		/// </summary>
		[ApiVersion("14.6.1")]
		Middle = 1,

		/// <summary>
		/// Aligned to the bottom.
		/// </summary>
		[ApiVersion("14.6.1")]
		Bottom = 2
	}
}
