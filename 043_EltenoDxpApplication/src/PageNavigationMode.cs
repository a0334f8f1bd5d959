using System;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// How the pages of a document are shown and navigated in the user interface.
	/// </summary>
	[PersistenceVersion(43, 0)]
	[Serializable]
	public enum PageNavigationMode
	{
		/// <summary>
		/// The pages are shown as titled tabs.
		/// </summary>
		Tabs = 0,

		/// <summary>
		/// The pages are shown step by step, with links to the previous and next page.
		/// </summary>
		Links = 1,

		/// <summary>
		/// No page navigation is shown.
		/// </summary>
		None = 2,

		/// <summary>
		/// Page navigation is turned off. Files older than version 43 store this as <see cref="None"/>.
		/// </summary>
		Off = 3,

		/// <summary>
		/// The pages are navigated with history arrows (back and forward).
		/// </summary>
		History = 4
	}
}
