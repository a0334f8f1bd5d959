using System;
using System.Windows.Forms;

using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// A basic controller of web views.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class WebViewController : IWebViewController
	{
		private readonly Control host;
		private readonly IWebView view;
		private readonly DxpHelpProvider helpProvider;

		/// <summary>
		/// Invokes the <see cref="HandleTopicPublished"/> method.
		/// </summary>
		/// <param name="topic">A message topic instance.</param>
		/// <param name="message">A message instance.</param>
		/// <returns>True if the message was handled. False otherwise.</returns>
		public bool ProxyTopicPublished(PageBusTopic topic, JsonBundle message)
		{
			return HandleTopicPublished(topic, message);
		}

		/// <summary>
		/// Shows help for content that this controller controls.
		/// </summary>
		public void ShowHelpTopic()
		{
			OnHelpRequested(this.helpProvider.HelpNamespace);
		}

		/// <summary>
		/// Initializes a new <see cref="WebViewController"/> instance.
		/// </summary>
		protected WebViewController(IWebView view)
		{
			Robustness.ValidateArgumentNotNull("view", view);
			this.view = view;
			// Every controller uses the same help file; subclasses pick only the topic through
			// GetHelpTopicId.
			this.helpProvider = new DxpHelpProvider { HelpNamespace = "elteno.help.client.chm" };
			// The host is the main form current at construction time, not the control that shows
			// the view.
			this.host = MainForm.Current;
		}

		/// <summary>
		/// Gets the host control.
		/// </summary>
		public Control Host
		{
			get { return this.host; }
		}

		/// <summary>
		/// Gets the controlled view.
		/// </summary>
		public IWebView View
		{
			get
			{
				return this.view;
			}
		}

		/// <summary>
		/// Releases all resources used by this <see cref="WebViewController"/>.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Handles events published to the page bus.
		/// </summary>
		/// <param name="topic">The topic of the message.</param>
		/// <param name="message">The message.</param>
		/// <returns>True if the message was handled. False otherwise.</returns>
		protected virtual bool HandleTopicPublished(PageBusTopic topic, JsonBundle message)
		{
			// The subject must match exactly, including case.
			if(topic.Subject == "elteno.visuals.showcontextmenu")
			{
				this.ShowContextMenu(message);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Shows native context menu.
		/// </summary>
		/// <param name="message">
		/// Contains menuConfig, a list containing the menu to show <para />
		/// and mouseX and mouseY, the position of the mouse as the user right clicked.
		/// </param>
		protected virtual void ShowContextMenu(JsonBundle message)
		{
		}

		/// <summary>
		/// Releases the unmanaged resources that are used by this <see cref="WebViewController"/> and optionally
		/// releases the managed resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources. False to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (this.helpProvider != null)
			{
				this.helpProvider.Dispose();
			}
		}

		/// <summary>
		/// Gets the ID of the topic in the help file that corresponds to the content that
		/// is controlled by this controller.
		/// Override to specify topic ID in help file.
		/// </summary>
		/// <remarks>
		/// The topic ID is the same string that is used as value of MapID in the help file topic.
		/// </remarks>
		protected virtual string GetHelpTopicId()
		{
			return null;
		}

		private void OnHelpRequested(string helpNamespace)
		{
			var topicId = this.GetHelpTopicId();
			// With no topic ID, pressing help does nothing; no help is opened without a topic.
			if (String.IsNullOrEmpty(topicId))
			{
				return;
			}
			// The help window is parented to the main form captured at construction.
			Help.ShowHelp(this.Host, helpNamespace, HelpNavigator.TopicId, topicId);
		}
	}
}
