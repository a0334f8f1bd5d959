/*
 * Backs data forms with a confirmation before tables are deleted and a table reload routine.
 * ConfirmTableDeletion finds other tables that depend on the ones being deleted and names them in
 * an OK/Cancel question. ReloadData may first warn once about refreshing tables. It then runs one
 * of three refresh modes inside the progress service and sends failures, other than cancellation,
 * to an error prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web;
using log4net;

using ProductConstants = Elteno.Dxp.Internal.Utilities.ProductConstants;

namespace Elteno.Dxp.Forms.Data
{
	internal static class DataFormsUtilities
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(DataFormsUtilities));

		public static bool ConfirmTableDeletion(Control parent, DataManager dataManager, IEnumerable<DataTable> tablesToDelete)
		{
			// Gathers the names of tables whose DependsOnDataTables contain any table being
			// deleted. The Contains check keeps each name only once.
			var embeddedTablesThatWouldBeImplyDeleted = new List<string>();
			foreach (var t in tablesToDelete)
			{
				foreach (var embeddedTable in dataManager.Tables)
				{
					if (embeddedTable.DependsOnDataTables.Contains(t) && !embeddedTablesThatWouldBeImplyDeleted.Contains(embeddedTable.Name))
					{
						embeddedTablesThatWouldBeImplyDeleted.Add(embeddedTable.Name);
					}
				}
			}

			// Tables already chosen for deletion are removed from the list, so the warning names
			// only tables removed as a side effect. Example: deleting A and B, where B depends on
			// A, finds B and then drops it here.
			foreach (var deletedTable in tablesToDelete)
			{
				if (embeddedTablesThatWouldBeImplyDeleted.Contains(deletedTable.Name))
				{
					embeddedTablesThatWouldBeImplyDeleted.Remove(deletedTable.Name);
				}
			}

			// The list starts with two newlines so it stands apart from the message text. Names
			// are separated by newlines, with none after the last.
			string list = Environment.NewLine + Environment.NewLine;
			for (int i = 0; i < embeddedTablesThatWouldBeImplyDeleted.Count; i++)
			{
				list += embeddedTablesThatWouldBeImplyDeleted[i];
				if (i < embeddedTablesThatWouldBeImplyDeleted.Count - 1)
				{
					list += Environment.NewLine;
				}
			}

			// A non-empty list selects the message that takes the list as its format argument;
			// otherwise the plain message is shown.
			if (embeddedTablesThatWouldBeImplyDeleted.Count > 0)
			{
				return GetConfirmation(parent, Resources.DocumentPropertiesDialog_DeleteTableAndEmbedConfirmation, list);
			}

			return GetConfirmation(parent, Resources.DocumentPropertiesDialog_DeleteTableConfirmation);
		}

		public static bool GetConfirmation(
			Control parent,
			string message,
			params object[] messageArgs)
		{
			return MessageBoxUtilities.ShowLocalizedQuestionOkCancel(parent, message, messageArgs) == DialogResult.OK;
		}

		public static bool IsVisualExportable(Visual visual)
		{
			return ApplicationPredicates.IsVisualExportable(visual);
		}

		internal enum ReloadDataImpl
		{
			Legacy,
			LegacyAsync,
			Synchronous
		}

		/// <summary>
		/// Not legacy gives Synchronous whatever async is, so async only matters for legacy.
		/// Example: legacy true and async false gives Legacy.
		/// </summary>
		internal static ReloadDataImpl GetReloadImpl(
			bool legacy,
			bool async)
		{
			if (!legacy)
			{
				return ReloadDataImpl.Synchronous;
			}

			if (!async)
			{
				return ReloadDataImpl.Legacy;
			}

			return ReloadDataImpl.LegacyAsync;
		}

		internal static bool ReloadData(
			DataManager dataManager,
			IEnumerable<DataTable> tables,
			ReloadDataImpl impl,
			Predicate<DataTable> refreshStoredSources)
		{
			var refreshed = false;

			var document = dataManager.Context.GetAncestor<Document>();
			
			var documentBookmarks = document.Bookmarks.Count;
			var analyticItemBookmarks = document.Context.GetService<BookmarkManager>().GetBookmarks().Count;

			// Bookmarks of the document and of analytic items are added together; any one of them
			// counts.
			var hasBookmarks = documentBookmarks + analyticItemBookmarks > 0;
			var tableList = tables.ToList();

			// The warning covers non-external, refreshable tables without a valid primary key when
			// bookmarks or a mask column exist. It shows at most once: OK breaks out, Cancel
			// returns false before any reload.
			foreach (DataTable table in tableList)
			{
				if (!table.IsExternal &&
					(hasBookmarks || table.Columns.Any(c => c.Properties.ColumnType == DataColumnType.Mask)) &&
					table.Producer.IsRefreshable(refreshStoredSources(table)) &&
					! table.HasValidPrimaryKey)
				{
					DialogResult res = MessageBox.Show(Resources.RefreshDataWarningMessage, ProductConstants.ProductCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
					if (res == DialogResult.Cancel)
					{
						return false;
					}
					break;
				}
			}

			var promptService = dataManager.Context.GetService<PromptService>();

			// Ignores null or cancellation after unwrapping and shows anything else as an error
			// dialog. The asynchronous refresh also uses it.
			Action<Exception> handleException = e =>
			{
				e = ExceptionHelper.Unwrap(e);

				if ((e == null) || (e is CanceledException) || (e.InnerException is CanceledException))
				{
					return;
				}

				var promptModel = new ErrorDialogPromptModel(ProductConstants.ProductCaption, e.Message, e);
				promptService.Prompt(promptModel);
			};

			try
			{
				logger.DebugFormat("Reloading data using '{0}' implementation.", impl);

				var loadReportNotifier = new DataLoadReportNotifier(dataManager);
				dataManager.Context.GetService<ProgressService>().ExecuteWithProgress(
					Resources.RefreshDataTableProgressTitle,
					Resources.RefreshDataTableProgressDescription,
					() =>
					{
						switch (impl)
						{
							case ReloadDataImpl.Legacy:
								refreshed = dataManager.Tables.Refresh(tableList, refreshStoredSources);
								break;
							case ReloadDataImpl.LegacyAsync:
								dataManager.Tables.RefreshAsync(tableList, handleException, refreshStoredSources);
								// Set to true as soon as the asynchronous refresh is started;
								// later failures reach handleException.
								refreshed = true;
								break;
							case ReloadDataImpl.Synchronous:
								// Each request's prompt answer is stored before validation, which
								// may throw. A throw stops the loop and leaves refreshed false.
								foreach (var request in dataManager.Tables.ReloadSynchronously(tableList, refreshStoredSources))
								{
									request.PromptResult = promptService.Prompt(request.PromptModel);
									request.ValidateAndThrowExceptionIfNecessary();
								}
								refreshed = true;
								break;
						}
					});
				// Reached only when the progress work finishes without throwing.
				loadReportNotifier.Report();
			}
			catch (CanceledException)
			{
				// user has pressed cancel by themselves. Noting to do
			}
			catch (TargetInvocationException tie)
			{
				handleException(ExceptionHelper.Unwrap(tie));
			}
			catch (ImportException ie)
			{
				handleException(ie);
			}

			// Stays false if Legacy or Synchronous threw, even when the exception was handled.
			return refreshed;
		}
	}
}
