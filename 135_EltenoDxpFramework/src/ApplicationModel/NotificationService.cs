using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Collects the notifications (errors, warnings and information) that are shown to the user.
	/// A notification that matches one already held is joined with it, so repeats are counted
	/// instead of listed.
	/// </summary>
	[ApiVersion("2.0")]
	public sealed class NotificationService
	{
		/// <summary>
		/// The session that new notifications belong to.
		/// </summary>
		/// <summary>
		/// The log that notifications meant for diagnostics are also written to.
		/// </summary>
		internal static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(NotificationService));

		private static readonly Guid CurrentSessionId = Guid.NewGuid();

		/// <summary>
		/// The notifications of the calling thread while thread local notifications are enabled on it; null otherwise.
		/// </summary>
		[ThreadStatic]
		private static List<Notification> threadLocalNotifications;

		/// <summary>
		/// Guards <see cref="notifications"/>. The change event is raised outside it.
		/// </summary>
		private readonly object lockObject = new object();

		private readonly List<Notification> notifications = new List<Notification>();

		/// <summary>
		/// Occurs when a notification has been added or removed.
		/// </summary>
		[ApiVersion("2.0")]
		public event EventHandler NotificationsChanged;

		/// <summary>
		/// Gets a snapshot of the notifications, in the order they were first added.
		/// </summary>
		internal IReadOnlyList<Notification> Notifications
		{
			get
			{
				lock (this.lockObject)
				{
					return this.notifications.ToList();
				}
			}
		}

		/// <summary>
		/// Gets the id of the session that new notifications belong to.
		/// </summary>
		internal static Guid GetCurrentSessionId()
		{
			return CurrentSessionId;
		}

		/// <summary>
		/// Makes the notifications that the calling thread adds through the
		/// <c>...ThreadLocalIfPossible</c> methods be kept for the thread instead of shown.
		/// </summary>
		internal static void EnabledThreadLocalNotifications()
		{
			threadLocalNotifications = new List<Notification>();
		}

		/// <summary>
		/// Ends thread local notifications on the calling thread and drops the ones kept.
		/// </summary>
		internal static void DisableThreadLocalNotifications()
		{
			threadLocalNotifications = null;
		}

		/// <summary>
		/// Gets the notifications kept for the calling thread; empty if thread local notifications are not enabled.
		/// </summary>
		internal static IList<Notification> GetThreadLocalNotifications()
		{
			return threadLocalNotifications == null ? new List<Notification>() : new List<Notification>(threadLocalNotifications);
		}

		/// <summary>
		/// Adds an error notification.
		/// </summary>
		/// <param name="title">The title.</param>
		/// <param name="summary">The summary, or null.</param>
		/// <param name="details">The details, or null.</param>
		[ApiVersion("2.0")]
		public void AddErrorNotification(string title, string summary, string details = null)
		{
			this.AddNotification(NotificationType.Error, title, summary, details);
		}

		/// <summary>
		/// Adds an error notification for an exception: its user message is the summary and the
		/// whole exception the details.
		/// </summary>
		/// <param name="title">The title.</param>
		/// <param name="exception">The exception, or null.</param>
		public void AddErrorNotification(string title, Exception exception)
		{
			this.AddNotification(NotificationType.Error, title, exception == null ? null : ExceptionHelper.GetUserMessage(exception), exception?.ToString());
		}

		/// <summary>
		/// Adds a warning notification.
		/// </summary>
		/// <param name="title">The title.</param>
		/// <param name="summary">The summary, or null.</param>
		/// <param name="details">The details, or null.</param>
		[ApiVersion("2.0")]
		public void AddWarningNotification(string title, string summary, string details = null)
		{
			this.AddNotification(NotificationType.Warning, title, summary, details);
		}

		/// <summary>
		/// Adds an information notification.
		/// </summary>
		/// <param name="title">The title.</param>
		/// <param name="summary">The summary, or null.</param>
		/// <param name="details">The details, or null.</param>
		[ApiVersion("2.0")]
		public void AddInformationNotification(string title, string summary = null, string details = null)
		{
			this.AddNotification(NotificationType.Information, title, summary, details);
		}

		/// <summary>
		/// Adds an error notification for the calling thread if thread local notifications are
		/// enabled on it, otherwise for the user.
		/// </summary>
		internal void AddErrorNotificationThreadLocalIfPossible(string title, string summary, string details = null)
		{
			this.AddThreadLocalIfPossible(Notification.Create(NotificationType.Error, title, summary, details));
		}

		/// <summary>
		/// Adds an error notification for an exception (its user message is the summary and the
		/// whole exception the details) for the calling thread if thread local notifications are
		/// enabled on it, otherwise for the user.
		/// </summary>
		internal void AddErrorNotificationThreadLocalIfPossible(string title, Exception exception)
		{
			this.AddErrorNotificationThreadLocalIfPossible(title, exception == null ? null : ExceptionHelper.GetUserMessage(exception), exception?.ToString());
		}

		/// <summary>
		/// Adds a warning notification for the calling thread if thread local notifications are
		/// enabled on it, otherwise for the user.
		/// </summary>
		internal void AddWarningNotificationThreadLocalIfPossible(string title, string summary, string details = null)
		{
			this.AddThreadLocalIfPossible(Notification.Create(NotificationType.Warning, title, summary, details));
		}

		/// <summary>
		/// Adds a notification of the given type.
		/// </summary>
		internal void AddNotification(NotificationType notificationType, string title, string summary, string details)
		{
			this.AddNotification(Notification.Create(notificationType, title, summary, details));
		}

		/// <summary>
		/// Adds a notification of the given type with the given message.
		/// </summary>
		internal void AddNotification(NotificationType notificationType, INotificationMessage message)
		{
			this.AddNotification(Notification.Create(notificationType, message));
		}

		/// <summary>
		/// Adds a notification; one that matches a notification already held is joined with it.
		/// </summary>
		internal void AddNotification(Notification notification)
		{
			Robustness.ValidateArgumentNotNull("notification", notification);
			lock (this.lockObject)
			{
				int index = this.notifications.FindIndex(n => n.Match(notification));
				if (index >= 0)
				{
					this.notifications[index] = this.notifications[index].JoinWithMatching(notification);
				}
				else
				{
					this.notifications.Add(notification);
				}
			}
			this.OnNotificationsChanged();
		}

		/// <summary>
		/// Removes the notifications that <paramref name="predicate"/> selects; all of them if it is null.
		/// </summary>
		internal void Clear(Func<Notification, bool> predicate)
		{
			int removed;
			lock (this.lockObject)
			{
				removed = this.notifications.RemoveAll(n => predicate == null || predicate(n));
			}
			if (removed > 0)
			{
				this.OnNotificationsChanged();
			}
		}

		/// <summary>
		/// Removes the notifications that belong to other sessions than the current one.
		/// </summary>
		internal void ClearOtherSessions()
		{
			Guid sessionId = GetCurrentSessionId();
			this.Clear(n => n.SessionId != sessionId);
		}

		private void AddThreadLocalIfPossible(Notification notification)
		{
			List<Notification> local = threadLocalNotifications;
			if (local != null)
			{
				local.Add(notification);
			}
			else
			{
				this.AddNotification(notification);
			}
		}

		private void OnNotificationsChanged()
		{
			this.NotificationsChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
