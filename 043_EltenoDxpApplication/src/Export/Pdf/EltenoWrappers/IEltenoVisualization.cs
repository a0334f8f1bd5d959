/*
 * Visual content with a legend, a description and a data table name. SupportsTransparency reports
 * whether transparency applies, and HasTransparency and ResetTransparency query and reset it.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Visuals.Visualization
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoVisualization: IEltenoVisualContent, IEltenoDocumentNode, IEltenoNodeContext
	{
		IEltenoLegend Legend
		{ get; }

		string Description
		{
			get;
		}

		string DataTableName
		{
			get;
		}

		bool SupportsTransparency
		{ get; }

		bool HasTransparency();
		void ResetTransparency();
	}
}
