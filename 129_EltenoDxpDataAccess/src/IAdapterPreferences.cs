using System;

using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// Looks preferences up by Type; a preference that was not supplied returns null rather than
	/// throwing.
	/// </summary>
	[DataAccessApi]
	public interface IAdapterPreferences {

		/// <summary>
		/// Gets a preferences object of the provided <c>type</c> or <c>null</c>, if the preferences weren't supplied.
		/// </summary>
		/// <param name="type">The <see cref="Type"/> of the objects to return.</param>
		/// <returns>Object of the given <c>type</c> or <c>null</c>, if the preference is not available.</returns>
		object GetPreference(Type type);
	}
}
