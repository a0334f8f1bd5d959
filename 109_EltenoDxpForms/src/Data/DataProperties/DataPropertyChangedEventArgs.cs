using System;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.DataProperties
{
	/// <summary>
	/// Data of the event raised when a data property has been added, deleted, or had its value
	/// or default value edited.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DataPropertyChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The kinds of change to a data property.
		/// </summary>
		public enum DataPropertyChangedEventType
		{
			/// <summary>The property was added.</summary>
			Added,

			/// <summary>The value of the property was edited.</summary>
			EditedValue,

			/// <summary>The default value of the property was edited.</summary>
			EditedDefaultValue,

			/// <summary>The property was deleted.</summary>
			Deleted
		}

		/// <summary>
		/// Creates the event data.
		/// </summary>
		/// <param name="name">The name of the changed property.</param>
		/// <param name="type">The kind of change.</param>
		/// <param name="value">The value after the change.</param>
		/// <param name="oldValue">The value before the change.</param>
		public DataPropertyChangedEventArgs(string name, DataPropertyChangedEventType type, object value, object oldValue)
		{
			this.Name = name;
			this.Type = type;
			this.Value = value;
			this.OldValue = oldValue;
		}

		/// <summary>
		/// The name of the changed property.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// The kind of change.
		/// </summary>
		public DataPropertyChangedEventType Type { get; private set; }

		/// <summary>
		/// The value after the change.
		/// </summary>
		public object Value { get; private set; }

		/// <summary>
		/// The value before the change.
		/// </summary>
		public object OldValue { get; private set; }
	}
}
