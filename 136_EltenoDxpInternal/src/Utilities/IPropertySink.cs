using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Something that named string properties can be written to, such as the properties of a
	/// library item or the metadata of an analysis.
	/// </summary>
	public interface IPropertySink
	{
		/// <summary>
		/// Sets a property to a single value.
		/// </summary>
		/// <param name="name">The property name.</param>
		/// <param name="value">The value.</param>
		void SetProperty(string name, string value);

		/// <summary>
		/// Sets a property to a list of values.
		/// </summary>
		/// <param name="name">The property name.</param>
		/// <param name="values">The values.</param>
		void SetProperty(string name, List<string> values);

		/// <summary>
		/// Removes a property.
		/// </summary>
		/// <param name="name">The property name.</param>
		void RemoveProperty(string name);
	}
}
