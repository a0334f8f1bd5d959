using System;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.DataProperties
{
	/// <summary>
	/// Occurs on all value changes.
	/// </summary>
	/// <param name="sender">The sender object.</param>
	/// <param name="args">The event arguments.</param>
	internal delegate void ValidatePropertyValueEventHandler(
		object sender,
		ValidatePropertyValueEventArgs args);

	/// <summary>
	/// Data of the <see cref="ValidatePropertyValueEventHandler"/> event: the name of the property
	/// about to change and its new value. A handler rejects the value by throwing.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ValidatePropertyValueEventArgs : EventArgs
	{
		/// <summary>
		/// Creates the event data for the property and its new value.
		/// </summary>
		public ValidatePropertyValueEventArgs(string name, object value)
		{
			this.Name = name;
			this.Value = value;
		}

		/// <summary>
		/// The name of the property about to change.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// The new value of the property.
		/// </summary>
		public object Value { get; private set; }
	}
}
