/*
 * Menu tool that starts predictive modeling in regression mode. It supplies its menu text, a menu
 * priority of 5 and an SVG icon path. On execution it hands the document to the shared
 * modeling-tool logic with the regression modeling type and the create-model operation mode.
 */
using System.Diagnostics.CodeAnalysis;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Predictives
{
    /// <summary>
    /// Tool for modeling of regression type.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class PredictiveRegressionModelingTool : PredictiveModelingTool
    {
        internal override string MenuText
        {
            get
            {
                return Properties.Resources.MenuItemText_Tools_RegressionModeling;
            }
        }

        internal override ushort MenuPriority
        {
            get
            {
                return 5;
            }
        }

        protected override void ExecuteCore(Document document)
        {
            // The modeling type and operation mode are fixed here; the three null arguments are
            // passed through to InternalExecuteCore unchanged.
            InternalExecuteCore(document, null, ModelingType.RegressionModeling, ToolOperationMode.CreateModel, null, null);
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "This is an overridden method.")]
        protected override string GetFxSvgIconPath()
        {
            return "Images/Application/Fx/icon_regression_modeling.svg";
        }
    }
}
