using System;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// The built-in themes a document's style sheet can be recognized as.
	/// </summary>
	[PersistenceVersion(58, 0)]
	[Serializable]
	public enum KnownTheme
	{
		/// <summary>
		/// The style sheet is no built-in theme (it has been edited).
		/// </summary>
		None,

		/// <summary>
		/// The light theme.
		/// </summary>
		Light,

		/// <summary>
		/// The dark theme.
		/// </summary>
		Dark,

		/// <summary>
		/// The light theme of the current look.
		/// </summary>
		LightSfx,

		/// <summary>
		/// The dark theme of the current look.
		/// </summary>
		DarkSfx
	}
}
