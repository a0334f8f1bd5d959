using System;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Styles
{
	/// <summary>
	/// The horizontal alignment of text.
	/// </summary>
	[Serializable]
	[ApiVersion("12.5.0")]
	[PersistenceVersion(60, 0)]
	[PersistenceCompatibilityTypeAdded(33, 0)]
	public enum TextAlign
	{
		/// <summary>
		/// Left aligned.
		/// </summary>
		[ApiVersion("12.5.0")]
		Left = 0,

		/// <summary>
		/// Right aligned.
		/// </summary>
		[ApiVersion("12.5.0")]
		Right = 1,

		/// <summary>
		/// Centered.
		/// </summary>
		[ApiVersion("12.5.0")]
		Center = 2
	}
}
