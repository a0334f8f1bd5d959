/*
 * A notification message telling the user that a data table should be reloaded after a script
 * trust warning. The table's name is read once at construction, and Summary inserts it into a
 * localized text with invariant formatting. Details is always empty.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal.Utilities;



namespace Elteno.Dxp.Application.Scripting
{
	internal sealed class ReloadDataAfterScriptTrustWarning : INotificationMessage
	{
		private readonly string tableName;

		public ReloadDataAfterScriptTrustWarning(DataTable affectedTable)
		{
			AffectedTable = affectedTable;
			// The name is copied here, so Summary keeps showing it even if the table is renamed
			// later.
			this.tableName = affectedTable.Name;
		}

		public string Details
		{
			get { return string.Empty; }
		}

		public string Summary => Localization.FormatInvariant(Resources.ReloadDataTableAfterScriptTrustNotificationWarningSummary, this.tableName);

	    public string Title
		{
			get { return Resources.ReloadDataTableAfterScriptTrustTitle; }
		}

		public DataTable AffectedTable { get; }
	}
}
