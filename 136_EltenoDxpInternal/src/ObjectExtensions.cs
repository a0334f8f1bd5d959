using System;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Extension methods for any object.
	/// </summary>
	internal static class ObjectExtensions
	{
		/// <summary>
		/// Runs the action on the value and returns the value, so that changes to a new object can
		/// be chained in one expression.
		/// </summary>
		internal static T Apply<T>(this T value, Action<T> action)
		{
			action(value);
			return value;
		}
	}
}
