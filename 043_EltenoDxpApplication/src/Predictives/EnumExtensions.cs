using System;
using System.Linq;

namespace Elteno.Dxp.Application.Predictives
{
	/// <summary>
	/// Extension method to get a localized string description from an enum value.
	/// </summary>
	internal static class EnumExtensions
	{
		/// <summary>
		/// Gets a string containing the language-specific description for the enum value.
		/// </summary>
		/// <param name="enumValue">The enum value.</param>
		/// <returns>A string containing the language-specific description, or the name of the property if the description cannot be retrieved.</returns>
		public static string GetLocalizedDescription(this Enum enumValue)
		{
			// A null enum yields null rather than its name.
			if (enumValue == null)
			{
				return null;
			}

			// GetField takes the member name, so a value that names no single member (such as a
			// combined flags value) gets no field here.
			string stringValue = enumValue.ToString();
			System.ComponentModel.DescriptionAttribute[] attributes =
				(System.ComponentModel.DescriptionAttribute[])enumValue.GetType().GetField(stringValue).GetCustomAttributes(
				typeof(System.ComponentModel.DescriptionAttribute), false);
			// Only the first description attribute is used; with none, the plain member name is
			// returned.
			if (attributes.Any())
			{
				return attributes[0].Description;
			}
			return stringValue;
		}
	}
}
