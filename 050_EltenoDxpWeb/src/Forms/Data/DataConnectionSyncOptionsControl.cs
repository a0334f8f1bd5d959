/*
 * Shows which data connection views a sync would add or remove, and lets the user pick tables to
 * add automatically. The view lists are turned into JSON once, at construction, and that fixed
 * text is sent to the client on Initialize. Modify replaces the model's auto-add table list with
 * the ids the client returns.
 */
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Access.Modeling;

namespace Elteno.Dxp.Web.Forms.Data
{
    internal class DataConnectionSyncOptionsControl : PromptControl2
    {
        private readonly DataConnectionSyncOptionsBuilder model;
        private readonly string initializationSettings;

        public DataConnectionSyncOptionsControl(DataConnectionSyncOptionsBuilder model)
        {
            // Checked at construction: the model must have RefreshData set.
            Robustness.Validate(model.RefreshData, "This control should only be used when data can be refreshed.");
            this.model = model;
            // Computed once, so model changes after construction do not show up in the dialog.
            initializationSettings = GetSettings();
        }

        public override string Title
        {
            get { return WebControlResources.DataConnectionSyncOptionsControl_Title; }
        }

        public override Size? InitialSize
        {
            get { return new Size(640, 480); }
        }

        public override void Initialize(Guid viewId, StringBuilder scriptBuilder)
        {
            scriptBuilder.AppendFormat("Elteno.Data.Access.ViewsInConnection.showSyncOptions('{0}', {1});", viewId, initializationSettings);
        }

        /// <summary>
        /// The method name is ignored. Every call is treated as the same update.
        /// </summary>
        public override void Modify(string method, string args)
        {
            var data = JsonBundle.Deserialize(args);
            var addTables = data.GetStringArray("addTables", true) ?? Array.Empty<string>();
            // Parsing completes before the list is cleared, so a malformed id throws and leaves
            // AutoAddTables unchanged. A missing addTables entry becomes an empty array, which
            // clears the list.
            var newAddTable = addTables.Select(id => Guid.Parse(id)).ToList();

            model.AutoAddTables.Clear();
            model.AutoAddTables.AddRange(newAddTable);
        }

        private JsonBundle ToJsonBundle(VirtualJoinView vjv)
        {
            var bundle = new JsonBundle();
            bundle["Id"] = vjv.Id;
            bundle["Name"] = vjv.Name;
            // The names of the tables that depend on the view are joined with commas and used in
            // the info text.
            var dependentTables = string.Join(", ", model.GetDependentTables(vjv.Id));
            bundle["Info"] = Localization.Format(WebControlResources.DataConnectionSyncOptions_ViewUsedInTables, dependentTables);
            return bundle;
        }

        private string GetSettings()
        {
            var settings = new JsonBundle
            {
                ["addedViews"] = model.AddedViews.Select(ToJsonBundle),
                ["removedViews"] = model.RemovedViews.Select(ToJsonBundle)
            };

            return settings.ToJson();
        }
    }
}
