/*
 * Lets the user pick one managed script of a single script language from a list, see its
 * parameters and enter a value for each. Values are kept in scriptParameterToValue, keyed by
 * parameter, and stay there when another script is selected. A composite trigger rebuilds the
 * script list when the script manager's script collection or any script's definition changes.
 * Selecting a script rebuilds the parameter list. Selecting a parameter loads its value into the
 * value editor, whose edits are written back to the dictionary and raise ConfigurationChanged. A
 * host can preload values with SetActiveManagedScript and read them back with IsValid and
 * CreateManagedScriptArgumentValue; new, edit, delete and import go through dialogs and the script
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using Panel = System.Windows.Forms.Panel;
using System.Text;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Application.Library.LibraryOpenSave;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Forms.Application.Administration;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Forms.Framework.Scripting {

    /// <summary>
    /// Control for editing script managed. Also allows launching the script edit dialog to edit a selected script.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ScriptSelectorControl : UserControl {

        /// <summary>
        /// Raised through OnConfigurationChanged each time the parameter list is rebuilt and each
        /// time a parameter value is edited, so listeners can check IsValid again.
        /// </summary>
        public event EventHandler ConfigurationChanged;

        /// <summary>
        /// Control that edits the value of script arguments.
        /// </summary>
        private readonly ScriptArgumentValueControl scriptArgumentValueControl;
        /// <summary>
        /// Every add, remove and definition change goes through this manager, and its changes
        /// refresh the script list through the trigger registered in the constructor.
        /// </summary>
        private readonly ScriptManager scriptManager;
        /// <summary>
        /// Current values of all script parameters for the currently selected script. If the value is an invalid argument, it stores a ScriptArgumentErrorValue and the value is shown in red color.
        /// </summary>
        private readonly Dictionary<ScriptParameter, object> scriptParameterToValue;
        /// <summary>
        /// Only scripts whose language IsSameLanguageAs this one are listed, and the New button
        /// creates scripts in this language.
        /// </summary>
        private readonly ScriptLanguage scriptLanguage;
        /// <summary>
        /// Holds the trigger subscription made in the constructor; Dispose releases it and sets it
        /// to null so a disposed control is no longer refreshed.
        /// </summary>
        private ExternalEventManager eventManager;

        /// <summary>
        /// Determines if all script parameters have valid values.
        /// </summary>
        public bool IsValid {
            get {
                // With no single script selected the result is false. A script with zero
                // parameters is valid. A parameter counts as invalid when it has no dictionary
                // entry, because TryGetValue then leaves value null. Example: for parameters a and
                // b where only a has a value, b yields null and the result is false.
                if (ManagedScript != null) {
                    foreach (ScriptParameter parameter in ManagedScript.ScriptDefinition.Parameters) {
                        object value;
                        scriptParameterToValue.TryGetValue(parameter, out value);
                        if (value == null || value is ScriptArgumentErrorValue) {
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The current managed script.
        /// </summary>
        public ManagedScriptDefinition ManagedScript {
            get {
                // Tag holds the ManagedScriptDefinition assigned in
                // UpdateAvailableScriptsListView; any count other than exactly one selected item
                // yields null.
                if (availableScriptsListView.SelectedIndices.Count == 1) {
                    return (ManagedScriptDefinition)availableScriptsListView.SelectedItems[0].Tag;
                } else {
                    return null;
                }
            }
        }


        /// <summary>
        /// Creates a new ScriptSelectorControl.
        /// </summary>
        /// <param name="scriptManager"></param>
        /// <param name="scriptLanguage"></param>
        public ScriptSelectorControl(ScriptManager scriptManager, ScriptLanguage scriptLanguage)
            : this() {
            // These fields must be set before UpdateAvailableScriptsListView runs at the end of
            // the constructor, because it reads both of them.
            this.scriptLanguage = scriptLanguage;
            this.scriptManager = scriptManager;

            eventManager = new ExternalEventManager();
            scriptParameterToValue = new Dictionary<ScriptParameter, object>();

            // The first trigger fires when the manager's ManagedScripts property changes, as on
            // add or remove. The second fires when the ScriptDefinition of any
            // ManagedScriptDefinition under the manager is replaced, as after an edit. Either one
            // rebuilds the list.
            var trigger = Trigger.CreateCompositeTrigger(new[]
                                                             {
                                                                 Trigger.CreatePropertyTrigger(scriptManager,
                                                                                                 ScriptManager.PropertyNames.
                                                                                                     ManagedScripts),
                                                                 Trigger.CreateSubTreeTrigger(scriptManager, typeof(ManagedScriptDefinition), ManagedScriptDefinition.PropertyNames.ScriptDefinition)
                                                             });

            eventManager.AddEventHandler(UpdateAvailableScriptsListView, trigger);

            // Reuses this control's manager and language; its ConfigurationChanged is the only
            // path by which edited values reach scriptParameterToValue.
            scriptArgumentValueControl = new ScriptArgumentValueControl(scriptManager, this.scriptLanguage, null, null);
            parameterValueGroupBox.Controls.Add(scriptArgumentValueControl);

            scriptArgumentValueControl.Dock = DockStyle.Fill;
            scriptArgumentValueControl.ConfigurationChanged += ScriptArgumentValueControlConfigurationChanged;

            // Users outside the script author group get an information message. Which of two
            // resource texts they see depends on whether ScriptService reports Forms as the
            // intended client for IronPython202 with the current modules.
            if (!ScriptTrustService.IsMemberOfScriptAuthorGroup()) {
                ModulesService modulesService = scriptManager.Context.GetService<ModulesService>();
                string trustMessage = scriptManager.Context.GetService<ScriptService>().GetIntendedClient(ScriptLanguage.IronPython202, modulesService) == IntendedClient.Forms 
                    ? Properties.Resources.ScriptSelectorControl_ScriptLimitationsInWebOnCloud 
                    : Properties.Resources.ScriptSelectorControl_ScriptsNeedToBeTrustedInLibraryForWeb;
                propertyInfoControl.InformationMessage = trustMessage;
            } else {
                propertyInfoControl.Visible = false;
                tableLayoutPanel.RowStyles[3].Height = 0; // If infoPanel is not visible, add this so that Dock Fill controls in tableLayoutPanel will use all the space.
            }

            // The trigger only reacts to later changes, so the list is filled once here.
            UpdateAvailableScriptsListView();
        }

        /// <summary>
        /// The public constructor chains to this one, so designer controls such as
        /// parameterValueGroupBox exist before the constructor body adds the value editor to them.
        /// </summary>
        private ScriptSelectorControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Hides the parameter value editor and the value column of the parameter list.
        /// </summary>
        public void HideParameterValues() {
            // Collapses row 2 of the table layout, which holds the value group box.
            parameterValueGroupBox.Visible = false;
            tableLayoutPanel.RowStyles[2].Height = 0;
            // Each call removes whichever column is currently last; after one call the value
            // column is gone. UpdateParameterListView still fills sub item 3, but that sub item is
            // no longer shown.
            parametersListView.Columns.RemoveAt(parametersListView.Columns.Count - 1);
        }

        /// <summary>
        /// Creates a ManagedScriptArgumentValue for a specific script parameter from the stored argument value.
        /// </summary>
        /// <param name="scriptParameter"></param>
        /// <returns></returns>
        public ManagedScriptArgumentValue CreateManagedScriptArgumentValue(ScriptParameter scriptParameter) {
            object value;
            // DocumentNode values become node arguments, and a node that is no longer attached is
            // passed on as null. Expression values keep both expression and data table. Any other
            // stored value is wrapped as a literal.
            if (scriptParameterToValue.TryGetValue(scriptParameter, out value)) {
                DocumentNode documentNode = value as DocumentNode;
                if (documentNode != null) {
                    return new ManagedScriptArgumentNodeValue(documentNode.IsAttached ? documentNode : null);
                }
                ScriptArgumentExpressionValue argumentExpression = value as ScriptArgumentExpressionValue;
                if (argumentExpression != null) {
                    return new ManagedScriptArgumentExpressionValue(argumentExpression.Expression, argumentExpression.DataTable);
                }
                return new ManagedScriptArgumentLiteralValue(value);
            }
            // Throws when the parameter has no stored value. Callers can check IsValid first for
            // the selected script's parameters.
            throw ExceptionHelper.Argument("Invalid script parameter '{0}' specified.", scriptParameter.Name);
        }

        /// <summary>
        /// Stores the given argument values for the script's parameters and selects the script.
        /// </summary>
        /// <param name="managedScript"></param>
        /// <param name="scriptArguments"></param>
        public void SetActiveManagedScript(ManagedScriptDefinition managedScript, IDictionary<string, ManagedScriptArgumentValue> scriptArguments) {
            // Only parameters whose names appear in scriptArguments are overwritten; the others
            // keep their current entry. Expression arguments are turned back into
            // ScriptArgumentExpressionValue from InputExpression and TableReference, the reverse
            // of CreateManagedScriptArgumentValue.
            foreach (ScriptParameter parameter in managedScript.ScriptDefinition.Parameters) {
                if (scriptArguments.ContainsKey(parameter.Name)) {
                    ManagedScriptArgumentValue argumentValue = scriptArguments[parameter.Name];
                    ManagedScriptArgumentExpressionValue expressionValue = argumentValue as ManagedScriptArgumentExpressionValue;
                    if (expressionValue != null) {
                        ManagedExpression expression = expressionValue.Expression;
                        scriptParameterToValue[parameter] = new ScriptArgumentExpressionValue(expression.InputExpression, expression.TableReference);
                    } else {
                        scriptParameterToValue[parameter] = argumentValue.Value;
                    }
                }
            }
            // Values are stored even when the script is not in the list, for example when its
            // language differs; in that case nothing is selected. A match raises
            // SelectedIndexChanged, which rebuilds the parameter list from the values just stored.
            foreach (ListViewItem item in availableScriptsListView.Items) {
                if (item.Tag == managedScript) {
                    availableScriptsListView.SelectedIndices.Clear();
                    availableScriptsListView.SelectedIndices.Add(item.Index);
                    item.EnsureVisible();
                    return;
                }
            }
        }

        protected override void Dispose(bool disposing) {
            // Releasing the event manager first stops trigger callbacks into controls that
            // base.Dispose is about to tear down.
            if (disposing && eventManager != null) {
                eventManager.Dispose();
                eventManager = null;
            }

            if(disposing && components != null) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);

            // A selection made before the control was shown may not have scrolled into view, so it
            // is scrolled to again once the control has loaded and been laid out.
            if (availableScriptsListView.SelectedItems.Count > 0) {
                availableScriptsListView.SelectedItems[0].EnsureVisible();
            }
        }

        private void AvailableScriptsListViewSelectedIndexChanged(object sender, EventArgs e) {
            // Edit and delete need exactly one selected script. Rebuilding the parameter list also
            // raises ConfigurationChanged.
            bool available = availableScriptsListView.SelectedItems.Count == 1;
            editButton.Enabled = available;
            deleteButton.Enabled = available;
            UpdateParameterListView();
        }

        private void DeleteButtonClick(object sender, EventArgs e) {
            if (availableScriptsListView.SelectedItems.Count == 1) {
                ManagedScriptDefinition script = (ManagedScriptDefinition)availableScriptsListView.SelectedItems[0].Tag;
                // Nothing is removed unless the user confirms. Removal changes ManagedScripts, and
                // the trigger then rebuilds the list.
                if (DataFormsUtilities.GetConfirmation(this, Properties.Resources.ScriptSelectorControl_DeleteScriptConfirmation)) {
                    scriptManager.Remove(script);
                }
            }
        }

        private void ManageTrustButtonClick(object sender, EventArgs eventArgs) {
            // The dialog gets the analysis application from the manager's services and uses the
            // form hosting this control as owner.
            ManageTrustDialog.Show(scriptManager.RequireService<Elteno.Dxp.Application.AnalysisApplication>(), null, FindForm());
        }

        private void EditButtonClick(object sender, EventArgs e) {
            EditActiveScript();
        }

        private void AvailableScriptsListViewDoubleClick(object sender, EventArgs e) {
            EditActiveScript();
        }

        private void ImportButtonClick(object sender, EventArgs e) {
            ConnectivityService connectivityService = scriptManager.Context.GetService<ConnectivityService>();
            // Importing from the library needs a connection, so that menu item is enabled only
            // while ConnectivityService reports online. It is checked again each time the menu
            // opens.
            importFromLibraryToolStripMenuItem.Enabled = connectivityService.IsOnline;
            // Opens the menu just below the button's lower edge.
            importContextMenuStrip.Show(importButton, 0, importButton.Height);
        }

        private void ImportFromFileToolStripMenuItemClick(object sender, EventArgs e) {
            // The chosen file is handed to ImportScriptsFromFileCallback. The filter lists
            // analysis document types from the user-level persistence manager.
            LoadFileHelper.LoadFile(Properties.Resources.ImportScriptsFromEltenoAnalysisFile,
                                    LoadFileHelper.GetFileExtensionFilter(
                                        DocumentTypes.Analysis, true, scriptManager.GetService<UserLevelPersistenceManager>()),
                                    null,
                                    null,
                                    null,
                                    ImportScriptsFromFileCallback,
                                    "211000",
                                    null);
        }

        private void ImportFromLibraryToolStripMenuItemClick(object sender, EventArgs e) {
            try {
                // Only analysis items are offered in the library dialog, and the selection is
                // checked again after it closes.
                IList<InternalLibraryItemType> libraryItemTypes = new List<InternalLibraryItemType>();
                libraryItemTypes.Add(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AnalysisDxp));
                var libraryManager = scriptManager.Context.GetService<InternalLibraryManager>();
                var internalInformationModelManager = scriptManager.Context.GetService<InternalInformationModelManager>();
                var preferenceManager = scriptManager.Context.GetService<PreferenceManager>();
                using (LibraryOpenDialog openDialog = new LibraryOpenDialog(libraryManager, internalInformationModelManager, preferenceManager, libraryItemTypes)) {
                    try {
                        if (openDialog.ShowDialog(this) != DialogResult.OK) {
                            return;
                        }
                    } catch (InvalidOperationException) {
                        // An InvalidOperationException from showing the dialog is treated like a
                        // cancel: nothing is imported and no message is shown.
                        return;
                    }
                    // Only the first selected entry is used.
                    if (openDialog.SelectedEntries[0].ItemType.Type != InternalLibraryItemType.KnownType.AnalysisDxp) {
                        return;
                    }
                    LibraryEntry entry = openDialog.SelectedEntries[0];

                    string fileName = null;
                    try {
                        // LoadContent returns a local file name. The finally block deletes that
                        // file whether the import succeeds or throws.
                        fileName = libraryManager.LoadContent(entry);
                        ImportScriptsFromFile(fileName);
                    } finally {
                        if(fileName != null) {
                            InternalIOUtilities.TryDeleteFile(fileName);
                        }
                    }
                }
            } catch(LibraryException exception) {
                var summary = Localization.Format(Properties.Resources.AdminFailedActionStartForm, Properties.Resources.LibraryTitle);
                var text = exception.Message;
                // When the library reports that the client is offline, a localized offline message
                // replaces the exception text. Either way the error is shown to the user and
                // logged.
                if(exception.FaultCode == LibraryExceptionFaultCode.ClientIsOffline) {
                    text = Properties.Resources.LibraryClientOfflineMessage;
                }
                ErrorDialog.ShowDialog(summary, text, exception);
                AdministrationHandler.Log.Error(text, exception);
            }
        }

        private void ImportScriptsFromFile(string fileName) {
            using (Stream stream = File.OpenRead(fileName)) {
                // Only the resource named EmbeddedScripts.xml is read, and its stream is passed to
                // ReadAndAddScripts. A false result, meaning the file holds no such resource, is
                // reported to the user as a file without scripts.
                if (!DxpDocumentFileReader.TryReadEmbeddedResourceByName("EmbeddedScripts.xml", stream, ReadAndAddScripts)) {
                    MessageBoxUtilities.ShowLocalizedInformation(this, Properties.Resources.TheSelectedFileDoesNotContainAnyScripts);
                }
            }
        }

        private void ImportScriptsFromFileCallback(LoadFileHelper.LoadCallbackParameters parameters) {
            // Adapter so LoadFileHelper can call the shared import path with the chosen file name.
            ImportScriptsFromFile(parameters.Filename);
        }
 
        private void NewButtonClick(object sender, EventArgs e) {
            // A new script starts from the dialog's content and the current parameter values. The
            // empty argument dictionary selects the new script without overwriting any stored
            // value.
            using (var dialog = new ScriptEditDialog(scriptManager, scriptLanguage)) {
                if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK) {
                    ScriptDefinition definition = dialog.CreateNewScriptDefinition(scriptParameterToValue);
                    ManagedScriptDefinition managedScript = scriptManager.Add(definition);
                    Dictionary<string, ManagedScriptArgumentValue> arguments = new Dictionary<string, ManagedScriptArgumentValue>();
                    SetActiveManagedScript(managedScript, arguments);
                }
            }
        }

        private void OnConfigurationChanged() {
            // Copies nothing; it raises the event only when at least one handler is attached.
            if(ConfigurationChanged != null) {
                ConfigurationChanged(this, EventArgs.Empty);
            }
        }

        private void ParametersListViewSelectedIndexChanged(object sender, EventArgs e) {
            // The value editor is enabled only while exactly one parameter is selected. A
            // parameter with no stored value is loaded with null.
            parameterValueGroupBox.Enabled = (parametersListView.SelectedIndices.Count == 1);
            if (parameterValueGroupBox.Enabled) {
                ScriptParameter parameter = (ScriptParameter)parametersListView.SelectedItems[0].Tag;
                object value;
                scriptParameterToValue.TryGetValue(parameter, out value);
                scriptArgumentValueControl.SetTypeAndValue(parameter.Type, value);
            }
        }

        private void ReadAndAddScripts(Stream stream) {
            // Duplicates are detected by comparing the script's Hash with the hashes of existing
            // scripts.
            Dictionary<Guid, ScriptDefinition> embeddedScripts = ScriptManager.ReadEmbeddedScriptDefinitions(stream);

            // Remove duplicated scripts
            Set<string> scripts = new Set<string>();
            foreach (ScriptDefinition definition in scriptManager.GetScripts()) {
                scripts.Add(definition.Hash);
            }
            List<ScriptDefinition> duplicates = new List<ScriptDefinition>();
            var notificationService = scriptManager.Context.GetService<NotificationService>();
            int initialListViewItemsCount = availableScriptsListView.Items.Count;
            int importedScriptsCount = 0;

            // All additions run in one transaction. Each imported hash is added to the set, so two
            // identical scripts in the same file import once and the second one counts as a
            // duplicate. Example: three scripts, one matching an existing hash, gives two imported
            // and one duplicate.
            scriptManager.Transactions.ExecuteTransaction(() => {
                foreach (ScriptDefinition definition in embeddedScripts.Values) {
                    if (scripts.Contains(definition.Hash)) {
                        duplicates.Add(definition);
                    } else {
                        scriptManager.Add(definition);
                        importedScriptsCount++;
                        scripts.Add(definition.Hash);
                    }
                }
            });

            // Ignored scripts are listed by name, each indented by two spaces, in an information
            // notification whose summary includes the duplicate count.
            if (duplicates.Count > 0) {
                string summary = Localization.Format(Properties.Resources.FoundAndIgnoredDuplicateScriptsDuringImport, duplicates.Count);
                StringBuilder text = new StringBuilder(Properties.Resources.TheFollowingScriptsHaveBeenIgnored);
                text.AppendLine();
                foreach (ScriptDefinition definition in duplicates) {
                    text.Append("  ");
                    text.AppendLine(definition.Name);
                }
				notificationService.AddInformationNotification(Properties.Resources.IgnoredImportOfDuplicateScripts, summary, text.ToString());
            }

            // Select the first imported item so user can see that something was actually imported.
            if (availableScriptsListView.Items.Count > initialListViewItemsCount) {
                // The index is the first position past the old item count, as the list grows when
                // scripts are added.
                availableScriptsListView.SelectedIndices.Clear();
                availableScriptsListView.SelectedIndices.Add(initialListViewItemsCount);
                availableScriptsListView.Items[initialListViewItemsCount].EnsureVisible();
            }
			
            // The final message reports both counts, including when nothing new was imported.
            MessageBoxUtilities.ShowLocalizedInformation(this, Properties.Resources.ScriptImportSuccessful, importedScriptsCount, duplicates.Count);
        }

        private void ScriptArgumentValueControlConfigurationChanged(object sender, EventArgs e) {
            // Passes both the display text and the raw value from the editor, because the list
            // shows the text while the dictionary stores the value.
            UpdateSelectedParameterValue(scriptArgumentValueControl.ArgumentValueDisplayString, scriptArgumentValueControl.ArgumentValue);
        }

        /// <summary>
        /// Activates the specified script.
        /// </summary>
        /// <param name="script"></param>
        private void SelectScript(ManagedScriptDefinition script) {
            // The index is counted by hand while walking the items. The current selection is not
            // cleared here; the list allows only one selected item.
            int index = 0;
            foreach (ListViewItem item in availableScriptsListView.Items) {
                if (item.Tag == script) {
                    availableScriptsListView.SelectedIndices.Add(index);
                    item.EnsureVisible();
                    return;
                }
                index++;
            }
        }

        /// <summary>
        /// Updates the available scripts listview and reselects the previously selected script.
        /// </summary>
        private void UpdateAvailableScriptsListView() {
            // Store current selection so it can be reselected.
            ManagedScriptDefinition selectedScriptToPreserve = null;
            // The selection is kept by object reference, so a script whose ManagedScriptDefinition
            // object is unchanged stays selected after the rebuild.
            if (availableScriptsListView.SelectedIndices.Count > 0) {
                selectedScriptToPreserve = (ManagedScriptDefinition)availableScriptsListView.SelectedItems[0].Tag;
            }
            availableScriptsListView.Items.Clear();
            foreach (ManagedScriptDefinition script in scriptManager.GetManagedScripts().Where(s => scriptLanguage.IsSameLanguageAs(s.ScriptDefinition.Language))) {
                // Third column. Not trusted in the library and not approved by the user gives "not
                // trusted". Approved by the user, but the user is not a script author, gives
                // "trusted by you". Otherwise the text is empty, and for IronPython it becomes the
                // script's language display string instead.
                string trusted = string.Empty;
                if(!script.IsTrustedInLibrary()) {
                    if (!script.IsApprovedByCurrentUser()) {
                        trusted = Properties.Resources.ScriptSelectorControl_ScriptNotTrusted;
                    } else if (!ScriptTrustService.IsMemberOfScriptAuthorGroup()) {
                        trusted = Properties.Resources.ScriptSelectorControl_ScriptTrustedByYou;
                    }
                }
                if (string.IsNullOrEmpty(trusted) && scriptLanguage.IsIronPython()) {
                    trusted = script.ScriptDefinition.Language.GetDisplayString();
                }
                var item = new ListViewItem(new[] { script.ScriptDefinition.Name, script.ScriptDefinition.Description, trusted});
                item.Tag = script;
                availableScriptsListView.Items.Add(item);
                // Reselecting the script raises SelectedIndexChanged, which also rebuilds the
                // parameter list.
                if (script == selectedScriptToPreserve) {
                    availableScriptsListView.SelectedIndices.Add(item.Index);
                    item.EnsureVisible();
                }
            }
            // Called even when nothing is selected, so the parameter list is cleared and
            // ConfigurationChanged is raised after every refresh.
            UpdateParameterListView();
        }

        private void UpdateParameterListView() {
            parametersListView.Items.Clear();
            // The value editor stays disabled until a parameter is selected in the rebuilt list.
            parameterValueGroupBox.Enabled = false;
            if (availableScriptsListView.SelectedItems.Count == 1) {
                foreach (ScriptParameter scriptParameter in ((ManagedScriptDefinition)availableScriptsListView.SelectedItems[0].Tag).ScriptDefinition.Parameters) {
                    string valueString = string.Empty;
                    object value;
                    if (scriptParameterToValue.TryGetValue(scriptParameter, out value)) {
                        // Parameters without a stored value show an empty value cell.
                        valueString = ScriptArgumentValueControl.GetDisplayString(scriptParameter.Type, value);
                    }
                    ListViewItem item = new ListViewItem(new[] { scriptParameter.Name, scriptParameter.Description, scriptParameter.Type.Name, valueString });
                    // Without this, the item's style would override the red colour set on the
                    // value sub item.
                    item.UseItemStyleForSubItems = false;
                    item.Tag = scriptParameter;
                    if (value is ScriptArgumentErrorValue) {
                        item.SubItems[3].ForeColor = Color.Red;
                    }
                    parametersListView.Items.Add(item);
                }
            }
            // Raised even when nothing is selected, so listeners see IsValid turn false.
            OnConfigurationChanged();
        }

        private void UpdateSelectedParameterValue(string text, object value) {
            // Edits arriving with no single parameter selected are dropped.
            if (parametersListView.SelectedIndices.Count != 1) {
                return;
            }
            ListViewItem item = parametersListView.SelectedItems[0];
            item.SubItems[3].Text = text;
            ScriptParameter scriptParameter = (ScriptParameter)item.Tag;
            // The value is stored even when it is an error value, which is how IsValid learns the
            // argument is invalid.
            scriptParameterToValue[scriptParameter] = value;
            if (value is ScriptArgumentErrorValue) {
                item.SubItems[3].ForeColor = Color.Red;
            } else {
                // Setting black explicitly resets the colour once an error value has been
                // corrected.
                item.SubItems[3].ForeColor = Color.Black;
            }
            OnConfigurationChanged();
        }

        /// <summary>
        /// Shows the edit script dialog for the currently selected script.
        /// </summary>
        private void EditActiveScript() {
            if (availableScriptsListView.SelectedItems.Count != 1) {
                return;
            }
            var managedScript = (ManagedScriptDefinition)availableScriptsListView.SelectedItems[0].Tag;

            // The dialog works on the selected script and the shared value dictionary.
            using (var dialog = new ScriptEditDialog(managedScript, scriptManager, scriptParameterToValue)) {
                if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK) {
                    // A new script is added and selected, and the original is left unchanged.
                    // Otherwise the selected script's definition is replaced. That replacement
                    // fires the subtree trigger and rebuilds the list.
                    if (dialog.CreateNewScript) {
                        ScriptDefinition definition = dialog.CreateNewScriptDefinition(scriptParameterToValue);
                        ManagedScriptDefinition newManagedScript = scriptManager.Add(definition);
                        SelectScript(newManagedScript);
                    } else {
                        ScriptDefinition updatedDefinition = dialog.CreateNewScriptDefinitionForEditedScript(managedScript.ScriptDefinition, scriptParameterToValue);
                        managedScript.ScriptDefinition = updatedDefinition;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the layout from localized resources. The table rows are scripts (0), parameters
        /// (1), value editor (2) and information panel (3); the row indices used in the constructor
        /// and in HideParameterValues depend on this order.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScriptSelectorControl));
            this.label1 = new System.Windows.Forms.Label();
            this.availableScriptsListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.newButton = new System.Windows.Forms.Button();
            this.editButton = new System.Windows.Forms.Button();
            this.deleteButton = new System.Windows.Forms.Button();
            this.parametersListView = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.parametersListViewLabel = new System.Windows.Forms.Label();
            this.parameterValueGroupBox = new System.Windows.Forms.GroupBox();
            this.importButton = new System.Windows.Forms.Button();
            this.importContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.importFromFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importFromLibraryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manageTrustButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.parametersPanel = new System.Windows.Forms.Panel();
            this.availableScriptsPanel = new System.Windows.Forms.Panel();
            this.infoPanel = new System.Windows.Forms.Panel();
            this.propertyInfoControl = new Elteno.Dxp.Forms.Visuals.Plots.PropertyInfoControl();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.importContextMenuStrip.SuspendLayout();
            this.tableLayoutPanel.SuspendLayout();
            this.parametersPanel.SuspendLayout();
            this.availableScriptsPanel.SuspendLayout();
            this.infoPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // availableScriptsListView
            // 
            resources.ApplyResources(this.availableScriptsListView, "availableScriptsListView");
            this.availableScriptsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader7});
            this.availableScriptsListView.FullRowSelect = true;
            this.availableScriptsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.availableScriptsListView.HideSelection = false;
            this.availableScriptsListView.MultiSelect = false;
            this.availableScriptsListView.Name = "availableScriptsListView";
            this.availableScriptsListView.ShowItemToolTips = true;
            this.availableScriptsListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.availableScriptsListView.UseCompatibleStateImageBehavior = false;
            this.availableScriptsListView.View = System.Windows.Forms.View.Details;
            this.availableScriptsListView.SelectedIndexChanged += new System.EventHandler(this.AvailableScriptsListViewSelectedIndexChanged);
            this.availableScriptsListView.DoubleClick += new System.EventHandler(this.AvailableScriptsListViewDoubleClick);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // columnHeader7
            // 
            resources.ApplyResources(this.columnHeader7, "columnHeader7");
            // 
            // newButton
            // 
            resources.ApplyResources(this.newButton, "newButton");
            this.newButton.Name = "newButton";
            this.newButton.UseVisualStyleBackColor = true;
            this.newButton.Click += new System.EventHandler(this.NewButtonClick);
            // 
            // editButton
            // 
            resources.ApplyResources(this.editButton, "editButton");
            this.editButton.Name = "editButton";
            this.editButton.UseVisualStyleBackColor = true;
            this.editButton.Click += new System.EventHandler(this.EditButtonClick);
            // 
            // deleteButton
            // 
            resources.ApplyResources(this.deleteButton, "deleteButton");
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.DeleteButtonClick);
            // 
            // parametersListView
            // 
            resources.ApplyResources(this.parametersListView, "parametersListView");
            this.parametersListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5,
            this.columnHeader6});
            this.parametersListView.FullRowSelect = true;
            this.parametersListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.parametersListView.HideSelection = false;
            this.parametersListView.MultiSelect = false;
            this.parametersListView.Name = "parametersListView";
            this.parametersListView.UseCompatibleStateImageBehavior = false;
            this.parametersListView.View = System.Windows.Forms.View.Details;
            this.parametersListView.SelectedIndexChanged += new System.EventHandler(this.ParametersListViewSelectedIndexChanged);
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // columnHeader4
            // 
            resources.ApplyResources(this.columnHeader4, "columnHeader4");
            // 
            // columnHeader5
            // 
            resources.ApplyResources(this.columnHeader5, "columnHeader5");
            // 
            // columnHeader6
            // 
            resources.ApplyResources(this.columnHeader6, "columnHeader6");
            // 
            // parametersListViewLabel
            // 
            resources.ApplyResources(this.parametersListViewLabel, "parametersListViewLabel");
            this.parametersListViewLabel.Name = "parametersListViewLabel";
            // 
            // parameterValueGroupBox
            // 
            resources.ApplyResources(this.parameterValueGroupBox, "parameterValueGroupBox");
            this.parameterValueGroupBox.Name = "parameterValueGroupBox";
            this.parameterValueGroupBox.TabStop = false;
            // 
            // importButton
            // 
            resources.ApplyResources(this.importButton, "importButton");
            this.importButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
            this.importButton.Name = "importButton";
            this.importButton.UseVisualStyleBackColor = true;
            this.importButton.Click += new System.EventHandler(this.ImportButtonClick);
            // 
            // importContextMenuStrip
            // 
            this.importContextMenuStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.importContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.importFromFileToolStripMenuItem,
            this.importFromLibraryToolStripMenuItem});
            this.importContextMenuStrip.Name = "contextMenuStrip1";
            resources.ApplyResources(this.importContextMenuStrip, "importContextMenuStrip");
            // 
            // importFromFileToolStripMenuItem
            // 
            this.importFromFileToolStripMenuItem.Name = "importFromFileToolStripMenuItem";
            resources.ApplyResources(this.importFromFileToolStripMenuItem, "importFromFileToolStripMenuItem");
            this.importFromFileToolStripMenuItem.Click += new System.EventHandler(this.ImportFromFileToolStripMenuItemClick);
            // 
            // importFromLibraryToolStripMenuItem
            // 
            this.importFromLibraryToolStripMenuItem.Name = "importFromLibraryToolStripMenuItem";
            resources.ApplyResources(this.importFromLibraryToolStripMenuItem, "importFromLibraryToolStripMenuItem");
            this.importFromLibraryToolStripMenuItem.Click += new System.EventHandler(this.ImportFromLibraryToolStripMenuItemClick);
            // 
            // manageTrustButton
            // 
            resources.ApplyResources(this.manageTrustButton, "manageTrustButton");
            this.manageTrustButton.Name = "manageTrustButton";
            this.manageTrustButton.UseVisualStyleBackColor = true;
            this.manageTrustButton.Click += new System.EventHandler(this.ManageTrustButtonClick);
            // 
            // tableLayoutPanel
            // 
            resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
            this.tableLayoutPanel.Controls.Add(this.parameterValueGroupBox, 0, 2);
            this.tableLayoutPanel.Controls.Add(this.parametersPanel, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.availableScriptsPanel, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.infoPanel, 0, 3);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            // 
            // parametersPanel
            // 
            resources.ApplyResources(this.parametersPanel, "parametersPanel");
            this.parametersPanel.Controls.Add(this.parametersListViewLabel);
            this.parametersPanel.Controls.Add(this.parametersListView);
            this.parametersPanel.Name = "parametersPanel";
            // 
            // availableScriptsPanel
            // 
            resources.ApplyResources(this.availableScriptsPanel, "availableScriptsPanel");
            this.availableScriptsPanel.Controls.Add(this.label1);
            this.availableScriptsPanel.Controls.Add(this.availableScriptsListView);
            this.availableScriptsPanel.Controls.Add(this.manageTrustButton);
            this.availableScriptsPanel.Controls.Add(this.newButton);
            this.availableScriptsPanel.Controls.Add(this.importButton);
            this.availableScriptsPanel.Controls.Add(this.editButton);
            this.availableScriptsPanel.Controls.Add(this.deleteButton);
            this.availableScriptsPanel.Name = "availableScriptsPanel";
            // 
            // infoPanel
            // 
            resources.ApplyResources(this.infoPanel, "infoPanel");
            this.infoPanel.Controls.Add(this.propertyInfoControl);
            this.infoPanel.Name = "infoPanel";
            // 
            // propertyInfoControl
            // 
            resources.ApplyResources(this.propertyInfoControl, "propertyInfoControl");
            this.propertyInfoControl.InformationMessage = "";
            this.propertyInfoControl.Name = "propertyInfoControl";
            // 
            // dataGridViewTextBoxColumn1
            // 
            resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn2
            // 
            resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            // 
            // ScriptSelectorControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "ScriptSelectorControl";
            this.importContextMenuStrip.ResumeLayout(false);
            this.tableLayoutPanel.ResumeLayout(false);
            this.parametersPanel.ResumeLayout(false);
            this.parametersPanel.PerformLayout();
            this.availableScriptsPanel.ResumeLayout(false);
            this.availableScriptsPanel.PerformLayout();
            this.infoPanel.ResumeLayout(false);
            this.infoPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Container for designer components such as the import menu; it is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Label label1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        /// <summary>
        /// Each item's Tag holds its ManagedScriptDefinition. Sorting is ascending, so item
        /// positions follow the names shown rather than insertion order.
        /// </summary>
        private ListView availableScriptsListView;
        private Button newButton;
        private Button editButton;
        private Button deleteButton;
        /// <summary>
        /// Each item's Tag holds its ScriptParameter. The columns are name, description, type name
        /// and value, so sub item 3 is the value cell.
        /// </summary>
        private ListView parametersListView;
        private Label parametersListViewLabel;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private GroupBox parameterValueGroupBox;
        private ColumnHeader columnHeader6;
        private ColumnHeader columnHeader7;
        private Button importButton;

        private ContextMenuStrip importContextMenuStrip;
        private ToolStripMenuItem importFromFileToolStripMenuItem;
        private ToolStripMenuItem importFromLibraryToolStripMenuItem;
        private Button manageTrustButton;
        private TableLayoutPanel tableLayoutPanel;
        private Panel parametersPanel;
        private Panel availableScriptsPanel;
        private Panel infoPanel;
        /// <summary>
        /// Shows the trust message to users outside the script author group; for script authors it
        /// is hidden and its table row collapsed.
        /// </summary>
        private Elteno.Dxp.Forms.Visuals.Plots.PropertyInfoControl propertyInfoControl;
    }
}
