namespace Elteno.Dxp.Forms.Application
{
    using System.Collections.Generic;

    using Elteno.Dxp.Application.Scripting;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Web.Notifications;

    /// <summary>
    /// Message view for the notice that a data table should be reloaded after a script was
    /// trusted. It offers a button that reloads the affected table.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ReloadDataAfterScriptTrustWarningView : INotificationMessageView
    {
        private readonly ReloadDataAfterScriptTrustWarning warning;
        private readonly NotificationButton button;

        public ReloadDataAfterScriptTrustWarningView(ReloadDataAfterScriptTrustWarning warning, NotificationViewContext notificationViewContext)
        {
            this.warning = warning;
            DataTable affectedTable = warning.AffectedTable;
            // ReloadAllData throws for a table that cannot be reloaded, so such a table gets no
            // button.
            if (affectedTable.CanReloadAllData())
            {
                this.button = new NotificationButton(
                    Properties.Resources.MainFormReloadData,
                    Properties.Resources.MainFormReloadData,
                    () => affectedTable.ReloadAllData(),
                    true);
            }
        }

        public string GetAdditionalDetails()
        {
            return this.warning.Details;
        }

        /// <summary>
        /// Yields the reload button, or nothing when the table cannot be reloaded.
        /// </summary>
        public IEnumerable<NotificationButton> GetButtons()
        {
            if (this.button != null)
            {
                yield return this.button;
            }
        }
    }
}
