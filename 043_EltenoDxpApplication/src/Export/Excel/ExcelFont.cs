/*
 * Pairs a font description with a text color and gives the pair value equality, so two instances
 * built from equal font settings and color compare and hash alike.
 */
using System.Drawing;

using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Export.Excel {
	internal class ExcelFont {
		public ExcelFont(FontMetadata cellFont, Color textColor) {
			this.CellFont = cellFont;
			this.TextColor = textColor;
		}

		public FontMetadata CellFont { get; }
		public Color TextColor { get; }

		public override bool Equals(object obj) {
			ExcelFont font = obj as ExcelFont;
			if (font == null) {
				return false;
			}
			FontMetadata f1 = this.CellFont;
			FontMetadata f2 = font.CellFont;
			// Compares the font's family name, size, unit and style flags rather than the font
			// object itself, so separate font instances with the same values still match.
			return this.TextColor.Equals(font.TextColor)
				&& object.Equals(f1.FamilyName, f2.FamilyName)
				&& object.Equals(f1.Size, f2.Size)
				&& object.Equals(f1.Unit, f2.Unit)
				&& object.Equals(f1.FontStyleFlags, f2.FontStyleFlags);
		}

		public override int GetHashCode() {
			int hash = 23;
			hash = hash * 37 + this.TextColor.GetHashCode();
			FontMetadata cellFont = this.CellFont;
			// A null family name is left out of the hash, while Equals treats two null names as
			// equal.
			if (cellFont.FamilyName != null) {
				hash = hash * 37 + cellFont.FamilyName.GetHashCode();
			}
			hash = hash * 37 + cellFont.Size.GetHashCode();
			hash = hash * 37 + cellFont.Unit.GetHashCode();
			hash = hash * 37 + cellFont.FontStyleFlags.GetHashCode();
			return hash;
		}
	}
}
