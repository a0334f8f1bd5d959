using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Web.Export
{
	/// <summary>
	/// Represents a visualization element in an exported sheet.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class ExportSheetVisualizationElement<T> : ExportSheetElement<T> where T : DocumentNode
	{
		readonly ExportSettings settings;


		/// <summary>
		/// Constructor that also takes a Box that represents the dimensions of the visualization.
		/// </summary>
		protected ExportSheetVisualizationElement(Snapshot<T> snapshot, Box box, ExportSettings settings)
			: base(snapshot, box)
		{
			Robustness.ValidateArgumentNotNull("snapshot", snapshot);
			Robustness.ValidateArgumentNotNull("settings", settings);
			this.settings = settings;
		}


		/// <summary>
		/// The export settings.
		/// </summary>
		public ExportSettings Settings
		{
			get { return settings; }
		}
	}
}
