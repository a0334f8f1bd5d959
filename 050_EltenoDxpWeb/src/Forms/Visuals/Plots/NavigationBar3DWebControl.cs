/*
 * Provides the on-screen navigation bar of the 3D scatter plot. The control is visible only while
 * the plot's ShowNavigationControls flag is set and lays out again when that flag changes. The web
 * view renders an empty div and starts the client navigation bar. Client calls arrive as modify
 * methods named after rotate, zoom and reset actions and are routed to a command helper that
 * orbits, dollies or resets the plot camera. Rotate and zoom calls share one command id until the
 * client asks to begin a new one.
 */
using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Export;
using Elteno.Dxp.Web.Forms.Framework;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;
using Elteno.Dxp.Web.HtmlControls;
using Elteno.Dxp.Application.WebView;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	internal class NavigationBar3DWebControl : WebViewControl<ScatterPlot3D, NavigationBar3DWebView>
	{
		private readonly ScatterPlot3D plot;

		public NavigationBar3DWebControl(ScatterPlot3D plot)
			: base(plot)
		{
			this.plot = plot;
			// Visible reads the same flag, so invalidating the layout makes a toggle take effect.
			EventManager.AddEventHandler(InvalidateLayout,
				Trigger.CreatePropertyTrigger(this.plot, ScatterPlot3D.PropertyNames.ShowNavigationControls));
		}

		public override bool Visible => plot.ShowNavigationControls;
		
		protected override HtmlDiv GetContent()
		{
			var content = base.GetContent();

			// Don't clip the controls when it is transformed outside the div
			content.Style[HtmlTextWriterStyle.OverflowX] = "visible";
			content.Style[HtmlTextWriterStyle.OverflowY] = "visible";
			return content;
		}
	}

	internal class NavigationBar3DWebView : WebView<ScatterPlot3D>
	{
		private readonly NavigationCommands commands;

		public NavigationBar3DWebView(ScatterPlot3D plot)
			:base(plot)
		{
			commands = new NavigationCommands(plot);
		}

		protected override string GetContentCore(ScatterPlot3D snapshotNode)
		{
			// Only an empty placeholder div is returned; the client initializer fills it.
			return Localization.FormatInvariant("<div id=\"{0}\"></div>",
				Id);
		}

		protected override void GetInitializationScriptCore(System.Text.StringBuilder scriptBuilder, ScatterPlot3D snapshotNode)
		{
			base.GetInitializationScriptCore(scriptBuilder, snapshotNode);
			// An empty bundle is passed as the second argument of the initializer.
			var bundle = new Elteno.Dxp.Json.JsonBundle();
			var script = Localization.FormatInvariant("Elteno.Visuals.NavigationBar3D.initialize('{0}', {1});", Id, Elteno.Dxp.Json.JsonSerializer.Serialize(bundle));
			scriptBuilder.AppendLine(script);
		}

		protected override void InvokeModifyImpl(string method, string args)
		{
			Action beginNewCommand = () =>
			{
				// The beginNew flag comes from the call arguments. If it is missing or false, or
				// the arguments are not a bundle, the current command id is kept and the step
				// joins the previous command.
				var bundle = Elteno.Dxp.Json.JsonBundle.Deserialize(args);
				if (bundle != null && bundle.GetBool("beginNew", false))
				{
					commands.BeginNew();
				}
			};

			// Method names match case-insensitively, so "rotateleft" also rotates.
			if ("RotateLeft".Equals(method, StringComparison.OrdinalIgnoreCase))
			{
				beginNewCommand();
				commands.RotateLeft();
				return;
			}

			if ("RotateRight".Equals(method, StringComparison.OrdinalIgnoreCase))
			{
				beginNewCommand();
				commands.RotateRight();
				return;
			}

			if ("RotateUp".Equals(method, StringComparison.OrdinalIgnoreCase))
			{
				beginNewCommand();
				commands.RotateUp();
				return;
			}

			if ("RotateDown".Equals(method, StringComparison.OrdinalIgnoreCase))
			{
				beginNewCommand();
				commands.RotateDown();
				return;
			}

			if ("ZoomIn".Equals(method, StringComparison.OrdinalIgnoreCase))
			{
				beginNewCommand();
				commands.ZoomIn();
				return;
			}

			if ("ZoomOut".Equals(method, StringComparison.OrdinalIgnoreCase))
			{
				beginNewCommand();
				commands.ZoomOut();
				return;
			}

			if ("Reset".Equals(method, StringComparison.OrdinalIgnoreCase))
			{
				// Reset does not start a new command id because it does not use one.
				commands.Reset();
				return;
			}

			base.InvokeModifyImpl(method, args);
		}

		/// <summary>
		/// This is left empty because the bar's content does not depend on the plot, so model
		/// updates do not refresh it.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming)
		{
		}

		private class NavigationCommands
		{
			/// <summary>
			/// These are the amounts per call, 5.0 for orbit and 0.05 for dolly. The sign passed to
			/// Orbit or Dolly picks the direction.
			/// </summary>
			private const double AngleStep = 5.0;
			private const double ZoomStep = 0.05;
			private readonly ScatterPlot3D plot;
			/// <summary>
			/// The same id is passed to every Orbit and Dolly call and is replaced only by
			/// BeginNew. For example, three RotateLeft calls without beginNew share one id.
			/// </summary>
			private Guid stickyCommandGuid = Guid.NewGuid();

			public NavigationCommands(ScatterPlot3D plot)
			{
				this.plot = plot;
			}

			public void BeginNew()
			{
				stickyCommandGuid = Guid.NewGuid();
			}

			public void Reset()
			{
				Action<ScaleAxis3D> resetAxisZoom = axis =>
				{
					// Axes that cannot zoom keep their zoom.
					var zoomable = (Dxp.Application.Visuals.Components.IZoomable) axis;
					if (zoomable.CanZoom)
					{
						zoomable.Reset();
					}
				};

				// All three axis resets and the camera reset run in one transaction.
				plot.Transactions.ExecuteTransaction(() =>
				{
					resetAxisZoom(plot.XAxis);
					resetAxisZoom(plot.YAxis);
					resetAxisZoom(plot.ZAxis);
					plot.Camera.Reset();
				});

			}

			public void RotateDown()
			{
				Orbit(0.0, -AngleStep);
			}

			public void RotateLeft()
			{
				// Left and Right differ only in the sign of the first Orbit argument, while Up and
				// Down use the second argument.
				Orbit(AngleStep, 0.0);
			}

			public void RotateRight()
			{
				Orbit(-AngleStep, 0.0);
			}

			public void RotateUp()
			{
				Orbit(0.0, AngleStep);
			}

			public void ZoomIn()
			{
				Zoom(ZoomStep);
			}

			public void ZoomOut()
			{
				Zoom(-ZoomStep);
			}

			private void Orbit(double stepY, double stepXz)
			{
				plot.Camera.Orbit(stickyCommandGuid, stepY, stepXz);
			}

			private void Zoom(double zoomStep)
			{
				plot.Camera.Dolly(stickyCommandGuid, zoomStep);
			}
		}
	}
}
