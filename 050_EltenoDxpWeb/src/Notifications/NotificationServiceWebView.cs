/*
 * Mirrors the analysis's NotificationService into the web client. The constructor subscribes to
 * NotificationsChanged, and each change is queued onto the application thread, where
 * UpdateNotificationWrappers syncs a list of wrappers (a notification plus its message view) and
 * the client update script is sent. GetNotifications, read on a background thread, serializes that
 * list. NotificationAction invokes a wrapper's button, and ClearNotifications removes
 * notifications from the service. Every access to the shared wrapper list locks on the list.
 * Dispose unsubscribes and nulls the service, which queued callbacks check first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Notifications
{
	/// <summary>
	/// Web view that shows notifications that should be presented in the web client.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class NotificationServiceWebView : NonDocumentWebView
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(NotificationServiceWebView));

		private readonly AnalysisApplication analysisApplication;
		/// <summary>
		/// Read once in the constructor, so later preference changes do not reach this instance.
		/// </summary>
		private readonly bool popupByDefault;
		private readonly ViewRegistry viewRegistry;
		private readonly List<NotificationWrapper> notificationWrappers = new List<NotificationWrapper>();
		/// <summary>
		/// Not readonly because Dispose sets it to null, which is what queued NotificationsChanged
		/// callbacks test to skip their work.
		/// </summary>
		private NotificationService notificationService;
		/// <summary>
		/// Captured at construction so that button actions later run within this analysis view's
		/// DocumentView scope.
		/// </summary>
		private readonly AnalysisView analysisView;

		/// <summary>
		/// Constructs a new instance for the specified analysis.
		/// </summary>
		/// <param name="analysisApplication">The analysis whose notifications are shown.</param>
		public NotificationServiceWebView(AnalysisApplication analysisApplication) : base(analysisApplication)
		{
			this.analysisApplication = analysisApplication;
			viewRegistry = analysisApplication.RequireService<ViewRegistry>();
			notificationService = analysisApplication.RequireService<NotificationService>();
			notificationService.NotificationsChanged += NotificationsChanged;
			popupByDefault = analysisApplication.RequireService<PreferenceManager>().GetPreference<ApplicationPreferences>().PopupNotificationsByDefault;
			analysisView = AnalysisView.Current;
		}

	    /// <summary>
		/// Releases the unmanaged resources used by this instance and optionally too disposes the managed resources.
		/// </summary>
		/// <param name="disposing">
		/// true  to release both managed and unmanaged resources;
		/// false  to release only unmanaged resources.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			// The null check makes a repeated Dispose skip the unsubscribe.
			if (disposing && notificationService != null)
			{
				notificationService.NotificationsChanged -= NotificationsChanged;
				notificationService = null;
			}

			base.Dispose(disposing);
		}

		/// <inheritdoc/>
		protected override void InitializeCore(StringBuilder scriptBuilder)
		{
			scriptBuilder.AppendFormat("Elteno.Application.NotificationService.initialize('{0}',{1});", Id, JsonSerializer.Serialize(popupByDefault));
		}

		/// <inheritdoc/>
		protected override void InvokeModifyCore(string method, string args)
		{
			// Args carry notificationId and buttonId. The wrapper is looked up under the lock, but
			// the button is invoked after the lock is released. An unknown notification or button
			// id invokes nothing.
			if("NotificationAction".Equals(method, StringComparison.Ordinal))
			{
				var bundle = JsonBundle.Deserialize(args);
				int notificationId = bundle.GetInt("notificationId");
				string buttonId = bundle.GetString("buttonId");
				NotificationWrapper notificationWrapper;
				lock (notificationWrappers)
				{
					notificationWrapper = notificationWrappers.FirstOrDefault(nw => notificationId == nw.Notification.Id);
				}
				var messageView = notificationWrapper?.MessageView;
				var button = messageView?.GetButtons().FirstOrDefault(b => b.Id.EqualsOrdinal(buttonId));
				using (DocumentView.BeginUse(analysisView.DocumentView))
				{
					if (button != null)
					{
						button.Invoke();
					}
				}
			}
			else if("ClearNotifications".Equals(method, StringComparison.Ordinal))
			{
				// Parsable args clear only the notification whose Id equals "id". Otherwise Clear
				// is called with a null predicate.
				if(JsonBundle.TryDeserialize(args, out var bundle))
				{
					notificationService.Clear(n => bundle.GetInt("id") == n.Id);
				}
				else
				{
					notificationService.Clear(null);
				}
			}
		}

		/// <inheritdoc/>
		protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
		{
			if("GetNotifications".Equals(method, StringComparison.Ordinal))
			{
				lock (notificationWrappers)
				{
					// Because UpdateNotificationWrappers keeps the list sorted, bundles come out
					// in ascending notification Id order.
					return notificationWrappers.Select(CreateNotificationBundle).AsReadResult();
				}
			}

			return base.InvokeReadOnBackgroundThreadCore(method, args);
		}

		/// <summary>
		/// A wrapper whose view is null yields an empty Buttons array and only the notification's
		/// own details.
		/// </summary>
		private JsonBundle CreateNotificationBundle(NotificationWrapper notificationWrapper)
		{
			var buttonsText = new List<JsonBundle>();
			var messageView = notificationWrapper.MessageView;
			if(messageView != null)
			{
				// Each item is a NotificationButton. Its Id is what the client sends back as
				// buttonId in NotificationAction.
				foreach (var text in messageView.GetButtons())
				{
					buttonsText.Add(new JsonBundle()
						.Add("id", text.Id)
						.Add("text", text.Text)
						.Add("tooltip", text.Tooltip)
						.Add("dismiss", text.ShouldDismiss));
				}
			}

            var notification = notificationWrapper.Notification;

			string countDetails = string.Empty;
			// A count of 3 turns title "X" into "X (3)". A count of 1 or less leaves the title
			// unchanged.
			if(notification.OccurrenceCount > 1)
			{
				countDetails = " ({0})".Printf(notification.OccurrenceCount);
			}

			var detailsText = new StringBuilder();
			// HasDetails is computed from the combined text. If the view supplies additional
			// details, the notification counts as having details even when it has none of its own.
			if (notification.HasDetails)
			{
				detailsText.AppendLine(notification.Details);
				detailsText.AppendLine();
			}
			if (messageView != null)
			{
				detailsText.Append(messageView.GetAdditionalDetails() ?? string.Empty);
			}

		    return new JsonBundle
		    {
		        ["Id"] = notification.Id,
		        ["Title"] = notification.Title + countDetails,
		        ["Details"] = detailsText.ToString(),
		        ["HasDetails"] = detailsText.Length > 0,
		        ["NotificationType"] = (int)notification.NotificationType,
                ["Summary"] = notification.Summary,
                ["HasSummary"] = notification.HasSummary,
		        ["Buttons"] = buttonsText.ToArray()
		    };
		}

		private void NotificationsChanged(object sender, EventArgs e)
		{
			// The handler may run on any thread. The work is queued onto the application thread,
			// and the null check drops it if Dispose ran in the meantime.
			ApplicationThread.InvokeAsynchronously(() =>
			{
				if (notificationService == null)
				{
					return;
				}

				UpdateNotificationWrappers();
				Update("Elteno.Application.NotificationService.update();");
			});
		}

		private void UpdateNotificationWrappers()
		{
			lock (notificationWrappers)
			{
				// Clear notifications that have been removed
				var currentNotifications = notificationService.Notifications.ToLookup(n => n.Id);
				// Drops wrappers whose notification Id is no longer in the service.
				notificationWrappers.RemoveAll(w => !currentNotifications.Contains(w.Notification.Id));

				// Add new notifications
				var currentWrappers = notificationWrappers.ToLookup(w => w.Notification.Id);
				// Only Ids without a wrapper get a new one. Existing wrappers, with their views
				// and button Ids, survive across updates, so Ids already sent to the client stay
				// valid.
				foreach (var notification in notificationService.Notifications.Where(n => !currentWrappers.Contains(n.Id)))
				{
					// Scripts that the view asks to execute are sent to the client through Update.
					var notificationWrapper = NotificationWrapper.Create(notification, viewRegistry, analysisApplication, script => Update(script));
					notificationWrappers.Add(notificationWrapper);
				}

				// Keep list sorted by Id
				notificationWrappers.Sort((x, y) => x.Notification.Id.CompareTo(y.Notification.Id));
			}
		}
		

		/// <summary>
		/// Pairs a notification with the message view created for it. MessageView is null when no
		/// view could be created.
		/// </summary>
		private sealed class NotificationWrapper
		{
			private NotificationWrapper(Notification notification, INotificationMessageView messageView)
			{
				Notification = notification;
				MessageView = messageView;
			}

			public static NotificationWrapper Create(Notification notification, ViewRegistry viewRegistry, AnalysisApplication analysisApplication, Action<string> executeScript)
			{
				INotificationMessageView messageView = null;
				try
				{
					// An InvalidOperationException from CreateView is logged, and the wrapper is
					// still created with a null view. Other exceptions propagate to
					// UpdateNotificationWrappers.
					messageView = viewRegistry.CreateView<INotificationMessageView>(notification.Message, new NotificationViewContext(analysisApplication, executeScript));
				}
				catch (InvalidOperationException ex)
				{
					Log.Error("Failed to create notification view", ex);
				}
				return new NotificationWrapper(notification, messageView);
			}

			public INotificationMessageView MessageView { get; }

			public Notification Notification { get; }
		}
	}
}
