/*
 * Connects a markings editor dialog to the document's marking set. ToMenuItemHandler exposes an
 * author-only menu entry, visible only while the markings panel toggle is off. Clicking it
 * serializes every marking's name, fill color and a darker border color into a script that opens
 * the dialog. The dialog's result comes back through Modify as a JSON list of actions, applied in
 * order inside one data transaction. This class does not derive from DropDownMenuItem; it only
 * holds what both paths need.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Menus;
using Elteno.Dxp.Web.Utilities;
using StringExtensions = Elteno.Dxp.Internal.StringExtensions;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    internal class EditMarkingsDropDownMenuItem
    {
        /// <summary>
        /// Runs a generated script on the client; OnClicked passes it the call that opens the
        /// dialog.
        /// </summary>
        private readonly Action<string> executeScriptCallback;
        /// <summary>
        /// Sent to the dialog as "id" in the data object.
        /// </summary>
        private readonly Guid webViewId;
        private readonly IWebAnalysis webAnalysis;

        public EditMarkingsDropDownMenuItem(Guid webViewId, IWebAnalysis webAnalysis, Action<string> executeScriptCallback)
        {
            this.webViewId = webViewId;
            this.webAnalysis = webAnalysis;
            this.executeScriptCallback = executeScriptCallback;
        }

        public MenuItemHandler ToMenuItemHandler()
        {
            return MenuItemHandler.CreateAuthorHandler(
                OnClicked,
                IsEnabled,
                isVisible: () => !FeatureToggles.MarkingsPanel);
        }

        /// <summary>
        /// Expects arguments shaped like
        /// {"actions":[{"action":"rename","originalName":"A","newName":"B"}]}. The other action
        /// types are "add", "changeColor" (with "newColor") and "delete". Without a document it
        /// does nothing.
        /// </summary>
        public void Modify(string arguments)
        {
            AnalysisApplication analysisApplication = webAnalysis.AnalysisApplication;
            Document document = analysisApplication.Document;
            if (document == null)
                return;

            JsonBundle bundle = JsonBundle.Deserialize(arguments);

            IEnumerable<JsonBundle> actions = bundle.GetBundles("actions");

            DataManager dataManager = document.Data;

            // Every action runs inside this single transaction delegate, so the whole dialog
            // result forms one transaction rather than one per action.
            dataManager.Transactions.ExecuteTransaction(delegate
                                                            {
                                                                // Maps an original name to its marking object once
                                                                // that marking has been renamed, because its new
                                                                // name would no longer match the old one in
                                                                // dataManager.Markings. Example: after renaming "A"
                                                                // to "B", a changeColor on "A" resolves through this
                                                                // buffer to the marking now called "B".
                                                                Dictionary<string, DataMarkingSelection> bufferedMarkings =
                                                                    new Dictionary<string, DataMarkingSelection>();

                                                                foreach (JsonBundle action in actions)
                                                                {
                                                                    string actionType = action.GetString("action");
                                                                    string originalName = action.
                                                                        GetString("originalName");

                                                                    DataMarkingSelection m;
                                                                    // The buffer is checked first, then the live
                                                                    // markings. A name found in neither is accepted only
                                                                    // for "add".
                                                                    if (!bufferedMarkings.TryGetValue(originalName, out m))
                                                                    {
                                                                        if (!dataManager.Markings.TryGetValue(originalName, out m))
                                                                        {
                                                                            // "add" creates the marking and skips the switch. An
                                                                            // "add" for a name that already exists is resolved
                                                                            // above, reaches the switch, and is rejected by its
                                                                            // default case.
                                                                            if (StringExtensions.EqualsOrdinal(actionType, "add"))
                                                                            {
                                                                                dataManager.Markings.Add(originalName);
                                                                                continue;
                                                                            }

                                                                            throw new ArgumentException("Unknown marking: " + originalName);
                                                                        }
                                                                    }
                                                                    switch (actionType)
                                                                    {
                                                                        case "rename":
                                                                            // The entry is stored under the original name, which
                                                                            // later actions from the dialog keep using, before
                                                                            // the name is changed.
                                                                            bufferedMarkings[originalName] = m;
                                                                            m.Name = action.GetString("newName");
                                                                            break;
                                                                        case "changeColor":
                                                                            // ColorTranslator.FromHtml accepts HTML color
                                                                            // strings such as "#FF0000" or named colors.
                                                                            m.Color = System.Drawing.ColorTranslator.FromHtml(
                                                                                action.GetString("newColor"));
                                                                            break;
                                                                        case "delete":
                                                                            dataManager.Markings.Remove(m);
                                                                            break;
                                                                        default:
                                                                            throw new ArgumentException(
                                                                                "Unknown action type:" + actionType);
                                                                    }
                                                                }
                                                            });
        }

        /// <summary>
        /// The entry is enabled only in author mode with an open document.
        /// </summary>
        private bool IsEnabled()
        {
            return webAnalysis.IsInAuthorMode && webAnalysis.AnalysisApplication.Document != null;
        }

        private void OnClicked()
        {
            Document document = webAnalysis.AnalysisApplication.Document;
            if (document == null)
                return;

            // The border color scales each channel by 3/4 with integer division, so (200, 100,
            // 255) becomes (150, 75, 191). Color.FromArgb with three values makes it fully opaque.
            List<JsonBundle> items = new List<JsonBundle>(document.Context
                    .GetService<DataManager>()
                        .Markings.Select(delegate(DataMarkingSelection m)
                                             {
                                                 return new JsonBundle{
                                                        ["name"] = m.Name,
                                                        ["color"] = Web.Utilities.ColorTranslator.ConvertToJavaScriptColor(m.Color),
                                                        ["bordercolor"] = Web.Utilities.ColorTranslator.ConvertToJavaScriptColor(Color.FromArgb(m.Color.R * 3 / 4, m.Color.G * 3 / 4, m.Color.B * 3 / 4))
                                                    };
                                             }));
            JsonBundle data = new JsonBundle();
            data["id"] = webViewId;
            data["items"] = items;
            // The serialized {"id":..., "items":[...]} object becomes the single argument of the
            // show call.
            string openDialogScript = Localization.FormatInvariant(@"Elteno.EditMarkingsDialog.show({0});",
                                                                   JsonSerializer.Serialize(data));
            executeScriptCallback(openDialogScript);
        }
    }
}
