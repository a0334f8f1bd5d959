using System;
using System.Net.Mime;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.DataProperties
{
	/// <summary>
	/// Helper class for validating content types when setting content type data properties on columns.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class ContentTypeValidator
	{
		/// <summary>
		/// Validates the content type property value.
		/// </summary>
		/// <param name="sender"> The sender of the event. </param>
		/// <param name="args"> A <see cref="ValidatePropertyValueEventArgs"/> instance containing data about which property is about to be changed,
		/// the new value of the property, and the informational event arguments which may be modified if it was found that the value is invalid. </param>
		[DoNotUseOutsideAssembly]
		public static void ValidateContentType(object sender, ValidatePropertyValueEventArgs args)
		{
			// Other properties and null values are not checked.
			if (args.Name == "ContentType" && args.Value != null)
			{
				// The result is unused. An invalid value is signalled only by the exception
				// thrown.
				GetContentType(args.Value.ToString());
			}
		}

		private static ContentType GetContentType(string type)
		{
			// An empty string is accepted without any check.
			if (String.IsNullOrEmpty(type))
			{
				return null;
			}
			foreach (var c in type.ToCharArray())
			{
				// Any whitespace is rejected, so "text/plain; charset=utf-8" fails while
				// "text/plain;charset=utf-8" goes on to the ContentType parser.
				if (Char.IsWhiteSpace(c))
				{
					throw new FormatException();
				}
			}
			return new ContentType(type);
		}
	}
}
