using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// A value that holds a resource. Each clone holds the resource on its own and must be
	/// disposed on its own; the resource is released when the last holder is disposed.
	/// </summary>
	/// <typeparam name="T">The type of the value.</typeparam>
	internal interface IDisposableValue<T> : IDisposable
	{
		/// <summary>
		/// Gets the value.
		/// </summary>
		T Value { get; }

		/// <summary>
		/// Makes another holder of the same value.
		/// </summary>
		IDisposableValue<T> Clone();
	}
}
