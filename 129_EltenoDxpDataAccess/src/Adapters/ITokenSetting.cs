using System;

using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access.Adapters {
	/// <summary>
	/// Represents a setting required to obtain an authentication token.
	/// </summary>
	/// <typeparam name="T">The type of value represented by the <see cref="Value"/>.</typeparam>
	[DataAccessApi]
	public interface ITokenSetting<out T> {
		/// <summary>
		/// Gets the name of the token setting.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Gets the underlying value of this token setting.
		/// </summary>
		/// <exception cref="InvalidOperationException">If the underlying value cannot be accessed.</exception>
		T Value { get; }

		/// <summary>
		/// Gets the origin of this token setting.
		/// </summary>
		TokenSettingOrigin Origin { get; }
	}
}
