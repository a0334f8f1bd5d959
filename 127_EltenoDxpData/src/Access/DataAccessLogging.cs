/*
 * Writes audit-log entries for web-authoring actions on data sources and data connections. Each
 * public method fixes one ServerLoggerManager.AuditAction and forwards to LogDataSource or
 * LogDataConnection. Those helpers get the logger and the GlobalDataAdapterRegistry from the
 * execution context and send an AuditLog call. The call carries the library item's id and path and
 * a details array built from the data source link. The execution context must be able to supply
 * both services, and dataSourceLink must be non-null, because both helpers dereference it without
 * checks.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
    internal static class DataAccessLogging
    {
        public static void LogCreateDataConnection(DataAdapterExecutionContext executionContext, DataAccessDataSourceLink dataSourceLink, DataAccessLibraryItem dataSourceLibraryItem, DataAccessLibraryItem connectionLibraryItem)
        {
            LogDataConnection(executionContext, dataSourceLink, dataSourceLibraryItem, connectionLibraryItem, ServerLoggerManager.AuditAction.WebAuthorAddNewDataConnection);
        }

        public static void LogOpenDataConnection(DataAdapterExecutionContext executionContext, DataAccessDataSourceLink dataSourceLink, DataAccessLibraryItem dataSourceLibraryItem, DataAccessLibraryItem connectionLibraryItem)
        {
            LogDataConnection(executionContext, dataSourceLink, dataSourceLibraryItem, connectionLibraryItem, ServerLoggerManager.AuditAction.WebAuthorOpenDataConnection);
        }

        public static void LogModifyDataConnection(DataAdapterExecutionContext executionContext, DataAccessDataSourceLink dataSourceLink, DataAccessLibraryItem dataSourceLibraryItem, DataAccessLibraryItem connectionLibraryItem)
        {
            LogDataConnection(executionContext, dataSourceLink, dataSourceLibraryItem, connectionLibraryItem, ServerLoggerManager.AuditAction.WebAuthorModifyDataConnection);
        }

        public static void LogSynchronizeDataConnection(DataAdapterExecutionContext executionContext, DataAccessDataSourceLink dataSourceLink, DataAccessLibraryItem dataSourceLibraryItem, DataAccessLibraryItem connectionLibraryItem)
        {
            LogDataConnection(executionContext, dataSourceLink, dataSourceLibraryItem, connectionLibraryItem, ServerLoggerManager.AuditAction.WebAuthorSynchronizedDataConnection);
        }

        /// <summary>
        /// Callers may leave out libraryItem for a newly created data source; LogDataSource then
        /// passes null for both the item id and the item path.
        /// </summary>
        public static void LogCreateDataSource(DataAdapterExecutionContext executionContext, DataAccessDataSourceLink dataSourceLink, DataAccessLibraryItem libraryItem = null)
        {
            LogDataSource(executionContext, dataSourceLink, libraryItem, ServerLoggerManager.AuditAction.WebAuthorAddNewDataSource);
        }

        public static void LogOpenDataSource(DataAdapterExecutionContext executionContext, DataAccessDataSourceLink dataSourceLink, DataAccessLibraryItem libraryItem)
        {
            LogDataSource(executionContext, dataSourceLink, libraryItem, ServerLoggerManager.AuditAction.WebAuthorOpenDataSource);
        }

        public static void LogModifyDataSource(DataAdapterExecutionContext executionContext, DataAccessDataSourceLink dataSourceLink, DataAccessLibraryItem libraryItem)
        {
            LogDataSource(executionContext, dataSourceLink, libraryItem, ServerLoggerManager.AuditAction.WebAuthorModifyDataSource);
        }

        /// <summary>
        /// The library item is optional here, so its id and path go to AuditLog as null when it is
        /// absent. The link's adapter type and display info are always logged.
        /// </summary>
        private static void LogDataSource(DataAdapterExecutionContext executionContext, DataAccessDataSourceLink dataSourceLink, DataAccessLibraryItem libraryItem, ServerLoggerManager.AuditAction auditAction)
        {
            var loggerManager = executionContext.GetService<ServerLoggerManager>();
            
            loggerManager.AuditLog(
                auditAction,
                true,
                libraryItem == null ? null : libraryItem.Id.ToString(),
                libraryItem == null ? null : libraryItem.Path,
                new[] { dataSourceLink.TypeId.Name, dataSourceLink.GetFormattedDisplayInfo(executionContext.GetService<GlobalDataAdapterRegistry>()) },
                true,
                false
            );
        }

        /// <summary>
        /// Identifies the entry by the connection's library item, not the data source's. The data
        /// source item's id is added only as a third detail, so a connection entry can still be
        /// matched to its data source.
        /// </summary>
        private static void LogDataConnection(DataAdapterExecutionContext executionContext, DataAccessDataSourceLink dataSourceLink, DataAccessLibraryItem dataSourceLibraryItem, DataAccessLibraryItem connectionLibraryItem, ServerLoggerManager.AuditAction auditAction)
        {
            var loggerManager = executionContext.GetService<ServerLoggerManager>();
            loggerManager.AuditLog(
                auditAction,
                true,
                connectionLibraryItem != null ? connectionLibraryItem.Id.ToString() : null,
                connectionLibraryItem != null ? connectionLibraryItem.Path : null,
                new[] {
                    dataSourceLink.TypeId.Name, 
                    dataSourceLink.GetFormattedDisplayInfo(executionContext.GetService<GlobalDataAdapterRegistry>()),
                    dataSourceLibraryItem != null ? dataSourceLibraryItem.Id.ToString() : string.Empty
                },
                true,
                false
            );
        }
    }
}
