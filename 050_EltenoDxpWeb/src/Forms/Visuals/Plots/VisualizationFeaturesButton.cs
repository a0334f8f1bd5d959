using Elteno.Dxp.Json;
using System;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
  /// <summary>
  /// The features button for a visualization.
  /// </summary>
  internal sealed class VisualizationFeaturesButton : Web.Forms.Framework.ButtonWebControl
  {
    /// <summary>
    /// Creates a new instance of the <see cref="VisualizationFeaturesButton"/> class.
    /// </summary>
    /// <param name="documentNodeId">The document node id.</param>
    /// <param name="viewId">The view id.</param>
    public VisualizationFeaturesButton(Guid documentNodeId, Guid viewId) : base("features-button")
    {
      Tooltip = WebControlResources.FeaturesButtonTooltipText;

      // The menu is opened by client script: the click position and the button size give the
      // bounds to anchor the menu.
      Click += (sender, args) =>
      {
        EnqueueScript("ShowVisualizationFeaturesMenu", sb =>
        {
          var p = args.Value;
          var bundle = new JsonBundle();
          bundle["DocumentNodeId"] = documentNodeId;
          // The button's own size is reused with the click point as the origin.
          bundle["AbsoluteBounds"] = new System.Drawing.Rectangle(p, AbsoluteBounds.Size).ToBundle();

          // The view id is left out when empty, so the client only receives a real view.
          if (viewId != Guid.Empty)
          {
            bundle["viewId"] = viewId;
          }

          // The topic name must match the client-side subscriber.
          sb.AppendFormat("Elteno.PageBus.publish(\"elteno.visuals.showplotfeaturesmenu\",{0});", bundle.ToJson());
        });
      };
    }

    protected override string GetSvgUrl()
    {
      return "Images/Buttons/Actions.svg";
    }
  }
}
