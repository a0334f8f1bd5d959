/*
 * Presents a Windows Forms dialog that edits an existing data function's definition by choosing an
 * executor type and hosting that type's settings control. The constructor fills the type combo box
 * with one definition model per enabled executor from the FunctionExecutorRegistry.
 * OpenFunctionDefinition then selects or creates the matching model, loads the definition into it
 * and shows its view in the settings panel. Edits in the view or a type switch mark the dialog
 * dirty, and SetSaveButtonEnabledState recomputes whether Save is allowed and which error to show.
 * Saving builds a new definition from the selected model and sets it on the data function, and
 * closing asks about unsaved changes; saving reads dataFunction, so OpenFunctionDefinition is
 * expected to run before it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using Panel = System.Windows.Forms.Panel;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
    /// <summary>
    /// Call an external function as a data function.
    /// </summary>
    internal class DataFunctionEditDefinition : Form
    {
        private readonly AnalysisApplication context;
        private readonly DataFunctionActionLogContext logContext;
        private readonly ConnectivityService connectivityService;
        /// <summary>
        /// The function being edited; null until OpenFunctionDefinition assigns it, and reset to
        /// null once the form is allowed to close while the function is still attached.
        /// </summary>
        private DataFunction dataFunction;
        /// <summary>
        /// Set by view edits and type switches, and cleared after opening and after a successful
        /// save; together with model validity it decides whether Save is enabled and whether
        /// closing prompts.
        /// </summary>
        private bool isDirty;
        private IContainer components;
        private Label typeLabel;
        private ComboBox ServiceTypeComboBox;
        private Panel ServiceSettingsPanel;
        private Button helpButton;
        private Button CloseButton;
        private Label nameLabel;
        private TextBox NameTextBox;
        private Button SaveButton;
        private DxpHelpProvider helpProvider;
        private Panel errorProviderPanel;
        private ErrorProvider errorProvider;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DataFunctionEditDefinition"/> class.
        /// </summary>
        /// <param name="context">The analysis application context.</param>
        /// <param name="logContext">The action log context.</param>
        public DataFunctionEditDefinition(AnalysisApplication context, DataFunctionActionLogContext logContext) : this()
        {
            this.context = context;
            this.logContext = logContext;

            // The subscription is removed in Dispose; the handler only re-evaluates the Save state
            // when server availability changes.
            this.connectivityService = this.context.GetService<ConnectivityService>();
            this.connectivityService.ServerAvailabilityChanged += this.ConnectivityServiceOnServerAvailabilityChanged;
            

            // The combo box must be populated before the Save state is computed, because that
            // computation reads the selected model; with isDirty false, Save starts disabled.
            this.isDirty = false;
            this.PopulateServiceTypeComboBox();
            this.SetSaveButtonEnabledState();
        }

        /// <summary>
        /// Builds the designer controls; the public constructor chains here through this() so the
        /// controls exist before the service and combo box are touched.
        /// </summary>
        private DataFunctionEditDefinition()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A flag to indicate whether there are any available data function executors.
        /// </summary>
        internal bool HasExecutors
        {
            get
            {
                // Counts combo items, which are the enabled executors found at construction plus
                // any model OpenFunctionDefinition had to add for a disabled type.
                return this.ServiceTypeComboBox.Items.Count > 0;
            }
        }

        /// <summary>
        /// A flag to indicate whether the dialog is currently editing an existing data function.
        /// </summary>
        internal bool IsEditingDataFunction()
        {
            return this.dataFunction != null;
        }

        /// <summary>
        /// A flag to indicate whether the dialog is currently editing an existing specific data function.
        /// </summary>
        /// <param name="dataFunctionToCheck">The data function to check if it's currently being edited.</param>
        internal bool IsEditingSpecifiedDataFunction(DataFunction dataFunctionToCheck)
        {
            // Uses static object.Equals, so two nulls compare equal, meaning it returns true for
            // null when nothing is open.
            return Equals(dataFunctionToCheck, this.dataFunction);
        }

        /// <summary>
        /// Opens an existing function definition for editing.
        /// </summary>
        /// <param name="dataFunctionToOpen">The function definition to open.</param>
        internal void OpenFunctionDefinition(DataFunction dataFunctionToOpen)
        {
            this.dataFunction = dataFunctionToOpen;
            // When the registry cannot create a model for the stored type, nothing else happens:
            // the name, selection and panel stay as they were, although dataFunction is already
            // assigned.
            if (this.ServiceTypeExists(this.dataFunction.DataFunctionDefinition.ServiceType))
            {
                // Must find or recreate a FunctionDefinitionModel which is compatible with the provided definition.
                FunctionDefinitionModel model = null;
                this.NameTextBox.Text = this.dataFunction.DataFunctionDefinition.DisplayName;

                // Look in list of items in ServiceTypeComboBox..
                foreach (object item in this.ServiceTypeComboBox.Items)
                {
                    FunctionDefinitionModel m = (FunctionDefinitionModel)item;
                    // Matches by service type identity, so the first combo item of that type is
                    // reused and keeps whatever state it already holds.
                    if (m.ServiceType == this.dataFunction.DataFunctionDefinition.ServiceType)
                    {
                        this.ServiceTypeComboBox.SelectedItem = item;

                        model = m;
                        break;
                    }
                }

                // The type is known to the registry but was filtered out of the list, for example
                // because its executor is not enabled, so a model is created and appended as a new
                // item.
                if (model == null)
                {
                    // Not found among the existing items in the combobox. Try to matching a model in the registry.
                    var registry = this.context.GetService<FunctionExecutorRegistry>();
                    if (!registry.TryCreateFunctionDefinitionModel(this.dataFunction.DataFunctionDefinition.ServiceType, this.context.ImportContext, out model))
                    {
                        // Leaves the dialog with the name filled in but no settings view when the
                        // model cannot be created with the application's import context.
                        return;
                    }

                    var newItemIndex = this.ServiceTypeComboBox.Items.Add(model);
                    this.ServiceTypeComboBox.SelectedIndex = newItemIndex;
                }

                // The definition is loaded into the model first so the view created next reflects
                // its values.
                model.Open(this.dataFunction.DataFunctionDefinition);
                this.AddProviderControl(model);

                // Loading a definition is not a user edit, so the flag is cleared and Save stays
                // disabled until the view raises UIChanged.
                this.isDirty = false;

                this.SetSaveButtonEnabledState();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }

                if (this.connectivityService != null)
                {
                    // Detaching here stops the long-lived service from holding a delegate that
                    // points at this form after it is disposed.
                    this.connectivityService.ServerAvailabilityChanged -= this.ConnectivityServiceOnServerAvailabilityChanged;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Adds a model only when the executor for the identifier is found, reports itself enabled
        /// for this application and yields a model; any identifier failing one of these checks is
        /// skipped without notice.
        /// </summary>
        private void PopulateServiceTypeComboBox()
        {
            var registry = this.context.GetService<FunctionExecutorRegistry>();
            foreach (var typeIdentifier in registry.RegisteredFunctionExecutorTypeIdentifiers)
            {
                IFunctionExecutor executor;
                FunctionDefinitionModel model;
                if (registry.TryGetFunctionProvider(typeIdentifier, out executor) && executor.IsEnabled(this.context)
                    && registry.TryCreateFunctionDefinitionModel(typeIdentifier, this.context.ImportContext, out model))
                {
                    this.ServiceTypeComboBox.Items.Add(model);
                }
            }

            // Preselects the first entry so a model is always selected whenever at least one
            // executor exists.
            if (this.ServiceTypeComboBox.SelectedItem == null && this.HasExecutors)
            {
                this.ServiceTypeComboBox.SelectedIndex = 0;
            }
        }

        private bool ServiceTypeExists(Elteno.Dxp.Framework.DocumentModel.TypeIdentifier typeIdentifier)
        {
            var registry = this.context.GetService<FunctionExecutorRegistry>();
            FunctionDefinitionModel model;

            // Only probes whether the registry can create a model for the type; a null import
            // context is passed and the created model is thrown away.
            return registry.TryCreateFunctionDefinitionModel(typeIdentifier, (ImportContext)null, out model);
        }

        private void AddProviderControl(FunctionDefinitionModel model)
        {
            // Clear and dispose the old controls
            foreach (Control control in this.ServiceSettingsPanel.Controls)
            {
                ((BaseRegisterFunctionControl)control).UIChanged -= this.RegisterFunctionControl_UIChanged;
                // Every child of the panel is treated as a view added by this method, so the
                // UIChanged handler is detached before disposal to stop old views from marking the
                // dialog dirty.
                control.Dispose();
            }

            this.ServiceSettingsPanel.Controls.Clear();

            BaseRegisterFunctionControl view = null;

            var viewRegistry = context.GetService<ViewRegistry>();
            // The model of the executor specifies the ViewMapping name.
            view = viewRegistry.CreateView<BaseRegisterFunctionControl>(model, model.GetType());
            view.Dock = DockStyle.Fill;
            this.ServiceSettingsPanel.Controls.Add(view);
            // Makes the panel scroll instead of shrinking the view below its minimum size.
            this.ServiceSettingsPanel.AutoScrollMinSize = view.MinimumSize;

            view.UIChanged += this.RegisterFunctionControl_UIChanged;
        }

        private void SetSaveButtonEnabledState()
        {
            FunctionDefinitionModel currentModel = (FunctionDefinitionModel)this.ServiceTypeComboBox.SelectedItem;
            string message = string.Empty;
            // ValidateModel runs only when a model is selected; with no selection the model counts
            // as invalid and the message stays empty.
            bool isModelValid = currentModel != null && currentModel.ValidateModel(out message);
            // Save needs both a valid model and unsaved changes, for example a valid but freshly
            // opened model leaves Save disabled without an error icon.
            this.SaveButton.Enabled = isModelValid && this.isDirty;

            // Clear any potential error message first.
            this.errorProvider.Clear();

            if (!isModelValid)
            {
                // An invalid model with a blank message disables Save without showing an error
                // icon.
                if (!string.IsNullOrWhiteSpace(message))
                {
                    this.errorProvider.SetError(this.errorProviderPanel, message);
                }
            }
        }

        /// <summary>
        /// The result becomes FormClosing's e.Cancel, so true keeps the dialog open and false lets
        /// it close.
        /// </summary>
        private bool AllowUserToSaveOrCancel()
        {
            if (this.isDirty && !this.SaveButton.Enabled)
            {
                // Unsaved changes that cannot be saved: Yes discards them and closes, No keeps the
                // dialog open.
                DialogResult result = MessageBoxUtilities.ShowLocalizedQuestionYesNo(this, Resources.AskToDiscardUnsavableFunctionDefinition);
                if (result == DialogResult.Yes)
                {
                    return false;
                }
                else if (result == DialogResult.No)
                {
                    return true;
                }
            }

            if (this.isDirty && this.SaveButton.Enabled)
            {
                // Unsaved valid changes: Cancel keeps the dialog open, No closes without saving,
                // and Yes saves and stays open only if saving fails.
                switch (MessageBoxUtilities.ShowLocalizedQuestion(this, MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Button1, Resources.SaveDataFunctionDefinitionToAnalysis))
                {
                    case DialogResult.Cancel:
                        // Records Cancel as the dialog result while returning true to keep the
                        // form open.
                        this.DialogResult = DialogResult.Cancel;
                        return true;
                    case DialogResult.Yes:
                        return !this.SaveDataFunctionDefinitionToAnalysis();
                    case DialogResult.No:
                        return false;
                }
            }

            // Reached when there are no unsaved changes or the question returns an unlisted
            // result, and allows closing.
            return false;
        }

        private void ConnectivityServiceOnServerAvailabilityChanged(object sender, EventArgs eventArgs)
        {
            this.SetSaveButtonEnabledState();
        }

        private void RegisterFunctionControl_UIChanged(object sender, EventArgs e)
        {
            this.isDirty = true;
            this.SetSaveButtonEnabledState();
        }

        private void ServiceTypeComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Recreate the model based the selection in the comboBox.
            FunctionDefinitionModel model = (FunctionDefinitionModel)this.ServiceTypeComboBox.SelectedItem;

            // With no open definition the handler does nothing, not even swap the settings view.
            if (this.dataFunction != null && this.dataFunction.DataFunctionDefinition != null)
            {
                // propagate common parameters to the selected type
                model.DisplayName = this.dataFunction.DataFunctionDefinition.DisplayName;
                model.Description = this.dataFunction.DataFunctionDefinition.Description;
                model.AllowCaching = this.dataFunction.DataFunctionDefinition.AllowCaching;

                string package;
                // The package setting is copied only when the old definition has one, so the
                // target model keeps its own value otherwise.
                if (this.dataFunction.DataFunctionDefinition.Settings.TryGetValue("package", out package))
                {
                    // Only overwrite the package setting if there is one in the configuration
                    model.Settings["package"] = package;
                }

                // Script and parameters are carried over only between two different types that are
                // both among the three script executors; any other pair keeps only the common
                // values above.
                if (this.dataFunction.DataFunctionDefinition.ServiceType != model.ServiceType)
                {
                    if (this.dataFunction.DataFunctionDefinition.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.RScriptExecutor)
                        || this.dataFunction.DataFunctionDefinition.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.SPlusScriptExecutor)
                        || this.dataFunction.DataFunctionDefinition.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor))
                    {
                        if (model.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.RScriptExecutor)
                            || model.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.SPlusScriptExecutor)
                            || model.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor))
                        {
                            string script;
                            if (this.dataFunction.DataFunctionDefinition.Settings.TryGetValue("script", out script))
                            {
                                // Only overwrite the script setting if there is one in the configuration
                                model.Settings["script"] = script;
                            }

                            if (this.dataFunction.DataFunctionDefinition.InputParameters != null && this.dataFunction.DataFunctionDefinition.InputParameters.Count > 0)
                            {
                                // The target's inputs are replaced only when the old definition
                                // has at least one, so an empty source leaves the target's
                                // parameters untouched.
                                model.InputParameters.Clear();

                                // When leaving DALDATROScript, 'Currency' is removed from the allowed data types of the parameters.
                                // Display a Warning if a parameter only allows 'Currency' and switch back to the previous executor.
                                foreach (InputParameter parameter in this.dataFunction.DataFunctionDefinition.InputParameters)
                                {
                                    // This applies only when leaving DALDATROScript for another script
                                    // type and the parameter allows Currency.
                                    if (this.dataFunction.DataFunctionDefinition.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor)
                                    && !model.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor)
                                    && parameter.AllowedDataTypes != null && parameter.AllowedDataTypes.Contains(DataType.Currency))
                                    {
                                        // Verify if we only have the 'Currency' parameter transferred. In this case, better to tell the user and stop here.
                                        if (parameter.AllowedDataTypes.Count == 1 && parameter.AllowedDataTypes[0] == DataType.Currency)
                                        {
                                            // Zero means default options; right-to-left forms get
                                            // right-to-left reading and right alignment in the
                                            // warning box.
                                            MessageBoxOptions messageBoxOptions = 0;
                                            if (this.RightToLeft == RightToLeft.Yes)
                                            {
                                                messageBoxOptions = MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign;
                                            }

                                            // Display warning
                                            string message = Localization.Format(Resources.DataFunctionInputParameterCurrencyDataTypeWarning, DataType.Currency.Name, DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor.DisplayName);
                                            string caption = Localization.Format(Resources.DataFunctionInputParameterCurrencyDataTypeWarningCaption);
                                            // The box offers only OK, and on OK the combo returns
                                            // to the item whose type display name matches the
                                            // stored type.
                                            if (MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2, messageBoxOptions) == DialogResult.OK)
                                            {
                                                foreach (FunctionDefinitionModel item in this.ServiceTypeComboBox.Items)
                                                {
                                                    if (item.ServiceType.DisplayName == this.dataFunction.DataFunctionDefinition.ServiceType.DisplayName)
                                                    {
                                                        this.ServiceTypeComboBox.SelectedItem = item;
                                                        // Returns before the dirty flag, the view and the
                                                        // Save state are updated, so the previous view stays
                                                        // on screen.
                                                        return;
                                                    }
                                                }

                                                // Also stops when no item matches the stored type,
                                                // leaving the newly chosen item selected.
                                                return; // stop the model building
                                            }
                                        }

                                        // Transfer the parameter without the 'Currency'
                                        List<DataType> allowedDataType = new List<DataType>();
                                        allowedDataType.AddRange(parameter.AllowedDataTypes);
                                        // Copies the list first so the original parameter's
                                        // allowed types are left unchanged.
                                        allowedDataType.RemoveAll(x => x == DataType.Currency);

                                        // A new parameter is built because only the allowed types
                                        // differ from the original; every other property is passed
                                        // through.
                                        var inputParameter = new InputParameter(parameter.Name, parameter.DisplayName, parameter.ParameterType, parameter.Description, parameter.IsOptional, parameter.Settings, allowedDataType);
                                        model.InputParameters.Add(inputParameter);
                                    }
                                    else
                                    {
                                        // Transfer the input parameter as-is
                                        model.InputParameters.Add(parameter);
                                    }
                                }
                            }

                            if (this.dataFunction.DataFunctionDefinition.OutputParameters != null && this.dataFunction.DataFunctionDefinition.OutputParameters.Count > 0)
                            {
                                // Outputs are replaced only when the old definition has at least
                                // one.
                                model.OutputParameters.Clear();

                                foreach (OutputParameter parameter in this.dataFunction.DataFunctionDefinition.OutputParameters)
                                {
                                    // Output parameters replace whatever the target model
                                    // held before.
                                    model.OutputParameters.Add(parameter);
                                }
                            }
                        }
                    }
                }

                // A type switch counts as an edit even when nothing else was copied.
                this.isDirty = true;
                // add the new control with its data to the UI
                this.AddProviderControl(model);
                this.SetSaveButtonEnabledState();
            }
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            this.SaveDataFunctionDefinitionToAnalysis();
        }

        private bool SaveDataFunctionDefinitionToAnalysis()
        {
            // Returns true only when the definition was set on the data function, which the close
            // prompt uses to decide whether to stay open.
            FunctionDefinitionModel currentModel = (FunctionDefinitionModel)this.ServiceTypeComboBox.SelectedItem;
            if (!DataFunctionsDialog.ValidateParametersInScript(
                this,
                currentModel,
                Resources.DataFunctions_ParametersNotReferedToInScriptQuestionYesNo))
            {
                // Stops when script parameter validation, which can ask the user a question, does
                // not approve saving.
                return false;
            }

            // Check if the function is attached to a document. If it's not then we might have closed the document
            // and then we don't want to open it again.
            if (!this.dataFunction.IsAttached)
            {
                // A detached function is closed without a prompt, because FormClosing asks
                // questions only for attached functions.
                this.Close();
                return false;
            }

            // Build turns the model into a definition, and Set applies it with the log context;
            // after the flag is cleared, the Save button disables again.
            this.dataFunction.Set(currentModel.Build(), this.logContext);
            this.isDirty = false;
            this.SetSaveButtonEnabledState();
            return true;
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            // Opens help with the namespace, navigator and keyword configured on the form itself.
            Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }

        private void FunctionRegisterForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Take care when closing form while editing a attached data function. (The data function might been deleted or unloaded while the form is still open.)
            // If it's not attached then close the form without questions.
            if (this.dataFunction != null && this.dataFunction.IsAttached)
            {
                // Prompts only for an attached function; a detached one closes without any
                // question.
                e.Cancel = this.AllowUserToSaveOrCancel();
                if (!e.Cancel)
                {
                    // Clearing the function makes IsEditingDataFunction false once the dialog is
                    // allowed to close.
                    this.dataFunction = null;
                }
            }
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            // The button also carries DialogResult OK from the designer; Close runs FormClosing,
            // which may still cancel.
            this.Close();
        }

        /// <summary>
        /// Builds the controls from resources; the name box is read-only, Save's DialogResult None
        /// keeps saving from closing the dialog, and the Close button acts as both accept and
        /// cancel button, so Enter and Escape both go through the closing prompt.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DataFunctionEditDefinition));
            this.typeLabel = new Label();
            this.ServiceTypeComboBox = new ComboBox();
            this.ServiceSettingsPanel = new Panel();
            this.helpButton = new Button();
            this.CloseButton = new Button();
            this.nameLabel = new Label();
            this.NameTextBox = new TextBox();
            this.SaveButton = new Button();
            this.helpProvider = new DxpHelpProvider();
            this.errorProviderPanel = new Panel();
            this.errorProvider = new ErrorProvider(this.components);
            ((ISupportInitialize)this.errorProvider).BeginInit();
            this.SuspendLayout();
            // 
            // typeLabel
            // 
            resources.ApplyResources(this.typeLabel, "typeLabel");
            this.helpProvider.SetHelpKeyword(this.typeLabel, resources.GetString("typeLabel.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.typeLabel, (HelpNavigator)resources.GetObject("typeLabel.HelpNavigator"));
            this.typeLabel.Name = "typeLabel";
            this.helpProvider.SetShowHelp(this.typeLabel, (bool)resources.GetObject("typeLabel.ShowHelp"));
            // 
            // ServiceTypeComboBox
            // 
            resources.ApplyResources(this.ServiceTypeComboBox, "ServiceTypeComboBox");
            this.ServiceTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.ServiceTypeComboBox.FormattingEnabled = true;
            this.helpProvider.SetHelpKeyword(this.ServiceTypeComboBox, resources.GetString("ServiceTypeComboBox.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.ServiceTypeComboBox, (HelpNavigator)resources.GetObject("ServiceTypeComboBox.HelpNavigator"));
            this.ServiceTypeComboBox.Name = "ServiceTypeComboBox";
            this.helpProvider.SetShowHelp(this.ServiceTypeComboBox, (bool)resources.GetObject("ServiceTypeComboBox.ShowHelp"));
            this.ServiceTypeComboBox.SelectionChangeCommitted += new EventHandler(this.ServiceTypeComboBox_SelectionChangeCommitted);
            // 
            // ServiceSettingsPanel
            // 
            resources.ApplyResources(this.ServiceSettingsPanel, "ServiceSettingsPanel");
            this.helpProvider.SetHelpKeyword(this.ServiceSettingsPanel, resources.GetString("ServiceSettingsPanel.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.ServiceSettingsPanel, (HelpNavigator)resources.GetObject("ServiceSettingsPanel.HelpNavigator"));
            this.ServiceSettingsPanel.Name = "ServiceSettingsPanel";
            this.helpProvider.SetShowHelp(this.ServiceSettingsPanel, (bool)resources.GetObject("ServiceSettingsPanel.ShowHelp"));
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpProvider.SetHelpKeyword(this.helpButton, resources.GetString("helpButton.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.helpButton, (HelpNavigator)resources.GetObject("helpButton.HelpNavigator"));
            this.helpButton.Name = "helpButton";
            this.helpProvider.SetShowHelp(this.helpButton, (bool)resources.GetObject("helpButton.ShowHelp"));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new EventHandler(this.HelpButton_Click);
            // 
            // CloseButton
            // 
            resources.ApplyResources(this.CloseButton, "CloseButton");
            this.CloseButton.DialogResult = DialogResult.OK;
            this.helpProvider.SetHelpKeyword(this.CloseButton, resources.GetString("CloseButton.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.CloseButton, (HelpNavigator)resources.GetObject("CloseButton.HelpNavigator"));
            this.CloseButton.Name = "CloseButton";
            this.helpProvider.SetShowHelp(this.CloseButton, (bool)resources.GetObject("CloseButton.ShowHelp"));
            this.CloseButton.UseVisualStyleBackColor = true;
            this.CloseButton.Click += new EventHandler(this.CloseButton_Click);
            // 
            // nameLabel
            // 
            resources.ApplyResources(this.nameLabel, "nameLabel");
            this.helpProvider.SetHelpKeyword(this.nameLabel, resources.GetString("nameLabel.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.nameLabel, (HelpNavigator)resources.GetObject("nameLabel.HelpNavigator"));
            this.nameLabel.Name = "nameLabel";
            this.helpProvider.SetShowHelp(this.nameLabel, (bool)resources.GetObject("nameLabel.ShowHelp"));
            // 
            // NameTextBox
            // 
            resources.ApplyResources(this.NameTextBox, "NameTextBox");
            this.helpProvider.SetHelpKeyword(this.NameTextBox, resources.GetString("NameTextBox.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.NameTextBox, (HelpNavigator)resources.GetObject("NameTextBox.HelpNavigator"));
            this.NameTextBox.Name = "NameTextBox";
            this.NameTextBox.ReadOnly = true;
            this.helpProvider.SetShowHelp(this.NameTextBox, (bool)resources.GetObject("NameTextBox.ShowHelp"));
            this.NameTextBox.TabStop = false;
            // 
            // SaveButton
            // 
            resources.ApplyResources(this.SaveButton, "SaveButton");
            this.SaveButton.DialogResult = DialogResult.None;
            this.helpProvider.SetHelpKeyword(this.SaveButton, resources.GetString("SaveButton.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.SaveButton, (HelpNavigator)resources.GetObject("SaveButton.HelpNavigator"));
            this.SaveButton.Name = "SaveButton";
            this.helpProvider.SetShowHelp(this.SaveButton, (bool)resources.GetObject("SaveButton.ShowHelp"));
            this.SaveButton.UseVisualStyleBackColor = true;
            this.SaveButton.Click += new EventHandler(this.SaveButton_Click);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // errorProviderPanel
            // 
            resources.ApplyResources(this.errorProviderPanel, "errorProviderPanel");
            this.errorProviderPanel.Name = "errorProviderPanel";
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // DataFunctionEditDefinition
            // 
            this.AcceptButton = this.CloseButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.CloseButton;
            this.Controls.Add(this.errorProviderPanel);
            this.Controls.Add(this.SaveButton);
            this.Controls.Add(this.NameTextBox);
            this.Controls.Add(this.nameLabel);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.ServiceSettingsPanel);
            this.Controls.Add(this.ServiceTypeComboBox);
            this.Controls.Add(this.typeLabel);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.MaximizeBox = false;
            this.Name = "DataFunctionEditDefinition";
            this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowIcon = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.FormClosing += new FormClosingEventHandler(this.FunctionRegisterForm_FormClosing);
            ((ISupportInitialize)this.errorProvider).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
