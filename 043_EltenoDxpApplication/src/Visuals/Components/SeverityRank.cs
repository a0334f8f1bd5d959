namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Indicates the severity level of a PlotDetail
	/// </summary>
	internal enum SeverityRank
	{
		/// <summary>
		/// Indicates a PlotDetail whose contents is of no severity
		/// </summary>
		Notification,
		/// <summary>
		/// Indicates a PlotDetail whose contents is of some severity
		/// </summary>
		Warning,
		/// <summary>
		/// Indicates a PlotDetail whose contents is of high severity
		/// </summary>
		Error
	}
}
