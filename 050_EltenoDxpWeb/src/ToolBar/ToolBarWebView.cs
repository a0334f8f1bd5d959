/*
 * Connects a ToolBar model to its script-side toolbar, sending tool lists, states and visible-tool
 * order to the client and turning client requests into calls on ToolbarShortcutsService. The
 * constructor fills the available tools and positions before subscribing to shortcut changes, and
 * Dispose removes both event handlers. Changes from installed mods or from the shortcuts service
 * update the ToolBar at once on the raising thread, then marshal the script update to the
 * application thread inside a document view use scope. Ids cross the boundary as public strings,
 * converted to internal ids on arrival and back with ToPublic when sent.
 */
namespace Elteno.Dxp.Web.ToolBar
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	using Elteno.Dxp.Application;
	using Elteno.Dxp.Application.Extension;
	using Elteno.Dxp.Application.Mods;
	using static Elteno.Dxp.Application.PreferenceIds;
	using Elteno.Dxp.Application.WebView;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Services;
	using Elteno.Dxp.Json;
	using Elteno.Dxp.Web.Menus;

	internal sealed class ToolBarWebView : NonDocumentWebView
	{
		private readonly InstalledMods installedMods;
		private readonly bool isAdmin, isCustomizeToolbarLicensed;
		private readonly ToolBar toolBar;
		private readonly ToolbarShortcutsService toolbarShortcutsService;

		public ToolBarWebView(IWebAnalysis webAnalysis, ToolBar toolBar, InstalledMods installedMods, ToolbarShortcutsService toolbarShortcutsService, bool isCustomizeToolbarLicensed, bool isAdmin)
			: base(webAnalysis)
		{
			this.isCustomizeToolbarLicensed = isCustomizeToolbarLicensed;
			this.isAdmin = isAdmin;
			this.toolBar = toolBar;
			this.installedMods = installedMods;
			this.toolbarShortcutsService = toolbarShortcutsService;

			this.installedMods.Changed += this.InstalledModsChanged;

			// Available tools must be known before positions are applied, so this order matches
			// InstalledModsChanged.
			this.toolBar.UpdateAvailableTools(this.installedMods);
			this.toolBar.UpdateToolPositions(this.toolbarShortcutsService.GetVisibleTools().ToList());

			this.toolbarShortcutsService.VisibleToolsSet += this.ToolbarShortcutsSet;
		}

		public void UpdateToolState(MenuItemRegistry menuItemRegistry, ToolRegistry toolRegistry, PanelRegistry panelRegistry, bool isAuthor)
		{
			var changedToolState = this.toolBar.UpdateToolState(menuItemRegistry, toolRegistry, panelRegistry, isAuthor);
			if (changedToolState.Count > 0)
			{
				// Only the tools whose state changed are serialized; an empty result sends no
				// script call at all.
				this.Update("Elteno.Application.updateMenuToolsState({0});", JsonSerializer.Serialize(ToPublicState(changedToolState)));
			}
		}

		protected override void Dispose(bool disposing)
		{
			this.toolbarShortcutsService.VisibleToolsSet -= this.ToolbarShortcutsSet;
			this.installedMods.Changed -= this.InstalledModsChanged;

			base.Dispose(disposing);
		}

		protected override ImageData GetImageDataCore(string key)
		{
			// Image keys are internal id strings; a key naming no tool, or a tool without an
			// image, falls back to the base lookup.
			var id = InternalId.FromInternalString(key);

			if (this.toolBar.Tools.TryGetValue(id, out var tool) && tool.Image != null)
			{
				return ImageData.Create(tool.Image, true);
			}

			return base.GetImageDataCore(key);
		}

		protected override void InitializeCore(StringBuilder scriptBuilder)
		{
			scriptBuilder.AppendFormat("Elteno.Application.ToolBar.initialize('{0}', {1}, {2});", this.Id, JsonSerializer.Serialize(this.isCustomizeToolbarLicensed), JsonSerializer.Serialize(this.isAdmin));
		}

		protected override void InvokeModifyCore(string method, string args)
		{
			// Each request reads id and ix (MoveVisibleTool also oldIx) from JSON args; if parsing
			// fails or a field is missing, nothing happens and nothing is logged.
			if ("AddVisibleTool".Equals(method, StringComparison.Ordinal))
			{
				if (JsonBundle.TryDeserialize(args, out JsonBundle bundle) && bundle.TryGet("id", out string toolId) && bundle.TryGet("ix", out int ix))
				{
					var id = PublicId.FromPublicString(toolId);
					this.toolbarShortcutsService.AddTool(id, ix);
					AnalysisApplication.LogAction(AnalysisAction.AddToolToToolbar, true, id.Id, ix.ToString(), null);
				}
			}
			else if ("RemoveVisibleTool".Equals(method, StringComparison.Ordinal))
			{
				if (JsonBundle.TryDeserialize(args, out JsonBundle bundle) && bundle.TryGet("id", out string toolId) && bundle.TryGet("ix", out int ix))
				{
					var id = PublicId.FromPublicString(toolId);
					this.toolbarShortcutsService.RemoveTool(id, ix);
					AnalysisApplication.LogAction(AnalysisAction.RemoveToolFromToolbar, true, id.Id, ix.ToString(), null);
				}
			}
			else if ("MoveVisibleTool".Equals(method, StringComparison.Ordinal))
			{
				if (JsonBundle.TryDeserialize(args, out JsonBundle bundle) && bundle.TryGet("id", out string toolId) && bundle.TryGet("ix", out int ix) && bundle.TryGet("oldIx", out int oldIx))
				{
					var id = PublicId.FromPublicString(toolId);
					this.toolbarShortcutsService.MoveTool(id, ix, oldIx);
					AnalysisApplication.LogAction(AnalysisAction.MoveToolInToolbar, true, id.Id, ix.ToString(), oldIx.ToString());
				}
			}
			else if ("ResetVisibleTools".Equals(method, StringComparison.Ordinal))
			{
				this.toolbarShortcutsService.ResetTools();
				AnalysisApplication.LogAction(AnalysisAction.ResetToolbar, true, null, null, null);
			}
			// Tested on its own rather than as part of the chain above; since the method names
			// differ, at most one branch still runs.
			if ("ExportToolbar".Equals(method, StringComparison.Ordinal))
			{
				var hasClipboardText = false;

				// When clientHandled is true the client already tried the clipboard and its
				// success flag is used; otherwise the server writes the text itself.
				if (JsonBundle.TryDeserialize(args, out JsonBundle bundle) && bundle.TryGet("clientHandled", out bool handled))
				{
					if (handled)
					{
						bundle.TryGet("success", out hasClipboardText);
					}
					else
					{
						try
						{
							// One public id per line, in visible order, keeping only ids the
							// toolbar knows; for visible tools A, X, B with X unknown, the text is
							// A's and B's public ids on two lines. Empty text leaves the clipboard
							// untouched.
							var text = string.Join(Environment.NewLine, this.toolbarShortcutsService.GetVisibleTools().Where(this.toolBar.HasToolWithId).Select(id => id.ToPublic().Id));
							if (!string.IsNullOrEmpty(text))
							{
								this.RequireService<IClipboard>().SetText(text);
								hasClipboardText = true;
							}
						}
						catch (System.Runtime.InteropServices.ExternalException)
						{
						}
					}

					if (hasClipboardText)
					{
						this.RequireService<NotificationService>().AddInformationNotification(WebControlResources.ClipboardConfirmation, WebControlResources.ToolbarClipboardConfirmation, null);
					}
				}

				// Logged for every ExportToolbar call, including unparseable args, with success
				// equal to hasClipboardText.
				AnalysisApplication.LogAction(AnalysisAction.ExportToolbarToClipboard, hasClipboardText, null, null, null);
			}
		}

		protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
		{
			if ("GetTools".Equals(method, StringComparison.Ordinal))
			{
				// Tools and dividers are sent together in one list, each serialized with an image
				// URL generator built for this view's id.
				var toolbarTools = this.toolBar.Tools.Values.Concat<ToolBar.ToolBarTool>(this.toolBar.Dividers).Select(t => t.ToBundle(this.ImageUrlGeneratorFactory(this.Id)));
				return new JsonBundle { ["tools"] = toolbarTools }.AsReadResult();
			}

			if ("GetToolState".Equals(method, StringComparison.Ordinal))
			{
				return ToPublicState(this.toolBar.ToolStates).AsReadResult();
			}

			return base.InvokeReadOnBackgroundThreadCore(method, args);
		}

		private static Dictionary<string, ToolBar.ToolState> ToPublicState(Dictionary<InternalId, ToolBar.ToolState> toolState)
		{
			// If two internal ids share one public id, ToDictionary throws ArgumentException.
			return toolState.ToDictionary(kv => kv.Key.ToPublic().Id, kv => kv.Value);
		}

		private void InstalledModsChanged()
		{
			this.toolBar.UpdateAvailableTools(this.installedMods);
			this.toolBar.UpdateToolPositions(this.toolbarShortcutsService.GetVisibleTools().ToList());

			this.ApplicationThread.InvokeAsynchronously(() =>
				{
					using (DocumentView.BeginUse(this.DocumentView))
					{
						this.Update("Elteno.Application.updateAvailableTools();");
					}
				});
		}

		/// <summary>
		/// Positions are updated right away; only the script call waits for the application thread.
		/// </summary>
		private void ToolbarShortcutsSet(object sender, ToolbarShortcutsService.VisibleToolsSetEventArgs e)
		{
			this.toolBar.UpdateToolPositions(e.Tools);

			this.ApplicationThread.InvokeAsynchronously(() =>
				{
					using (DocumentView.BeginUse(this.DocumentView))
					{
						// Unknown ids become null instead of being dropped, so indexes keep
						// matching the service's order: A, X, B gives a, null, b. Select is lazy,
						// so it runs when ToJson serializes inside the use scope.
						var visibleTools = e.Tools.Select(id => this.toolBar.HasToolWithId(id) ? id.ToPublic().Id : null);
						var args = new JsonBundle { ["visibleTools"] = visibleTools }.ToJson();
						this.Update("Elteno.Application.setVisibleTools({0});", args);
					}
				});
		}
	}
}
