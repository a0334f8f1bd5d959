using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Predictives
{
	/// <summary>
	/// Column names of the plot description table; each row supplies the values of one
	/// PredictiveModelingDiagnosticPlotParameters.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PredictiveModelingOutputPlotDescriptionColumnNames
	{
		/// <summary>
		/// Gets the name of the "MenuName" column of the "fitPlotDesc" output data function parameter
		/// </summary>
		public static string MenuName 
    {
			// Text shown for the plot in the menu.
			get { return "MenuName"; }
    }

		/// <summary>
		/// Gets the name of the "PlotType" column of the "fitPlotDesc" output data function parameter
		/// </summary>
		public static string PlotType 
    {
			get { return "PlotType"; }
    }

		/// <summary>
		/// Gets the name of the "Title" column of the "fitPlotDesc" output data function parameter
		/// </summary>
		public static string Title 
    {
			get { return "Title"; }
    }

		/// <summary>
		/// Gets the name of the "Xdatatable" column of the "fitPlotDesc" output data function parameter
		/// </summary>
		public static string Xdatatable 
    {
			// X and Y each name a table and a column, so the two axes may come from different
			// tables.
			get { return "Xdatatable"; }
    }

		/// <summary>
		/// Gets the name of the "Xcolumn" column of the "fitPlotDesc" output data function parameter
		/// </summary>
		public static string Xcolumn 
    {
			get { return "Xcolumn"; }
    }

		/// <summary>
		/// Gets the name of the "Ydatatable" column of the "fitPlotDesc" output data function parameter
		/// </summary>
		public static string Ydatatable 
    {
			get { return "Ydatatable"; }
    }

		/// <summary>
		/// Gets the name of the "Ycolumn" column of the "fitPlotDesc" output data function parameter
		/// </summary>
		public static string Ycolumn 
    {
			get { return "Ycolumn"; }
    }
	}
}
