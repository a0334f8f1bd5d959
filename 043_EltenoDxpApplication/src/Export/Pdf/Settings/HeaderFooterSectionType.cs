namespace Elteno.Dxp.Application.Export.Pdf.Settings
{
	/// <summary>
	/// Kind of content placed in one section of a PDF header or footer.
	/// </summary>
	internal enum HeaderFooterSectionType
	{
		Text,
		PageNumber,
		Date,
		DateTime,
		/// <summary>
		/// An image read from the file whose path is the section's text.
		/// </summary>
		ImageByPath,
		Title,
		TotalPages
	}
}
