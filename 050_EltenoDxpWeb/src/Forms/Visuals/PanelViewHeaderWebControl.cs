/*
 * Builds the header strip of a visual's panel: a right-docked group of buttons, a left-docked data
 * table color indicator for visualizations, and a title. The constructor registers triggers so
 * that changes to the page's maximized flag, the visual's annotations or its action triggers
 * rebuild every child through UpdateChildren, while title or stylesheet changes only re-render.
 * Children are first built in AttachChildren, and OnResize reads the button group and title, so it
 * needs that build done first. Client scripts call back by identifier into ApplyActionCore, where
 * the header and its title control each handle their own callbacks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Actions;
using Elteno.Dxp.Web.Forms.Framework;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using Elteno.Dxp.Web.HtmlControls;

using Document = Elteno.Dxp.Application.Document;
using VisualPanel = Elteno.Dxp.Application.Layout.VisualPanel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Insights;

namespace Elteno.Dxp.Web.Forms.Visuals
{
	/// <summary>
	/// Initial implementation of the panel header for a visualization, not intended to be used outside the Elteno.Dxp.Web assembly.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class PanelViewHeaderWebControl : WebControlBase
	{
		/// <summary>
		/// Callback identifier shared by GenerateHeaderUpdate, which emits the client script, and
		/// ApplyActionCore, which answers that call by re-rendering.
		/// </summary>
		private const string UpdateIdentifier = "UpdateHeader";
		private readonly IPanelViewHeaderButtonProvider buttonProvider;
		private readonly VisualPanel panelModel;
		
		private DataSetIndicator dataSetIndicator;
		private ButtonGroupWebControl buttonGroup;

		private VisualizationTitleWebControl title;

		public PanelViewHeaderWebControl(VisualPanel panelModel, IPanelViewHeaderButtonProvider buttonProvider)
		{
			this.panelModel = panelModel;
			this.buttonProvider = buttonProvider;

			// Providers that can change their buttons later make the header rebuild its children
			// and re-render when they raise ButtonsUpdated.
			var extendedProvider = buttonProvider as IExtendedPanelViewHeaderButtonProvider;
			if (extendedProvider != null)
			{
				extendedProvider.ButtonsUpdated += (sender, args) =>
				{
					UpdateChildren();
					InvalidateContent();
				};
			}

			// Declares a trigger on the visual's annotation list; it is applied below to the
			// panel's Visual property, so adding or removing annotations rebuilds the header.
			Trigger AnnotationTriggerDeclarer(Visual visual)
			{
				return Trigger.CreatePropertyTrigger(visual.Annotations, new[] {AnnotationCollection.PropertyNames.Items});
			}

			// Fires when action triggers are added or removed, or when any trigger's access point,
			// target or external action reference changes, since those decide which action buttons
			// appear.
			Trigger ActionsTriggerDeclarer(Visual visual)
			{
				return Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(visual.ActionTriggers,
					new[] { ActionTriggerCollection.PropertyNames.Items }),
					Trigger.CreateSubTreeTrigger(visual.ActionTriggers, typeof(ActionTrigger), new[] {
						ActionTrigger.PropertyNames.AccessPoint, ActionTrigger.PropertyNames.Target }),
					Trigger.CreateSubTreeTrigger(visual.ActionTriggers, typeof(ExternalActionTriggerTarget), new[] {
						ExternalActionTriggerTarget.PropertyNames.ExternalActionReference}));
			}

			EventManager.AddEventHandler(UpdateChildren,
				Trigger.CreatePropertyTrigger(panelModel.Context.GetAncestor<Page>(), new PropertyName[] { Page.PropertyNames.ShowActiveVisualMaximized }),
				Trigger.CreateMutablePropertyTrigger<Visual>(panelModel, VisualPanel.PropertyNames.Visual, AnnotationTriggerDeclarer),
				Trigger.CreateMutablePropertyTrigger<Visual>(panelModel, VisualPanel.PropertyNames.Visual, ActionsTriggerDeclarer));

			// Title and stylesheet changes only need a re-render, not a rebuild of the child
			// controls.
			ReferenceTriggerDeclarer<Visual> isLocalTitleDeclarer = visual => Trigger.CreatePropertyTrigger(visual, new PropertyName[] {Visual.PropertyNames.Title});
			EventManager.AddEventHandler(InvalidateContent,
				Trigger.CreateMutablePropertyTrigger<Visual>(panelModel, VisualPanel.PropertyNames.Visual, isLocalTitleDeclarer),
				Trigger.CreatePropertyTrigger(panelModel.GetService<StyleManager>(), new PropertyName[] { StyleManager.PropertyNames.StyleSheet }));
		}

		public override bool Visible
		{
			get
			{
				// The header is shown or hidden by the visual's ShowTitle flag alone.
				return panelModel.Visual.ShowTitle;
			}
		}

		protected override void OnResize(Rectangle availableArea)
		{
			base.OnResize(availableArea);

			// With auto-hide on, the title is widened by the button group's width so it covers the
			// space the hidden buttons leave; e.g. a 200-wide title with 60-wide buttons becomes
			// 260 wide.
			if (buttonGroup.AutoHide)
			{
				var titleBounds = title.Bounds;
				title.Bounds = new Rectangle(titleBounds.X, titleBounds.Y, titleBounds.Width + buttonGroup.Bounds.Width, titleBounds.Height);
			}
		}

		internal override void AttachChildren()
		{
			base.AttachChildren();

			UpdateChildren();
		}

		/// <summary>
		/// Has no body, so no pseudo-classes are set on the header here.
		/// </summary>
		protected override void UpdatePseudoClasses()
		{
		}

		private void UpdateChildren()
		{
			// When a provider exists but is not attached yet, the rebuild is skipped and the
			// current children stay as they are.
			if (buttonProvider != null && !buttonProvider.IsAttached)
			{
				return;
			}
				
			// Every call rebuilds from scratch: old children are disposed and the button group,
			// indicator and title are created anew.
			DisposeChildren();

            // Auto-hide is off on mobile touch devices and on otherwise.
            buttonGroup = new ButtonGroupWebControl(panelModel.Context.GetAncestor<Document>()) { AutoHide = IsMobileTouch ? false : true };
			AddControl(buttonGroup, DockStyle.Right);

			// The group's box, when one exists, is reset to carry only the "right" pseudo-class.
			var box = buttonGroup.Box;
			if (box != null)
			{
				box.ClearPseudoClasses();
				box.AddPseudoClass("right");
			}

			var buttons = new List<ButtonWebControl>();
			if (buttonProvider != null)
			{
				buttons.AddRange(buttonProvider.GetPanelViewHeaderButtons());
			}
			// The maximize button comes after the provider's buttons in the list.
			buttons.Add(new MaximizeActiveVisualButtonWebControl(panelModel.Visual));

			var extra = new List<WebControlBase>();
			var extendedProvider = buttonProvider as IExtendedPanelViewHeaderButtonProvider;
			if (extendedProvider != null)
			{
				extra.AddRange(extendedProvider.GetExtraPanelViewHeaderButtons());
			}
			if (extra.Any())
			{
				//Window mode on ios or android input wont happen unless its directly tapped.
				buttonGroup.AutoHide = false;
			}

			// Unnecessary (yet) if not visualization.
			Visualization visualization = panelModel.Visual.As<Visualization>();
			// The indicator is created only for Visualization content, which DataSetIndicator
			// relies on when it reads the plot's data table.
			if (visualization != null)
			{
				dataSetIndicator = new DataSetIndicator(panelModel);
				AddControl(dataSetIndicator, DockStyle.Left);
			}

			// The close button appears only in author mode and is docked before all other buttons.
			if (IsInAuthorMode)
			{
				buttonGroup.AddControl(new CloseVisualButtonWebControl(panelModel.Visual), DockStyle.Right);
			}
			foreach (var button in buttons)
			{
				buttonGroup.AddControl(button, DockStyle.Right);
			}

			foreach (var webControlBase in extra)
			{
				buttonGroup.AddControl(webControlBase, DockStyle.Right);
			}

			if (panelModel.Visual.Annotations.Count > 0)
			{
				buttonGroup.AddControl(new ShowAnnotationsButtonWebControl(panelModel.Visual), DockStyle.Right);
			}

			// To budget screenreader users, very important actions are exposed in the header.
			foreach (var localTrigger in panelModel.Visual.ActionTriggers.GetTriggersWithLicensedExternalAction(ActionTriggerAccessPointDisplay.TitleBarButton).Reverse())
			{
				// Only triggers with a licensed external action that display as title bar buttons
				// get a button, added in reverse of the order the collection returns.
				buttonGroup.AddControl(new ActionHeaderButtonWebControl(localTrigger), DockStyle.Right);
			}

			InsightService insightService = panelModel.Context.GetService<InsightService>();
			// The insights button needs a visualization, author mode, and an insight service that
			// can hold contextual insights; a missing service skips it.
			if (null != visualization && IsInAuthorMode && insightService != null && insightService.CanContainContextualInsights())
			{
				buttonGroup.AddControl(new AnalyzeCurrentMarkingButtonWebControl(visualization), DockStyle.Right);
			}

			// The title is docked left after the indicator, taking what space remains.
			title = new VisualizationTitleWebControl(panelModel, buttonProvider);
			AddControl(title, DockStyle.Left);
		}

		protected override HtmlDiv GetContent()
		{
			var div = base.GetContent();

			return div;
		}

		[DoNotUseOutsideAssembly]
		internal string GenerateHeaderUpdate()
		{
			return GenerateScriptForServerCall(UpdateIdentifier);
		}

		internal override Size GetPreferredInnerSize(Size proposedInnerSize)
		{
			int contentHeight = 0;
			// Height is the tallest child's required height and the width is kept; e.g. children
			// needing 16 and 22 give 22, and no children give 0.
			ForEachChild(c => contentHeight = Math.Max(contentHeight, c.GetRequiredHeight()));
			proposedInnerSize.Height = contentHeight;
			return proposedInnerSize;
		}

		protected override Box CreateBoxCore(Box parentBox)
		{
			return new WebControlBox(ContainmentModel.VisualTitle, this, parentBox);
		}

		protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
		{
			// Ordinal comparison, so only the exact identifier matches; any other callback goes to
			// the base class.
			if (UpdateIdentifier.Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				InvalidateContent();
				return true;
			}

			return base.ApplyActionCore(callbackIdentifier, arguments);
		}

		protected override void GetContentInitializationScripts(ScriptChanges scripts)
		{
			base.GetContentInitializationScripts(scripts);

			var manager = panelModel.Context.GetService<LicenseManager>();
			// The license flag is false when the content is a VisualStandIn; otherwise the
			// content's factory is asked with the license manager, and the result is written into
			// the script as JSON true or false.
			bool licenseOK = !(panelModel.Visual.InternalContent is VisualStandIn) && panelModel.Visual.InternalContent.GetFactory().IsLicensed(manager);

			scripts.Add(new ScriptChange("Elteno.PageLayout.initializeHeader('{0}','{1}',{2});", Id, panelModel.DocumentNodeId, JsonSerializer.Serialize(licenseOK)));
		}

		/// <summary>
		/// Renders the title text, title expression and provider notification buttons on the
		/// client, and handles title edits and button clicks sent back.
		/// </summary>
		private class VisualizationTitleWebControl : WebControlBase
		{
			private readonly VisualPanel panelModel;
			private readonly IPanelViewHeaderButtonProvider buttonProvider;
			/// <summary>
			/// Filled in AttachChildren, numbered from 1 and disposed together with the control.
			/// </summary>
			private readonly List<ButtonSpecification> notificationButtons; 

			public VisualizationTitleWebControl(VisualPanel panelModel, IPanelViewHeaderButtonProvider buttonProvider)
			{
				this.panelModel = panelModel;
				this.buttonProvider = buttonProvider;
				notificationButtons = new List<ButtonSpecification>();
			}

			internal override Size GetPreferredInnerSize(Size proposedInnerSize)
			{
				var result = proposedInnerSize;
				result.Height = GetRequiredHeight();
				return result;
			}

			internal override int GetRequiredHeight()
			{
				WebControlBase control = this;
				// Walks up the parents until one has a Box and measures that box's font; an
				// ancestor with a Box must exist, or Parent runs out.
				while (control.Box == null)
				{
					control = control.Parent;
				}

				return FontHeightCache.GetHeight(control.Box.CreateCachedFont());
			}

			internal override void AttachChildren()
			{
				base.AttachChildren();

				if (null != buttonProvider)
				{
					notificationButtons.AddRange(buttonProvider.GetPanelViewHeaderNotificationButtons(this));

					//Its required that ids is unique or picking doesnt work for them
					var id = 1;
					// Ids run 1, 2, 3 in list order, and ButtonClick finds the clicked button by
					// this id.
					notificationButtons.ForEach(b => b.Id = id++);
				}
			}

			protected override bool TriggerClientResize
			{
				get
				{
					return true;
				}
			}

			protected override void GetContentInitializationScripts(ScriptChanges scripts)
			{
				base.GetContentInitializationScripts(scripts);

				var bundle = new JsonBundle();
				bundle["title"] = panelModel.Visual.Title;
				bundle["titleExpression"] = panelModel.Visual.TitleExpression;
				// Only visible buttons are sent, but each keeps the id it was given, so clicks
				// still map back to the full list.
				bundle["buttons"] = this.notificationButtons.Where(b => b.Visible).Select(b => b.ToBundle()).ToArray();
				scripts.Add(new ScriptChange("Elteno.Visuals.initializeTitle('{0}', {1});", Id, bundle.ToJson()));
			}

			protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
			{
				if ("TitleExpression".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					// Client title edits arrive as the raw argument text and are stored as the
					// visual's Title.
					panelModel.Visual.Title = arguments;
					return true;
				}
				else if ("ButtonClick".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					JsonBundle bundle;
					// Arguments are JSON holding buttonId and absoluteBounds; a missing buttonId
					// reads as 0, which matches no button because ids start at 1, and invalid JSON
					// or an unknown id returns false.
					if (JsonBundle.TryDeserialize(arguments, out bundle))
					{
						var buttonId = bundle.GetInt("buttonId", default(int));
						var bounds = bundle.GetBundle("absoluteBounds").ToRectangle();
						var button = notificationButtons.FirstOrDefault(b => b.Id == buttonId);
						if (null != button)
						{
							button.Click(bounds);
							return true;
						}
					}
					return false;
				}
				return base.ApplyActionCore(callbackIdentifier, arguments);
			}

			protected override void Dispose(bool disposing)
			{
				base.Dispose(disposing);

				// Notification buttons are disposed after the base disposal.
				foreach (var currentButton in notificationButtons)
				{
					currentButton.Dispose();
				}
			}
		}

		/// <summary>
		/// A thin strip colored with the data table of the panel's visualization, shown only when
		/// the style flag is on and the document has more than one data table.
		/// </summary>
		private class DataSetIndicator : WebControlBase
		{
			private readonly VisualPanel panelModel;
			private readonly Visualization plot;
			private readonly HtmlTagControlIdMapper idMapper = new HtmlTagControlIdMapper();

			public DataSetIndicator(VisualPanel panelModel)
			{
				this.panelModel = panelModel;
				plot = panelModel.Visual.As<Visualization>();
				Document doc = panelModel.Context.GetService<Document>();
				DataManager dataManager = doc.Data;

				// Style flag or table list changes re-render the control, while data table
				// reference, current visual, group and group color changes only recolor it through
				// UpdateIndicator.
				EventManager.AddEventHandler(
					InvalidateContent,
					Trigger.CreatePropertyTrigger(doc.StyleManager, new PropertyName[] { StyleManager.PropertyNames.ShowRelatedDataTablesIndicators }),
					Trigger.CreatePropertyTrigger(dataManager.Tables, new PropertyName[] { DataTableCollection.PropertyNames.Items }));
				EventManager.AddEventHandler(
					UpdateIndicator,
					Trigger.CreateCompositeTrigger(
						(plot != null) ? Trigger.CreatePropertyTrigger(plot.Data, new[] { VisualizationData.PropertyNames.DataTableReference }) : Trigger.NeverTrigger,
						Trigger.CreatePropertyTrigger(panelModel.Page.Visuals, new[] { VisualCollection.PropertyNames.CurrentVisual }),
						Trigger.CreatePropertyTrigger(dataManager.Tables.Groups, new[] { DataTableGroupCollection.PropertyNames.Groups }),
						Trigger.CreateSubTreeTrigger(dataManager.Tables.Groups, typeof(DataTableGroup), new[] { DataTableGroup.PropertyNames.Color })));
			}

			private bool ShowIndicator
			{
				get
				{
					Document doc = panelModel.Context.GetService<Document>();
					if (doc == null)
					{
						return false;
					}
					else
					{
						// With a single table the indicator stays hidden even when the flag is on.
						return doc.StyleManager.ShowRelatedDataTablesIndicators && (doc.Data.Tables.Count > 1);
					}
				}
			}

			public override bool Visible
			{
				get
				{
					// Visibility is derived from ShowIndicator; the setter passes on to the base
					// class but does not change what this getter returns.
					return ShowIndicator;
				}
				set
				{
					base.Visible = value;
				}
			}

			internal override Size GetPreferredInnerSize(Size proposedInnerSize)
			{
				if (!ShowIndicator)
				{
					return Size.Empty;
				}
				// A 4-wide strip of the proposed height, or no size at all when hidden.
				return new Size(4, proposedInnerSize.Height);
			}

			protected override HtmlDiv GetContent()
			{
				var baseContent = base.GetContent();

				var content = new HtmlDiv();
				// The id mapper lets UpdateIndicator's script find this same element later.
				this.idMapper.SetIdentifier(content, "indicator");
				// Color is set only when shown, while the div always fills the whole control.
				if (ShowIndicator)
				{
					content.Style[HtmlTextWriterStyle.BackgroundColor] = GetHtmlColorOfIndicator();
				}
				content.Style[HtmlTextWriterStyle.Position] = "absolute";
				content.Style[HtmlTextWriterStyle.Top] = "0px";
				content.Style[HtmlTextWriterStyle.Left] = "0px";
				content.Style[HtmlTextWriterStyle.Width] = "100%";
				content.Style[HtmlTextWriterStyle.Height] = "100%";

				baseContent.Controls.Add(content);

				return baseContent;
			}

			protected override Box CreateBoxCore(Box parentBox)
			{
				return new WebControlBox(ContainmentModel.DataTableIndicator, this, parentBox);
			}

			private static bool IsRelated(VisualPanel panelModel)
			{
				Visualization plot = panelModel.Visual.As<Visualization>();
				Visual currentVisual = panelModel.Page.ActiveVisualReference;
				// No active visual means the panel counts as unrelated.
				if (currentVisual == null)
				{
					return false;
				}
				Visualization currentPlot = currentVisual.As<Visualization>();
				DataManager dataManager = panelModel.Context.GetService<DataManager>();

				// Both plots need a data table reference and the data manager must be found before
				// the collection decides whether the two tables are related.
				return plot != null && currentPlot != null && dataManager != null && plot.Data.DataTableReference != null && currentPlot.Data.DataTableReference != null &&
					DataTableCollection.AreRelated(plot.Data.DataTableReference, currentPlot.Data.DataTableReference);
			}

			private string GetHtmlColorOfIndicator()
			{
				// A panel that is neither active nor related to the active visual gets the
				// unrelated color; otherwise its own table's color. plot is not null here because
				// the indicator exists only for Visualization content.
				if (!this.panelModel.IsActive && !IsRelated(panelModel))
				{
					return Styles.Visualization.UnrelatedDataSetColor;
				}
				else
				{
					if (plot.Data.DataTableReference == null)
					{
						return Styles.Visualization.UnrelatedDataSetColor;
					}
					return System.Drawing.ColorTranslator.ToHtml(plot.Data.DataTableReference.Properties.Color);
				}
			}

			private void UpdateIndicator()
			{
				// A hidden indicator gets no script; otherwise the color is changed on the client
				// by element id, without re-rendering.
				if (!this.ShowIndicator)
				{
					return;
				}
				EnqueueScript("CurrentVisualChanged", sb => sb.AppendFormat("$('#{0}').css('background-color','{1}');", idMapper.GetIdentifier("indicator"), GetHtmlColorOfIndicator()));
			}
		}
	}
}
