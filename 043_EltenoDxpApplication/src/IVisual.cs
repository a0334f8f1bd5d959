using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// A document node that shows a visualization with a title: a visual on a page, a KPI tile or
	/// a graphical table column. Got from a visualization's context with
	/// <c>GetService&lt;IVisual&gt;()</c>.
	/// </summary>
	internal interface IVisual : ITitledItem, IDocumentNode
	{
		/// <summary>
		/// Gets the visualization shown.
		/// </summary>
		Visualization Visualization { get; }

		/// <summary>
		/// Gets the document node that represents the visual.
		/// </summary>
		DocumentNode NodeContext { get; }

		/// <summary>
		/// Gets or sets whether the title is shown.
		/// </summary>
		bool ShowTitle { get; set; }

		/// <summary>
		/// Gets a trigger that fires when the title changes.
		/// </summary>
		Trigger GetTitleTrigger();

		/// <summary>
		/// Gets a trigger that fires when the title is shown or hidden.
		/// </summary>
		Trigger GetShowTitleTrigger();
	}
}
