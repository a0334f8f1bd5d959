using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Framework;
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// Properties popout button for treemap.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class TreemapPropertiesButton : VisualPropertiesWebControl<Treemap>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TreemapPropertiesButton"/> class.
		/// </summary>
		/// <param name="treemap">The treemap plot for which we display properties.</param>
		/// <param name="plotWebViewId">The web view id for this plot.</param>
		public TreemapPropertiesButton(Treemap treemap, Guid plotWebViewId) : base(treemap, plotWebViewId, false)
		{
		}

		/// <summary>
		/// The properties implementation for treemap.
		/// </summary>
		private sealed class TreemapProperties : VisualProperties<Treemap>
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="TreemapProperties"/> class.
			/// </summary>
			/// <param name="treemap">The treemap to show properties for.</param>
			public TreemapProperties(Treemap treemap) : base(treemap)
			{
				// The panel is refreshed when either ShowHierarchyHeaders or ShowLabels changes on
				// the treemap, including changes made elsewhere.
				var trigger = Trigger.CreatePropertyTrigger(this.Content, Treemap.PropertyNames.ShowHierarchyHeaders, Treemap.PropertyNames.ShowLabels);

				this.AddEventHandler(this.HandleUpdates, trigger);
				this.AddAdditionalControl("HierarchyAxis", new AxisTrayWebViewControl(treemap.HierarchyAxis));
				this.AddAdditionalControl("SizeAxis", new AxisTrayWebViewControl(treemap.SizeAxis));
				this.AddAdditionalControl("ColorAxis", new AxisTrayWebViewControl(treemap.ColorAxis));
			}

			/// <summary>
			/// Applies an action at the client
			/// </summary>
			/// <param name="callbackIdentifier">The identifier of the callback. Used to decide which method is called</param>
			/// <param name="arguments">The arguments of the current operation</param>
			/// <returns>True if successful, false if the callbackIdentifier is unknown</returns>
			protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
			{
				// Identifiers are matched case-sensitively and must equal the bundle keys written
				// in CreateSettingsCore.
				if ("ShowHierarchyHeaders".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					bool showHierarchyHeaders;

					// Arguments that do not parse as a boolean leave the setting unchanged, but
					// the action still counts as handled and returns true.
					if (bool.TryParse(arguments, out showHierarchyHeaders))
					{
						this.Content.ShowHierarchyHeaders = showHierarchyHeaders;
					}

					return true;
				}

				if ("ShowLabels".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					bool showLabels;

					if (bool.TryParse(arguments, out showLabels))
					{
						this.Content.ShowLabels = showLabels;
					}

					return true;
				}

				return base.ApplyActionCore(callbackIdentifier, arguments);
			}

			protected override void CreateSettingsCore(JsonBundle bundle)
			{
				bundle["ShowHierarchyHeaders"] = this.Content.ShowHierarchyHeaders;
				bundle["ShowLabels"] = this.Content.ShowLabels;
			}
		}

		/// <summary>
		/// A new properties object is built each time, regardless of the opening or context flags.
		/// </summary>
		protected override VisualPropertiesBase InitializePropertiesCore(bool openingPopout, bool contextSensitive)
		{
			return new TreemapProperties(Content);
		}
	}
}
