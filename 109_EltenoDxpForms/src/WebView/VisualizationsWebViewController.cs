/*
 * Handles page bus messages from the visualizations WebView about mods and visualization ids. It
 * can browse for a mod file to add to the active page, save a mod to disk, or copy the mod
 * preference JSON or a visualization id to the clipboard with a confirmation notification. The
 * installed mods and notification services are resolved once from the view in the constructor. To
 * save, it looks the mod up through WithModDefinition, either in the view's live mod manager or
 * among installed mods.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web;
using Elteno.Dxp.Web.Controls;

namespace Elteno.Dxp.Forms.WebView
{
	internal sealed class VisualizationsWebViewController : WebViewController
	{
		private readonly InstalledMods installedMods;
		private readonly VisualizationsWebView visualizationsWebView;
		/// <summary>
		/// Holds the folder of the last file picked in Browse and is reused as the dialog's start
		/// folder; it is null until the first successful pick.
		/// </summary>
		private string lastSelectedFolderPath;
		private readonly NotificationService notificationService;

		public VisualizationsWebViewController(VisualizationsWebView view)
			: base(view)
		{
			this.visualizationsWebView = view;
			installedMods = view.RequireService<InstalledMods>();
			notificationService = view.RequireService<NotificationService>();
		}

		/// <summary>
		/// Static, so it can be called without a controller. Cancelling the dialog writes nothing.
		/// The suggested file name is the mod name plus .mod, so a mod named Sales gives Sales.mod.
		/// </summary>
		public static void SaveAs(Control host, ModDefinition modDefinition)
		{
			Robustness.ValidateArgumentNotNull(nameof(host), host);
			Robustness.ValidateArgumentNotNull(nameof(modDefinition), modDefinition);
			
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.DefaultExt = "mod";
				dialog.FileName = modDefinition.Name + ".mod";
				dialog.Filter = Properties.Resources.ModsFileDialogFilter;

				if (dialog.ShowDialog(host) == DialogResult.OK)
				{
					// Create truncates an existing file, so writing a shorter package over a longer
					// existing file leaves no trailing bytes from the old file.
					using (FileStream stream = File.Open(dialog.FileName, FileMode.Create, FileAccess.Write))
						modDefinition.WriteAsiceZip(stream);
				}
			}
		}

		/// <summary>
		/// The browse and save topics return true at once. The two clipboard topics break out of
		/// the switch after acting, so the base handler's result is returned for them. Unknown
		/// subjects go straight to the base handler.
		/// </summary>
		protected override bool HandleTopicPublished(PageBusTopic topic, JsonBundle message)
		{
			switch (topic.Subject)
			{
				case "elteno.mods.browse":
					Browse();
					return true;
				case "elteno.mods.saveas":
					this.WithModDefinition(message, (modDefinition, _) => VisualizationsWebViewController.SaveAs(Host, modDefinition));
					return true;
				case "elteno.mods.copypreference":
					// The notification is shown only if setting the clipboard text succeeded.
					if (ClipboardHelper.TrySetText(installedMods.GetPreferenceJson()))
					{
						notificationService.AddInformationNotification(
							Properties.Resources.ClipboardConfirmation,
							Properties.Resources.ModsPinnedClipboardConfirmation);
					}
					break;
				case "elteno.copyvisualizationid":
					string id = message.GetString("id");
					// This flag chooses which confirmation text is shown.
					bool isThirdParty = message.GetBool("isThirdParty");
					if (ClipboardHelper.TrySetText(id))
					{
						notificationService.AddInformationNotification(
							Properties.Resources.ClipboardVisualizationIdConfirmation,
							isThirdParty
								? Properties.Resources.VisualizationIdToolbarClipboardConfirmation
								: Properties.Resources.VisualizationIdClipboardConfirmation);
					}
					break;
			}

			return base.HandleTopicPublished(topic, message);
		}

		/// <summary>
		/// Resolves the mod named by the message's modId and source, then runs the action on it.
		/// The source must be a ModLocation name, or Enum.Parse throws. A live mod also passes its
		/// managed definition, while an installed mod passes null as the second argument. An
		/// unknown id, a null live mod manager or any other location runs nothing.
		/// </summary>
		private void WithModDefinition(JsonBundle message, Action<ModDefinition, ManagedModDefinition> action)
		{
			string modId = message.GetString("modId");
			string source = message.GetString("source");
			var location = (ModLocation)Enum.Parse(typeof(ModLocation), source);

			if (location == ModLocation.Live)
			{
				ModManager modManager = visualizationsWebView.LiveModManager;
				if (modManager != null && modManager.TryGet(modId, out ManagedModDefinition managedModDefinition))
					action(managedModDefinition.ModDefinition, managedModDefinition);
			}
			else if (location == ModLocation.Installed && installedMods.TryGet(modId, out InstalledMod installedMod))
			{
				action(installedMod.Definition, null);
			}
		}

		private void Browse()
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = Properties.Resources.ModsFileDialogFilter;

				// Directory.Exists returns false for a null path, so before the first pick, or
				// after the folder is removed, the dialog starts in the Personal folder.
				dialog.InitialDirectory = Directory.Exists(lastSelectedFolderPath) ?
					lastSelectedFolderPath :
					Environment.GetFolderPath(Environment.SpecialFolder.Personal);

				if (dialog.ShowDialog(Host) == DialogResult.OK)
				{
					string filePath = dialog.FileName;
					lastSelectedFolderPath = Path.GetDirectoryName(filePath);
					visualizationsWebView.AddModVisualizationToActivePageUsingModFile(
						filePath,
						"VisualizationFlyout - Browse");
				}
			}
		}
	}
}
