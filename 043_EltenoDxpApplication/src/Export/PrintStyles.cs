/*
 * Supplies the fixed black Arial text styles for printed exports: 9 pt regular body text, and bold
 * headings at 14, 11 and 9 pt, so a level-3 heading differs from body text only in weight. The
 * properties call the matching Get method with a null graphics object, so TextStyle works out the
 * line height without a drawing surface.
 */
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

namespace Elteno.Dxp.Application.Export
{
	internal static class PrintStyles
	{
		/// <summary>
		/// Each access builds a new TextStyle that owns its own brush and string format, so the
		/// caller must dispose it.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes",
						 Justification = "Generics are not used in this case.")]
		public static TextStyle Body => GetBodyTextStyle(null);

		[SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes",
						 Justification = "Generics are not used in this case.")]
		public static TextStyle Heading1 => GetHeading1TextStyle(null);

		[SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes",
						 Justification = "Generics are not used in this case.")]
		public static TextStyle Heading2 => GetHeading2TextStyle(null);

		[SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes",
						 Justification = "Generics are not used in this case.")]
		public static TextStyle Heading3 => GetHeading3TextStyle(null);

		public static TextStyle GetBodyTextStyle(SfGraphics graphics)
		{
			return new TextStyle(FontGlobals.Arial, 9, SfFontStyle.Regular, Color.Black, graphics);
		}

		public static TextStyle GetHeading1TextStyle(SfGraphics graphics)
		{
			return new TextStyle(FontGlobals.Arial, 14, SfFontStyle.Bold, Color.Black, graphics);
		}

		public static TextStyle GetHeading2TextStyle(SfGraphics graphics)
		{
			return new TextStyle(FontGlobals.Arial, 11, SfFontStyle.Bold, Color.Black, graphics);
		}

		public static TextStyle GetHeading3TextStyle(SfGraphics graphics)
		{
			return new TextStyle(FontGlobals.Arial, 9, SfFontStyle.Bold, Color.Black, graphics);
		}
	}
}
