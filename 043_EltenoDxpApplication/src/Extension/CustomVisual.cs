using System;
using System.Drawing;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Compatibility;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
	/// <summary>
	/// This class should be extended by clients interested in creating custom visualizations.
	/// </summary>
	[ApiExtendable]
	[ApiVersion("2.0")]
	[PersistenceVersion(5, 0)]
	[Serializable]
	public abstract class CustomVisual : VisualContent
	{
		/// <summary>
		/// One logger is shared by all custom visuals, and both off-screen rendering failures are
		/// logged through it.
		/// </summary>
		static readonly ILog log = LogManager.GetLogger(typeof(CustomVisual));

		/// <summary>
		/// Constructor used by the custom visualization implementation.
		/// Only the Elteno application itself needs to construct instances of this class.
		/// All other clients should use <see cref="VisualFactory.CreateVisualization(IServiceProvider)"/>.
		/// </summary>
		[ApiVersion("2.0")]
		protected CustomVisual()
		{
		}

		/// <summary>
		/// Gets data management functionality, such as managing data tables etc.
		/// </summary>
		protected DataManager DataManager { [ApiVersion("2.0")] get { return this.Context.GetService<DataManager>(); } }

		/// <summary>
		/// Read on every RenderCore call, so an override may switch between drawing modes at any
		/// time.
		/// </summary>
		internal bool RenderUsingView
		{
			get { return RenderUsingViewCore(); }
		}

		/// <summary>
		/// Constructor used by the Elteno serialization framework to create instances from XML and JSON. Do not remove.
		/// </summary>
		/// <param name="info">The SerializationInfo containing the object to be deserialized</param>
		/// <param name="context">The serialization context</param>
		protected CustomVisual(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Serializes this object into an SerializationInfo instance.
		/// </summary>
		/// <param name="info">The SerializationInfo where this object will be deserialized into</param>
		/// <param name="context">The serialization context</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		internal override void Accept(IVisualizationVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// The layout rectangle is rounded to whole pixels, for example (0.4, 0.6, 99.5, 50.2)
		/// becomes (0, 1, 100, 50). The compatibility graphics are disposed as soon as RenderCore
		/// returns.
		/// </summary>
		internal override void DrawVisualizationCore(SfGraphics graphics, RectangleF layoutRectangle, Elteno.Dxp.Application.Visuals.Components.RenderPurpose renderPurpose)
		{
			RenderHint renderHint = RenderPurposeConverter.ToRenderHint(renderPurpose);

			var rectangle = Rectangle.Round(layoutRectangle);

			using (var compatibilityGraphicsWrapper = graphics.CreateCompatibilityGraphics(rectangle))
			{
				var renderArgs = new RenderArgs(graphics, compatibilityGraphicsWrapper.Graphics, rectangle, renderHint);
				RenderCore(renderArgs);
			}
		}

		/// <summary>
		/// Return a service matching the supplied type, or <c>null</c> if no matching service was found.
		/// </summary>
		/// <param name="serviceType">The service type</param>
		/// <returns>The service, or <c>null</c> if no matching service was found</returns>
		protected override object GetService(Type serviceType)
		{
			return base.GetService(serviceType);
		}

		/// <summary>
		/// This method should render the custom visualization.
		/// </summary>
		/// <remarks>
		/// Note that Elteno may render the visualization several times on different bitmaps that will not be visible to the user.
		/// </remarks>
		/// <param name="renderArgs"><see cref="RenderArgs"/></param>
		[ApiVersion("2.0")]
		[Obsolete("This API will not work on Linux. Please use a CustomVisualView to render your visualization instead.")]
		protected virtual void RenderCore(RenderArgs renderArgs)
		{
			// When the view path is not used, the base method draws nothing, so subclasses that do
			// not render through a view must override it.
			if (RenderUsingView)
			{
				var registry = Context.GetService<ViewRegistry>();
				var webServer = Context.GetService<WebServer>();

				using (var facade = registry.CreateView<CustomVisualView>(this))
				{
					// Failure to create the view is logged and leaves the area blank instead of
					// throwing.
					if (facade == null)
					{
						log.Error($"Failed to create custom visual view for rendering.");
						return;
					}

					// Marking the view static before rendering makes it report isStatic and never
					// editing in its initialization script.
					facade.SetStatic();

					var view = ((ICustomViewFacade<CustomVisual>)facade).GetImplWebView();
					var bounds = renderArgs.Bounds;
					view.Size = bounds.Size;
					view.LiveContainerBox = Box.CreatePath(Elteno.Dxp.Framework.Styles.ContainmentModel.VisualContent, this);
					// The container box is fixed before the URL is taken so that the off-screen
					// page sees the style path of this visual.
					view.LockContainerBox();

					var url = webServer.GetUrl(view);

					using (var renderer = registry.CreateView<IHtmlRenderer>(url))
					{
						renderer.NavigateTo(webServer.GetUrl(view), bounds.Size, 1);
						// Waits until the page is idle, so this call blocks the calling thread
						// until the HTML renderer finishes.
						renderer.WaitForIdle();

						using (var stream = new ChunkedMemoryStream())
						{
							var result = renderer.WriteImageDataTo(stream);

							if (result == HtmlRenderResult.Success)
							{
								stream.Position = 0;
								using (var image = SfImage.FromStream(stream))
								{
									renderArgs.InternalGraphics.DrawImage(image, renderArgs.Bounds);
									// Returns only on success. On failure, control falls through
									// after logging and the area stays blank.
									return;
								}
							}
							else
							{
								log.Error($"Offscreen rendering failed for custom visual view: {view.Id} Title: '{Title}' Type: '{GetType()}' Page: '{Context.GetAncestor<Page>()?.Title}'");
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Defaults to false, so off-screen view rendering is opt-in per subclass.
		/// </summary>
		[ApiVersion("7.5.0")]
		protected virtual bool RenderUsingViewCore() => false;

		/// <summary>Names of the properties.</summary>
		[ApiVersion("2.0")]
		public abstract class PropertyNames : VisualContent.PropertyNames
		{
			/// <summary>
			/// This constructor is not meant to be used by clients, but it is required
			/// for compilation of DocumentPropertys.
			/// </summary>
			protected PropertyNames()
			{
			}
		}
	}
}
