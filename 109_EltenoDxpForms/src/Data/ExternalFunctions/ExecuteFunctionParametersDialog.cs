/*
 * Shows a modal dialog that binds a data function's inputs and outputs to the document and then
 * runs it, either editing an existing function or adding a new one from a definition. The private
 * constructor opens an aggregated transaction, builds one output handler control per allowed
 * output type of each output parameter, and fills the input tab, the output grid and the run
 * location list. Picking a grid row fills the handler list, picking a handler shows its cached
 * control, and edits in that control are written back as output mappings. ExecuteButton_Click
 * checks, runs and commits the transaction, while Dispose rolls it back if it was never committed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
    /// <summary>
    /// Execute Function Parameters dialog box.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Refactoring this class is not worth the time.")]
    internal class ExecuteFunctionParametersDialog : Form
    {
        private readonly AnalysisApplication context;
        private readonly DataFunctionDefinition functionDefinition;
        private readonly DataFunction dataFunction;
        /// <summary>
        /// Output parameters whose handler may be changed; both constructor branches add every
        /// output parameter of the definition.
        /// </summary>
        private readonly HashSet<OutputParameter> editableOutputs;
        private readonly bool isNewDocument;
        private readonly DataFunctionActionLogContext logContext;
        /// <summary>
        /// Set in the constructor and cleared only after a successful Commit, so a non-null handle
        /// at Dispose means the dialog's changes are rolled back.
        /// </summary>
        private AggregatedTransactionHandle transactionHandle;
        /// <summary>
        /// Set by a Ctrl+left click on the current grid row so that the following SelectionChanged
        /// reselects the row instead of leaving the grid without a selection.
        /// </summary>
        private bool rowDeselected;
        /// <summary>
        /// Cache of handler controls keyed by output parameter and then by output type; filled once
        /// by CreateControls and disposed in Dispose.
        /// </summary>
        private Dictionary<OutputParameter, Dictionary<DataFunctionOutputType, BaseOutputHandlerControl>> savedControls;
        /// <summary>
        /// True while the constructor runs, which makes OutputHandler_UIChanged ignore change
        /// events raised while controls are set up.
        /// </summary>
        private bool initializing;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage InputPage;
        private System.Windows.Forms.TabPage OutputPage;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button ExecuteButton;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox DataFunctionNameTextBox;
        private System.Windows.Forms.Label label7;
        private ToolTipListBox SelectOutputHandler;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Panel OutputSettingsPanel;
        private System.Windows.Forms.CheckBox RefreshFunctionCheckBox;
        private DxpHelpProvider helpProvider;
        private DataFunctionInputControl inputControl;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.DataGridView OutputParameterDataGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn nameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn descriptionColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn typeColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn outputColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private System.Windows.Forms.ComboBox RunLocationComboBox;
        private System.Windows.Forms.Label RunLocationLabel;
        private System.Windows.Forms.CheckBox alwaysRunInSeparateSessionCheckBox;

        /// <summary>
        /// Used when no log context is given; one is built from the function's own context.
        /// </summary>
        public ExecuteFunctionParametersDialog(DataFunction initialDataFunction)
            : this(initialDataFunction, Create(initialDataFunction))
        {
        }

        /// <summary>
        /// Builds a log context tagged "API Prompt for Parameters" with the session and analysis
        /// instance ids of the current ApplicationThread.
        /// </summary>
        private static DataFunctionActionLogContext Create(DataFunction df)
        {
            var context = df.Context;
            var thread = context.GetService<ApplicationThread>();
            return new DataFunctionActionLogContext(
                context.GetService<ServerLoggerManager>(),
                "API Prompt for Parameters",
                thread.SessionId,
                thread.AnalysisInstanceId);
        }

        /// <summary>
        /// Edits an existing data function; the document is looked up from the function's context.
        /// </summary>
        public ExecuteFunctionParametersDialog(DataFunction initialDataFunction, DataFunctionActionLogContext logContext)
            : this(initialDataFunction.Context.GetService<Document>(), initialDataFunction.DataFunctionDefinition, initialDataFunction, logContext)
        {
        }

        /// <summary>
        /// Starts from a definition only, so the private constructor adds a new data function to
        /// the document.
        /// </summary>
        public ExecuteFunctionParametersDialog(Document context, DataFunctionDefinition functionDefinition, DataFunctionActionLogContext logContext)
            : this(context, functionDefinition, null, logContext)
        {
        }

        /// <summary>
        /// Shared setup; the order of the steps below matters because selection events fired while
        /// populating read state set up earlier.
        /// </summary>
        private ExecuteFunctionParametersDialog(Document context, DataFunctionDefinition functionDefinition, DataFunction initialDataFunction, DataFunctionActionLogContext logContext)
            : this()
        {
            Robustness.ValidateArgumentNotNull("context", context);
            Robustness.ValidateArgumentNotNull("functionDefinition", functionDefinition);
            this.logContext = logContext;
            this.initializing = true;
            this.rowDeselected = false;

            // A document with no tables counts as new, which changes both the allowed output
            // handlers and how ExecuteButton_Click runs the function.
            isNewDocument = context.Data.Tables.Count == 0;

            this.context = context.Context.GetService<AnalysisApplication>();
            this.functionDefinition = functionDefinition;

            // Begun before a new function is added or any output mapping changes, so that those
            // changes fall inside the transaction that is committed or rolled back.
            transactionHandle = context.Transactions.BeginAggregatedTransaction();

            ExecuteButton.Enabled = false;

            this.editableOutputs = new HashSet<OutputParameter>();

            var dataManager = context.Data;

            // InitializeComponent does not assign components, so the container is made here; it
            // takes ownership of inputControl and is disposed in Dispose.
            if (components == null)
            {
                components = new Container();
            }

            TypeIdentifier serviceType;

            if (initialDataFunction == null)
            {
                // The definition's display name is made unique among the document's data functions
                // before it is used for the new function.
                var name = dataManager.DataFunctions.CreateUniqueName(functionDefinition.DisplayName);
                this.DataFunctionNameTextBox.Text = name;

                foreach (OutputParameter output in functionDefinition.OutputParameters)
                {
                    this.editableOutputs.Add(output);
                }

                // The new function is added to the document right away so the input and output
                // controls have a live object to edit.
                this.dataFunction = dataManager.DataFunctions.AddNew(name, this.functionDefinition, logContext);
            }
            else
            {
                this.DataFunctionNameTextBox.Text = initialDataFunction.Name;
                this.dataFunction = initialDataFunction;
                foreach (OutputParameter output in functionDefinition.OutputParameters)
                {
                    this.editableOutputs.Add(output);
                }

                // PopulateSelectOutputHandler later sets Enabled again for each selected parameter
                // from editableOutputs.
                this.SelectOutputHandler.Enabled = false;
            }

            serviceType = this.dataFunction.DataFunctionDefinition.ServiceType;
            // The separate session option is offered for the four script and R executor types
            // listed; setting Checked may raise CheckedChanged, which writes the setting back.
            if (DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor.Equals(serviceType) ||
                DataFunctionExecutorTypeIdentifiers.PythonScriptExecutor.Equals(serviceType) ||
                DataFunctionExecutorTypeIdentifiers.RExecutor.Equals(serviceType) ||
                DataFunctionExecutorTypeIdentifiers.RScriptExecutor.Equals(serviceType))
            {
                alwaysRunInSeparateSessionCheckBox.Visible = true;
                alwaysRunInSeparateSessionCheckBox.Checked = DataFunctionConstants.AlwaysRunInSeparateSession(dataFunction.ImplementationFunction.AdditionalSettings);
            }

            // The checkbox keeps whether the function was set to update automatically, and the
            // function is then held at Manual while the dialog is open; ExecuteButton_Click writes
            // the checkbox choice back.
            this.RefreshFunctionCheckBox.Checked = this.dataFunction.UpdateBehavior == DataFunctionUpdateBehavior.Automatic;
            this.dataFunction.UpdateBehavior = DataFunctionUpdateBehavior.Manual;

            // The last flag tells the input control whether the document has no usable input
            // tables.
            this.inputControl.Init(this.dataFunction, isNewDocument, !GetValidInputTables(context).Any(), logContext);
            this.components.Add(this.inputControl);

            // Must run before the grid is filled: selecting the first row raises selection events
            // that end in ShowSelectedOutputHandler, which reads savedControls.
            this.CreateControls();

            this.PopulateRunLocationComboBox();
            this.PopulateOutputParameterDataGridView();

            if (!this.dataFunction.DataFunctionDefinition.InputParameters.Any())
            {
                // With no input parameters the output tab (index 1) is shown first.
                this.tabControl1.SelectTab(1);
            }

            this.ExecuteButton.Enabled = this.dataFunction.CanBeExecuted;

            // From here on, edits in handler controls are written to the function's outputs.
            this.initializing = false;
        }

        /// <summary>
        /// Builds the designer layout only; the public constructors chain to this.
        /// </summary>
        private ExecuteFunctionParametersDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// External tables count as inputs only when the in-database data function feature toggle
        /// is on; otherwise they are filtered out.
        /// </summary>
        internal static IEnumerable<DataTable> GetValidInputTables(Document document)
        {
            if (FeatureToggles.InDbDataFunctions)
            {
                return document.Data.Tables;
            }
            else
            {
                return from t in document.Data.Tables
                       where !t.IsExternal
                       select t;
            }
        }

        /// <summary>
        /// Every cached handler control is disposed, including those not shown in the panel, since
        /// ShowSelectedOutputHandler only removes them from the panel.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }

                if (savedControls != null)
                {
                    foreach (var allCtrls in savedControls)
                    {
                        foreach (var ctrlPair in allCtrls.Value)
                        {
                            ctrlPair.Value.Dispose();
                        }
                    }
                    savedControls = null;
                }

                if (transactionHandle != null)
                {
                    // The handle is still set only if ExecuteButton_Click did not reach Commit,
                    // for example on Cancel, so every change made through the dialog is rolled
                    // back.
                    transactionHandle.Rollback();

                    transactionHandle.Dispose();
                    transactionHandle = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Offers a run location only for the DALDATRO script and Python script executors, storing
        /// the chosen key under "runlocation" in the implementation's additional settings.
        /// </summary>
        private void PopulateRunLocationComboBox()
        {
            TypeIdentifier serviceType = this.dataFunction.DataFunctionDefinition.ServiceType;
            if (!DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor.Equals(serviceType) &&
                !DataFunctionExecutorTypeIdentifiers.PythonScriptExecutor.Equals(serviceType))
            {
                return;
            }

            this.RunLocationLabel.Visible = true;
            this.RunLocationComboBox.Visible = true;
            // Setting SelectedItem or SelectedIndex below raises
            // RunLocationComboBox_SelectedIndexChanged, which writes the selected key back to the
            // settings.
            this.RunLocationComboBox.Items.Clear();

            var data = new List<RunLocation>();
            data.Add(new RunLocation { DisplayName = Resources.DataFunctionRunLocationDefaultText, Key = "defaultengine" });
            data.Add(new RunLocation { DisplayName = Resources.DataFunctionRunLocationForceLocalText, Key = "forcelocalengine" });
            data.Add(new RunLocation { DisplayName = Resources.DataFunctionRunLocationForceServerText, Key = "forceserverengine" });

            foreach (RunLocation item in data)
            {
                this.RunLocationComboBox.Items.Add(item);
            }

            this.RunLocationComboBox.DisplayMember = "DisplayName";

            string runLocation;
            // A stored key is matched ordinally; for example "forceserverengine" selects the third
            // item, while an unknown key falls back to index 0, whose handler then overwrites the
            // setting with "defaultengine".
            if (dataFunction.ImplementationFunction.AdditionalSettings.TryGetValue("runlocation", out runLocation))
            {
                foreach (RunLocation item in RunLocationComboBox.Items)
                {
                    if (item.Key.EqualsOrdinal(runLocation))
                    {
                        this.RunLocationComboBox.SelectedItem = item;
                        break;
                    }
                }

                if (this.RunLocationComboBox.SelectedItem == null)
                {
                    // when defined value could not be found, default to 'defaultengine'
                    RunLocationComboBox.SelectedIndex = 0;
                }
            }
            else
            {
                // With no stored key the default item is selected and written explicitly, so the
                // function always carries a "runlocation" entry afterwards.
                this.RunLocationComboBox.SelectedIndex = 0;

                var builder = new ImmutableDictionaryBuilder<string, string>(this.dataFunction.ImplementationFunction.AdditionalSettings);
                builder["runlocation"] = ((RunLocation)this.RunLocationComboBox.SelectedItem).Key;
                this.dataFunction.ImplementationFunction.AdditionalSettings = builder.Build();
            }
        }

        /// <summary>
        /// Raised by the input control whenever an input binding changes, so Execute follows the
        /// function's readiness.
        /// </summary>
        private void InputControl_InputChanged(object sender, EventArgs e)
        {
            this.ExecuteButton.Enabled = dataFunction.CanBeExecuted;
        }

        /// <summary>
        /// Adds one grid row per output parameter with name, description, localized type and
        /// current mapping summary, and tags each row with its parameter and current handler type.
        /// </summary>
        private void PopulateOutputParameterDataGridView()
        {
            foreach (OutputParameter parameter in functionDefinition.OutputParameters)
            {
                DataFunctionOutput output;
                // A parameter with no mapping yet shows an empty summary and handler type None.
                dataFunction.Outputs.TryGetValue(parameter, out output);
                string displayInfo = output != null ? output.SummaryInformationForDisplay : string.Empty;
                DataFunctionOutputType outputHandlerType = output != null ? output.OutputType : DataFunctionOutputType.None;
                OutputHandlerObject obj = new OutputHandlerObject(parameter, outputHandlerType);
                this.OutputParameterDataGridView.Rows.Add(parameter.DisplayName, parameter.Description, ParameterTypeWrapper.GetLocalizedName(parameter.ParameterType), displayInfo);
                // Rows are appended, so the new row's index is Count - 1.
                int currentIndex = this.OutputParameterDataGridView.Rows.Count;
                this.OutputParameterDataGridView.Rows[currentIndex - 1].Tag = obj;
            }

            // Selecting the first row raises SelectionChanged, which fills the handler list for
            // that parameter.
            if (this.OutputParameterDataGridView.Rows.Count > 0 && this.OutputParameterDataGridView.SelectedRows.Count == 0)
            {
                this.OutputParameterDataGridView.Rows[0].Selected = true;
            }
        }

        /// <summary>
        /// Fills the handler list with the handlers allowed for the parameter's type and selects
        /// one; each selection change raises SelectOutputHandler_SelectedIndexChanged and shows
        /// that handler's control.
        /// </summary>
        private void PopulateSelectOutputHandler(OutputHandlerObject outputHandlerObject)
        {
            ParameterType parameterType = outputHandlerObject.Argument.ParameterType;

            var outputHandlers = DataFunctionOutputHandlerFactory.GetAllowedOutputHandlers(parameterType, isNewDocument);
            this.SelectOutputHandler.BeginUpdate();
            this.SelectOutputHandler.Items.Clear();
            foreach (DataFunctionOutputHandler handler in outputHandlers)
            {
                this.SelectOutputHandler.Items.Add(handler);
                // The loop does not break, so if several handlers accept the current type the last
                // one listed stays selected.
                if (handler.CanHandleType(outputHandlerObject.HandlerType))
                {
                    this.SelectOutputHandler.SelectedItem = handler;
                }
            }

            this.SelectOutputHandler.Enabled = editableOutputs.Contains(outputHandlerObject.Argument);

            // When nothing matched, a scalar Value parameter prefers the document property
            // handler; any other case, or a Value with no such handler, falls back to the first
            // handler.
            if (this.SelectOutputHandler.Items.Count > 0 && this.SelectOutputHandler.SelectedItem == null)
            {
                if (parameterType == ParameterType.Value)
                {
                    // If no output handler is set by default or explicitly for scalar values, set to document property output.
                    foreach (DataFunctionOutputHandler handler in outputHandlers)
                    {
                        if (handler.Key == DataFunctionOutputType.DocumentProperty)
                        {
                            this.SelectOutputHandler.SelectedItem = handler;
                            break;
                        }
                    }
                }
                if (this.SelectOutputHandler.SelectedItem == null)
                {
                    this.SelectOutputHandler.SelectedIndex = 0;
                }
            }

            this.SelectOutputHandler.EndUpdate();
        }

        #region Outputs

        /// <summary>
        /// For each output parameter and each allowed handler type, builds the matching control
        /// with the parameter and its existing mapping and hooks its UIChanged event.
        /// </summary>
        private void CreateControls()
        {
            // New controls are created each time for simplicity because we have many input parameters per dialog.
            this.savedControls = new Dictionary<OutputParameter, Dictionary<DataFunctionOutputType, BaseOutputHandlerControl>>();
            foreach (OutputParameter outputResult in functionDefinition.OutputParameters)
            {
                DataFunctionOutput output;
                dataFunction.Outputs.TryGetValue(outputResult, out output);
                var temp = new Dictionary<DataFunctionOutputType, BaseOutputHandlerControl>();
                foreach (DataFunctionOutputHandler handler in DataFunctionOutputHandlerFactory.GetAllowedOutputHandlers(outputResult.ParameterType, isNewDocument))
                {
                    BaseOutputHandlerControl ctrl = null;
                    // Each handler key maps to its own control type; Table also needs
                    // isNewDocument and Columns needs the data function itself.
                    switch (handler.Key)
                    {
                        // Many of these controls could have been reduced to
                        // parameterized versions with a very high complexity,
                        // but this is clearer and should
                        // be on-par with the complexity of producers.
                        case DataFunctionOutputType.ColumnProperty:
                            ctrl = new ColumnPropertyOutputHandlerControl(this.context, outputResult, output, logContext);
                            break;
                        case DataFunctionOutputType.DataTableProperty:
                            ctrl = new DataTablePropertyOutputHandlerControl(this.context, outputResult, output, logContext);
                            break;
                        case DataFunctionOutputType.DocumentProperty:
                            ctrl = new DocumentPropertyOutputHandlerControl(this.context, outputResult, output, logContext);
                            break;
                        case DataFunctionOutputType.Table:
                            ctrl = new DataTableOutputHandlerControl(this.context, outputResult, isNewDocument, output, logContext);
                            break;
                        case DataFunctionOutputType.Columns:
                            ctrl = new ColumnsOutputHandlerControl(this.context, outputResult, this.dataFunction, output, logContext);
                            break;
                        case DataFunctionOutputType.Rows:
                            ctrl = new RowsOutputHandlerControl(this.context, outputResult, output, logContext);
                            break;
                        case DataFunctionOutputType.None:
                            ctrl = new NoOutputHandlerControl(outputResult, logContext);
                            break;
                    }
                    // A key without a case leaves ctrl null and ends the build at this point, so
                    // no further controls are added.
                    if (ctrl == null)
                    {
                        return;
                    }

                    // Each control fills OutputSettingsPanel when shown; its UIChanged event
                    // writes the mapping back.
                    ctrl.Dock = DockStyle.Fill;
                    ctrl.UIChanged += OutputHandler_UIChanged;
                    temp.Add(handler.Key, ctrl);
                }

                this.savedControls.Add(outputResult, temp);
            }
        }

        /// <summary>
        /// Swaps the panel content to the cached control for this parameter and handler and lets it
        /// apply its output; the keys come from the same handler lists CreateControls used.
        /// </summary>
        private void ShowSelectedOutputHandler(DataFunctionOutputHandler handler, OutputParameter outputResult)
        {
            this.OutputSettingsPanel.Controls.Clear();
            BaseOutputHandlerControl control = savedControls[outputResult][handler.Key];
            this.OutputSettingsPanel.Controls.Add(control);
            // SetOutput can change the mapping, so the Execute state is read again after it.
            control.SetOutput();
            this.ExecuteButton.Enabled = dataFunction.CanBeExecuted;
        }
        /// <summary>
        /// Writes a changed handler control back to the function's outputs, then refreshes the
        /// selected grid row and the Execute button.
        /// </summary>
        private void OutputHandler_UIChanged(object sender, System.EventArgs e)
        {
            if (initializing)
            {
                return;
            }
            BaseOutputHandlerControl ctrl = (BaseOutputHandlerControl)sender;
            if (ctrl == null)
            {
                return;
            }
            if (editableOutputs.Contains(ctrl.OutputParameter))
            {
                // If the control cannot build a valid mapping, any existing mapping for the
                // parameter is removed so the function does not keep an out of date output.
                bool success = ctrl.TryCreateOrReplaceDataFunctionOutputMapping(dataFunction.Outputs);
                if (!success && ctrl.OutputParameter != null)
                {
                    dataFunction.Outputs.Remove(ctrl.OutputParameter, logContext);
                }
            }
            else
            {
                // Parameters not in editableOutputs get their control disabled instead of written
                // back.
                ctrl.DisableUI();
            }
            DataFunctionOutput o;
            dataFunction.Outputs.TryGetValue(ctrl.OutputParameter, out o);
            string displayInfo = o != null ? o.SummaryInformationForDisplay : string.Empty;
            // Updates the summary cell and the tag's handler type of the selected row, so
            // reselecting it later preselects the same handler.
            SetOutValueToOutputParametersListView(displayInfo, ctrl.OutputType);
            this.ExecuteButton.Enabled = dataFunction.CanBeExecuted;
        }

        /// <summary>
        /// Selecting a grid row fills the handler list for that row's parameter.
        /// </summary>
        private void OutputParameterDataGridView_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // After a Ctrl+click on the current row the grid deselects it; the handler is detached
            // while the row is reselected so the reselection does not re-enter this method.
            if (this.rowDeselected)
            {
                // Stop recursive calls by disconnecting event handler, select row, re-connect
                this.rowDeselected = false;
                this.OutputParameterDataGridView.SelectionChanged -= new System.EventHandler(this.OutputParameterDataGridView_SelectedIndexChanged);
                System.Windows.Forms.DataGridViewRow row = this.OutputParameterDataGridView.CurrentRow;
                if (row != null)
                {
                    row.Selected = true;
                }
                this.OutputParameterDataGridView.SelectionChanged += new System.EventHandler(this.OutputParameterDataGridView_SelectedIndexChanged);
                return;
            }
            if (this.OutputParameterDataGridView.SelectedRows.Count > 0)
            {
                OutputHandlerObject handlerObject = (OutputHandlerObject)this.OutputParameterDataGridView.SelectedRows[0].Tag;
                if (handlerObject.Argument != null)
                {
                    PopulateSelectOutputHandler(handlerObject);
                }
            }
        }

        /// <summary>
        /// Expects the fourth column (index 3) to be the output summary; the tag's handler type is
        /// updated with it.
        /// </summary>
        private void SetOutValueToOutputParametersListView(string displayInfo, DataFunctionOutputType outputHandlerType)
        {
            if (this.OutputParameterDataGridView.SelectedRows.Count <= 0)
            {
                return;
            }
            System.Windows.Forms.DataGridViewRow row = this.OutputParameterDataGridView.SelectedRows[0];
            if (row != null && row.Cells.Count >= 4)
            {
                row.Cells[3].Value = displayInfo;
                ((OutputHandlerObject)row.Tag).HandlerType = outputHandlerType;
            }
        }

        #endregion

        /// <summary>
        /// The Execute button's DialogResult is OK, so the dialog closes after this handler unless
        /// a check sets DialogResult to None to keep it open.
        /// </summary>
        private void ExecuteButton_Click(object sender, EventArgs e)
        {
            string cyclicErrorMessage;
            // A dependency cycle is shown with at most 30 lines; for example a 45-line message
            // becomes its first 30 lines plus one ellipsis line.
            if (dataFunction.IsCyclic(out cyclicErrorMessage))
            {
                var lines = cyclicErrorMessage.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length > 30)
                {
                    // max number of lines to show
                    cyclicErrorMessage = string.Join(Environment.NewLine, lines.Take(30).Concat(new[] { Resources.Ellipsis }));
                }

                // Automatic updates with a cycle are refused outright; with manual updates the
                // user may go on after confirming.
                if (RefreshFunctionCheckBox.Checked)
                {
                    MessageBoxUtilities.ShowLocalizedError(this, Elteno.Dxp.Data.Properties.Resources.DataFunctionsCyclicBehaviorAutomaticUpdate_Error, cyclicErrorMessage);
                    DialogResult = DialogResult.None; // Recover just in case...
                    return;
                }

                DialogResult userChoice = MessageBoxUtilities.ShowLocalizedQuestionYesNo(this, Elteno.Dxp.Data.Properties.Resources.DataFunctionsCyclicBehaviorManual_Question, cyclicErrorMessage);
                if (userChoice != DialogResult.Yes)
                {
                    DialogResult = DialogResult.None; // Recover just in case...
                    return;
                }

            }

            // The name is trimmed before checks and saving, so an all-space name counts as empty.
            string name = this.DataFunctionNameTextBox.Text.Trim();

            if (string.IsNullOrEmpty(name))
            {
                MessageBoxUtilities.ShowLocalizedError(this, Resources.EmptyNameNotAllowed, name);
                DialogResult = DialogResult.None; // Recover just in case...
                return;
            }
            // A name equal to the current one, ignoring case, skips the uniqueness check, so
            // renaming only by case is allowed.
            if (!StringComparer.InvariantCultureIgnoreCase.Equals(dataFunction.Name, name) && !context.Document.Data.DataFunctions.IsValidName(name))
            {
                MessageBoxUtilities.ShowLocalizedError(this, Resources.AFunctionWithTheNameAlreadyExists, name);
                DialogResult = DialogResult.None; // Recover just in case...
                return;
            }

            dataFunction.Name = name;

            // Collects the name of each table that a replace-data output points at, one per line,
            // so the user confirms before those tables are overwritten.
            StringBuilder sb = new StringBuilder();
            foreach (DataFunctionOutput output in dataFunction.Outputs)
            {
                ReplaceDataOutput outReplace = output as ReplaceDataOutput;
                if (outReplace != null && outReplace.DataTableReference != null)
                {
                    sb.AppendLine(outReplace.DataTableReference.Name);
                }
            }

            string tablesToBeReplaced = sb.ToString();
            if (!string.IsNullOrEmpty(tablesToBeReplaced))
            {
                DialogResult choice = MessageBoxUtilities.ShowLocalizedQuestionYesNo(this, Resources.DataFunctionReplaceDataTableConfirmation, tablesToBeReplaced);
                if (choice != DialogResult.Yes)
                {
                    DialogResult = DialogResult.None; // Recover just in case...
                    return;
                }
            }

            // Applies the refresh choice captured at construction and possibly changed by the
            // user, without running the function.
            dataFunction.SetUpdateBehaviorWithoutExecution(this.RefreshFunctionCheckBox.Checked ? DataFunctionUpdateBehavior.Automatic : DataFunctionUpdateBehavior.Manual);

            // Execute the function synchronously if this is a new document.
            if (isNewDocument)
            {
                string executeMessage = Localization.Format(Elteno.Dxp.Data.Properties.Resources.ExecuteDataFunction, dataFunction.Name);

                try
                {
                    // Runs the function synchronously under a progress display; a failure arrives
                    // as a TargetInvocationException and is unwrapped for the error dialog.
                    context.GetService<ProgressService>().ExecuteWithProgress(executeMessage, executeMessage, () =>
                    {
                        dataFunction.ImplementationFunction.ExecuteSynchronously(true); //We will show an execute dialog anyway. Display progress (alternatively) through success or cancel dialog.
                    });
                }
                catch (TargetInvocationException ex)
                {
                    Exception innerException = ExceptionHelper.Unwrap(ex);
                    using (ErrorDialog errorDialog = new ErrorDialog(
                        AddDataExceptionHelper.CreateErrorPromptModel(innerException,
                            Localization.Format(Elteno.Dxp.Data.Properties.Resources.DataFunctionExecutionError_NotificationSummary_DataFunctionFailed, dataFunction.Name),
                        Resources.ExecuteFunctionParametersDialog_ExecutionErrorDialogTitle)))
                    {
                        errorDialog.ShowDialog(this);
                    }
                    DialogResult = DialogResult.None; // Recover just in case...
                    return;
                }
                catch (CanceledException)
                {
                    DialogResult = DialogResult.None; // Recover just in case...
                    return;
                }
                // If there are no document tables, just return with no transaction to commit.
                if (((DocumentNode)dataFunction).Context.GetService<DataManager>().Tables.Count == 0)
                {
                    DialogResult = DialogResult.None; // Recover just in case...
                    return;
                }
            }
            else
            {
                // With in-database functions on and at least one external input table, each table
                // output with no reference gets an empty view as its initial result before
                // running; the empty view is disposed right after it is set.
                if (FeatureToggles.InDbDataFunctions)
                {
                    var externalInputs = dataFunction.Inputs
                        .Where(i => i.DataTableReference?.IsExternal ?? false);

                    if (externalInputs.Any())
                    {
                        var session = ((DocumentNode)dataFunction).Context.GetService<CxxSession>();
                        var globalMethodRegistry = ((DocumentNode)dataFunction).Context.GetService<GlobalMethodRegistry>();
                        var impl = dataFunction.ImplementationFunction;
                        var tables = impl.OutputsImpl.OfType<TableOutputImpl>().Where(o => o.Reference == null);
                        foreach (var init in tables)
                        {
                            using (var empty = CxxViewResult.CreateEmpty(session, globalMethodRegistry))
                            {
                                init.SetInitialResult(empty, impl);
                            }
                        }
                    }
                }

                // Existing documents run the function through the usual execute path with this
                // dialog's log context.
                dataFunction.Execute(this.logContext);
            }

            // Commit transaction last (throws exception if it fails).
            transactionHandle.Commit();
            // Clearing the handle tells Dispose there is nothing left to roll back; if Commit
            // throws, the handle stays set and Dispose rolls back.
            transactionHandle.Dispose();
            transactionHandle = null;
        }

        /// <summary>
        /// Opens help with the namespace, navigator and keyword set on this form by the help
        /// provider.
        /// </summary>
        private void HelpButton_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        /// <summary>
        /// Shows the chosen handler's control for the parameter of the selected grid row; nothing
        /// happens without both a handler and a selected row.
        /// </summary>
        private void SelectOutputHandler_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.SelectOutputHandler.SelectedItem == null)
            {
                return;
            }
            DataFunctionOutputHandler handler = (DataFunctionOutputHandler)this.SelectOutputHandler.SelectedItem;
            if (handler == null)
            {
                return;
            }

            if (this.OutputParameterDataGridView.SelectedRows.Count <= 0)
            {
                return;
            }
            OutputHandlerObject handlerObject = (OutputHandlerObject)this.OutputParameterDataGridView.SelectedRows[0].Tag;
            ShowSelectedOutputHandler(handler, handlerObject.Argument);
        }

        /// <summary>
        /// Ctrl plus left click on the row that is already current is the gesture that deselects
        /// it, so the flag is set here before SelectionChanged fires.
        /// </summary>
        private void OutputParameterDataGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (this.OutputParameterDataGridView.CurrentRow != null && (Control.ModifierKeys & Keys.Control) == Keys.Control && (e.Button == MouseButtons.Left) && e.RowIndex == this.OutputParameterDataGridView.CurrentRow.Index)
            {
                rowDeselected = true;
            }
        }

        /// <summary>
        /// Copies the settings into a builder and stores the selected key under "runlocation",
        /// replacing the settings dictionary as a whole.
        /// </summary>
        private void RunLocationComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var builder = new ImmutableDictionaryBuilder<string, string>(this.dataFunction.ImplementationFunction.AdditionalSettings);
            builder["runlocation"] = ((RunLocation)this.RunLocationComboBox.SelectedItem).Key;
            this.dataFunction.ImplementationFunction.AdditionalSettings = builder.Build();
        }

        /// <summary>
        /// Checked stores "true" under "alwaysruninseparatesession"; unchecked removes the key, so
        /// an absent key means the option is off.
        /// </summary>
        private void UseIsolatedSessionCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            var builder = new ImmutableDictionaryBuilder<string, string>(this.dataFunction.ImplementationFunction.AdditionalSettings);
            if (this.alwaysRunInSeparateSessionCheckBox.Checked)
            {
                builder["alwaysruninseparatesession"] = "true";
            }
            else
            {
                builder.Remove("alwaysruninseparatesession");
            }

            this.dataFunction.ImplementationFunction.AdditionalSettings = builder.Build();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer code that creates, lays out and wires the controls from the form's resources;
        /// event handlers for the grid, lists, buttons and checkboxes are hooked here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExecuteFunctionParametersDialog));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.InputPage = new System.Windows.Forms.TabPage();
            this.inputControl = new DataFunctionInputControl();
            this.OutputPage = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.OutputSettingsPanel = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.OutputParameterDataGridView = new System.Windows.Forms.DataGridView();
            this.nameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.descriptionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.typeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.outputColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.label7 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label8 = new System.Windows.Forms.Label();
            this.SelectOutputHandler = new ToolTipListBox();
            this.helpButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.ExecuteButton = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.DataFunctionNameTextBox = new System.Windows.Forms.TextBox();
            this.RefreshFunctionCheckBox = new System.Windows.Forms.CheckBox();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.helpProvider = new DxpHelpProvider();
            this.alwaysRunInSeparateSessionCheckBox = new System.Windows.Forms.CheckBox();
            this.RunLocationComboBox = new System.Windows.Forms.ComboBox();
            this.RunLocationLabel = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.InputPage.SuspendLayout();
            this.OutputPage.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.OutputParameterDataGridView)).BeginInit();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.InputPage);
            this.tabControl1.Controls.Add(this.OutputPage);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.helpProvider.SetShowHelp(this.tabControl1, ((bool)(resources.GetObject("tabControl1.ShowHelp"))));
            // 
            // InputPage
            // 
            this.InputPage.Controls.Add(this.inputControl);
            resources.ApplyResources(this.InputPage, "InputPage");
            this.InputPage.Name = "InputPage";
            this.helpProvider.SetShowHelp(this.InputPage, ((bool)(resources.GetObject("InputPage.ShowHelp"))));
            this.InputPage.UseVisualStyleBackColor = true;
            // 
            // inputControl
            // 
            resources.ApplyResources(this.inputControl, "inputControl");
            this.inputControl.Name = "inputControl";
            this.helpProvider.SetShowHelp(this.inputControl, ((bool)(resources.GetObject("inputControl.ShowHelp"))));
            this.inputControl.InputChanged += new System.EventHandler(this.InputControl_InputChanged);
            // 
            // OutputPage
            // 
            this.OutputPage.BackColor = System.Drawing.Color.Transparent;
            this.OutputPage.Controls.Add(this.tableLayoutPanel1);
            resources.ApplyResources(this.OutputPage, "OutputPage");
            this.OutputPage.Name = "OutputPage";
            this.helpProvider.SetShowHelp(this.OutputPage, ((bool)(resources.GetObject("OutputPage.ShowHelp"))));
            this.OutputPage.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.OutputSettingsPanel, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel2, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.helpProvider.SetShowHelp(this.tableLayoutPanel1, ((bool)(resources.GetObject("tableLayoutPanel1.ShowHelp"))));
            // 
            // OutputSettingsPanel
            // 
            resources.ApplyResources(this.OutputSettingsPanel, "OutputSettingsPanel");
            this.OutputSettingsPanel.Name = "OutputSettingsPanel";
            this.helpProvider.SetShowHelp(this.OutputSettingsPanel, ((bool)(resources.GetObject("OutputSettingsPanel.ShowHelp"))));
            // 
            // panel1
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.panel1, 2);
            this.panel1.Controls.Add(this.OutputParameterDataGridView);
            this.panel1.Controls.Add(this.label7);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            this.helpProvider.SetShowHelp(this.panel1, ((bool)(resources.GetObject("panel1.ShowHelp"))));
            // 
            // OutputParameterDataGridView
            // 
            this.OutputParameterDataGridView.AllowUserToAddRows = false;
            this.OutputParameterDataGridView.AllowUserToDeleteRows = false;
            this.OutputParameterDataGridView.AllowUserToResizeRows = false;
            resources.ApplyResources(this.OutputParameterDataGridView, "OutputParameterDataGridView");
            this.OutputParameterDataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.OutputParameterDataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.OutputParameterDataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.OutputParameterDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.OutputParameterDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.nameColumn,
            this.descriptionColumn,
            this.typeColumn,
            this.outputColumn});
            this.OutputParameterDataGridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.OutputParameterDataGridView.MultiSelect = false;
            this.OutputParameterDataGridView.Name = "OutputParameterDataGridView";
            this.OutputParameterDataGridView.ReadOnly = true;
            this.OutputParameterDataGridView.RowHeadersVisible = false;
            this.OutputParameterDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.helpProvider.SetShowHelp(this.OutputParameterDataGridView, ((bool)(resources.GetObject("OutputParameterDataGridView.ShowHelp"))));
            this.OutputParameterDataGridView.StandardTab = true;
            this.OutputParameterDataGridView.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.OutputParameterDataGridView_CellMouseDown);
            this.OutputParameterDataGridView.SelectionChanged += new System.EventHandler(this.OutputParameterDataGridView_SelectedIndexChanged);
            // 
            // nameColumn
            // 
            resources.ApplyResources(this.nameColumn, "nameColumn");
            this.nameColumn.Name = "nameColumn";
            this.nameColumn.ReadOnly = true;
            // 
            // descriptionColumn
            // 
            resources.ApplyResources(this.descriptionColumn, "descriptionColumn");
            this.descriptionColumn.Name = "descriptionColumn";
            this.descriptionColumn.ReadOnly = true;
            // 
            // typeColumn
            // 
            resources.ApplyResources(this.typeColumn, "typeColumn");
            this.typeColumn.Name = "typeColumn";
            this.typeColumn.ReadOnly = true;
            // 
            // outputColumn
            // 
            this.outputColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.outputColumn, "outputColumn");
            this.outputColumn.Name = "outputColumn";
            this.outputColumn.ReadOnly = true;
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            this.helpProvider.SetShowHelp(this.label7, ((bool)(resources.GetObject("label7.ShowHelp"))));
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.label8);
            this.panel2.Controls.Add(this.SelectOutputHandler);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            this.helpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            this.helpProvider.SetShowHelp(this.label8, ((bool)(resources.GetObject("label8.ShowHelp"))));
            // 
            // SelectOutputHandler
            // 
            resources.ApplyResources(this.SelectOutputHandler, "SelectOutputHandler");
            this.SelectOutputHandler.DisplayMember = "Name";
            this.SelectOutputHandler.FormattingEnabled = true;
            this.SelectOutputHandler.Name = "SelectOutputHandler";
            this.helpProvider.SetShowHelp(this.SelectOutputHandler, ((bool)(resources.GetObject("SelectOutputHandler.ShowHelp"))));
            this.SelectOutputHandler.SelectedIndexChanged += new System.EventHandler(this.SelectOutputHandler_SelectedIndexChanged);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // ExecuteButton
            // 
            resources.ApplyResources(this.ExecuteButton, "ExecuteButton");
            this.ExecuteButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ExecuteButton.Name = "ExecuteButton";
            this.helpProvider.SetShowHelp(this.ExecuteButton, ((bool)(resources.GetObject("ExecuteButton.ShowHelp"))));
            this.ExecuteButton.UseVisualStyleBackColor = true;
            this.ExecuteButton.Click += new System.EventHandler(this.ExecuteButton_Click);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            this.helpProvider.SetShowHelp(this.label6, ((bool)(resources.GetObject("label6.ShowHelp"))));
            // 
            // DataFunctionNameTextBox
            // 
            resources.ApplyResources(this.DataFunctionNameTextBox, "DataFunctionNameTextBox");
            this.DataFunctionNameTextBox.Name = "DataFunctionNameTextBox";
            this.helpProvider.SetShowHelp(this.DataFunctionNameTextBox, ((bool)(resources.GetObject("DataFunctionNameTextBox.ShowHelp"))));
            // 
            // RefreshFunctionCheckBox
            // 
            resources.ApplyResources(this.RefreshFunctionCheckBox, "RefreshFunctionCheckBox");
            this.RefreshFunctionCheckBox.Name = "RefreshFunctionCheckBox";
            this.helpProvider.SetShowHelp(this.RefreshFunctionCheckBox, ((bool)(resources.GetObject("RefreshFunctionCheckBox.ShowHelp"))));
            this.RefreshFunctionCheckBox.TabStop = false;
            this.RefreshFunctionCheckBox.UseVisualStyleBackColor = true;
            // 
            // dataGridViewTextBoxColumn1
            // 
            resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            // 
            // dataGridViewTextBoxColumn2
            // 
            resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            // 
            // dataGridViewTextBoxColumn3
            // 
            resources.ApplyResources(this.dataGridViewTextBoxColumn3, "dataGridViewTextBoxColumn3");
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            // 
            // dataGridViewTextBoxColumn4
            // 
            this.dataGridViewTextBoxColumn4.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.dataGridViewTextBoxColumn4, "dataGridViewTextBoxColumn4");
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // alwaysRunInSeparateSessionCheckBox
            // 
            resources.ApplyResources(this.alwaysRunInSeparateSessionCheckBox, "alwaysRunInSeparateSessionCheckBox");
            this.alwaysRunInSeparateSessionCheckBox.Name = "alwaysRunInSeparateSessionCheckBox";
            this.helpProvider.SetShowHelp(this.alwaysRunInSeparateSessionCheckBox, ((bool)(resources.GetObject("alwaysRunInSeparateSessionCheckBox.ShowHelp"))));
            this.alwaysRunInSeparateSessionCheckBox.TabStop = false;
            this.alwaysRunInSeparateSessionCheckBox.UseVisualStyleBackColor = true;
            this.alwaysRunInSeparateSessionCheckBox.CheckedChanged += new System.EventHandler(this.UseIsolatedSessionCheckBox_CheckedChanged);
            // 
            // RunLocationComboBox
            // 
            resources.ApplyResources(this.RunLocationComboBox, "RunLocationComboBox");
            this.RunLocationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.RunLocationComboBox.FormattingEnabled = true;
            this.RunLocationComboBox.Name = "RunLocationComboBox";
            this.RunLocationComboBox.SelectedIndexChanged += new System.EventHandler(this.RunLocationComboBox_SelectedIndexChanged);
            // 
            // RunLocationLabel
            // 
            resources.ApplyResources(this.RunLocationLabel, "RunLocationLabel");
            this.RunLocationLabel.Name = "RunLocationLabel";
            // 
            // ExecuteFunctionParametersDialog
            // 
            this.AcceptButton = this.ExecuteButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.alwaysRunInSeparateSessionCheckBox);
            this.Controls.Add(this.RunLocationLabel);
            this.Controls.Add(this.RunLocationComboBox);
            this.Controls.Add(this.RefreshFunctionCheckBox);
            this.Controls.Add(this.DataFunctionNameTextBox);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.ExecuteButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.tabControl1);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.helpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExecuteFunctionParametersDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.tabControl1.ResumeLayout(false);
            this.InputPage.ResumeLayout(false);
            this.OutputPage.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.OutputParameterDataGridView)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Stored in each grid row's Tag, pairing the output parameter with the handler type
        /// currently mapped for it; SetOutValueToOutputParametersListView updates HandlerType.
        /// </summary>
        internal class OutputHandlerObject
        {
            internal OutputHandlerObject(OutputParameter argument, DataFunctionOutputType handlerType)
            {
                this.Argument = argument;
                this.HandlerType = handlerType;
            }

            internal OutputParameter Argument { get; set; }
            internal DataFunctionOutputType HandlerType { get; set; }
        }

        /// <summary>
        /// Item of the run location list: DisplayName is shown through DisplayMember, and Key is
        /// the value stored under "runlocation".
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal class RunLocation
        {
            private string displayName;
            private string key;

            public string DisplayName
            {
                get
                {
                    return displayName;
                }
                set
                {
                    displayName = value;
                }
            }

            public string Key
            {
                get
                {
                    return key;
                }
                set
                {
                    key = value;
                }
            }
        }
    }
}
