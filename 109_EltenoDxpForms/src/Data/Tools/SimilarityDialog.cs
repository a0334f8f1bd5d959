/*
 * Hosts a prompt where the user picks a line chart and chooses how a line-similarity calculation
 * is configured: a distance measure, and a master line that is either averaged from the marked
 * lines or taken from a fixed profile. The user also chooses whether to write a new result column
 * or reuse an existing calculation on the same chart. The constructor binds to a provisional
 * calculation taken from the prompt model. Control event handlers keep the radio buttons, the
 * profile combo box, the validation providers and the master-line preview in step. Ok copies the
 * chosen options into whichever calculation becomes current, and Cancel drops the provisional one
 * from the document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Calculations;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Tools;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Range = Elteno.Dxp.Data.Range;

namespace Elteno.Dxp.Forms.Data.Tools
{
    /// <summary>
    /// Used to calculate correlation/Euclidean distance and optimized sort order of lines in line chart.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SimilarityDialog : PromptControl
    {
        #region Private variables

        /// <summary>
        /// Prompt model shared with the caller; Ok writes the chosen calculation back into its
        /// Current property.
        /// </summary>
        private readonly LineSimilarityPromptModel state;
        /// <summary>
        /// Order must match the first eight designer items of CustomLineComboBox and cases 0 to 7
        /// of DrawLineTemplate, because the selected combo index is used directly as an index into
        /// this array.
        /// </summary>
        private readonly MasterMethod[] CorrelationProfiles = { MasterMethod.Ascending, MasterMethod.Descending, MasterMethod.FlatAscending, MasterMethod.AscendingDescending, MasterMethod.AscendingFlat, MasterMethod.DescendingFlat, MasterMethod.DescendingAscending, MasterMethod.FlatDescending };
        /// <summary>
        /// Order must match the last three designer items of CustomLineComboBox and cases 10 to 12
        /// of DrawLineTemplate.
        /// </summary>
        private readonly MasterMethod[] EuclideanProfiles = { MasterMethod.MaximumValue, MasterMethod.MeanValue, MasterMethod.MinimumValue };
        /// <summary>
        /// Master method chosen in the controls; it is written into the settings in Ok and is
        /// Average unless the custom option is checked.
        /// </summary>
        private MasterMethod masterMethod;
        /// <summary>
        /// Provisional calculation taken from state.Current at construction; it is removed from the
        /// document on Cancel, or in Ok when an existing calculation is reused instead.
        /// </summary>
        private readonly LineSimilarityCalculation newExecution;
        /// <summary>
        /// When true, the preview panel is painted blank, for a chart that cannot be calculated or
        /// whose marked-line average reports an error.
        /// </summary>
        private bool clearLinePanel;
        /// <summary>
        /// Correlation entries of the designer item list, kept so that UpdateCustomLineComboBox can
        /// restore them after swapping the item set.
        /// </summary>
        private readonly object[] correlationItems;
        private readonly object[] euclideanItems;
        private const int EuclideanDrawingOffset = 10; //  plotted lines for MasterMethod.MaximumValue etc is drawn at templatePosition + EuclideanDrawingOffset

        #endregion

        #region Constructors
        /// <summary>
        /// Splits the eleven designer items of CustomLineComboBox into the correlation and
        /// Euclidean subsets: the first eight items go to correlationItems and the next three to
        /// euclideanItems. This must run before any item-set swap clears the combo box.
        /// </summary>
        private SimilarityDialog()
        {
            InitializeComponent();
            AutoScaleMode = AutoScaleMode.Font;
            clearLinePanel = false;
            Title = Elteno.Dxp.Forms.Properties.Resources.LineSimilarity_Title;

            correlationItems = new object[CorrelationProfiles.Length];
            for (int i = 0; i < correlationItems.Length; i++)
            {
                correlationItems[i] = CustomLineComboBox.Items[i];
            }

            // Euclidean items start right after the correlation ones, so with eight correlation
            // profiles they are designer items 8, 9 and 10.
            euclideanItems = new object[EuclideanProfiles.Length];
            for (int i = 0; i < EuclideanProfiles.Length; i++)
            {
                euclideanItems[i] = CustomLineComboBox.Items[i + CorrelationProfiles.Length];
            }
        }

        /// <summary>
        /// Everything past argument validation runs only when the model offers at least one line
        /// chart; otherwise CancelLoad stops the prompt. The final SelectedIndex assignment raises
        /// comboBoxLineCharts_SelectedIndexChanged, which binds the provisional calculation to the
        /// selected chart and fills in the remaining controls.
        /// </summary>
        public SimilarityDialog(LineSimilarityPromptModel state) : this()
        {
            Robustness.ValidateArgumentNotNull("state", state);
            this.state = state;

            if (state.LineCharts.Count > 0)
            {
                LineSimilarityCalculationSettings settings = state.Current.CalculationSettings;

                radioBasedOnMarkedLines.Checked = true;
                radioCustom.Enabled = true;
                newExecution = state.Current;

                // Index 0 is correlation and any other stored measure maps to index 1; Ok performs
                // the reverse mapping.
                distanceMeasureComboBox.SelectedIndex = (settings.DistanceMeasure == "correlation") ? 0 : 1;

                int selectionIndex = -1;

                // Check which Line Chart that should be selected in the ComboBox.
                // 1)    Active visual.
                // 2)    First line chart in the list.
                Visual activeVisual = state.Document.ActiveVisualReference;
                foreach (LineChart lineChart in state.LineCharts)
                {
                    // Each chart is wrapped in a helper item, which Ok and the selection handler
                    // cast back to get the chart.
                    comboBoxLineCharts.Items.Add(new KMeansLineSimilarityDialogHelper.LineChartComboBoxItem(lineChart));

                    // When several charts are listed, the last one matching the active visual
                    // wins; if none matches, the first chart is selected below.
                    if (activeVisual != null && lineChart == activeVisual.InternalContent)
                        selectionIndex = comboBoxLineCharts.Items.Count - 1;
                }

                comboBoxLineCharts.Enabled = comboBoxLineCharts.Items.Count > 0;
                IsValid = comboBoxLineCharts.Items.Count > 0;

                // Starts disabled; UpdateExistingColumns enables it once it finds a reusable
                // calculation for the selected chart.
                radioUpdateExisting.Enabled = false;

                if (comboBoxLineCharts.Enabled)
                {
                    if (selectionIndex != -1)
                        comboBoxLineCharts.SelectedIndex = selectionIndex;
                    else
                        comboBoxLineCharts.SelectedIndex = 0;
                }
            }
        }
        #endregion

        #region Overrides


        /// <summary>
        /// Returning true after the warning signals that the prompt should not load, which covers
        /// the case where the constructor skipped all setup because no line charts exist.
        /// </summary>
        public override bool CancelLoad(PromptForm parent)
        {
            // If no line charts are checked, display error message box
            if (state.LineCharts.Count < 1)
            {
                MessageBoxUtilities.ShowLocalized(parent,
                    MessageBoxIcon.Exclamation,
                    Properties.Resources.LineSimilarityNoValidLineCharts);
                return true;
            }
            return base.CancelLoad(parent);
        }
        




        #endregion


        #region Private methods
        /// <summary>
        /// Method for validating similarity execution settings
        /// </summary>
        private void ValidateExecutionSettings()
        {
            // Create mode needs no further checks, so it always ends valid; only update mode can
            // set this to false.
            bool valid = true;
            warningProvider.Clear();
            // Checks whether the selected existing calculation's settings still fit the chart's
            // used columns and its filtering and marking dependencies. Errors block the prompt,
            // while warnings go to the separate warningProvider and leave it valid.
            if (radioUpdateExisting.Checked)
            {
                errorProvider.SetError(existingSimilarityExecutions, (string) null);
                warningProvider.SetError(existingSimilarityExecutions, (string)null);
                LineSimilarityCalculation execution = (LineSimilarityCalculation)existingSimilarityExecutions.SelectedItem;
                LineChartMatrixProvider matrixProvider = newExecution.CalculationSettings.MatrixProvider;
                LineChart lineChart = matrixProvider.LineChartReference;

                // With no chart reference this returns before IsValid is assigned, so the previous
                // validity is kept.
                if (lineChart == null)
                {
                    return;
                }

                HashSet<DataColumn> trellisColumns = KMeansLineSimilarityToolHelper.TrellisPanelColumns(lineChart);

                HashSet<DataColumn> columns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
                columns.AddRange(lineChart.DataConfiguration.FindUsedReferences(false));

                CalculationSettingsValidationResult validationResult =
                    execution.CalculationSettings.ValidateSettings(columns,
                        matrixProvider.MatrixProvider.DataFilteringSelectionDependencies,
                        matrixProvider.MatrixProvider.DataMarkingSelectionDependencies);

                // Reference equality is used, so two distinct column objects are never merged even
                // if they compare equal by value.
                HashSet<DataColumn> outputColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
                if (execution.CalculationResults.SimilarityColumn != null)
                {
                    outputColumns.Add(execution.CalculationResults.SimilarityColumn);
                }
                if (execution.CalculationResults.RankColumn != null)
                {
                    outputColumns.Add(execution.CalculationResults.RankColumn);
                }

                // If the result columns of the calculation, or columns depending on them, are used
                // for trellis panels, reusing the calculation would feed its own output back into
                // its input layout, so a warning is added. Ok repeats this check and asks the user
                // before going ahead.
                if (outputColumns.Count > 0)
                {
                    HashSet<DataColumn> columnsAffected = Utilities.FindTheseAndDependentsOnThem(outputColumns, trellisColumns, false);
                    if (columnsAffected.Count > 0)
                    {
                        validationResult.AddWarning(Localization.Format(Properties.Resources.WarningCircularTrellis));
                    }
                }

                // Only the first error or warning is shown. An error takes precedence, so a
                // warning is not displayed while an error exists.
                if (validationResult.Errors.Count > 0)
                {
                    errorProvider.SetError(existingSimilarityExecutions, Localization.Format(validationResult.Errors[0]));
                    valid = false;
                }
                else if (validationResult.Warnings.Count > 0)
                {
                    warningProvider.SetError(existingSimilarityExecutions, validationResult.Warnings[0]);
                }
            }
            IsValid = valid;
            
            if (IsValid)
            {
                errorProvider?.Clear();
            }
        }

        /// <summary>
        /// Updates list of existing similarity calculations
        /// </summary>
        /// <param name="settings">current involved settings</param>
        private void UpdateExistingColumns(LineSimilarityCalculationSettings settings)
        {
            // Lists the other calculations on the same line chart that already own a similarity or
            // rank column, because only those have output that can be updated.
            existingSimilarityExecutions.Items.Clear();
            LineChartMatrixProvider matrixProvider = settings.MatrixProvider;
            if (matrixProvider != null)
            {
                foreach (LineSimilarityCalculation execution in state.Calculations)
                {
                    // The provisional calculation is excluded, so it can never be offered as an
                    // existing target.
                    if (execution.Equals(newExecution))
                    {
                        // skip the current calculation;
                    }
                    else if (Equals(execution.CalculationSettings.MatrixProvider.LineChartReference, matrixProvider.LineChartReference) &&
                        (execution.CalculationResults.RankColumn != null ||
                         execution.CalculationResults.SimilarityColumn != null))
                    {
                        existingSimilarityExecutions.Items.Add(execution);
                    }
                }
            }
            // When a candidate exists, update mode becomes the default. Setting SelectedIndex
            // raises existingSimilarityExecutions_SelectedIndexChanged, which copies that
            // calculation's options into the controls, and the radio changes raise
            // radioCreate_CheckedChanged.
            if (existingSimilarityExecutions.Items.Count > 0)
            {
                radioUpdateExisting.Enabled = true;
                existingSimilarityExecutions.Enabled = true;
                existingSimilarityExecutions.SelectedIndex = 0;
                radioUpdateExisting.Checked = true;
                radioCreate.Checked = false;
            }
            else
            {
                // With no candidates, create mode is forced and the update radio cannot be chosen.
                radioUpdateExisting.Enabled = false;
                radioUpdateExisting.Checked = false;
                radioCreate.Checked = true;
            }
        }

        /// <summary>
        /// Resolves the master method from the distance measure combo box.
        /// </summary>
        private void SelectMasterMethod()
        {
            // Average is the master method used for the marked-lines option, and it is also the
            // fallback when the distance measure has no selection.
            MasterMethod _masterMethod = MasterMethod.Average;

            if (radioCustom.Checked)
            {
                // The custom combo box holds only the profile set of the current distance measure,
                // so its index maps into the matching array. For example, Euclidean with index 2
                // gives EuclideanProfiles[2], MinimumValue. A SelectedIndex of -1 would be out of
                // range, which is why callers first make sure something is selected.
                if (distanceMeasureComboBox.SelectedIndex == 0)
                {
                    _masterMethod = CorrelationProfiles[CustomLineComboBox.SelectedIndex];
                }
                else if (distanceMeasureComboBox.SelectedIndex == 1)
                {
                    _masterMethod = EuclideanProfiles[CustomLineComboBox.SelectedIndex];
                }
            }

            masterMethod = _masterMethod;
        }
        #endregion


        #region EventHandlers

        /// <summary>
        /// Previews the fixed master values as a green polyline scaled to the panel and to the
        /// chart's axis directions; it is cleared instead when clearLinePanel is set or the master
        /// values report an error.
        /// </summary>
        private void panelMaster_Paint(object sender, PaintEventArgs e)
        {
            if (!this.CanPaintDocumentModel())
                return;

            if (state.LineCharts.Count < 1)
            {
                return;
            }
            LineSimilarityCalculationSettings settings = newExecution.CalculationSettings;

            if (clearLinePanel)
            {
                e.Graphics.Clear(Color.White);
                return;
            }

            if (settings.HasFixedMasterValuesError())
            {
                e.Graphics.Clear(Color.White);
                return;
            }

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            // The plot is inset by the offset on every side; for a 200 by 100 client area the
            // lines fall in the 180 by 80 rectangle starting at (10,10).
            Rectangle plotRect = panelMaster.ClientRectangle;
            plotRect.Inflate(-EuclideanDrawingOffset, -EuclideanDrawingOffset);

            double max = 0;
            double min = 0;
            // use actual data to decide plot range
            IList<double> values = settings.FixedMasterValues;
            // X runs over the value indexes, so 5 values give an x range of 0 to 4; a single value
            // gives 0, which makes the range empty.
            double xMax = values.Count - 1;

            // find extreme values
            bool anyValueProcessed = false;
            // Min and max start from the first value rather than from zero, so for values 3, 7, 5
            // the y range is 3 to 7 and not 0 to 7. With no values both stay 0.
            foreach (double val in values)
            {
                if (!anyValueProcessed)
                {
                    min = val;
                    max = min;
                    anyValueProcessed = true;
                }

                if (val < min)
                {
                    min = val;
                }
                if (val > max)
                {
                    max = val;
                }
            }

            LineChart lineChart = settings.MatrixProvider.LineChartReference;
            if (lineChart == null)
            {
                return;
            }

            bool isYReversed = lineChart.YAxis.Reversed;
            bool isXReversed = lineChart.XAxis.Reversed;

            PlotLayout layout;
            // A reversed axis is handled by negating both the range and every plotted coordinate.
            // With xMax 4 and a reversed X axis the range is -4 to 0, so index 0 maps to the right
            // edge and index 4 to the left edge.
            if (isXReversed)
            {
                if (isYReversed)
                {
                    layout = new PlotLayout(plotRect, new Range(-xMax, -0), new Range(-max, -min));
                }
                else
                {
                    layout = new PlotLayout(plotRect, new Range(-xMax, -0), new Range(min, max));
                }
            }
            else
            {
                if (isYReversed)
                {
                    layout = new PlotLayout(plotRect, new Range(0, xMax), new Range(-max, -min));
                }
                else
                {
                    layout = new PlotLayout(plotRect, new Range(0, xMax), new Range(min, max));
                }
            }

            // All points go into one segment; the constructor argument only sets the initial list
            // capacity.
            Line values_line = new Line(EuclideanDrawingOffset);
            IList<PointF> segment = values_line.CreateNewSegment();

            // max 10 000 pixel-level increasing steps
            if (values.Count > 20000)
            {
                int i = 0;
                while (i < values.Count)
                {
                    // The extremes start at the opposite limits, so the first value of every chunk
                    // sets both localMax and localMin, along with their positions.
                    double localMax = Double.MinValue;
                    double occurenceMax = 0;
                    double localMin = Double.MaxValue;
                    double occurenceMin = 0;

                    for (int j = 0; (j < values.Count / 10000 && i < values.Count); j++, i++)
                    {
                        if (localMax < values[i])
                        {
                            localMax = values[i];
                            occurenceMax = i;
                        }
                        if (localMin > values[i])
                        {
                            localMin = values[i];
                            occurenceMin = i;
                        }
                    }

                    // The two extremes are added in the order of their positions, so x stays
                    // increasing along the polyline. When every value in a chunk is equal, both
                    // positions match and the same point is added twice.
                    if (occurenceMin < occurenceMax) // the event at which the values reach the local minimum happens before the event at which the values reach the local maximum
                    {
                        float newX = layout.MapXToDevice(isXReversed ? -occurenceMin : occurenceMin);
                        float newY = layout.MapYToDevice(isYReversed ? -localMin : localMin);
                        segment.Add(new PointF(newX, newY));

                        newX = layout.MapXToDevice(isXReversed ? -occurenceMax : occurenceMax);
                        newY = layout.MapYToDevice(isYReversed ? -localMax : localMax);
                        segment.Add(new PointF(newX, newY));
                    }
                    else // the event at which the values reach the local maximum happens before the event at which the values reach the local minimum
                    {
                        float newX = layout.MapXToDevice(isXReversed ? -occurenceMax : occurenceMax);
                        float newY = layout.MapYToDevice(isYReversed ? -localMax : localMax);
                        segment.Add(new PointF(newX, newY));

                        newX = layout.MapXToDevice(isXReversed ? -occurenceMin : occurenceMin);
                        newY = layout.MapYToDevice(isYReversed ? -localMin : localMin);
                        segment.Add(new PointF(newX, newY));
                    }
                }
            }
            else
            {
                // Small series are drawn point for point, mapping each index to x and each value
                // to y.
                for (int i = 0; i < values.Count; i++)
                {
                    double iInMemory = i;
                    float x = layout.MapXToDevice(isXReversed ? -iInMemory : iInMemory);
                    double v = values[i];
                    float y = layout.MapYToDevice(isYReversed ? -v : v);

                    segment.Add(new PointF(x, y));
                }
            }
            values_line.Draw(e.Graphics, Color.Green, 1);
        }

        /// <summary>
        /// This only clears an error that is already shown, once the trimmed, FormC-normalized text
        /// becomes a valid name, so the user sees the fix at once. New errors are raised only on
        /// Validating.
        /// </summary>
        private void destinationColumnName_TextChanged(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(errorProvider.GetError(destinationColumnName)) && NameString.IsValidName(destinationColumnName.Text.Trim().Normalize(NormalizationForm.FormC)))
            {
                errorProvider.Clear();
                IsValid = true;
            }
        }

        /// <summary>
        /// Runs when focus leaves the name box; an invalid name sets an error and makes the prompt
        /// invalid, and a valid name is also shown as a tooltip so long names can be read in full.
        /// </summary>
        private void destinationColumnName_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (NameString.IsValidName(destinationColumnName.Text.Trim().Normalize(NormalizationForm.FormC)))
            {
                errorProvider.Clear();
                IsValid = true;
                toolTip1.SetToolTip(destinationColumnName, destinationColumnName.Text);
            }
            else
            {
                errorProvider.SetError(destinationColumnName, Properties.Resources.ColumnNameInvalid);
                IsValid = false;
            }
        }

        /// <summary>
        /// The check below runs on both switches, to and from create mode. Leaving create mode
        /// copies the selected existing calculation's distance measure, master option and profile
        /// into the controls before validating.
        /// </summary>
        private void radioCreate_CheckedChanged(object sender, EventArgs e)
        {
            if (radioCreate.Checked)
            {
                destinationColumnName.Enabled = true;
                existingSimilarityExecutions.Enabled = false;
            }
            else
            {
                destinationColumnName.Enabled = false;
                existingSimilarityExecutions.Enabled = true;
                LineSimilarityCalculation calculation = existingSimilarityExecutions.SelectedItem as LineSimilarityCalculation;
                distanceMeasureComboBox.SelectedIndex = (calculation.CalculationSettings.DistanceMeasure == "correlation") ? 0 : 1;
                // The marked-lines option is chosen only when it is enabled and the existing
                // calculation used Average; otherwise the custom option is chosen and its profile
                // is picked by UpdateCustomLineComboBox.
                radioBasedOnMarkedLines.Checked = (radioBasedOnMarkedLines.Enabled && calculation.CalculationSettings.MasterMethod == MasterMethod.Average);
                radioCustom.Checked = !radioBasedOnMarkedLines.Checked;
                UpdateCustomLineComboBox(calculation);
                SelectMasterMethod();
            }
            ValidateExecutionSettings();
        }
        /// <summary>
        /// Unchecking does nothing here, because radioCustom_CheckedChanged handles that switch,
        /// but the panel is invalidated both ways so the preview follows the option.
        /// </summary>
        private void radioBasedOnMarkedLines_CheckedChanged(object sender, EventArgs e)
        {
            if (radioBasedOnMarkedLines.Checked)
            {
                masterMethod = MasterMethod.Average;
                clearLinePanel = false;
                panelMaster.Enabled = true;
                CustomLineComboBox.Enabled = false;
            }
            panelMaster.Invalidate();
        }

        private void radioCustom_CheckedChanged(object sender, EventArgs e)
        {
            CustomLineComboBox.Enabled = radioCustom.Checked;

            // A selection is forced before SelectMasterMethod, because that method indexes the
            // profile arrays with the combo index.
            if (radioCustom.Checked)
            {
                panelMaster.Enabled = false;
                CustomLineComboBox.Enabled = true;
                CustomLineComboBox.Update();
                if (CustomLineComboBox.SelectedIndex == -1)
                {
                    CustomLineComboBox.SelectedIndex = 0;
                }
                SelectMasterMethod();
            }
        }

        /// <summary>
        /// Binds the provisional calculation to the newly chosen chart. It proposes a unique result
        /// column name from the calculation name and the root table's column names, and recomputes
        /// the marked-line average as the fixed master values.
        /// </summary>
        private void comboBoxLineCharts_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            LineChart lc = ((KMeansLineSimilarityDialogHelper.LineChartComboBoxItem)comboBoxLineCharts.SelectedItem).LineChart;

            bool isCalculatable = KMeansLineSimilarityToolHelper.IsCalculatable(lc);

            // A chart that cannot be calculated disables both option groups, blanks the preview
            // and makes the prompt invalid. Because this returns early, the chart combo box keeps
            // its enabled state.
            if (!isCalculatable)
            {
                groupCalculationOptions.Enabled = false;
                groupResultColumnOptions.Enabled = false;
                clearLinePanel = true;
                IsValid = false;
                panelMaster.Invalidate();
                KMeansLineSimilarityDialogHelper.SetComboBoxError(errorProvider, comboBoxLineCharts, Properties.Resources.LineChartNotValid);
                return;
            }
            else
            {
                groupCalculationOptions.Enabled = true;
                groupResultColumnOptions.Enabled = true;
                KMeansLineSimilarityDialogHelper.RemoveComboBoxError(errorProvider, comboBoxLineCharts);

                newExecution.CalculationSettings.SetInputLineChart(lc);
                destinationColumnName.Text =
                    NameString.CreateUniqueName(
                        newExecution.Name,
                        newExecution.CalculationSettings.CrossMatrixProvider.GetRootDataTable().Columns.Names);

                List<double> averageMaster = newExecution.CalculationSettings.MatrixProvider.CalculateAverageMasterFromMarked();
                newExecution.CalculationSettings.FixedMasterValues = averageMaster;
                radioBasedOnMarkedLines.Checked = true;
                radioBasedOnMarkedLines.Enabled = true;
                // When the marked-line average reports an error, the marked-lines option is
                // disabled and custom mode is forced, with the first profile selected if nothing
                // was selected yet.
                if (newExecution.CalculationSettings.HasFixedMasterValuesError())
                {
                    radioBasedOnMarkedLines.Checked = false;
                    radioBasedOnMarkedLines.Enabled = false;
                    if (!radioCustom.Checked)
                    {
                        radioCustom.Checked = true;
                        if (CustomLineComboBox.SelectedIndex < 0)
                        {
                            CustomLineComboBox.SelectedIndex = 0;
                        }
                    }
                    clearLinePanel = true;
                }
                else
                {
                    masterMethod = MasterMethod.Average;
                    radioBasedOnMarkedLines.Enabled = true;
                    clearLinePanel = false;
                }

                // Refreshing the reusable calculations can switch the dialog into update mode, so
                // validation must run afterwards.
                UpdateExistingColumns(newExecution.CalculationSettings);
                ValidateExecutionSettings();
                panelMaster.Invalidate();
            }
            // The chart list is enabled only when it offers a choice, that is, more than one
            // chart.
            comboBoxLineCharts.Enabled = comboBoxLineCharts.Items.Count > 1;
        }


        private void CustomLineComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectMasterMethod();
        }

        private void panelMaster_Resize(object sender, System.EventArgs e)
        {
            panelMaster.Invalidate(); // Invalidate the panel every time it is resized
        }

        #endregion


        /// <summary>
        /// Removing the provisional calculation keeps a cancelled prompt from leaving it in the
        /// document.
        /// </summary>
        public override void Cancel()
        {
            state.Document.Calculations.InternalRemove(newExecution);
            base.Cancel();
        }

        /// <summary>
        /// Returns false, without writing anything to the model, if the prompt is invalid or the
        /// user declines a warning. Otherwise it picks the calculation to use and applies the
        /// chart, target table, distance measure and master method to it.
        /// </summary>
        public override bool Ok()
        {
            if (!IsValid)
                return false;

            if (radioCreate.Checked)
            {
                // Handle proposed column name and check if the name is located in the column module or not.
                string columnName = destinationColumnName.Text.Trim();

                // A valid name that clashes with an existing column is replaced by a unique
                // variant, and the user must confirm that replacement before continuing.
                if (!NameString.IsValidUniqueName(columnName, newExecution.CalculationSettings.CrossMatrixProvider.GetRootDataTable().Columns.Names))
                {
                    columnName = NameString.CreateUniqueName(columnName, newExecution.CalculationSettings.CrossMatrixProvider.GetRootDataTable().Columns.Names);
                    if (MessageBoxUtilities.ShowLocalized(this, Properties.Resources.LineSimilarityWarningBoxCaption, System.Windows.Forms.MessageBoxButtons.OKCancel,
                        System.Windows.Forms.MessageBoxDefaultButton.Button1, MessageBoxIcon.Exclamation,
                        Localization.Format(Properties.Resources.WarningOutputColumnExsists, columnName)) != System.Windows.Forms.DialogResult.OK)
                    {
                        return false;
                    }
                }

                // Substitute the new execution for a dummy execution and set its name to the proposed columns name.
                state.Current = this.newExecution;
                state.Current.SetName(columnName);
            }
            else
            {
                // Update mode checks whether the chosen calculation's result columns feed the
                // chart's trellis panels. If they do, the user must confirm, and every affected
                // column reference is then removed from the chart.
                LineSimilarityCalculation settings = existingSimilarityExecutions.SelectedItem as LineSimilarityCalculation;
                LineChart lineChart = ((KMeansLineSimilarityDialogHelper.LineChartComboBoxItem) comboBoxLineCharts.SelectedItem).LineChart;

                HashSet<DataColumn> trellisColumns = KMeansLineSimilarityToolHelper.TrellisPanelColumns(lineChart);
                HashSet<DataColumn> outputColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
                if (settings.CalculationResults.SimilarityColumn != null)
                {
                    outputColumns.Add(settings.CalculationResults.SimilarityColumn);
                }
                if (settings.CalculationResults.RankColumn != null)
                {
                    outputColumns.Add(settings.CalculationResults.RankColumn);
                }

                if (outputColumns.Count > 0)
                {
                    HashSet<DataColumn> columnsAffected = Utilities.FindTheseAndDependentsOnThem(outputColumns, trellisColumns, true);
                    if (columnsAffected.Count > 0)
                    {
                        if (MessageBoxUtilities.ShowLocalized(this, Properties.Resources.LineSimilarityWarningBoxCaption, System.Windows.Forms.MessageBoxButtons.OKCancel,
                           System.Windows.Forms.MessageBoxDefaultButton.Button1, MessageBoxIcon.Exclamation,
                           Properties.Resources.WarningCircularTrellisText) != System.Windows.Forms.DialogResult.OK)
                        {
                            return false;
                        }
                        foreach (DataColumn column in columnsAffected)
                        {
                            KMeansLineSimilarityToolHelper.RemoveReferences(lineChart, column);
                        }
                    }
                }

                // The chosen existing calculation becomes the current one in the model.
                state.Current = existingSimilarityExecutions.SelectedItem as LineSimilarityCalculation;        //  calculation that will replace the "current"-one is selected

                // since we are using existing execution, remove the newly created one
                state.Document.Calculations.InternalRemove(newExecution);
            }

            LineSimilarityCalculationSettings currentSettings = state.Current.CalculationSettings;
            LineChart chart = ((KMeansLineSimilarityDialogHelper.LineChartComboBoxItem) comboBoxLineCharts.SelectedItem).LineChart;

            currentSettings.SetInputLineChart(chart);
            currentSettings.TargetTableReference = chart.Data.DataTableReference;
            // This reverses the mapping used in the constructor: index 0 stores "correlation" and
            // any other index stores "euclidean".
            currentSettings.DistanceMeasure = (distanceMeasureComboBox.SelectedIndex == 0) ? "correlation" : "euclidean";
            currentSettings.MasterMethod = masterMethod;

            // In marked-lines mode the average is recomputed from the current marking, so the
            // stored master matches the marking at the moment of confirmation.
            if (!radioCustom.Checked)
            {
                List<double> averageMaster = currentSettings.MatrixProvider.CalculateAverageMasterFromMarked();
                currentSettings.FixedMasterValues = averageMaster;
            }

            if (!state.Current.Equals(newExecution))
            {
                state.Document.Calculations.InternalRemove(newExecution);
            }

            return true;
        }

        

        /// <summary>
        /// Owner-draws each profile entry. A 30 pixel square on the left shows a small sketch of
        /// the profile from DrawLineTemplate, and the item text fills the rest, shortened with an
        /// ellipsis if it is too long.
        /// </summary>
        private void CustomLineComboBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0 || e.Index >= CustomLineComboBox.Items.Count)
            {
                return;
            }

            e.DrawBackground();
            if ((e.State & DrawItemState.Focus) != 0)
            {
                e.DrawFocusRectangle();
            }

            using (Brush strongBrush = new SolidBrush(e.ForeColor))
            {
                using (StringFormat format = new StringFormat())
                {
                    format.Trimming = StringTrimming.EllipsisCharacter;
                    format.Alignment = StringAlignment.Near;
                    format.LineAlignment = StringAlignment.Center;
                    using (var itemFont = new Font("Microsoft Sans Serif", 8.0f, FontStyle.Regular, GraphicsUnit.Point, (byte)(0)))
                    {
                        Rectangle textRect = new Rectangle(e.Bounds.X + 30, e.Bounds.Y, e.Bounds.Width - 30, e.Bounds.Height);

                        Rectangle itemRect = new Rectangle(e.Bounds.X, e.Bounds.Y, 30, e.Bounds.Height);
                        itemRect.Inflate(-2, -2);

                        // Euclidean entries are shifted by EuclideanDrawingOffset, so item indexes
                        // 0 to 2 reach template cases 10 to 12 and do not collide with correlation
                        // cases 0 to 2.
                        DrawLineTemplate(e.Index + ((distanceMeasureComboBox.SelectedIndex == 0) ? 0 : EuclideanDrawingOffset), e, itemRect);

                        e.Graphics.DrawString(CustomLineComboBox.Items[e.Index].ToString(), itemFont, strongBrush, textRect, format);
                    }
                }
            }
        }

        /// <summary>
        /// The border is drawn on the incoming rectangle and the profile one pixel inside it. For
        /// bounds at (0,0) with height 16, the caller passes (2,2,26,12), the inner area becomes
        /// (3,3,24,10), y0 is 13, and topMiddle is (15,3).
        /// </summary>
        private static void DrawLineTemplate(int index, DrawItemEventArgs e, Rectangle plotRect)
        {
            Rectangle itemRect = plotRect;
            plotRect.Inflate(-1, -1);

            int height = plotRect.Height;
            int x0 = plotRect.X;
            int y0 = plotRect.Y + height;
            int width = plotRect.Width;

            PointF bottomLeft = new PointF(x0, y0);
            PointF topLeft = new PointF(x0, y0 - height);
            PointF topMiddle = new PointF(x0 + width / 2, y0 - height);
            PointF topRight = new PointF(x0 + width, y0 - height);
            PointF bottomRight = new PointF(x0 + width, y0);
            PointF bottomMiddle = new PointF(x0 + width / 2, y0);

            var middleLeft = new PointF(x0, y0 - (height / 2));
            var middleRight = new PointF(x0 + width, y0 - (height / 2));

            // An index with no matching case leaves points null, so neither the border nor a line
            // is drawn.
            PointF[] points = null;
            switch (index)
            {
                case 0: // MasterMethod.Ascending:
                    points = new[] { bottomLeft, topRight };
                    break;

                case 1: // MasterMethod.Descending:
                    points = new[] { topLeft, bottomRight };
                    break;

                case 2: //MasterMethod.FlatAscending:
                    points = new[] { bottomLeft, bottomMiddle, topRight };
                    break;

                case 3: // MasterMethod.AscendingDescending:
                    points = new[] { bottomLeft, topMiddle, bottomRight };
                    break;

                case 4: // MasterMethod.AscendingFlat:
                    points = new[] { bottomLeft, topMiddle, topRight };
                    break;

                case 5: // MasterMethod.DescendingFlat:
                    points = new[] { topLeft, bottomMiddle, bottomRight };
                    break;

                case 6: // MasterMethod.DescendingAscending:
                    points = new[] { topLeft, bottomMiddle, topRight };
                    break;

                case 7: // MasterMethod.FlatDescending:
                    points = new[] { topLeft, topMiddle, bottomRight };
                    break;

                case 10: // MasterMethod.MaximumValue:
                    points = new[] { topLeft, topRight };
                    break;

                case 11: // MasterMethod.MeanValue:
                    points = new[] { middleLeft, middleRight };
                    break;

                case 12: // MasterMethod.MinimumValue:
                    points = new[] { bottomLeft, bottomRight };
                    break;
            }

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (Pen borderPen = new Pen(Color.Gray, 1))
            {
                using (Pen linePen = new Pen(e.ForeColor, 2))
                {
                    if (points != null && points.Length > 1)
                    {
                        e.Graphics.DrawRectangle(borderPen, itemRect);
                        e.Graphics.DrawLines(linePen, points);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the newly selected calculation's options into the controls, in the same way as
        /// radioCreate_CheckedChanged, and then validates it.
        /// </summary>
        private void existingSimilarityExecutions_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            LineSimilarityCalculation calculation = existingSimilarityExecutions.SelectedItem as LineSimilarityCalculation;
            // If this changes the distance measure index, the combo box handler also fires and
            // refills the profile items before the explicit UpdateCustomLineComboBox call below.
            distanceMeasureComboBox.SelectedIndex = (calculation.CalculationSettings.DistanceMeasure == "correlation") ? 0 : 1;
            radioBasedOnMarkedLines.Checked = (radioBasedOnMarkedLines.Enabled && calculation.CalculationSettings.MasterMethod == MasterMethod.Average);
            radioCustom.Checked = !radioBasedOnMarkedLines.Checked;
            UpdateCustomLineComboBox(calculation);
            SelectMasterMethod();
            ValidateExecutionSettings();
        }

        private void distanceMeasureComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // In create mode the profile selection follows the provisional calculation; otherwise
            // it follows the selected existing one.
            LineSimilarityCalculation calculation = radioCreate.Checked ? newExecution : existingSimilarityExecutions.SelectedItem as LineSimilarityCalculation;
            UpdateCustomLineComboBox(calculation);
        }

        /// <summary>
        /// Swaps in the item set for the current distance measure and selects the profile matching
        /// the calculation's master method, for example MeanValue under Euclidean gives index 1. If
        /// there is no match, for example with Average, index 0 is selected. Setting SelectedIndex
        /// raises CustomLineComboBox_SelectedIndexChanged, which updates masterMethod.
        /// </summary>
        private void UpdateCustomLineComboBox(LineSimilarityCalculation execution)
        {
            if (distanceMeasureComboBox.SelectedIndex == 0)
            {
                CustomLineComboBox.Items.Clear();
                CustomLineComboBox.Items.AddRange(correlationItems);
                int index = 0;
                for (int i = 0; i < correlationItems.Length; i++)
                {
                    if (Equals(CorrelationProfiles[i], execution.CalculationSettings.MasterMethod))
                    {
                        index = i;
                        break;
                    }
                }
                CustomLineComboBox.SelectedIndex = index;
            }
            else
            {
                CustomLineComboBox.Items.Clear();
                CustomLineComboBox.Items.AddRange(euclideanItems);
                int index = 0;
                for (int i = 0; i < euclideanItems.Length; i++)
                {
                    if (Equals(EuclideanProfiles[i], execution.CalculationSettings.MasterMethod))
                    {
                        index = i;
                        break;
                    }
                }
                CustomLineComboBox.SelectedIndex = index;
            }
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupResultColumnOptions;
        private System.Windows.Forms.RadioButton radioCreate;
        private System.Windows.Forms.TextBox destinationColumnName;
        private System.Windows.Forms.ComboBox existingSimilarityExecutions;
        private System.Windows.Forms.RadioButton radioUpdateExisting;
        private System.Windows.Forms.GroupBox groupCalculationOptions;
        private System.Windows.Forms.RadioButton radioBasedOnMarkedLines;
        private System.Windows.Forms.RadioButton radioCustom;
        private System.Windows.Forms.Panel panelMaster;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.ComboBox CustomLineComboBox;
        private System.Windows.Forms.Label labelLineChart;
        private System.Windows.Forms.ComboBox comboBoxLineCharts;
        private System.Windows.Forms.ToolTip toolTip1;
        /// <summary>
        /// A second error provider, used for non-blocking warnings so they can be cleared
        /// separately from errors.
        /// </summary>
        private System.Windows.Forms.ErrorProvider warningProvider;
        private System.Windows.Forms.ComboBox distanceMeasureComboBox;
        private System.Windows.Forms.Label distanceMeasureLabel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimilarityDialog));
            this.toolTip1 = new ToolTip(this.components);
            this.distanceMeasureComboBox = new System.Windows.Forms.ComboBox();
            this.groupResultColumnOptions = new System.Windows.Forms.GroupBox();
            this.radioCreate = new System.Windows.Forms.RadioButton();
            this.destinationColumnName = new System.Windows.Forms.TextBox();
            this.existingSimilarityExecutions = new System.Windows.Forms.ComboBox();
            this.radioUpdateExisting = new System.Windows.Forms.RadioButton();
            this.groupCalculationOptions = new System.Windows.Forms.GroupBox();
            this.CustomLineComboBox = new System.Windows.Forms.ComboBox();
            this.panelMaster = new System.Windows.Forms.Panel();
            this.radioBasedOnMarkedLines = new System.Windows.Forms.RadioButton();
            this.radioCustom = new System.Windows.Forms.RadioButton();
            this.errorProvider = new ErrorProvider(this.components);
            this.labelLineChart = new System.Windows.Forms.Label();
            this.comboBoxLineCharts = new System.Windows.Forms.ComboBox();
            this.distanceMeasureLabel = new System.Windows.Forms.Label();
            this.warningProvider = new ErrorProvider(this.components);
            this.groupResultColumnOptions.SuspendLayout();
            this.groupCalculationOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // distanceMeasureComboBox
            // 
            resources.ApplyResources(this.distanceMeasureComboBox, "distanceMeasureComboBox");
            this.distanceMeasureComboBox.DisplayMember = "Title";
            this.distanceMeasureComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.distanceMeasureComboBox.FormattingEnabled = true;
            this.distanceMeasureComboBox.Items.AddRange(new object[] {
            resources.GetString("distanceMeasureComboBox.Items"),
            resources.GetString("distanceMeasureComboBox.Items1")});
            this.distanceMeasureComboBox.Name = "distanceMeasureComboBox";
            this.distanceMeasureComboBox.SelectedIndexChanged += new System.EventHandler(this.distanceMeasureComboBox_SelectedIndexChanged);
            // 
            // groupResultColumnOptions
            // 
            resources.ApplyResources(this.groupResultColumnOptions, "groupResultColumnOptions");
            this.groupResultColumnOptions.Controls.Add(this.radioCreate);
            this.groupResultColumnOptions.Controls.Add(this.destinationColumnName);
            this.groupResultColumnOptions.Controls.Add(this.existingSimilarityExecutions);
            this.groupResultColumnOptions.Controls.Add(this.radioUpdateExisting);
            this.groupResultColumnOptions.Name = "groupResultColumnOptions";
            this.groupResultColumnOptions.TabStop = false;
            // 
            // radioCreate
            // 
            resources.ApplyResources(this.radioCreate, "radioCreate");
            this.radioCreate.Checked = true;
            this.radioCreate.Name = "radioCreate";
            this.radioCreate.TabStop = true;
            this.radioCreate.UseVisualStyleBackColor = true;
            this.radioCreate.CheckedChanged += new System.EventHandler(this.radioCreate_CheckedChanged);
            // 
            // destinationColumnName
            // 
            resources.ApplyResources(this.destinationColumnName, "destinationColumnName");
            this.destinationColumnName.Name = "destinationColumnName";
            this.destinationColumnName.TextChanged += new System.EventHandler(this.destinationColumnName_TextChanged);
            this.destinationColumnName.Validating += new System.ComponentModel.CancelEventHandler(this.destinationColumnName_Validating);
            // 
            // existingSimilarityExecutions
            // 
            resources.ApplyResources(this.existingSimilarityExecutions, "existingSimilarityExecutions");
            this.existingSimilarityExecutions.DisplayMember = "Name";
            this.existingSimilarityExecutions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.existingSimilarityExecutions.FormattingEnabled = true;
            this.existingSimilarityExecutions.Name = "existingSimilarityExecutions";
            this.existingSimilarityExecutions.SelectedIndexChanged += new System.EventHandler(this.existingSimilarityExecutions_SelectedIndexChanged);
            // 
            // radioUpdateExisting
            // 
            resources.ApplyResources(this.radioUpdateExisting, "radioUpdateExisting");
            this.radioUpdateExisting.Name = "radioUpdateExisting";
            this.radioUpdateExisting.TabStop = true;
            this.radioUpdateExisting.UseVisualStyleBackColor = true;
            // 
            // groupCalculationOptions
            // 
            resources.ApplyResources(this.groupCalculationOptions, "groupCalculationOptions");
            this.groupCalculationOptions.Controls.Add(this.CustomLineComboBox);
            this.groupCalculationOptions.Controls.Add(this.panelMaster);
            this.groupCalculationOptions.Controls.Add(this.radioBasedOnMarkedLines);
            this.groupCalculationOptions.Controls.Add(this.radioCustom);
            this.groupCalculationOptions.Name = "groupCalculationOptions";
            this.groupCalculationOptions.TabStop = false;
            // 
            // CustomLineComboBox
            // 
            resources.ApplyResources(this.CustomLineComboBox, "CustomLineComboBox");
            this.CustomLineComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.CustomLineComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CustomLineComboBox.FormattingEnabled = true;
            this.CustomLineComboBox.Items.AddRange(new object[] {
            resources.GetString("CustomLineComboBox.Items"),
            resources.GetString("CustomLineComboBox.Items1"),
            resources.GetString("CustomLineComboBox.Items2"),
            resources.GetString("CustomLineComboBox.Items3"),
            resources.GetString("CustomLineComboBox.Items4"),
            resources.GetString("CustomLineComboBox.Items5"),
            resources.GetString("CustomLineComboBox.Items6"),
            resources.GetString("CustomLineComboBox.Items7"),
            resources.GetString("CustomLineComboBox.Items8"),
            resources.GetString("CustomLineComboBox.Items9"),
            resources.GetString("CustomLineComboBox.Items10")});
            this.CustomLineComboBox.Name = "CustomLineComboBox";
            this.CustomLineComboBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.CustomLineComboBox_DrawItem);
            this.CustomLineComboBox.SelectedIndexChanged += new System.EventHandler(this.CustomLineComboBox_SelectedIndexChanged);
            // 
            // panelMaster
            // 
            resources.ApplyResources(this.panelMaster, "panelMaster");
            this.panelMaster.BackColor = System.Drawing.SystemColors.Window;
            this.panelMaster.Name = "panelMaster";
            this.panelMaster.Paint += new System.Windows.Forms.PaintEventHandler(this.panelMaster_Paint);
            this.panelMaster.Resize += new System.EventHandler(this.panelMaster_Resize);
            // 
            // radioBasedOnMarkedLines
            // 
            resources.ApplyResources(this.radioBasedOnMarkedLines, "radioBasedOnMarkedLines");
            this.radioBasedOnMarkedLines.Checked = true;
            this.radioBasedOnMarkedLines.Name = "radioBasedOnMarkedLines";
            this.radioBasedOnMarkedLines.TabStop = true;
            this.radioBasedOnMarkedLines.UseVisualStyleBackColor = true;
            this.radioBasedOnMarkedLines.CheckedChanged += new System.EventHandler(this.radioBasedOnMarkedLines_CheckedChanged);
            // 
            // radioCustom
            // 
            resources.ApplyResources(this.radioCustom, "radioCustom");
            this.radioCustom.Name = "radioCustom";
            this.radioCustom.TabStop = true;
            this.radioCustom.UseVisualStyleBackColor = true;
            this.radioCustom.CheckedChanged += new System.EventHandler(this.radioCustom_CheckedChanged);
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // labelLineChart
            // 
            resources.ApplyResources(this.labelLineChart, "labelLineChart");
            this.labelLineChart.Name = "labelLineChart";
            // 
            // comboBoxLineCharts
            // 
            resources.ApplyResources(this.comboBoxLineCharts, "comboBoxLineCharts");
            this.comboBoxLineCharts.DisplayMember = "Title";
            this.comboBoxLineCharts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLineCharts.FormattingEnabled = true;
            this.comboBoxLineCharts.Name = "comboBoxLineCharts";
            this.comboBoxLineCharts.SelectedIndexChanged += new System.EventHandler(this.comboBoxLineCharts_SelectedIndexChanged);
            // 
            // distanceMeasureLabel
            // 
            resources.ApplyResources(this.distanceMeasureLabel, "distanceMeasureLabel");
            this.distanceMeasureLabel.Name = "distanceMeasureLabel";
            // 
            // warningProvider
            // 
            this.warningProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.warningProvider.ContainerControl = this;
            resources.ApplyResources(this.warningProvider, "warningProvider");
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.distanceMeasureComboBox);
            this.Controls.Add(this.distanceMeasureLabel);
            this.Controls.Add(this.comboBoxLineCharts);
            this.Controls.Add(this.labelLineChart);
            this.Controls.Add(this.groupCalculationOptions);
            this.Controls.Add(this.groupResultColumnOptions);
            this.Name = "SimilarityDialog";
            this.Title = "";
            this.TopicId = "307000";
            this.groupResultColumnOptions.ResumeLayout(false);
            this.groupResultColumnOptions.PerformLayout();
            this.groupCalculationOptions.ResumeLayout(false);
            this.groupCalculationOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.warningProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// A polyline made of separate point lists; the preview builds one segment, fills it, and
        /// draws it in a single color and width.
        /// </summary>
        private sealed class Line
        {
            private List<List<PointF>> lineSegments;

            internal Line(int capacity)
            {
                this.lineSegments = new List<List<PointF>>(capacity);
            }

            internal List<PointF> CreateNewSegment()
            {
                var newSegment = new List<PointF>();
                lineSegments.Add(newSegment);
                return newSegment;
            }

            internal void Draw(Graphics graphics, Color lineColor, float lineWidth)
            {
                using (Pen linePen = new Pen(lineColor, lineWidth))
                {
                    foreach (List<PointF> segment in lineSegments)
                    {
                        // Segments with fewer than two points are skipped, because
                        // Graphics.DrawLines needs at least two points.
                        if (segment.Count > 1)
                        {
                            PointF[] segmentPoints = new PointF[segment.Count];
                            segment.CopyTo(segmentPoints, 0);
                            graphics.DrawLines(linePen, segmentPoints);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps data coordinates into a device rectangle, with the y direction flipped so that
        /// larger values appear higher on screen.
        /// </summary>
        private sealed class PlotLayout
        {
            private Range xRange;
            private Range yRange;
            private Rectangle plotArea;

            internal PlotLayout(Rectangle plotArea, Range xRange, Range yRange)
            {
                this.plotArea = plotArea;
                this.xRange = xRange;
                this.yRange = yRange;
            }

            internal float MapYToDevice(double y)
            {
                // The value is measured down from yRange.High, so High maps to the top edge and
                // Low to the bottom. For a range with High 10 and Width 10 in an area at Y 10 with
                // height 100, the value 0 maps to 110. A zero Width makes the floating-point
                // division give NaN or infinity, and the point is then centered vertically.
                float yDev = (float)(plotArea.Y + (yRange.High - y) / yRange.Width * plotArea.Height);
                if (float.IsNaN(yDev) || float.IsInfinity(yDev))
                    return plotArea.Y + plotArea.Height / 2;
                return yDev;
            }

            internal float MapXToDevice(double x)
            {
                // The value is measured from xRange.Low, so Low maps to the left edge. When all
                // the master values form a single point, the x range is empty, and the NaN or
                // infinity result is replaced by the horizontal center.
                float xDev = (float)(plotArea.X + (x - xRange.Low) / xRange.Width * plotArea.Width);
                if (float.IsNaN(xDev) || float.IsInfinity(xDev))
                    return plotArea.X + plotArea.Width / 2;
                return xDev;
            }
        }
        #endregion
    }
}
