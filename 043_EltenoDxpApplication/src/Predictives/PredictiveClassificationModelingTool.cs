using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Predictives
{
	/// <summary>
	/// Class defining the behavior for the predictive modeling tool used for classification modeling.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class PredictiveClassificationModelingTool : PredictiveModelingTool
	{
		/// <summary>
		/// Get the menu text used to start this tool.
		/// </summary>
		internal override string MenuText
		{
			// Resource key resolved for the current UI language.
			get { return Elteno.Dxp.Application.Properties.Resources.MenuItemText_Tools_ClassificationModeling; }
		}

		/// <summary>
		/// Get the menu priority for the tool. 
		/// </summary>
		internal override ushort MenuPriority
		{
			// Orders this entry among the tool menu items.
			get { return 6; }
		}

		/// <summary>
		/// Perform the actions when the tool is used.
		/// </summary>
		/// <param name="document"></param>
		protected override void ExecuteCore(Document document)
		{
			// Always starts in create mode for classification; the null arguments leave the rest
			// unset.
			InternalExecuteCore(document, null, ModelingType.ClassificationModeling, ToolOperationMode.CreateModel, null, null);
		}

		/// <summary>
		/// Path to SVG icon used to represent the tool in the user interface.
		/// </summary>

		protected override string GetFxSvgIconPath()
		{
			// Relative path; the file must exist in the application image resources.
			return "Images/Application/Fx/icon_classification_modeling.svg";
		}
	}
}
