/*
 * Describes a PDF header or footer by its font, colour, height and left, middle and right
 * sections. The font is stored as a SerializableFont, which copies a font's name, unit, size and
 * style and rebuilds a font from them on request.
 */
using System.Drawing;
using System.Xml.Serialization;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Export.Pdf.Settings
{
	internal class PdfHeaderFooter
	{
		public PdfHeaderFooter()
		{
			Font = SfSystemFonts.DefaultFont;
			FontColor = Color.Black;
			Left = new HeaderFooterSection(HeaderFooterSectionType.Text);
			Right = new HeaderFooterSection(HeaderFooterSectionType.Text);
			Middle = new HeaderFooterSection(HeaderFooterSectionType.Text);
			Height = 50;
		}

		/// <summary>
		/// Left out of XML. The getter rebuilds the font from SerializableFont on every read, and
		/// the setter replaces SerializableFont, so the serializable form is the only font state
		/// kept.
		/// </summary>
		[XmlIgnore]
		public SfFont Font
		{
			get { return SerializableFont.ToFont(); }
			set { SerializableFont = SerializableFont.FromFont(value); }
		}

		public SerializableFont SerializableFont { get; set; }

		public Color FontColor { get; set; }

		public HeaderFooterSection Left { get; set; }

		public HeaderFooterSection Right { get; set; }

		public HeaderFooterSection Middle { get; set; }

		public int Height { get; set; }

		public override bool Equals(object obj)
		{
			if (obj is PdfHeaderFooter)
			{
				PdfHeaderFooter other = (PdfHeaderFooter)obj;
				// Sections are compared with ==, which requires the same section objects rather
				// than equal text.
				return other.Font == Font
					&& other.FontColor == FontColor
					&& other.Height == Height
					&& other.Left == Left
					&& other.Middle == Middle
					&& other.Right == Right;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	internal class SerializableFont
	{
		public SerializableFont(SfFont f)
		{
			FontFamily = f.Name;
			GraphicsUnit = f.Unit;
			Size = f.Size;
			Style = f.Style;
		}

		private SerializableFont()
		{
		}

		public string FontFamily { get; set; }
		public SfGraphicsUnit GraphicsUnit { get; set; }
		public float Size { get; set; }
		public SfFontStyle Style { get; set; }

		public static SerializableFont FromFont(SfFont f)
		{
			return new SerializableFont(f);
		}

		public SfFont ToFont()
		{
			return FontInfo.SafeCreateCachedFont(FontFamily, Size, Style, GraphicsUnit);
		}
	}

}
