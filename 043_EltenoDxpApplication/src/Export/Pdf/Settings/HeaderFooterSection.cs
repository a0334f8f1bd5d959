namespace Elteno.Dxp.Application.Export.Pdf.Settings
{
	/// <summary>
	/// Represents a Header or Footer Section - either a text or an image.
	/// </summary>
	internal class HeaderFooterSection
	{
		/// <summary>
		/// Constructor for a text based HeaderFooter
		/// </summary>
		/// <param name="text"></param>
		public HeaderFooterSection(string text)
		{
			SectionType = HeaderFooterSectionType.Text;
			Text = text;
		}

		/// <summary>
		/// Constructor for a HeaderFooter of the given type
		/// </summary>
		/// <param name="type"></param>
		public HeaderFooterSection(HeaderFooterSectionType type)
		{
			SectionType = type;
			// Only ImageByPath gets an empty string. Other types start with Text set to null.
			if (SectionType == HeaderFooterSectionType.ImageByPath)
			{
				Text = "";
			}
		}

		public string Text { get; set; }

		public HeaderFooterSectionType SectionType { get; set; }

		public override bool Equals(object obj)
		{
			if (obj is HeaderFooterSection)
			{
				HeaderFooterSection other = (HeaderFooterSection)obj;
				return other.SectionType == SectionType
					&& other.Text == Text;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
