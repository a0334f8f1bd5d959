/*
 * Adds buttons to a predictive model summary area's title bar and keeps them in step with the
 * model and its input data. The constructor reads two license flags once and registers two
 * handlers. One fires on changes to the input table's columns, its row values or the selections
 * feeding the model's matched table; it marks the area dirty so a refit button can appear. The
 * other only invalidates the bar when the model's data function reference changes. CreateButtons
 * yields the buttons the area asks for, and clicks go through ExecutePredictiveToolInMode, whose
 * executing flag blocks dirty marking until the tool's completion callback clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Elteno.Dxp.Application.Predictives;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Forms.Data.Predictives;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Forms.Framework.Components
{
    [DoNotUseOutsideAssembly]
    internal sealed class PredictiveModelSummaryAreaTitleBarExtension : TitleBarExtension
    {
        /// <summary>
        /// Read once in the constructor. A license change made later does not affect which buttons
        /// are enabled.
        /// </summary>
        private readonly bool isLicensedInsertPredictedColumn;

        private readonly bool isLicensedPredictiveModeling;

        private readonly PredictiveModelSummaryArea model;

        /// <summary>
        /// True from the start of a tool run until its completion callback runs. While it is true,
        /// RefreshTitleExtensionBar neither marks dirty nor invalidates.
        /// </summary>
        private bool executing;

        /// <summary>
        /// Set by RefreshTitleExtensionBar when watched data changes after setup is complete, and
        /// cleared by RefitTB_Click. It controls whether the refit button is visible.
        /// </summary>
        private bool isDirty;

        public PredictiveModelSummaryAreaTitleBarExtension(PredictiveModelSummaryArea predictiveModelSummaryArea)
        {
            this.model = predictiveModelSummaryArea;
            this.isDirty = false;

            LicenseManager licenseManager = predictiveModelSummaryArea.Context.GetService<LicenseManager>();
            this.isLicensedInsertPredictedColumn = licenseManager.IsEnabled(LicensedFeatures.InsertPredictedColumn);
            this.isLicensedPredictiveModeling = licenseManager.IsEnabled(LicensedFeatures.PredictiveModeling);

            // The lambda receives the table currently held in ModelInputDataTableReference. It
            // returns the composite trigger to watch on that table: column list changes, row value
            // changes under any column, and selection changes on the matched input.
            var modelDataFunctionTrigger = Trigger.CreateMutablePropertyTrigger(
                this.model,
                PredictiveModelSummaryArea.PropertyNames.ModelInputDataTableReference,
                (DataTable dataFnInputTable) =>
                {
                    var columnsTrigger = Trigger.CreatePropertyTrigger(dataFnInputTable.Columns, DataColumnCollection.PropertyNames.Items);
                    var columnValuesTrigger = Trigger.CreateSubTreeTrigger(dataFnInputTable.Columns, typeof(DataColumn), DataColumn.PropertyNames.RowValues);

                    var partialSelectionTriggers = new List<Trigger>();

                    DataFunctionInput matchedDataTableInput = null;
                    // Which input holds the matched table depends on the data function kind. Fit
                    // functions use InDataTable and evaluation functions use MatchedDataTable. For
                    // any other kind the input stays null, so only the column triggers are
                    // watched.
                    if (PredictiveModelingUtilities.IsFitModelDataFunction(this.model.ModelDataFunctionReference))
                    {
                        matchedDataTableInput = PredictiveModelingUtilities.GetInputByName(this.model.ModelDataFunctionReference, PredictiveModelingInputParameterNames.InDataTable);
                    }
                    else if (PredictiveModelingUtilities.IsEvaluationDataFunction(this.model.ModelDataFunctionReference))
                    {
                        matchedDataTableInput = PredictiveModelingUtilities.GetInputByName(this.model.ModelDataFunctionReference, EvaluateInputParameterNames.MatchedDataTable);
                    }

                    if (matchedDataTableInput != null)
                    {
                        foreach (DataSelection dataSelection in matchedDataTableInput.Selections)
                        {
                            // A plain selection is watched directly. A filtering selection is
                            // expanded into the partial selections that affect filtering for this
                            // input table, and each of those is watched.
                            var filteringSelection = dataSelection as DataFilteringSelection;
                            if (filteringSelection == null)
                            {
                                partialSelectionTriggers.Add(Trigger.CreatePropertyTrigger(dataSelection, DataSelection.PropertyNames.Selection));
                            }
                            else
                            {
                                DataTable sourceTable = dataFnInputTable;
                                IList<PartialExternalSelection> partialSelections = filteringSelection.GetPartialSelectionsThatAffectFilteringForTable(sourceTable);
                                foreach (PartialExternalSelection partialSelection in partialSelections)
                                {
                                    partialSelectionTriggers.Add(Trigger.CreatePropertyTrigger(partialSelection, PartialSelection.PropertyNames.Selection));
                                }
                            }
                        }
                    }

                    // The list may be empty, for example when no matched input was found.
                    var partialSelectionTrigger = Trigger.CreateCompositeTrigger(partialSelectionTriggers.ToArray());

                    return Trigger.CreateCompositeTrigger(new[] { columnsTrigger, columnValuesTrigger, partialSelectionTrigger });
                });

            // Data changes go through RefreshTitleExtensionBar, which can mark the bar dirty.
            EventManager.AddEventHandler(RefreshTitleExtensionBar, modelDataFunctionTrigger);

            var outerTrigger = Trigger.CreatePropertyTrigger(this.model, PredictiveModelSummaryArea.PropertyNames.ModelDataFunctionReference);
            // Swapping the data function only invalidates the bar. It does not set isDirty, so a
            // newly assigned model shows no refit button until its data changes.
            EventManager.AddEventHandler(Invalidate, outerTrigger);
        }

        public override IEnumerable<TitleBarButton> CreateButtons()
        {
            // A model counts as fitted whenever a data function reference exists. Most buttons are
            // enabled only in that case.
            bool isFitted = this.model.ModelDataFunctionReference != null;

            if (this.model.HasRefitButton)
            {
                var refitButton = new TitleBarButton("Images/TextArea/RefreshDataTable.png");
                refitButton.Tooltip = Resources.PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Refit;
                refitButton.Click += RefitTB_Click;
                // Example: setup is complete and a column's row values change, so isDirty becomes
                // true; after the invalidation the button is visible. It stays hidden until then,
                // even though it is enabled whenever the model is fitted.
                refitButton.Visible = this.isDirty && isFitted;
                refitButton.Enabled = isFitted;
                
                yield return refitButton;
            }

            if (this.model.HasEditButton)
            {
                var editBtn = new TitleBarButton("Images/TextArea/predictives_edit_model.png");
                
                editBtn.Tooltip = Resources.PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Edit;
                editBtn.Click += EditTB_Click;
                editBtn.Enabled = this.isLicensedPredictiveModeling && isFitted;

                yield return editBtn;
            }

            if (this.model.HasEvalButton)
            {
                var evalBtn = new TitleBarButton("Images/TextArea/predictives_modelsummary_evaluate.png");

                evalBtn.Tooltip = Resources.PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Evaluate;
                evalBtn.Click += EvalTB_Click;
                evalBtn.Enabled = this.isLicensedPredictiveModeling && isFitted;

                yield return evalBtn;
            }

            if (this.model.HasPredictButton)
            {
                var predBtn = new TitleBarButton("Images/TextArea/predictives_modelsummary_predict.png");

                predBtn.Tooltip = Resources.PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Predict;
                predBtn.Click += PredictTB_Click;
                // Predict depends on the InsertPredictedColumn license, while the other model
                // buttons depend on PredictiveModeling.
                predBtn.Enabled = this.isLicensedInsertPredictedColumn && isFitted;

                yield return predBtn;
            }

            if (this.model.HasExportButton)
            {
                var predBtn = new TitleBarButton("Images/TextArea/ExportAnalyticModel.png");

                predBtn.Tooltip = Resources.PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Export;
                predBtn.Click += ExportTB_Click;
                predBtn.Enabled = this.isLicensedPredictiveModeling && isFitted;

                yield return predBtn;
            }
            
            if (this.model.HasDuplicateButton)
            {
                var btn = new TitleBarButton("Images/TextArea/predictives_modelsummary_duplicate.png");

                btn.Tooltip = Resources.PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Duplicate;
                btn.Click += DuplicateTB_Click;
                btn.Enabled = this.isLicensedPredictiveModeling && isFitted;

                yield return btn;
            }

            if (this.model.HasHelpButton)
            {
                var btn = new TitleBarButton("Images/TextArea/predictives_help_button.png");

                btn.Tooltip = Resources.PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Help;
                btn.Click += HelpTB_Click;
                // Help does not require a fitted model, only the license.
                btn.Enabled = this.isLicensedPredictiveModeling;
                
                yield return btn;
            }
        }

        private void DuplicateTB_Click(object sender, EventArgs e)
        {
            // The using block disposes the dialog whether or not the user confirms.
            using (var duplicateDialog = new DuplicateModelDialog())
            {
                var document = this.model.Context.GetAncestor<global::Elteno.Dxp.Application.Document>();
                duplicateDialog.Document = document;

                if (this.model.ModelDataFunctionReference != null)
                {
                    // Asks for an available default name derived from the current model's name. A
                    // null or empty result leaves the dialog's own default name in place.
                    string availableModelName = PredictiveModelingUtilities.GetAvailableDefaultModelName(document, this.model.ModelDataFunctionReference.Name);
                    if (!string.IsNullOrEmpty(availableModelName))
                    {
                        duplicateDialog.NewModelName = availableModelName;
                    }
                }

                // The tool runs only when the modal dialog returns true. The chosen name is passed
                // on as additional info.
                if (duplicateDialog.DisplayModal())
                {
                    ExecutePredictiveToolInMode(global::Elteno.Dxp.Application.Predictives.ToolOperationMode.DuplicateModel, duplicateDialog.NewModelName);
                }
            }
        }

        private void EditTB_Click(object sender, EventArgs e)
        {
            ExecutePredictiveToolInMode(ToolOperationMode.EditModel);
        }

        private void EvalTB_Click(object sender, EventArgs e)
        {
            ExecutePredictiveToolInMode(ToolOperationMode.EvalModel);
        }

        /// <summary>
        /// Sets executing before starting the tool, and the completion callback is the only place
        /// that resets it. additionalInfo carries the mode-specific value: the new name when
        /// duplicating, or the file path when exporting.
        /// </summary>
        private void ExecutePredictiveToolInMode(ToolOperationMode operationMode, object additionalInfo = null)
        {
            this.executing = true;
            PredictiveModelingTool.InternalExecuteCore(
                this.model.Context.GetAncestor<global::Elteno.Dxp.Application.Document>(), 
                this.model.ModelDataFunctionReference,
                ModelingType.SummaryArea, 
                operationMode, 
                additionalInfo,
                () => { this.executing = false; });
        }

        private void ExportTB_Click(object sender, EventArgs e)
        {
            // The tool runs only from the save callback, with the chosen file name as additional
            // info.
            var callback = new SaveFileHelper.SaveCallback(
                (SaveFileHelper.SaveCallbackParameters param) => this.ExecutePredictiveToolInMode(ToolOperationMode.ExportModel, param.Filename));
            // The suggested file name is the model name plus ".rds". This dereferences
            // ModelDataFunctionReference, and the export button is enabled only when that
            // reference is non-null.
            SaveFileHelper.SaveFileAs(null, @"Model files (*.rds)|*.rds|All files (*.*)|*.*", "rds", null, model.ModelDataFunctionReference.Name + ".rds", true, callback);
        }

        private void HelpTB_Click(object sender, EventArgs e)
        {
            // Opens help at the context id held by the summary area.
            MainForm.Current.ShowHelp(this.model.HelpContextId);
        }

        private void PredictTB_Click(object sender, EventArgs e)
        {
            ExecutePredictiveToolInMode(ToolOperationMode.PredictModel);
        }

        private void RefitTB_Click(object sender, EventArgs e)
        {
            // Clears the flag before invalidating so the refit button is hidden, then starts the
            // refit. The executing flag then stops the refit's own data updates from marking the
            // bar dirty again.
            this.isDirty = false;

            Invalidate();
            ExecutePredictiveToolInMode(ToolOperationMode.RefitModel);
        }

        private void RefreshTitleExtensionBar()
        {
            // Returns while a tool run is in progress, so changes made during the run neither set
            // isDirty nor invalidate the bar.
            if (this.executing)
            {
                return;
            }

            // Changes before setup is complete still invalidate the bar but do not mark it dirty.
            if (this.model.ModelSetupIsComplete)
            {
                this.isDirty = true;
            }

            this.Invalidate();
        }
    }
}
