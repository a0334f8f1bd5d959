/*
 * Renders a mod visualization in the web client and picks which view to show. The Create factory
 * returns a placeholder view when the mod definition exists but is not trusted; otherwise it
 * returns a control whose center web view fills the plot area and whose axis trays dock around it
 * according to each axis placement. The trays are built in the constructor, but they are only
 * added as plot controls in AttachChildren or by the handler that reacts to axis changes.
 * Developer-mode changes and center-view invalidation both raise ButtonsUpdated and invalidate the
 * content. A separate export factory refuses to export when no mod is loaded or the mod is not
 * trusted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Export;
using Elteno.Dxp.Web.Forms.Framework;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;
using Elteno.Dxp.Web.Mods;


namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	
	[DoNotUseOutsideAssembly]
	internal sealed class ModWebControl : VisualizationWebControl<ModVisualization>, IExtendedPanelViewHeaderButtonProvider
	{
		/// <summary>
		/// This is the developer-mode service taken from the model. Its DeveloperModeChanged event
		/// is subscribed in the constructor and unsubscribed in Dispose, so the service stops
		/// calling into a disposed control.
		/// </summary>
		private readonly ModDeveloperSettings developerSettings;
		private readonly CenterControl viewControl;
		/// <summary>
		/// The list holds one tray for each ModAxis whose placement is not None.
		/// UpdateAxisTrayControls replaces the whole list at once.
		/// </summary>
		private readonly List<AxisTrayWebControl> axisTrayControls = new List<AxisTrayWebControl>();

		#region Construction

		/// <summary>
		/// A missing mod definition still yields a full ModWebControl. Only a definition that
		/// exists and fails IsTrusted gets the non-trusted placeholder.
		/// </summary>
		public static WebControlBase Create(ModVisualization model)
		{
			ModDefinition modDefinition = model.ModReference?.ModDefinition;

			if (modDefinition != null && !modDefinition.IsTrusted())
			{
				return new NonTrustedModWebControl(model);
			}

			return new ModWebControl(model);
		}

		public ModWebControl(ModVisualization model)
			: base(model) {

			viewControl = new CenterControl(model);
			viewControl.View.Invalidated += (sender, args) => InvalidateHeaderAndContent();

			developerSettings = model.RequireService<ModDeveloperSettings>();
			developerSettings.DeveloperModeChanged += InvalidateHeaderAndContent;

			// When the axes change, the old trays are removed and disposed and new ones are built,
			// then the new ones are docked. Both steps are needed because the rebuild alone does
			// not add the trays to the plot.
			EventManager.AddEventHandler(() => {
				UpdateAxisTrayControls();
				AddAxisTrayControls();
			}, Trigger.CreatePropertyTrigger(model, ModVisualization.PropertyNames.Axes));
			EventManager.AddEventHandler(() => viewControl.View.RecreateUserEventManager(),
				Trigger.CreatePropertyTrigger(model, ModVisualization.PropertyNames.Properties));

			// This only builds the trays. AttachChildren docks them once the control is attached.
			UpdateAxisTrayControls();
		}

		public static IVisualContentExportView CreateExportView(ModVisualization model)
		{
			ModDefinition modDefinition = model.ModReference?.ModDefinition;

			// Unlike Create, a null definition is also refused here, and it gets its own reason
			// text.
			if (modDefinition == null || !modDefinition.IsTrusted())
			{
				string reason = modDefinition == null
					? WebControlResources.ModWebControl_CreateExportView___No_mod_loaded
					: WebControlResources.ModWebControl_CreateExportView___The_mod_is_not_trusted;

				return new UnsupportedVisualContentWebView<ModVisualization>(model, reason, string.Empty);
			}

			return new TrellisVisualizationExportView(model);
		}

		#endregion

		internal override void AttachChildren()
		{
			base.AttachChildren();

			// The center view is added with Fill before the trays, which then dock at the edges.
			AddPlotControl(viewControl, DockStyle.Fill);
			AddAxisTrayControls();
		}

		private void AddAxisTrayControls()
		{
			foreach (var axisTray in axisTrayControls)
			{
				// Trays with placement None are never in the list because the rebuild skips them,
				// so only edge dock styles reach this point.
				DockStyle dockStyle = GetDockStyle(axisTray.Axis);
				AddPlotControl(axisTray, dockStyle);
			}
		}

		private void UpdateAxisTrayControls()
		{
			foreach (var oldWebControl in axisTrayControls)
			{
				RemovePlotControl(oldWebControl);
				oldWebControl.Dispose();
			}

			axisTrayControls.Clear();

			var modAxes = VisualContent.GetAxes().OfType<ModAxis>().ToArray();
			// All trays share one composite trigger over the Expression and ShowAxisSelector of
			// every mod axis, so a change on any axis reaches every tray.
			var triggerAfterAxisChanged = Trigger.CreateCompositeTrigger(modAxes
				.Select(a => Trigger.CreatePropertyTrigger(a, Axis.PropertyNames.Expression, ModAxis.PropertyNames.ShowAxisSelector)).ToArray());

			foreach (var axis in modAxes)
			{
				// These defaults serve Bottom: vertical flow with the scale at the far side. For
				// comparison, Left gives horizontal flow with Far, Right gives horizontal with
				// Near, and Top gives vertical with Near.
				bool verticalFlow = true;
				ScaleDock scaleDock = ScaleDock.Far;

				switch(axis.Placement)
				{
					case ModDefinition.AxisPlacement.None:
						// An axis with no placement gets no tray at all.
						continue;
					case ModDefinition.AxisPlacement.Left:
						verticalFlow = false;
						break;
					case ModDefinition.AxisPlacement.Right:
						verticalFlow = false;
						scaleDock = ScaleDock.Near;
						break;
					case ModDefinition.AxisPlacement.Top:
						scaleDock = ScaleDock.Near;
						break;
				}

				var axisTray = new AxisTrayWebControl(
					axis,
					verticalFlow,
					() => axis.ShowAxisSelector,
					triggerAfterAxisChanged,
					InvalidateLayout,
					scaleDock);
				axisTrayControls.Add(axisTray);
			}
		}

		/// <summary>
		/// Axes that are not mod axes map to None. A mod placement outside the five listed values
		/// throws an argument exception.
		/// </summary>
		public static DockStyle GetDockStyle(Axis axis)
		{
			if (axis is ModAxis modAxis)
			{
				switch (modAxis.Placement)
				{
					case ModDefinition.AxisPlacement.None:
						return DockStyle.None;

					case ModDefinition.AxisPlacement.Left:
						return DockStyle.Left;

					case ModDefinition.AxisPlacement.Right:
						return DockStyle.Right;

					case ModDefinition.AxisPlacement.Top:
						return DockStyle.Top;

					case ModDefinition.AxisPlacement.Bottom:
						return DockStyle.Bottom;

					default:
						throw ExceptionHelper.Argument("Axis placement not supported: " + modAxis.Placement.ToString());
				}
			}
			return DockStyle.None;
		}

		protected override IEnumerable<ButtonSpecification> CreateAdditionalPanelViewHeaderNotificationButtons(
			WebControlBase invalidationTarget)
		{
			// The settings for this visualization are fetched on each call and handed to the
			// button, which listens to their Disconnected event.
			var settings = developerSettings.GetOrCreateSettings(VisualContent);
			yield return new DevelopmentButtonSpecification(
				GetPlotWebViewId,
				() => IsInAuthorMode && developerSettings.DeveloperMode,
				settings,
				invalidationTarget);
		}

		protected override VisualPropertiesWebControl<ModVisualization> CreatePropertiesControl()
		{
			// Professional mode gets the generic simple properties button; otherwise the
			// mod-specific properties button is used.
			return IsProfessional
				? (VisualPropertiesWebControl<ModVisualization>)new VisualContentSimplePropertiesButton<ModVisualization>(
					VisualContent,
					GetPlotWebViewId())
				: new ModPropertiesButton(VisualContent, GetPlotWebViewId());
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				developerSettings.DeveloperModeChanged -= InvalidateHeaderAndContent;
			}

			base.Dispose(disposing);
		}

		private void InvalidateHeaderAndContent()
		{
			ButtonsUpdated?.Invoke(this, EventArgs.Empty);
			InvalidateContent();
		}

		protected override IEnumerable<DropDownMenuItem> GenerateContextMenuItems(System.Drawing.Point point)
		{
			// Without a mod reference, the usual menu is replaced. In author mode it offers only a
			// close item for the owning visual; otherwise it is empty.
			if (VisualContent.ModReference == null)
			{
				Visual visual = VisualContent.Visual;
				if (IsInAuthorMode && visual != null)
				{
					return new[] { new CloseVisualDropDownMenuItem(visual) }; // Only can be removed in author mode
				}
				return Enumerable.Empty<DropDownMenuItem>();
			}

			return base.GenerateContextMenuItems(point);
		}

		/// <summary>
		/// The center view's id identifies this plot to the client script and to the development
		/// button.
		/// </summary>
		protected override Guid GetPlotWebViewId() => viewControl.View.Id;

		public event System.EventHandler ButtonsUpdated;

		/// <summary>
		/// This always yields nothing. Header changes are signalled only through ButtonsUpdated.
		/// </summary>
		public IEnumerable<WebControlBase> GetExtraPanelViewHeaderButtons()
		{
			yield break;
		}

		private class DevelopmentButtonSpecification : ButtonSpecification
		{
			private readonly Func<Guid> viewIdGetter;
			private readonly Func<bool> isVisible;
			private readonly ModDeveloperSettings.Settings developerSettings;
			private readonly WebControlBase invalidationTarget;

			public DevelopmentButtonSpecification(Func<Guid> viewIdGetter, Func<bool> isVisible,
				ModDeveloperSettings.Settings developerSettings, WebControlBase invalidationTarget)
				: base(WebControlResources.ModDevelopmentToolbarButtonTooltip)
			{
				this.viewIdGetter = Robustness.ValidateNotNull(viewIdGetter);
				this.isVisible = Robustness.ValidateNotNull(isVisible);
				this.invalidationTarget = Robustness.ValidateNotNull(invalidationTarget);
				this.developerSettings = Robustness.ValidateNotNull(developerSettings);

				this.developerSettings.Disconnected += this.OnDisconnected;
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					developerSettings.Disconnected -= OnDisconnected;
				}
				base.Dispose(disposing);
			}

			/// <summary>
			/// The delegate is evaluated on each read, so visibility follows author mode and
			/// developer mode without rebuilding the specification.
			/// </summary>
			public override bool Visible => isVisible();

			public override string OnClickScript =>
				StringExtensions.Printf("Elteno.Mods.showDeveloperSettings('{0}');", viewIdGetter());

			protected override IEnumerable<string> EnumerateClasses()
			{
				// The class name is unique per view, so client code can find this view's button.
				yield return "mod-settings-button-" + viewIdGetter();
			}

			protected override string GetSvgUrl()
			{
				// The icon switches to the connected variant while the development server is in
				// use.
				return !developerSettings.UseDevelopmentServer
					? "Images/Mods/dev-icon.svg" : "Images/Mods/dev-icon-connected.svg";
			}

			private void OnDisconnected()
			{
				// Invalidating the target's content is how a disconnect from the development
				// server gets re-rendered.
				invalidationTarget.InvalidateContent();
			}
		}

		private class CenterControl : WebViewControlWithDropTargetArea<ModVisualization, ModVisualizationWebView>
		{
			public CenterControl(ModVisualization model)
				: base(model)
			{
			}
		}

		private class NonTrustedModWebControl : WebViewControl<ModVisualization, NonTrustedModWebView>
		{
			public NonTrustedModWebControl(ModVisualization model)
				: base(model)
			{

			}
		}

		private class NonTrustedModWebView : WebView<ModVisualization>
		{
			public NonTrustedModWebView(ModVisualization model)
				: base(model)
			{
			}

			protected override void GetInitializationScriptCore(System.Text.StringBuilder scriptBuilder,
				ModVisualization snapshotNode)
			{
				base.GetInitializationScriptCore(scriptBuilder, snapshotNode);

				ModDefinition modDefinition = snapshotNode.ModReference?.ModDefinition;
				// Without a definition only the base script runs, and the non-trusted client UI is
				// never initialized.
				if (modDefinition != null)
				{
					var typedFingerprint = ManageTrustWebView.TrustableTypedHash.CreateFromTypedHash
						(modDefinition.SignatureInfo.TypedHash).ToTypedHashString;

					string modCardBundle = modDefinition.GetCardBundle().ToJson();

					// The client receives the view id, the mod card bundle as a JSON object, and
					// the fingerprint string.
					scriptBuilder.Append($"Elteno.Mods.initializeNonTrusted('{Id}',{modCardBundle},'{typedFingerprint}');");
				}
			}

			protected override void InvokeModifyImpl(string method, string args)
			{
				// The comparison is ordinal, so only the exact-case name "exportCertificate" is
				// handled here; every other method goes to the base.
				if ("exportCertificate".Equals(method, StringComparison.Ordinal))
				{
					CertificateExportTool.ExportModCertificate(this.GetService<Document>(), Model.ModReference?.ModDefinition);
				}
				else
				{
					base.InvokeModifyImpl(method, args);
				}
			}

			protected override IReadResult InvokeReadImpl(string method, string args, ModVisualization snapshotNode, ReadContext readContext)
			{
				// A null result means the call was not an SVG icon request, so it falls through to
				// the base.
				var svgResult = ModSvgIcon.WebViewRead(method, args, snapshotNode.ModReference?.ModDefinition);
				if (svgResult != null)
				{
					return svgResult;
				}

				return base.InvokeReadImpl(method, args, snapshotNode, readContext);
			}

			protected override void OnUpdateRequired(bool isStreaming)
			{
				// Any update, streaming or not, invalidates the whole placeholder view.
				Invalidate();
			}
		}

	}
}
