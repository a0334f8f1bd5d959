/*
 * Builds the online status shown by the client and tells the client to refresh it when server
 * availability changes. GetConnectivityStatusBundle picks a status message, plus a tooltip that
 * depends on whether this is a worker host or has login information; otherwise the status message
 * is the tooltip. UpdateOnlineStatus sends a script that names this view's id, but only when page
 * navigation or the status bar is shown. The availability event handler queues that update on the
 * application thread.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Web
{
	internal partial class ApplicationWebView
	{
		private JsonBundle GetConnectivityStatusBundle()
		{
			String statusMessage;
			String tooltip = null;

			if (connectivityService.IsOnline)
			{
				statusMessage = WebControlResources.Connectivity_Online;
				var loginInfo = connectivityService.LoginInfo;
				var server = Robustness.ValidateNotNull(connectivityService.Server);
				// The user name is replaced by a dash when the configuration hides it.
				var userName = webAnalysis.Configuration.ShowUserName ? EltenoPrincipal.CurrentDisplayName : "-";

				if (connectivityService.IsConnectedAsWorker)
				{
					string fmt = WebControlResources.Connectivity_WorkerHost_Tooltip;
					// Falls back to the server's technical version when no product version is set.
					string serverVersion = server.ProductVersion ?? server.TechnicalVersion.ToString();
					tooltip = Localization.Format(fmt, userName, ProductConstants.ProductVersionName + " " + ProductConstants.SourceVersion, serverVersion, (webAnalysis.WebSocketEnabled() ? WebControlResources.Connectivity_WebSockets : WebControlResources.Connectivity_AjaxHttp));
				}
				else if (loginInfo != null)
				{
					string fmt = WebControlResources.Connectivity_Professional_Tooltip;
					// The server address is appended in parentheses only when the display name
					// differs from the server URI.
					bool hasCustomDisplayName = loginInfo.Server.Uri.ToString() != loginInfo.DisplayName;
					string serverVersion = server.ProductVersion ?? server.TechnicalVersion.ToString();
					tooltip = Localization.Format(fmt,
												loginInfo.DisplayName + (hasCustomDisplayName ? " (" + loginInfo.Server.Uri + ")" : String.Empty),
												connectivityService.Area, userName,
												ProductConstants.ProductVersionName + " " + ProductConstants.SourceVersion,
												serverVersion);
				}
			}
			else
			{
				statusMessage = connectivityService.Serverless ? WebControlResources.Connectivity_Professional_No_Server : WebControlResources.Connectivity_Offline;
			}
			// An online session without worker or login info, and the offline case, both use the
			// status message as the tooltip.
			tooltip = tooltip ?? statusMessage;

			return new JsonBundle
			{
				["online"] = connectivityService.IsOnline,
				["tooltip"] = tooltip
			};
		}

		private String GetOnlineStatusScript()
		{
			return StringExtensions.Printf("Elteno.Application.updateOnlineStatus('{0}');", Id);
		}

		private void UpdateOnlineStatus()
		{
			if (webAnalysis.Customization.showPageNavigation || webAnalysis.Customization.showStatusBar)
			{
				Update(GetOnlineStatusScript());
			}
		}

		private void ConnectivityService_ServerAvailabilityChanged(object sender, EventArgs eventArgs)
		{
			ApplicationThread.InvokeAsynchronously(UpdateOnlineStatus);
		}
	}
}
