using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Export.Excel {

	/// <summary>
	/// An object representation of the number format in the StyleSheet.
	/// This makes it possible to contain either a number id andor a format code.
	/// </summary>
	internal class ExcelNumberFormat {
		/// <summary>
		/// Number format id for Excel "General" which is:
		/// - A general number
		/// - A general date
		/// - Boolean
		/// - Text
		/// </summary>
		public static readonly ExcelNumberFormat General = new ExcelNumberFormat();

		/// <summary>
		/// The set of custom (and localized formats) are all assigned a number id starting at this value.
		/// </summary>
		public const int CustomFormattingIdOffset = 164;

		private ExcelNumberFormat() {
			// Id 0 is the built-in General format, so it needs no registered format code.
			this.NumberFormatId = 0U; // Hack: Allows us to not have to manually register the General format to get a style index connected.
		}

		/// <summary>
		/// Represents a Built-in format code: http://msdn.microsoft.com/en-us/library/documentformat.openxml.spreadsheet.numberingformat.aspx
		/// </summary>
		public ExcelNumberFormat(uint numberFormatId) {
			// Built-in ids lie below 164; custom ids start at 164, so the two ranges never
			// overlap.
			Robustness.ValidateArgumentRange("numberFormatId", 0, CustomFormattingIdOffset - 1, numberFormatId);
			this.NumberFormatId = numberFormatId;
		}

		/// <summary>
		/// Represents a custom number format. http://msdn.microsoft.com/en-us/library/documentformat.openxml.spreadsheet.numberingformat.aspx
		/// </summary>
		public ExcelNumberFormat(uint numberFormatId, string formatCode) {
			Robustness.ValidateArgumentRange("numberFormatId", CustomFormattingIdOffset, uint.MaxValue, numberFormatId);
			this.NumberFormatId = numberFormatId;
			this.FormatCode = formatCode;
		}

		public string FormatCode { get; }

		public bool IsCustom {
			get { return this.FormatCode != null; }
		}

		public uint NumberFormatId { get; }

		public override bool Equals(object obj) {
			ExcelNumberFormat format = obj as ExcelNumberFormat;

			if (format == null)
				return false;

			// Equal id and format code mean the same style entry, which lets formats be used as
			// dictionary keys.
			return object.Equals(this.NumberFormatId, format.NumberFormatId) && object.Equals(this.FormatCode, format.FormatCode);
		}

		public override int GetHashCode() {
			int hash = 23;
			hash = hash * 37 + this.NumberFormatId.GetHashCode();
			if (this.FormatCode != null) {
				hash = hash * 37 + this.FormatCode.GetHashCode();
			}
			return hash;
		}

		public override string ToString() {
			return string.Format("{0}-{1}", this.NumberFormatId, this.FormatCode ?? "Built-in");
		}
	}
}
