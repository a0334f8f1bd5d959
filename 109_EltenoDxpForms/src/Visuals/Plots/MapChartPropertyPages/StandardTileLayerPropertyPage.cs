using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	/// <summary>
	/// The property page for a standard tile layer.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class StandardTileLayerPropertyPage : PropertyPage
	{
		private StandardTileLayer layer;

		#region Dialog editor generated code

#pragma warning disable IDE1006 // Allow weird variable names produced by the dialog editor

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label serviceLabel;
		private System.Windows.Forms.TreeView servicesTreeView;

#pragma warning restore IDE1006 // Weird variable names

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="StandardTileLayerPropertyPage"/> class.
		/// </summary>
		/// <param name="layer">The <see cref="StandardTileLayer"/> whose settings are presented for editing.</param>
		/// <param name="topicId">The online help topic ID for this page.</param>
		public StandardTileLayerPropertyPage(StandardTileLayer layer, string topicId) : base(topicId)
		{
			this.layer = layer;
			InitializeComponent();
			// Refreshes the tree whenever ServiceName or StyleName change, including changes made
			// by this page's own transaction.
			EventManager.AddEventHandler(UpdateControls,
				Trigger.CreatePropertyTrigger(this.layer, StandardTileLayer.PropertyNames.ServiceName, StandardTileLayer.PropertyNames.StyleName));
			UpdateControls();
		}

		/// <summary>
		/// Builds the controls only. The layer stays null and no trigger is registered, so
		/// OnUpdateControls must not run on an instance made this way.
		/// </summary>
		private StandardTileLayerPropertyPage() => InitializeComponent();

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				components?.Dispose();

				// Avoid keeping a reference through an event handler to a disposed object.
				layer = null;
			}

			base.Dispose(disposing);
		}

		/// <inheritdoc />
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			UpdateTreeViewWithCurrentServices(layer.ServiceBaseUri?.ToString() ?? string.Empty,
				servicesTreeView, layer.ServiceName, layer.StyleName);
		}

		[DoNotUseOutsideAssembly]
		internal static void UpdateTreeViewWithCurrentServices(string serviceBaseUri,
			TreeView servicesTreeView, string? selectedServiceName, string? selectedStyleName)
		{
			servicesTreeView.SuspendLayout();
			// Cleared before the try so that the early return and the exception path still reach
			// the finally block, which adds the error node.
			servicesTreeView.Nodes.Clear();
			TreeNode? selectedTreeNode = null;
			List<TreeNode> newTreeNodes = new List<TreeNode>();

			try
			{
				if (!Uri.TryCreate(serviceBaseUri, UriKind.RelativeOrAbsolute, out Uri? uri))
				{
					// Returning inside the try still runs the finally block, so an unparsable base
					// URI shows only the error node.
					return;
				}

				foreach (var service in StandardTileLayer.AvailableServiceDetails(uri))
				{
					if (service.ServiceId == null || service.DisplayName == null)
						continue; // Should never happen, bad service format

					// With no selected service name, the service marked IsDefault is selected
					// instead.
					bool isNodeSelected = service.ServiceId.EqualsOrdinal(selectedServiceName)
						|| (string.IsNullOrEmpty(selectedServiceName) && service.IsDefault);

					TreeNode serviceNode = new TreeNode(service.DisplayName);
					// A null tag makes ServicesTreeViewAfterSelect store an empty service name for
					// the default service.
					serviceNode.Tag = service.IsDefault ? null : service.ServiceId;

					// Any sub items?
					if (service.TileStyles != null && service.TileStyles.Any())
					{
						// This node is selected first. A style whose Id equals selectedStyleName
						// replaces it below, so an unknown style name falls back to the default
						// theme.
						TreeNode defaultStyleNode = new TreeNode(Resources.StandardTileLayerPropertyPage_ThemeDefault)
						{
							Tag = null // Represents the default style (which is an empty string)
						};
						serviceNode.Nodes.Add(defaultStyleNode);
						if (isNodeSelected)
						{
							selectedTreeNode = defaultStyleNode;
						}
						foreach (var style in service.TileStyles)
						{
							TreeNode styleNode = new TreeNode(StandardTileLayer.LocalizedServiceStyleName(style))
							{
								Tag = style.Id
							};
							serviceNode.Nodes.Add(styleNode);
							// String equality here is ordinal and case-sensitive.
							if (isNodeSelected && selectedStyleName == style.Id)
							{
								selectedTreeNode = styleNode;
							}
						}
					}
					else if (isNodeSelected)
					{
						// A service without themes is a leaf, so the service node itself is
						// selected.
						selectedTreeNode = serviceNode;
					}
					newTreeNodes.Add(serviceNode);
				}
			}
			catch (UriFormatException)
			{
				// We will just end up with an empty list of available services in this case
			}
			finally
			{
				// Reached when parsing failed, UriFormatException was thrown, or every service was
				// skipped. The node shows the base URI and has a null tag.
				if (newTreeNodes.Count == 0)
				{
					TreeNode node = new TreeNode(Localization.Format(
						Elteno.Dxp.Application.Properties.Resources.MapChartJsonErrorDownloadingServiceList, serviceBaseUri)) { Tag = null };
					newTreeNodes.Add(node);
				}
				servicesTreeView.Nodes.AddRange(newTreeNodes.ToArray());
				if (selectedTreeNode != null)
				{
					// Setting SelectedNode raises AfterSelect. The handler ignores it while
					// IsUpdating is set.
					servicesTreeView.SelectedNode = selectedTreeNode;
				}
				servicesTreeView.ResumeLayout();
			}
		}

		/// <summary>
		/// A top-level node is a service. A child node is a theme whose parent is the service. Both
		/// names are written in one transaction.
		/// </summary>
		private void ServicesTreeViewAfterSelect(object sender, TreeViewEventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			TreeNode node = servicesTreeView.SelectedNode!;
			TreeNode? node2 = node.Parent;
			TreeNode? styleNode = node2 == null ? null : node;
			TreeNode serviceNode = node2 ?? node;

			// Store original translated properties
			string currentServiceName = layer.ServiceName ?? string.Empty;
			string currentStyleName = layer.StyleName ?? string.Empty;

			// Null tags (default service, default theme, error node) become empty strings,
			// matching the normalized current values.
			string selectedServiceName = (string?)serviceNode.Tag ?? string.Empty;
			string selectedStyleName = styleNode == null ? string.Empty : (string?)styleNode.Tag ?? string.Empty;

			if (currentServiceName == selectedServiceName && currentStyleName == selectedStyleName)
			{
				// Avoid adding undo commands when the selected node is unchanged (can happen if you open and cancel the dialog)
				return;
			}

			if (servicesTreeView.SelectedNode!.Nodes.Count > 0)
			{
				// A theme is being selected. Try to dig up the previously selected theme, otherwise go with "Light"
				// for plain maps and default for all others.

				if (string.IsNullOrEmpty(currentStyleName))
				{
					selectedStyleName = layer.Title!.ContainsOrdinal("Plain") ? "Light" : string.Empty;
				}
				else
				{
					selectedStyleName = currentStyleName;
				}
			}

			layer.Transactions.ExecuteTransaction(() =>
			{
				// Order matters here because title computing depends on service and style names 
				layer.StyleName = selectedStyleName;
				layer.ServiceName = selectedServiceName;
				layer.Title = serviceNode.Text;

				// Runs after Title is set and inside the same transaction, so the renamed title
				// and the uniqueness adjustment form one change.
				layer.Context.GetAncestor<MapChartLayerCollection>().EnsureUniqueTitle(layer);
			});
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StandardTileLayerPropertyPage));
			this.serviceLabel = new System.Windows.Forms.Label();
			this.servicesTreeView = new System.Windows.Forms.TreeView();
			this.SuspendLayout();
			// 
			// serviceLabel
			// 
			resources.ApplyResources(this.serviceLabel, "serviceLabel");
			this.serviceLabel.Name = "serviceLabel";
			// 
			// servicesTreeView
			// 
			resources.ApplyResources(this.servicesTreeView, "servicesTreeView");
			this.servicesTreeView.HideSelection = false;
			this.servicesTreeView.Name = "servicesTreeView";
			this.servicesTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.ServicesTreeViewAfterSelect);
			// 
			// StandardTileLayerPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.servicesTreeView);
			this.Controls.Add(this.serviceLabel);
			this.Name = "StandardTileLayerPropertyPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
