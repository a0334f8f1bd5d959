namespace Elteno.Dxp.Application.Export
{
	/// <summary>
	/// The file format an export renders into.
	/// </summary>
	internal enum OutputFormat
	{
		Png,
		Pdf
	}
}
