/*
 * Adds a drop target area to a visualization web view control. The drop target controller is
 * created once services are available, because it needs the IWebAnalysis service. Its update
 * scripts are forwarded to this control's script queue. Content initialization registers the drop
 * handler script only in author mode and when at least one of three licensed features is enabled.
 */
using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Forms.DragDrop;

namespace Elteno.Dxp.Web.Forms.Visuals
{
  /// <summary>
  /// Represents a web view control.
  /// </summary>
  /// <typeparam name="TModel">The type of the visualization being rendered.</typeparam>
  /// <typeparam name="TWebView">The type of the web view.</typeparam>
  internal abstract class WebViewControlWithDropTargetArea<TModel, TWebView> : WebViewControl<TModel, TWebView> where TModel : Visualization where TWebView : WebView<TModel>
  {
    #region Fields
    /// <summary>
    /// Stays null until ServicesAvailable, and also when Create returns null.
    /// </summary>
    private DropTargetAreaControllerWebView dropTargetAreaControllerWebView;
    #endregion

    #region Constructors
    /// <summary>
    /// Creates an instance of the class.
    /// </summary>
    /// <param name="model">The visualization being rendered.</param>
    protected WebViewControlWithDropTargetArea(TModel model) : base(model)
    {
    }
    #endregion

    #region Methods
    protected override void Dispose(bool disposing)
    {
      // The controller is disposed only on explicit disposal, not when disposing is false.
      if (disposing && dropTargetAreaControllerWebView != null)
      {
          dropTargetAreaControllerWebView.Dispose();
          dropTargetAreaControllerWebView = null;
      }
      base.Dispose(disposing);
    }

    protected override void GetContentInitializationScripts(ScriptChanges scripts)
    {
      base.GetContentInitializationScripts(scripts);
      // The field is read once into a local, so the null check and the Id use see the same
      // instance.
      DropTargetAreaControllerWebView dropTargetAreaControllerWebViewTmp = dropTargetAreaControllerWebView;
      if (dropTargetAreaControllerWebViewTmp != null && IsInAuthorMode)
      {
        LicenseManager licenseManager = this.GetService<LicenseManager>();
        // Any one of column selector, simple properties or advanced properties licensing is enough
        // to enable dropping.
        if (licenseManager.IsEnabled(LicensedFeatures.ChangeColumnSelector) || licenseManager.IsEnabled(LicensedFeatures.SimpleVisualizationProperties) || licenseManager.IsEnabled(LicensedFeatures.AdvancedVisualizationProperties))
          scripts.Add(new ScriptChange("Elteno.DragDrop.initializeDroppableWebPlotWithTargetArea('#{0}', '{1}');", this.Id, dropTargetAreaControllerWebViewTmp.Id));      
      }
    }

    protected override void ServicesAvailable()
    {
      base.ServicesAvailable();

      // Created here rather than in the constructor because it needs the analysis service.
      dropTargetAreaControllerWebView = DropTargetAreaControllerWebView.Create((Visualization)View.Model, this.GetService<IWebAnalysis>());
      if (dropTargetAreaControllerWebView != null)
      {
        dropTargetAreaControllerWebView.Updated += DropTargetAreaControllerWebView_Updated;
      }
    }

    private void DropTargetAreaControllerWebView_Updated(object sender, EventArgs<string> e)
    {
      string script = e.Value;

      // The script text doubles as the queue key, so identical scripts share one key.
      EnqueueScript(script, sb => sb.Append(script));
    }
    #endregion
  }
}
