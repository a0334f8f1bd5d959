/*
 * Wraps a notification message with a type, a sequential id, an occurrence count and the session
 * id current at creation. Create builds single-occurrence notifications, either from a given
 * message or from title, summary and details packed into a BasicMessage. JoinWithMatching merges
 * two notifications whose texts match into a new instance with summed counts.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Internal API. Describes a notification.
	/// </summary>
	internal sealed class Notification
	{
		private readonly INotificationMessage message;

		/// <summary>
		/// Shared by every instance: each constructor call takes the current value as its Id and
		/// then advances it.
		/// </summary>
		private static int instance;

		private Notification(NotificationType notificationType, INotificationMessage message, int occurenceCount)
		{
			this.NotificationType = notificationType;
			this.message = message;

			this.Id = instance++;
			this.OccurrenceCount = occurenceCount;
			// Read at construction, so a joined notification carries the session current at the
			// join, not that of either input.
			this.SessionId = NotificationService.GetCurrentSessionId();
		}

		/// <summary>
		/// Null message parts read as empty strings, so Match treats a null Details and an empty
		/// one as equal.
		/// </summary>
		public string Details { get { return this.Message.Details ?? string.Empty; } }

		public bool HasDetails { get { return !string.IsNullOrEmpty(this.Details); } }

		public bool HasSummary { get { return !string.IsNullOrEmpty(this.Summary); } }

		public int Id { get; }

		public INotificationMessage Message { get { return this.message; } }

		public NotificationType NotificationType { get; }

		/// <summary>
		/// Gets the number of notification occurrences joined in this notification.
		/// </summary>
		/// <seealso cref="JoinWithMatching"/>
		public int OccurrenceCount { get; }

		public Guid SessionId { get; }

		public string Summary { get { return this.Message.Summary ?? string.Empty; } }

		public string Title { get { return this.Message.Title ?? string.Empty; } }

		public static Notification Create(NotificationType notificationType, INotificationMessage message)
		{
			Robustness.ValidateArgumentNotNull("message", message);
			return new Notification(notificationType, message, 1);
		}

		public static Notification Create(NotificationType notificationType, string title, string summary, string details)
		{
			var message = new BasicMessage(title, summary, details);
			// Null texts are accepted here; the properties above turn them into empty strings.
			return new Notification(notificationType, message, 1);
		}

		/// <summary>
		/// Add the occurrence count of another notification to this instance. The other notification can be garbaged collected afterwards as it is no longer used.
		/// </summary>
		public Notification JoinWithMatching(Notification other)
		{
			if (!this.Match(other))
			{
				throw ExceptionHelper.InvalidOperation("Attempt to join two notifications that do not match.");
			}
			// Keeps this message and the greater type by enum order; joining counts 2 and 3 gives
			// a new instance with a fresh Id and count 5.
			return new Notification(NotificationType > other.NotificationType ? NotificationType : other.NotificationType, this.message, this.OccurrenceCount + other.OccurrenceCount);
		}

		public bool Match(Notification other)
		{
			return this.Title.EqualsOrdinal(other.Title) && this.Summary.EqualsOrdinal(other.Summary) && this.Details.EqualsOrdinal(other.Details);
		}

		[System.SerializableAttribute()]
		public class BasicMessage : INotificationMessage
		{
			public BasicMessage(string title, string summary, string details)
			{
				this.Title = title;
				this.Summary = summary;
				this.Details = details;
			}

			public string Details { get; }

			public string Summary { get; }

			public string Title { get; }
		}
	}
}
