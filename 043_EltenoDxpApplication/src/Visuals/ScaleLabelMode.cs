using System;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using System.ComponentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Defines how the scale ticks and labels are calculated.
	/// </summary>
	[ApiVersion("2.1.0")]
	[PersistenceVersion(3, 0)]
	[EditorBrowsable(EditorBrowsableState.Never)]

    [Obsolete("This type is not used.")]
	public enum ScaleLabelMode
	{
		/// <summary>
		/// The ticks and labels are show using numeric values.
		/// </summary>
		[ApiVersion("2.1.0")]
		Value,

		/// <summary>
		/// The ticks and labels are show using percent values.
		/// </summary>
		[ApiVersion("2.1.0")]
		Percent
	}
}
