using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// Event arguments used when registering a preference type.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PreferenceRegistrationEventArgs : EventArgs
	{
		/// <summary>
		/// The factory is stored as passed; a null factory is not rejected.
		/// </summary>
		private PreferenceFactory preferenceFactory;

		internal PreferenceRegistrationEventArgs(PreferenceFactory preferenceFactory)
		{
			this.preferenceFactory = preferenceFactory;
		}

		/// <summary>
		/// Gets the preference factory of the newly registered preference type.
		/// </summary>
		internal PreferenceFactory PreferenceFactory
		{
			get { return this.preferenceFactory; }
		}
	}
}
