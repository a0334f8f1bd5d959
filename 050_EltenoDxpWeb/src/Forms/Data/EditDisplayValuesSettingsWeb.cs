using Elteno.Dxp.Framework.Services;
using System;
using System.Text;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals;

namespace Elteno.Dxp.Web.Forms.Data {
    /// <summary>
    /// Web controller for the edit display values settings dialog. Handles instantiation and disposal of web based dialog
    /// </summary>
    internal sealed class EditDisplayValuesSettingsWebImplWebView : EditDisplayValuesSettingsWebView, IDialogWebView {
        private Action onClosed;

        /// <summary>
        /// Creates web controller instance
        /// </summary>
        public EditDisplayValuesSettingsWebImplWebView(DataColumn column) : base(column) {
            // Closing is routed through the OnClose event so that every close path (client "Close"
            // request or column detach) sends the close script and then notifies the dialog host.
            OnClose += Close;
        }

        /// <summary>
        /// The host assigns this before any close can fire; Close calls it without a null check.
        /// </summary>
        void IDialogWebView.AssignOnClosedHandler(Action onClosed) {
            this.onClosed = onClosed;
        }

        /// <summary>
        /// Produces script for initialization of the web view for the display values settings editor
        /// </summary>
        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, DataColumn snapshotNode) {
            JsonBundle bundle = GetSettings(snapshotNode);
            // The settings bundle is serialized as a JSON literal directly into the call, while
            // the view id is quoted as a string argument.
            string initScript = Localization.FormatInvariant("Elteno.Data.EditDisplayValuesSettingsControl.initializeWeb('{0}', {1});", Id, JsonSerializer.Serialize(bundle));
            scriptBuilder.Append(initScript);
        }

        private void Close(object sender, EventArgs args) {
            string script = Localization.FormatInvariant("Elteno.Data.EditDisplayValuesSettingsControl.closeWeb('{0}');", Id);
            // The client is told to close first, then the host's handler runs, so the script is
            // queued while this view is still live.
            Update(script);

            onClosed();
        }
    }

    /// <summary>
    /// Web implementation of a view that allows the user to edit display values settings.
    /// </summary>
    internal abstract class EditDisplayValuesSettingsWebView : WebView<DataColumn> {
        private AxisTrayWebView labelWebView;

        /// <summary>
        /// Creates an instance of display values settings view
        /// </summary>
        protected EditDisplayValuesSettingsWebView(DataColumn column) : base(column) {
            // The label tray view is created in author mode inside a dialog container box, and the
            // box is locked right after so the tray keeps that dialog containment.
            labelWebView = new AxisTrayWebView(column) { IsInAuthorMode = true, ValidateDropExpression = true, ImageUrlGeneratorFactory = ImageUrlGeneratorFactory, LiveContainerBox = new Box(ContainmentModel.Dialog, null, null) };
            labelWebView.LockContainerBox();
            labelWebView.AttachEventHandlers();
            labelWebView.Register();
            // Scripts produced by the nested label tray are forwarded through this view's own
            // update channel.
            labelWebView.Updated += (sender, args) => Update(args.Value);
            // Reacts to any change of IsAttached; CloseOnDetach ignores the change when the column
            // is still attached.
            AddEventHandler(CloseOnDetach, Trigger.CreatePropertyTrigger(Model, DocumentNode.PropertyNames.IsAttached));
            AddEventHandler(UpdateSortMode, Trigger.CreatePropertyTrigger(Model.DisplayValueSettings, DisplayValueSettings.PropertyNames.SortMode));
        }

        /// <summary>
        /// Fires when the view is intended to be closed
        /// </summary>
        public event EventHandler OnClose;

        /// <summary>
        /// Fires when the view is intended to be closed
        /// </summary>
        public void Close() {
            OnClose?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Method invoked when the web client invokes a modification
        /// </summary>
        protected override void InvokeModifyImpl(string method, string args) {
            switch (method) {
                case "SetSortMode":
                    // Text that does not parse as a sort mode is ignored and leaves the setting
                    // unchanged.
                    if (Enum.TryParse(args, out DisplayValueSortMode parsedSortMode)) {
                        Model.DisplayValueSettings.SortMode = parsedSortMode;
                    }
                    break;
                case "Close":
                    Close();
                    break;
                default:
                    base.InvokeModifyImpl(method, args);
                    break;
            }
        }

        protected override void OnUpdateRequired(bool isStreaming) { }

        /// <summary>
        /// Produce the JSON object for the view such as Id, name and the expression editor
        /// </summary>
        protected JsonBundle GetSettings(DataColumn column) {
            var expressionAdapter = AxisTrayWebView.CreateExpressionAdapter(column, null);
            // Only the settings bundle is used; the box returned through the out parameter is
            // discarded.
            JsonBundle editorSettings = AxisTrayWebView.CreateSettings(labelWebView.ContainerBox, out Box containerBoxDummy, expressionAdapter, true, labelWebView.Settings);
            // Keeps the expression editor's flyout open while the user interacts inside the
            // dialog.
            editorSettings.Add("preventFlyoutClose", true);

            return new JsonBundle {
                ["tableId"] = column.GetAncestor<DataTable>().Id.ToString(),
                ["id"] = column.Id.ToString(),
                ["name"] = column.Name,
                ["sortMode"] = column.DisplayValueSettings.SortMode.ToString(),
                ["labelExpressionSettings"] = new JsonBundle {
                    ["viewId"] = labelWebView.Id,
                    ["settings"] = editorSettings
                }
            };
        }

        /// <summary>
        /// Dispose of possible managed resource
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                // The nested tray view is disposed only on explicit disposal and then cleared, so
                // a second Dispose call skips it.
                labelWebView?.Dispose();
                labelWebView = null;
            }
            base.Dispose(disposing);
        }

        private void CloseOnDetach() {
            if (Model.IsAttached) {
                return;
            }

            Close();
        }

        private void UpdateSortMode() {
            // The client receives the sort mode by its enum name, the same form SetSortMode parses
            // back.
            string script = Localization.FormatInvariant("Elteno.Data.EditDisplayValuesSettingsControl.updateSortMode('{0}', '{1}');", Id, Model.DisplayValueSettings.SortMode.ToString());
            Update(script);
        }
    }
}
