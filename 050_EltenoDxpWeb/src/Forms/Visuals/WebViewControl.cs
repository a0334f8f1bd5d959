using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.HtmlControls;

namespace Elteno.Dxp.Web.Forms.Visuals
{
  /// <summary>
  /// A web view control that renders a visualization.
  /// </summary>
  /// <typeparam name="TModel">The type of the visualization being rendered.</typeparam>
  /// <typeparam name="TWebView">The type of the web view.</typeparam>
  internal abstract class WebViewControl<TModel, TWebView> : WebViewControl<TWebView> where TModel : DocumentNode where TWebView : WebView<TModel>
  {
    #region Constructors
    /// <summary>
    /// Creates an instance of the class.
    /// </summary>
    /// <param name="model">The visualization being rendered.</param>
    /// <remarks>
    /// Registers this web view control as the service provider for the visualization.
    /// </remarks>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "ExceptionHelper.ThrowIfNull")]
    protected WebViewControl(TModel model) : base(WebView<TModel>.CreateView<TWebView>(model))
    {
      // Lets the view resolve services through this control, including itself as WebControlBase.
      View.RegisterServiceProvider(this);
    }
    #endregion

    #region Methods
    protected override object GetService(Type serviceType)
    {
      // Answers requests for WebControlBase with this control so the view and its children can
      // reach it.
      if (serviceType == typeof(WebControlBase))
      {
        return this;
      }
 
      return base.GetService(serviceType);
    }

    protected override void OnBoxCreated(Box closestBox)
    {
      base.OnBoxCreated(closestBox);

      // Keeps the view's container box pointing at the box closest to this control.
      View.LiveContainerBox = closestBox;
    }
    
    protected override void OnBoxLocked()
    {
      base.OnBoxLocked();

      View.LockContainerBox();
    }
    #endregion
  }

  /// <summary>
  /// A web view control that renders a web view.
  /// </summary>
  /// <typeparam name="TWebView">The type of the web view.</typeparam>
  internal abstract class WebViewControl<TWebView> : WebControlBase, IImageSource where TWebView : class, IWebView
  {
    /// <summary>
    /// The web view being rendered.
    /// </summary>
    private TWebView view;

    #region Constructors
    /// <summary>
    /// Creates an instance of the class.
    /// </summary>
    /// <param name="view">The view being rendered.</param>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "ExceptionHelper.ThrowIfNull")]
    protected WebViewControl(TWebView view)
    {
      this.view = view;
      // Image URLs for the view are built through this control so they go through the analysis
      // service.
      this.view.ImageUrlGeneratorFactory = GetImageUrlGenerator;

      this.view.Invalidated += ViewInvalidated;
      this.view.Updated += ViewUpdated;
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets the web view being rendered.
    /// </summary>
    public TWebView View
    {
      get { return view; }
    }
    #endregion


    #region Methods
    #region IImageSource members

    RichImage IImageSource.GetImage(string arguments, long seed)
    {
      ImageData content = view.GetImageData(arguments);
      // A missing image yields an empty RichImage rather than null.
      return content != null ? new RichImage(content.ToImage()) : new RichImage();
    }

    Size IImageSource.GetImageSize()
    {
      // Fixed 800 by 600 regardless of the control's current size.
      return new Size(800, 600);
    }

    #endregion

    protected sealed override bool ApplyActionCore(string callbackIdentifier, string arguments)
    {
      // Actions must go through the web view's modify path, so any callback routed to this control
      // is an error.
      throw ExceptionHelper.InvalidOperation("Attempt to apply action on WebViewControl. Use InvokeModify on the WebView.");
    }

    protected override void Dispose(bool disposing)
    {
      // The null check makes a second Dispose a no-op for the view.
      if (view != null)
      {
        // Unregistered before disposal so the analysis no longer hands out a disposed view.
        this.GetService<IWebAnalysis>().UnregisterWebView(view);

        view.Invalidated -= ViewInvalidated;
        view.Updated -= ViewUpdated;
        view.Dispose();
        view = null;
      }
      
      base.Dispose(disposing);
    }

    protected override HtmlDiv GetContent()
    {
      HtmlDiv content = base.GetContent();

      // The view id on the div lets client script find which view the markup belongs to.
      content.Attributes["viewId"] = view.Id.ToString();

      content.Controls.Add(new TextControl { Html = view.GetContent() });

      return content;
    }

    protected override void GetContentInitializationScripts(StringBuilder scriptBuilder)
    {
      base.GetContentInitializationScripts(scriptBuilder);

      scriptBuilder.Append(view.GetInitializationScripts());
    }
    
    protected override void OnResize(Rectangle availableArea)
    {
      base.OnResize(availableArea);

      // Keeps the view's render size equal to this control's client area after each resize.
      View.Size = ClientSize;
    }

    protected override void ServicesAvailable()
    {
      base.ServicesAvailable();

      IWebAnalysis webAnalysis = this.GetService<IWebAnalysis>();
      // Skips registration when a view with this id is already known, so registering twice is
      // avoided.
      if (webAnalysis.GetWebView(View.Id) != null)
        return;
      webAnalysis.RegisterWebView(this.View);
    }

    private UrlGenerator GetImageUrlGenerator(Guid viewId)
    {
      // The view id is captured; the service is looked up each time a URL is made, and the result
      // is relative.
      return key => new Uri(this.GetService<IWebAnalysis>().CreateImageUrl(viewId, key), UriKind.Relative);
    }

    private void ViewInvalidated(object sender, EventArgs e)
    {
      InvalidateContent();
    }

    private void ViewUpdated(object sender, EventArgs<string> e)
    {
      // A pending full content refresh will resend everything, so incremental update scripts are
      // dropped meanwhile.
      if (Invalidated)
      {
        return;
      }
      string scriptCode = e.Value;

      EnqueueScript(scriptCode, sb => sb.Append(scriptCode));
    }
    #endregion
  }
}
