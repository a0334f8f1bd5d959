/*
 * Lets the user build a pivot transformation by placing input columns into four trays (identity,
 * category, value and transfer) and typing naming patterns, while a grid previews the first rows
 * of the result. Each tray's NeedsRefresh event and the timer tick after typing run the same
 * cycle. ValidateButtons decides validity and sets OK, ApplySettings writes the tray expressions
 * back into model.Transformation as signatures and aggregations, and UpdatePreview recomputes the
 * grid. Naming patterns reach the transformation on every keystroke, but validation waits for the
 * timer. nameMap links tray expressions back to input columns by name.
 */
namespace Elteno.Dxp.Forms.Data.Transformations
{
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal class PivotDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Only builds the designer controls. The model, the axes and nameMap are assigned by the
        /// overload below, which chains here first so that the controls exist before it fills them.
        /// </summary>
        public PivotDialog()
            : base()
        {
            InitializeComponent();
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        public PivotDialog(Elteno.Dxp.Data.Transformations.TransformationPromptModel<Elteno.Dxp.Data.Transformations.PivotTransformation> promptModel)
            : this()
        {
            model = promptModel;
            // Kept so that ApplySettings can turn a name found through nameMap back into an input
            // column.
            inputMeta = promptModel.InputMeta;

            Elteno.Dxp.Framework.ImmutableCollections.ImmutableDictionaryBuilder<string, int> nameMapBuilder =
                new Elteno.Dxp.Framework.ImmutableCollections.ImmutableDictionaryBuilder<string, int>(inputMeta.Columns.Count);
            for (int columnIndex = 0; columnIndex < inputMeta.Columns.Count; columnIndex++)
            {
                // Maps each input column name to its index. ApplySettings uses this to turn tray
                // expressions back into column signatures. If two input columns share a name, what
                // happens depends on the builder.
                nameMapBuilder.Add(inputMeta.Columns[columnIndex].Properties.Name, columnIndex);
            }

            // The frozen map is what ApplySettings looks names up in; it is never changed after
            // this point.
            nameMap = nameMapBuilder.Build();

            Elteno.Dxp.Data.Import.SnapshotSafeImportContext importContext = promptModel.ImportContext;
            Elteno.Dxp.Data.Cxx.CxxSession cxxSession = importContext.GetService<Elteno.Dxp.Data.Cxx.CxxSession>();
            Elteno.Dxp.Data.Computations.GlobalMethodRegistry globalMethodRegistry = importContext.GetService<Elteno.Dxp.Data.Computations.GlobalMethodRegistry>();
            // A single LoadingViewTable over the transformation view's input is shared by all four
            // tray models, so they all offer the same columns and methods.
            Elteno.Dxp.Data.AsyncImport.LoadingViewTable loadingViewTable = new Elteno.Dxp.Data.AsyncImport.LoadingViewTable(
                promptModel.TransformationView.Input,
                inputMeta,
                globalMethodRegistry,
                importContext.GetService<Elteno.Dxp.Data.DataProperties.IDataPropertyRegistry>(),
                importContext.GetService<Elteno.Dxp.Data.Computations.LicensedMethodRegistry>(),
                cxxSession,
                importContext.PromptService);

            // Identity and category trays hold plain columns, so their method menu is disabled.
            // Value and transfer trays apply methods automatically, because ApplySettings reads an
            // aggregation from their expressions.
            identityAxis = new AggregationExpressionTrayControlModel(loadingViewTable, GetExpressions(model.Transformation.IdentityColumns), importContext, ModelOptions.UseSelectColumnsDialog | ModelOptions.DisableMethodsMenu);
            groupAxis = new AggregationExpressionTrayControlModel(loadingViewTable, GetExpressions(model.Transformation.CategoryColumns), importContext, ModelOptions.UseSelectColumnsDialog | ModelOptions.DisableMethodsMenu);
            // Value and transfer columns go through the ColumnAggregation overload of
            // GetExpressions, and identity and category columns go through the signature overload.
            valueAxis = new AggregationExpressionTrayControlModel(loadingViewTable, GetExpressions(model.Transformation.ValueColumns), importContext, ModelOptions.UseSelectColumnsDialog | ModelOptions.AutoApplyMethods);
            transferAxis = new AggregationExpressionTrayControlModel(loadingViewTable, GetExpressions(model.Transformation.TransferColumns), importContext, ModelOptions.UseSelectColumnsDialog | ModelOptions.AutoApplyMethods);

            // These handlers are removed again in Dispose, because the axis models may outlive the
            // form.
            identityAxis.NeedsRefresh += IdentityAxis_NeedsRefresh;
            groupAxis.NeedsRefresh += GroupAxis_NeedsRefresh;
            transferAxis.NeedsRefresh += TransferAxis_NeedsRefresh;
            valueAxis.NeedsRefresh += ValueAxis_NeedsRefresh;

            Elteno.Dxp.Application.WebView.Plots.ReaderPreviewGridView previewGridView =
                Elteno.Dxp.Application.WebView.Plots.ReaderPreviewGridView.CreateInitiallyEmpty(promptModel.ImportContext, 100, false, false);
            pivotControl = new Elteno.Dxp.Forms.Data.Transformations.Common.ReaderPreviewGridControl(previewGridView);
            pivotControl.Dock = System.Windows.Forms.DockStyle.Fill;
            pivotControl.TabStop = false;
            previewPanel.Controls.Add(pivotControl);

            Elteno.Dxp.Framework.Preferences.PreferenceManager preferenceManager =
                promptModel.ImportContext.GetServiceInternal<Elteno.Dxp.Framework.Preferences.PreferenceManager>();
            // Recently used patterns come from preferences. They fill the two combo lists here,
            // and okButton_Click adds to them and saves them.
            recentlyUsedPivotNamingExpressionsSettings = preferenceManager.GetPreference<RecentlyUsedPivotNamingExpressionsSettings>();

            string resultNamingExpression = model.Transformation.ResultNamingExpression;
            string transferNamingExpression = model.Transformation.TransferNamingExpression;

            // The lists are filled before Text is set. Setting Text raises TextChanged, which
            // writes the same value back to the model and calls UpdatePreviewWithDelay, disabling
            // OK and starting the timer.
            foreach (string valueNamingExpression in recentlyUsedPivotNamingExpressionsSettings.ValueNamingExpressions)
            {
                namingPatternComboBox.Items.Add(valueNamingExpression);
            }

            foreach (string recentTransferNamingExpression in recentlyUsedPivotNamingExpressionsSettings.TransferNamingExpressions)
            {
                transferNamingComboBox.Items.Add(recentTransferNamingExpression);
            }

            // An empty stored pattern leaves the box's text as it already is.
            if (!string.IsNullOrEmpty(resultNamingExpression))
            {
                namingPatternComboBox.Text = resultNamingExpression;
            }

            if (!string.IsNullOrEmpty(transferNamingExpression))
            {
                transferNamingComboBox.Text = transferNamingExpression;
            }

            // The preview runs before the trays are initialised. The OK button is enabled by
            // default here, so the first preview depends on the designer's initial Enabled state
            // rather than on ValidateButtons.
            UpdatePreview();

            // The trays get their models only here, after the first preview.
            identityExpressionTrayControl.Init(identityAxis);
            groupExpressionTrayControl.Init(groupAxis);
            calculateExpressionTrayControl.Init(valueAxis);
            transferExpressionTrayControl.Init(transferAxis);
        }

        private void IdentityAxis_NeedsRefresh(object sender, System.EventArgs e)
        {
            // The model is only rewritten when the current setup is valid. An invalid setup leaves
            // the last valid transformation in place, and the preview then shows an empty grid.
            if (ValidateButtons())
            {
                ApplySettings();
            }

            UpdatePreview();
            identityExpressionTrayControl.Refresh();
        }

        /// <summary>
        /// Same cycle as the identity handler: validate, apply if valid, preview, then repaint only
        /// the tray that raised the event.
        /// </summary>
        private void GroupAxis_NeedsRefresh(object sender, System.EventArgs e)
        {
            if (ValidateButtons())
            {
                ApplySettings();
            }

            UpdatePreview();
            groupExpressionTrayControl.Refresh();
        }

        private void TransferAxis_NeedsRefresh(object sender, System.EventArgs e)
        {
            if (ValidateButtons())
            {
                ApplySettings();
            }

            UpdatePreview();
            transferExpressionTrayControl.Refresh();
        }

        private void ValueAxis_NeedsRefresh(object sender, System.EventArgs e)
        {
            if (ValidateButtons())
            {
                ApplySettings();
            }

            UpdatePreview();
            calculateExpressionTrayControl.Refresh();
        }

        /// <summary>
        /// Overwrites all four column lists of the transformation from the current tray
        /// expressions. The naming patterns are not touched here, because the TextChanged handlers
        /// write those.
        /// </summary>
        private void ApplySettings()
        {
            // Keeps tray order, so the first expression in the tray becomes the first identity or
            // category column.
            System.Collections.Generic.List<Elteno.Dxp.Data.DataColumnSignature> GetSignatures(System.Collections.Generic.List<Elteno.Dxp.Data.Expressions.ColumnExpressionParsed> expressions)
            {
                System.Collections.Generic.List<Elteno.Dxp.Data.DataColumnSignature> signatures = new System.Collections.Generic.List<Elteno.Dxp.Data.DataColumnSignature>();
                foreach (Elteno.Dxp.Data.Expressions.ColumnExpressionParsed expression in expressions)
                {
                    // Each expression here must name an input column. nameMap is built from the
                    // input column names, so a name the input does not have throws
                    // KeyNotFoundException.
                    signatures.Add(new Elteno.Dxp.Data.DataColumnSignature(inputMeta.Columns[nameMap[expression.FirstColumnName]]));
                }

                return signatures;
            }

            // Produces one ColumnAggregation per expression, in tray order, pairing a signature or
            // null with a method name.
            System.Collections.Generic.List<Elteno.Dxp.Data.Transformations.ColumnAggregation> GetAggregations(System.Collections.Generic.List<Elteno.Dxp.Data.Expressions.ColumnExpressionParsed> expressions)
            {
                System.Collections.Generic.List<Elteno.Dxp.Data.Transformations.ColumnAggregation> aggregations = new System.Collections.Generic.List<Elteno.Dxp.Data.Transformations.ColumnAggregation>();
                foreach (Elteno.Dxp.Data.Expressions.ColumnExpressionParsed expression in expressions)
                {
                    // A value or transfer expression may have no column, for example a bare
                    // aggregation. It is stored with a null signature, and only named columns are
                    // looked up in nameMap.
                    Elteno.Dxp.Data.DataColumnSignature signature = expression.FirstColumnName == null
                        ? null
                        : new Elteno.Dxp.Data.DataColumnSignature(inputMeta.Columns[nameMap[expression.FirstColumnName]]);

                    // Only the first method name is kept. With no method the aggregation is the
                    // literal "none". For example, methods [Sum, Avg] give "Sum" and an empty list
                    // gives "none".
                    string aggregation = "none";
                    foreach (string methodName in expression.MethodNames)
                    {
                        aggregation = methodName;
                        break;
                    }

                    aggregations.Add(new Elteno.Dxp.Data.Transformations.ColumnAggregation(signature, aggregation));
                }

                return aggregations;
            }

            // ApplySettings must only run when the OK button is enabled; every caller checks
            // ValidateButtons first, so this check catches a caller that skips it.
            Elteno.Dxp.Internal.Utilities.Robustness.Validate(okButton.Enabled, "Should not apply settings if OkButton is disabled");

            // Each list is replaced wholesale, so a column removed from a tray disappears from the
            // transformation on the next valid apply.
            model.Transformation.IdentityColumns = GetSignatures(identityAxis.Expressions);
            model.Transformation.CategoryColumns = GetSignatures(groupAxis.Expressions);
            model.Transformation.TransferColumns = GetAggregations(transferAxis.Expressions);
            model.Transformation.ValueColumns = GetAggregations(valueAxis.Expressions);
            // The view is reset so the next preview is computed from the columns just assigned,
            // not from cached rows.
            model.TransformationView.Reset();
        }

        /// <summary>
        /// This overload is for value and transfer columns, which carry an aggregation. A null list
        /// is treated as empty. An aggregation without a column becomes an expression with only the
        /// method.
        /// </summary>
        private System.Collections.Generic.IList<Elteno.Dxp.Data.Expressions.ColumnExpressionParsed> GetExpressions(System.Collections.Generic.IEnumerable<Elteno.Dxp.Data.Transformations.ColumnAggregation> columns)
        {
            if (columns == null)
            {
                columns = new System.Collections.Generic.List<Elteno.Dxp.Data.Transformations.ColumnAggregation>();
            }

            System.Collections.Generic.List<Elteno.Dxp.Data.Expressions.ColumnExpressionParsed> expressions = new System.Collections.Generic.List<Elteno.Dxp.Data.Expressions.ColumnExpressionParsed>();
            foreach (Elteno.Dxp.Data.Transformations.ColumnAggregation column in columns)
            {
                // A missing column picks the method-only overload. Otherwise the aggregation and
                // the column name both go in; for example, Sum over Sales passes ("Sum", "Sales").
                expressions.Add(column.Column != null
                    ? Elteno.Dxp.Data.Expressions.ExpressionParser.BuildColumnExpression(column.Aggregation, column.Column.Name)
                    : Elteno.Dxp.Data.Expressions.ExpressionParser.BuildColumnExpression(column.Aggregation));
            }

            return expressions;
        }

        /// <summary>
        /// This overload is for identity and category columns, which carry no aggregation. A null
        /// list is treated as empty.
        /// </summary>
        private System.Collections.Generic.IList<Elteno.Dxp.Data.Expressions.ColumnExpressionParsed> GetExpressions(System.Collections.Generic.IEnumerable<Elteno.Dxp.Data.DataColumnSignature> columns)
        {
            if (columns == null)
            {
                columns = new System.Collections.Generic.List<Elteno.Dxp.Data.DataColumnSignature>();
            }

            System.Collections.Generic.List<Elteno.Dxp.Data.Expressions.ColumnExpressionParsed> expressions = new System.Collections.Generic.List<Elteno.Dxp.Data.Expressions.ColumnExpressionParsed>();
            foreach (Elteno.Dxp.Data.DataColumnSignature column in columns)
            {
                // Produces a name-only expression, which ApplySettings later reads back through
                // FirstColumnName and nameMap.
                expressions.Add(Elteno.Dxp.Data.Expressions.ExpressionParser.BuildColumnNameExpression(column.Name));
            }

            return expressions;
        }

        /// <summary>
        /// Each axis is checked for null because an instance made with the parameterless
        /// constructor never assigns the axes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // PreviewTimer was created with components as its container, so this also disposes
                // the timer.
                components?.Dispose();

                if (identityAxis != null)
                {
                    identityAxis.NeedsRefresh -= IdentityAxis_NeedsRefresh;
                }

                if (groupAxis != null)
                {
                    groupAxis.NeedsRefresh -= GroupAxis_NeedsRefresh;
                }

                if (transferAxis != null)
                {
                    transferAxis.NeedsRefresh -= TransferAxis_NeedsRefresh;
                }

                if (valueAxis != null)
                {
                    valueAxis.NeedsRefresh -= ValueAxis_NeedsRefresh;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The preview is built only while the OK button is enabled, because an invalid pivot
        /// cannot be computed. Otherwise the grid is cleared.
        /// </summary>
        private void UpdatePreview()
        {
            if (okButton.Enabled)
            {
                // Reset first, so that the rows come from the current settings and not from an
                // earlier view.
                model.TransformationView.Reset();
                // Runs the row request through the prompt service and waits for its result. At
                // least the first 100 rows are asked for.
                Elteno.Dxp.Data.Persistence.CxxViewResult previewResult = Elteno.Dxp.Data.AsyncImport.AsyncExecutor.Execute<Elteno.Dxp.Data.Persistence.CxxViewResult>(
                    model.ImportContext.PromptService,
                    tree => model.TransformationView.GetAtLeastFirstNRowsView(
                        tree,
                        100ul,
                        Elteno.Dxp.Data.AsyncImport.LoadingViewRequestOptions.None));
                // Values are mapped with default styling and replace whatever the grid showed
                // before.
                pivotControl.UpdateCellMap(Elteno.Dxp.Application.Visuals.CxxViewResultTableCellMap.CreateValues(previewResult, new Elteno.Dxp.Application.Visuals.TableCellMapStyling(), false));
                return;
            }

            pivotControl.UpdateWithEmptyCellMap();
        }

        /// <summary>
        /// Cancel only disposes the form, which also unhooks the axis handlers. The transformation
        /// keeps whatever ApplySettings and the naming handlers have already written to it.
        /// </summary>
        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// The setup is valid when all of these hold: the value naming pattern is not blank, a
        /// transfer naming pattern is given whenever transfer columns exist, at least one of
        /// identity, value or transfer has a column, and no tray reports an error. The category
        /// tray alone does not make the setup valid. The result also sets the OK button state.
        /// </summary>
        private bool ValidateButtons()
        {
            bool isValid = true;
            // Whitespace-only patterns count as blank.
            if (string.IsNullOrEmpty(namingPatternComboBox.Text.Trim())
                || (transferAxis.Expressions.Count != 0 && string.IsNullOrEmpty(transferNamingComboBox.Text.Trim())))
            {
                isValid = false;
            }
            else if (identityAxis.Expressions.Count == 0 && valueAxis.Expressions.Count == 0 && transferAxis.Expressions.Count == 0)
            {
                isValid = false;
            }
            else if (identityAxis.ErrorMessage != null || valueAxis.ErrorMessage != null || transferAxis.ErrorMessage != null || groupAxis.ErrorMessage != null)
            {
                isValid = false;
            }

            // OK is written on every call, so a later tick or refresh can enable it again after
            // UpdatePreviewWithDelay turned it off.
            okButton.Enabled = isValid;
            return isValid;
        }

        private void namingPatternComboBox_TextChanged(object sender, System.EventArgs e)
        {
            // The raw, untrimmed text goes into the model. Only the copy saved to recent settings
            // is trimmed.
            model.Transformation.ResultNamingExpression = namingPatternComboBox.Text;
            UpdatePreviewWithDelay();
        }

        /// <summary>
        /// As for the value pattern, each keystroke writes the model at once; only validation and
        /// the preview wait for the timer.
        /// </summary>
        private void transferNamingComboBox_TextChanged(object sender, System.EventArgs e)
        {
            model.Transformation.TransferNamingExpression = transferNamingComboBox.Text;
            UpdatePreviewWithDelay();
        }

        /// <summary>
        /// Does not call ApplySettings. The column lists were written by the last refresh or tick
        /// that found the setup valid, and that same check is what enabled OK.
        /// </summary>
        private void okButton_Click(object sender, System.EventArgs e)
        {
            // When no transfer pattern was given, the model falls back to "%A(%T)". That fallback
            // is not added to the recently used list.
            if (string.IsNullOrEmpty(model.Transformation.TransferNamingExpression))
            {
                model.Transformation.TransferNamingExpression = "%A(%T)";
            }
            else
            {
                // Only a pattern that was actually given is stored, trimmed, in the recent
                // transfer list.
                recentlyUsedPivotNamingExpressionsSettings.AddTransferNamingExpression(transferNamingComboBox.Text.Trim());
            }

            // The value pattern is saved to the recently used list every time OK is clicked.
            recentlyUsedPivotNamingExpressionsSettings.AddValueNamingExpression(namingPatternComboBox.Text.Trim());
            // Both recent lists are saved before the form is disposed.
            recentlyUsedPivotNamingExpressionsSettings.Save();
            Dispose();
        }

        private void helpButton_Click(object sender, System.EventArgs e)
        {
            // Uses the help namespace, navigator and keyword that InitializeComponent set for this
            // form.
            System.Windows.Forms.Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        private void PreviewTimer_Tick(object sender, System.EventArgs e)
        {
            // The timer is stopped first so that it fires only once per pause in typing.
            PreviewTimer.Stop();
            if (ValidateButtons())
            {
                // The same validate-then-apply step as the tray handlers, so typing and tray edits
                // end up in one state.
                ApplySettings();
            }

            UpdatePreview();
        }

        /// <summary>
        /// Typing restarts the one-second timer and disables OK until the tick re-validates. This
        /// stops the preview from being recomputed on every keystroke, and stops OK from committing
        /// a half-typed pattern.
        /// </summary>
        private void UpdatePreviewWithDelay()
        {
            okButton.Enabled = false;
            PreviewTimer.Start();
        }

        /// <summary>
        /// Creates and places every control from the PivotDialog resources and wires the button,
        /// TextChanged and Tick handlers. It also sets the one-second PreviewTimer interval that
        /// UpdatePreviewWithDelay relies on.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PivotDialog));
            cancelButton = new System.Windows.Forms.Button();
            okButton = new System.Windows.Forms.Button();
            helpButton = new System.Windows.Forms.Button();
            previewPanel = new System.Windows.Forms.Panel();
            categoryPictureBox = new System.Windows.Forms.PictureBox();
            columnTitlesLabel = new System.Windows.Forms.Label();
            identityLabel = new System.Windows.Forms.Label();
            transferNamingLabel = new System.Windows.Forms.Label();
            transferNamingComboBox = new System.Windows.Forms.ComboBox();
            identityPictureBox = new System.Windows.Forms.PictureBox();
            valuesLabel = new System.Windows.Forms.Label();
            valuesPictureBox = new System.Windows.Forms.PictureBox();
            transferLabel = new System.Windows.Forms.Label();
            transferPictureBox = new System.Windows.Forms.PictureBox();
            namingPatternLabel = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            PreviewTimer = new System.Windows.Forms.Timer(components);
            namingPatternComboBox = new System.Windows.Forms.ComboBox();
            identityExpressionTrayControl = new ExpressionTrayControl();
            transferExpressionTrayControl = new ExpressionTrayControl();
            calculateExpressionTrayControl = new ExpressionTrayControl();
            groupExpressionTrayControl = new ExpressionTrayControl();
            helpProvider = new DxpHelpProvider();
            ((System.ComponentModel.ISupportInitialize)categoryPictureBox).BeginInit();
            ((System.ComponentModel.ISupportInitialize)identityPictureBox).BeginInit();
            ((System.ComponentModel.ISupportInitialize)valuesPictureBox).BeginInit();
            ((System.ComponentModel.ISupportInitialize)transferPictureBox).BeginInit();
            SuspendLayout();

            // cancelButton
            resources.ApplyResources(cancelButton, "cancelButton");
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelButton.Name = "cancelButton";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += cancelButton_Click;

            // okButton
            resources.ApplyResources(okButton, "okButton");
            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            okButton.Name = "okButton";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += okButton_Click;

            // helpButton
            resources.ApplyResources(helpButton, "helpButton");
            helpButton.Name = "helpButton";
            helpButton.UseVisualStyleBackColor = true;
            helpButton.Click += helpButton_Click;

            // previewPanel
            resources.ApplyResources(previewPanel, "previewPanel");
            previewPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            previewPanel.Name = "previewPanel";

            // categoryPictureBox
            categoryPictureBox.Image = Elteno.Dxp.Forms.Properties.Resources.PivotDataCategory;
            resources.ApplyResources(categoryPictureBox, "categoryPictureBox");
            categoryPictureBox.Name = "categoryPictureBox";
            categoryPictureBox.TabStop = false;

            // columnTitlesLabel
            resources.ApplyResources(columnTitlesLabel, "columnTitlesLabel");
            columnTitlesLabel.Name = "columnTitlesLabel";

            // identityLabel
            resources.ApplyResources(identityLabel, "identityLabel");
            identityLabel.Name = "identityLabel";

            // transferNamingLabel
            resources.ApplyResources(transferNamingLabel, "transferNamingLabel");
            transferNamingLabel.Name = "transferNamingLabel";

            // transferNamingComboBox
            transferNamingComboBox.FormattingEnabled = true;
            resources.ApplyResources(transferNamingComboBox, "transferNamingComboBox");
            transferNamingComboBox.Name = "transferNamingComboBox";
            transferNamingComboBox.TextChanged += transferNamingComboBox_TextChanged;

            // identityPictureBox
            identityPictureBox.Image = Elteno.Dxp.Forms.Properties.Resources.PivotDataIdentity;
            resources.ApplyResources(identityPictureBox, "identityPictureBox");
            identityPictureBox.Name = "identityPictureBox";
            identityPictureBox.TabStop = false;

            // valuesLabel
            resources.ApplyResources(valuesLabel, "valuesLabel");
            valuesLabel.Name = "valuesLabel";

            // valuesPictureBox
            valuesPictureBox.Image = Elteno.Dxp.Forms.Properties.Resources.PivotDataValues;
            resources.ApplyResources(valuesPictureBox, "valuesPictureBox");
            valuesPictureBox.Name = "valuesPictureBox";
            valuesPictureBox.TabStop = false;

            // transferLabel
            resources.ApplyResources(transferLabel, "transferLabel");
            transferLabel.Name = "transferLabel";

            // transferPictureBox
            transferPictureBox.Image = Elteno.Dxp.Forms.Properties.Resources.PivotDataTransfer;
            resources.ApplyResources(transferPictureBox, "transferPictureBox");
            transferPictureBox.Name = "transferPictureBox";
            transferPictureBox.TabStop = false;

            // namingPatternLabel
            resources.ApplyResources(namingPatternLabel, "namingPatternLabel");
            namingPatternLabel.Name = "namingPatternLabel";

            // label1
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";

            // PreviewTimer
            PreviewTimer.Interval = 1000;
            PreviewTimer.Tick += PreviewTimer_Tick;

            // namingPatternComboBox
            namingPatternComboBox.FormattingEnabled = true;
            resources.ApplyResources(namingPatternComboBox, "namingPatternComboBox");
            namingPatternComboBox.Name = "namingPatternComboBox";
            namingPatternComboBox.TextChanged += namingPatternComboBox_TextChanged;

            // identityExpressionTrayControl
            identityExpressionTrayControl.AllowDrop = true;
            resources.ApplyResources(identityExpressionTrayControl, "identityExpressionTrayControl");
            identityExpressionTrayControl.BackColor = System.Drawing.Color.White;
            identityExpressionTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            identityExpressionTrayControl.Centered = false;
            identityExpressionTrayControl.Name = "identityExpressionTrayControl";
            identityExpressionTrayControl.ShowBorder = true;
            identityExpressionTrayControl.Vertical = false;

            // transferExpressionTrayControl
            transferExpressionTrayControl.AllowDrop = true;
            resources.ApplyResources(transferExpressionTrayControl, "transferExpressionTrayControl");
            transferExpressionTrayControl.BackColor = System.Drawing.Color.White;
            transferExpressionTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            transferExpressionTrayControl.Centered = false;
            transferExpressionTrayControl.Name = "transferExpressionTrayControl";
            transferExpressionTrayControl.ShowBorder = true;
            transferExpressionTrayControl.Vertical = false;

            // calculateExpressionTrayControl
            calculateExpressionTrayControl.AllowDrop = true;
            resources.ApplyResources(calculateExpressionTrayControl, "calculateExpressionTrayControl");
            calculateExpressionTrayControl.BackColor = System.Drawing.Color.White;
            calculateExpressionTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            calculateExpressionTrayControl.Centered = false;
            calculateExpressionTrayControl.Name = "calculateExpressionTrayControl";
            calculateExpressionTrayControl.ShowBorder = true;
            calculateExpressionTrayControl.Vertical = false;

            // groupExpressionTrayControl
            groupExpressionTrayControl.AllowDrop = true;
            resources.ApplyResources(groupExpressionTrayControl, "groupExpressionTrayControl");
            groupExpressionTrayControl.BackColor = System.Drawing.Color.White;
            groupExpressionTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            groupExpressionTrayControl.Centered = false;
            groupExpressionTrayControl.Name = "groupExpressionTrayControl";
            groupExpressionTrayControl.ShowBorder = true;
            groupExpressionTrayControl.Vertical = false;

            // helpProvider
            resources.ApplyResources(helpProvider, "helpProvider");

            // PivotDialog
            AcceptButton = okButton;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = cancelButton;
            Controls.Add(transferNamingComboBox);
            Controls.Add(namingPatternComboBox);
            Controls.Add(transferNamingLabel);
            Controls.Add(label1);
            Controls.Add(namingPatternLabel);
            Controls.Add(transferPictureBox);
            Controls.Add(transferLabel);
            Controls.Add(valuesPictureBox);
            Controls.Add(valuesLabel);
            Controls.Add(identityPictureBox);
            Controls.Add(identityLabel);
            Controls.Add(columnTitlesLabel);
            Controls.Add(categoryPictureBox);
            Controls.Add(identityExpressionTrayControl);
            Controls.Add(previewPanel);
            Controls.Add(helpButton);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            Controls.Add(transferExpressionTrayControl);
            Controls.Add(calculateExpressionTrayControl);
            Controls.Add(groupExpressionTrayControl);
            helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            helpProvider.SetHelpNavigator(this, (System.Windows.Forms.HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PivotDialog";
            helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            ((System.ComponentModel.ISupportInitialize)categoryPictureBox).EndInit();
            ((System.ComponentModel.ISupportInitialize)identityPictureBox).EndInit();
            ((System.ComponentModel.ISupportInitialize)valuesPictureBox).EndInit();
            ((System.ComponentModel.ISupportInitialize)transferPictureBox).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        private readonly Elteno.Dxp.Forms.Data.Transformations.Common.ReaderPreviewGridControl pivotControl;

        private readonly RecentlyUsedPivotNamingExpressionsSettings recentlyUsedPivotNamingExpressionsSettings;

        private readonly Elteno.Dxp.Data.Transformations.TransformationPromptModel<Elteno.Dxp.Data.Transformations.PivotTransformation> model;

        /// <summary>
        /// Declared with the base tray model type, but all four axes are built as
        /// AggregationExpressionTrayControlModel.
        /// </summary>
        private readonly ExpressionTrayControlModel identityAxis;

        private readonly ExpressionTrayControlModel groupAxis;

        private readonly ExpressionTrayControlModel valueAxis;

        private readonly ExpressionTrayControlModel transferAxis;

        /// <summary>
        /// The input column metadata; nameMap values are indexes into its Columns.
        /// </summary>
        private readonly Elteno.Dxp.Data.Persistence.CxxViewResult inputMeta;

        /// <summary>
        /// Maps each input column name to its index in inputMeta.Columns.
        /// </summary>
        private readonly Elteno.Dxp.Framework.ImmutableCollections.ImmutableDictionary<string, int> nameMap;

        private System.ComponentModel.IContainer components;

        private ExpressionTrayControl identityExpressionTrayControl;

        private ExpressionTrayControl groupExpressionTrayControl;

        private ExpressionTrayControl calculateExpressionTrayControl;

        private ExpressionTrayControl transferExpressionTrayControl;

        private System.Windows.Forms.Button cancelButton;

        private System.Windows.Forms.Button okButton;

        private System.Windows.Forms.Button helpButton;

        private System.Windows.Forms.Panel previewPanel;

        private System.Windows.Forms.PictureBox categoryPictureBox;

        private System.Windows.Forms.Label columnTitlesLabel;

        private System.Windows.Forms.Label identityLabel;

        private System.Windows.Forms.PictureBox identityPictureBox;

        private System.Windows.Forms.Label valuesLabel;

        private System.Windows.Forms.PictureBox valuesPictureBox;

        private System.Windows.Forms.Label transferLabel;

        private System.Windows.Forms.PictureBox transferPictureBox;

        private System.Windows.Forms.Label namingPatternLabel;

        private System.Windows.Forms.Label label1;

        private System.Windows.Forms.Label transferNamingLabel;

        /// <summary>
        /// Fires one second after the last typing restart and drives the delayed validate, apply
        /// and preview cycle.
        /// </summary>
        private System.Windows.Forms.Timer PreviewTimer;

        private System.Windows.Forms.ComboBox namingPatternComboBox;

        private System.Windows.Forms.ComboBox transferNamingComboBox;

        private DxpHelpProvider helpProvider;
    }
}
