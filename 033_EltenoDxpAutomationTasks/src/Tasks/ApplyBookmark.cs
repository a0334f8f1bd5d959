/*
 * Applies the bookmark with a given Id to the loaded analysis. It looks first in the
 * BookmarkManager service and then falls back to the document's own Bookmarks collection. The task
 * reports success on the first match, or failure when no analysis is loaded or neither source
 * holds the Id.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using log4net;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Automation.Tasks.Tasks
{
	/// <summary>
	/// Task to apply a bookmark from the current analysis.
	/// </summary>
	[EltenoInternal, XmlRoot(Namespace = "urn:tibco:elteno.dxp.automation.tasks")]
	public sealed class ApplyBookmark : TaskBase
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ApplyBookmark));
		/// <summary>
		/// Chains to the parameterless constructor so that the title and description are always
		/// set.
		/// </summary>
		public ApplyBookmark(Guid bookmarkId)
			: this()
		{
			this.BookmarkId = bookmarkId;
		}
		public ApplyBookmark()
			: base(Resources.ApplyBookmarkTitle, Resources.ApplyBookmarkDescription, false)
		{
		}

		/// <summary>
		/// The Id of the bookmark to apply.
		/// </summary>
		[Description("The GUID of the bookmark to apply")]
		public Guid BookmarkId { get; set; }

		/// <summary>
		/// Executes the Task.
		/// </summary>
		protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext context)
		{
			// Without a loaded document there is nothing to apply to, so this returns before
			// either lookup.
			if (context.Application.Document == null)
			{
				return new TaskExecutionStatus(false, Resources.NoAnalysisLoaded);
			}

			var manager = AnalysisServices.GetService<BookmarkManager>();
			// When the service is unavailable, the code goes straight to the document's
			// collection.
			if (manager != null)
			{
				Log.Debug("Get bookmark from bookmark manager.");
				// A miss here does not fail the task. Control falls through to the older
				// collection.
				if (manager.TryGetBookmark(this.BookmarkId, out var bookmark))
				{
					manager.Apply(bookmark);
					return new TaskExecutionStatus(true);
				}
			}

			Log.Debug("Get bookmark from old bookmarks.");
			// Only the first bookmark with a matching Id is applied; any later duplicates are
			// ignored.
			foreach (Application.Bookmark oldbookmark in context.Application.Document.Bookmarks)
			{
				if (oldbookmark.Id == this.BookmarkId)
				{
					oldbookmark.Apply();
					return new TaskExecutionStatus(true);
				}
			}

			// Reached only when neither source matches, which includes the Guid.Empty Id of an
			// instance that was never assigned one.
			Log.ErrorFormat("Could not find bookmark {0}.", this.BookmarkId);
			return new TaskExecutionStatus(false, Localization.Format(Resources.BookmarkNotAvaliable, this.BookmarkId));
		}
	}
}
