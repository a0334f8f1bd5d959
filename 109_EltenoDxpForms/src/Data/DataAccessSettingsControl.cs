/*
 * A web-view control showing the data access settings of a DataManager, with compact mode allowed,
 * started and reported through the given callback; Guid.Empty is passed to the view. The private
 * constructor only runs InitializeComponent.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Web.Forms.Data;

namespace Elteno.Dxp.Forms.Data
{
    internal partial class DataAccessSettingsControl : WebViewControl<DataAccessSettingsWebView>
    {
        internal DataAccessSettingsControl(DataManager dataManager, bool allowCompact, bool startCompact, Action<bool> compactModeChangedHandler)
            : base(new DataAccessSettingsWebView(dataManager, allowCompact, startCompact, compactModeChangedHandler, Guid.Empty))
        {
            InitializeComponent();
        }

        private DataAccessSettingsControl()
        {
            InitializeComponent();
        }
    }
}
