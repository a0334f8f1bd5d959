/*
 * Fetches a BigQuery table from a dotted "project.dataset.table" name, and walks every table in a
 * project through a callback. TryGetTable and GetTable split the name the same way; the try form
 * turns a GoogleApiException into a false result instead of letting it escape. EnumerateTables
 * lists the project's datasets, then each dataset's tables, checking the cancellation token before
 * each step and passing every table that meets the optional predicate to the action. API failures
 * are logged rather than rethrown, and 403 responses are logged at info level only.
 */
#nullable enable
using System;
using System.Linq;
using System.Threading;
using Google;
using Google.Cloud.BigQuery.V2;
using log4net;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
    internal static class BigQueryClientExtensions
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BigQueryClientExtensions));

        /// <summary>
        /// Only a GoogleApiException from the lookup gives false. A name with fewer than three
        /// dotted parts throws IndexOutOfRangeException before the try, and parts after the third
        /// are ignored, so "p.d.t.x" looks up table "t".
        /// </summary>
        internal static bool TryGetTable(this BigQueryClient client, string tableFullName, out BigQueryTable? table)
        {
            table = null;
            string[] parts = tableFullName.Split('.');
            string projectId = parts[0];
            string datasetId = parts[1];
            string tableId = parts[2];
            try
            {
                table = client.GetTable(projectId, datasetId, tableId);
                return true;
            }
            catch (GoogleApiException)
            {
                return false;
            }
        }

        /// <summary>
        /// Splits the name like TryGetTable, but lookup errors propagate to the caller.
        /// </summary>
        internal static BigQueryTable GetTable(this BigQueryClient client, string tableFullName)
        {
            string[] parts = tableFullName.Split('.');
            string projectId = parts[0];
            string datasetId = parts[1];
            string tableId = parts[2];
            return client.GetTable(projectId, datasetId, tableId);
        }

        internal static void EnumerateTables(this BigQueryClient client, BigQueryProject project,
            Action<BigQueryProject, BigQueryDataset, BigQueryTable>? tableAction, CancellationToken cancellationToken,
            Func<BigQueryTable, bool>? tablePredicate = null, Action<GoogleApiException>? exceptionAction = null)
        {
            // Shared by both catch blocks: a 403 error is logged at Info with only the exception
            // message, and any other code at Error with the message and the exception.
            void LogException(string message, GoogleApiException exception)
            {
                if (exception.Error?.Code == 403)
                {
                    // big query APIs throw metered exceptions Permission Denied
                    // no need to log about that as for example Filter action will just ignore metered projects (which doesn't have permissions)
                    Logger.Info(exception.Message);
                    return;
                }

                Logger.Error(message, exception);
            }
            
            try
            {
                // The OperationCanceledException from these checks is not caught here and reaches
                // the caller.
                cancellationToken.ThrowIfCancellationRequested();
                foreach (BigQueryDataset dataset in client.ListDatasets(project.ProjectId))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var tables = client.ListTables(dataset.Reference);
                    // A GoogleApiException while enumerating one dataset's tables is logged, and
                    // the loop goes on to the next dataset; exceptionAction is not called for it.
                    try
                    {
                        var tableList = tablePredicate != null ? tables.Where(tablePredicate) : tables;
                        foreach (BigQueryTable table in tableList)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            tableAction?.Invoke(project, dataset, table);
                        }
                    }
                    catch (GoogleApiException exception)
                    {
                        LogException("Failed to enumerate tables in dataset '" + dataset.FullyQualifiedId + "'.",
                            exception);
                    }
                }
            }
            catch (GoogleApiException exception)
            {
                LogException("Failed to enumerate datasets in project '" + project.ProjectId + "'.",
                    exception);
                exceptionAction?.Invoke(exception);
            }
        }
    }
}
