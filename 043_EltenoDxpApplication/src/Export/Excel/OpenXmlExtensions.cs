using System;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Internal.Utilities;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;

namespace Elteno.Dxp.Application.Export.Excel
{
	/// <summary>
	/// Contains extension methods that help when working with OpenXml.
	/// </summary>
	internal static class OpenXmlExtensions
	{
		/// <summary>Gets the first child of the specified type, and raises an exception if none is found.</summary>
		/// <typeparam name="TChild">The type of child to find.</typeparam>
		/// <param name="element">The element.</param>
		/// <returns>The first child of the specified type.</returns>
		public static TChild GetFirstChildNotNull<TChild>(this OpenXmlElement element)
			where TChild : OpenXmlElement
			=> element.ValidateNotNull()
						.GetFirstChild<TChild>()
						.ValidateNotNull();
		
		/// <summary>Gets the first part of the specified type, and raises an exception if none is found.</summary>
		/// <typeparam name="TPart">The type of part to find.</typeparam>
		/// <param name="part">The part.</param>
		/// <returns>The first part of the specified type.</returns>
		public static TPart GetFirstPartNotNull<TPart>(this OpenXmlPart part)
			where TPart : OpenXmlPart
			=> part.ValidateNotNull()
						.GetPartsOfType<TPart>()
						.FirstOrDefault()
						.ValidateNotNull();
		
		/// <summary>Converts a <see cref="Color"/> to an <see cref="HexBinaryValue"/>.</summary>
		/// <param name="color">The color to convert.</param>
		/// <returns>The converted color.</returns>
		public static HexBinaryValue ToHexBinaryValue(this Color color)
			=> HexBinaryValue.Create(new byte[] { color.A, color.R, color.G, color.B });
		
		/// <summary>Validates that the specified element does not have a child element of the specified type.</summary>
		/// <typeparam name="TChild">The type of child to validate that no instances exist of.</typeparam>
		/// <param name="element">The element.</param>
		/// <exception cref="InvalidOperationException">
		/// The <paramref name="element"/> has a child of the type <typeparamref name="TChild"/>.
		/// </exception>
		public static void ValidateNoChildOfType<TChild>(this OpenXmlElement element)
			where TChild : OpenXmlElement
		{
			// Uses the library's generic First, which returns null when no child of the type
			// exists, so no exception is raised for an empty list.
			if (element.ChildElements.First<TChild>() != null)
			{
				throw ExceptionHelper.InvalidOperation($"Expected no children of type {typeof(TChild)}");
			}
		}
		
		/// <summary>Validates that the specified part does not have a part of the specified type.</summary>
		/// <typeparam name="TPart">The type of part to validate that no instances exist of.</typeparam>
		/// <param name="part">The part.</param>
		/// <exception cref="InvalidOperationException">
		/// The <paramref name="part"/> has a child of the type <typeparamref name="TPart"/>.
		/// </exception>
		public static void ValidateNoPartOfType<TPart>(this OpenXmlPart part)
			where TPart : OpenXmlPart
		{
			// Any matching part fails the check, including parts that would be added again.
			if (part.GetPartsOfType<TPart>().Any())
			{
				throw ExceptionHelper.InvalidOperation($"Expected no parts of type {typeof(TPart)}");
			}
		}
		
		/// <summary>Validates that the specified element has a specific number of children of the specified type.</summary>
		/// <typeparam name="TChild">The type of child to validate the number of occurances of.</typeparam>
		/// <param name="element">The element.</param>
		/// <param name="expected">The number of expected children of the specified type.</param>
		/// <exception cref="ArgumentException">
		/// The <paramref name="element"/> does not have the exact amount of children of the type <typeparamref name="TChild"/> as specified by
		/// <paramref name="expected"/>.
		/// </exception>
		public static void ValidateNumberOfChildElements<TChild>(this OpenXmlElement element, int expected)
			where TChild : OpenXmlElement
			=> Robustness.Validate(
				element.ChildElements.OfType<TChild>().Count() == expected,
				$"Expected {expected} of child elements of type {typeof(TChild)}");
	}
}
