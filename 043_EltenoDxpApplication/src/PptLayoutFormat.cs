using System;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// The slide format of a PowerPoint export.
	/// </summary>
	[PersistenceVersion(18, 0)]
	[Serializable]
	public enum PptLayoutFormat
	{
		/// <summary>
		/// Widescreen slides (16:9).
		/// </summary>
		WideScreen_16_9 = 0,

		/// <summary>
		/// Standard slides (4:3).
		/// </summary>
		FullScreen_4_3 = 1
	}
}
