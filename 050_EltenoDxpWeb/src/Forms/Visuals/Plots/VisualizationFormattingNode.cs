/*
 * Links a visualization to the formatting web control. It writes the visualization's formatting
 * measures into a settings bundle, applies a chosen format option through the visualization's
 * formatter adapters, and opens either a formatting dialog or a no-formatting dialog for the
 * measures the client names.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using System;
using Elteno.Dxp.Json;
using Elteno.Dxp.Data.Formatters;
using System.Linq;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
  /// <summary>
  /// Get/set formatting options for visualizations on a visual.
  /// </summary>
  internal sealed class VisualizationFormattingNode : FormattingNode
  {
    private readonly Visualization visualization;

    public VisualizationFormattingNode(Visualization visualization)
    {
      this.visualization = visualization;
    }

    public override void CreateSettings(JsonBundle bundle, string key)
    {
      bundle["FormattingOption"] = FormattingWebAdapter.GetFormattingMeasures(visualization);
    }

    public override void ApplyFormattingOption(string formatOption, FormattingWebControl control)
    {
      var adapters = FormattingWebAdapter.GetFormattingAdapters(visualization, null);

      // With no adapters nothing is applied, and First below cannot throw.
      if (!adapters.Any())
      {
        return;
      }

      // The first adapter's data type is used for every adapter.
      var dataType = adapters.First().DataType;

      FormattingWebAdapter.ApplyFormattingOption(visualization, formatOption, control, adapters, dataType);
    }

    public override void ShowFormattingDialog(FormattingWebControl control, JsonBundle jsonArgs)
    {
      var measures = jsonArgs.GetStringArray("tag", true).ToList();
      var adapter = FormattingWebAdapter.GetFormatterAdapter(visualization, measures);
      if (adapter == null)
      {
        control.InitializeNoFormattingDialog(visualization);
        return;
      }

      var formatter = adapter.Formatter as DataFormatterBase;
      var formattingType = adapter.DataType.GetFormattingType();

      // A dialog opens only when the data type has a formatting type, and for Number only when the
      // current formatter is a NumberFormatter.
      if (formattingType.HasValue && (formattingType.Value != FormattingTypes.Number || formatter is NumberFormatter))
      {
        // When the control raises this handler, the dialog's formatter is written back to the same
        // measures.
        EventHandler handler = delegate (object that, EventArgs args)
        {
          FormattingWebAdapter.UpdateFormatter(visualization, measures, control.Formatter);
        };
        control.InitializeFormattingDialog(visualization, handler, formatter, formattingType.Value, adapter.DataType);
      }
      else
      {
        control.InitializeNoFormattingDialog(visualization);
      }
    }
  }
}
