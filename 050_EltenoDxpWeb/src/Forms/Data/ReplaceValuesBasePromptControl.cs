/*
 * Runs the server side of a compact dialog where the user picks a column and enters an old and a
 * new value to replace. Initialize stores the view id and sends the script the full settings,
 * including the column list and style colors. Later the script calls Modify with "setColumn",
 * "changeInput" or "okSettings", which change the shared selected column and the two input
 * strings. The first two push refreshed settings back through DoUpdate, and "okSettings" parses
 * both inputs and hands them to the subclass's UpdatePromptModel. GetSettings builds every bundle:
 * column errors, formatted previews and the overall validity flag, with GetSettingsCore letting
 * subclasses add keys.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web;

#endregion

namespace Elteno.Dxp.Web.Forms.Data
{
    /// <summary>
    /// Base class for the ReplaceValues and ReplaceValuesIndexed prompts.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal abstract class ReplaceValuesBasePromptControl : PromptControl2
    {
        /// <summary>
        /// Column metadata of the data entering the transformation. It is used to resolve the
        /// selected column, build the list of selectable columns and find the column's display
        /// formatter.
        /// </summary>
        private readonly CxxViewResult inputMeta;
        private readonly ReplaceValuesBaseTransformation promptModel;
        /// <summary>
        /// Set only by Initialize and read by both update methods, so updates sent before
        /// Initialize carry Guid.Empty as the view id.
        /// </summary>
        private Guid viewId;
        /// <summary>
        /// Null until a column is chosen, either taken from the transformation in the constructor
        /// or set by a "setColumn" call. GetSettings treats null as nothing selected, which keeps
        /// allValid false.
        /// </summary>
        private DataColumnSignature selectedColumnSignature;
        // Strings submitted from the UI (the values user has currently entered).
        private string previousValueInputString;
        private string newValueInputString;

        public override
       global::Elteno.Dxp.Web.PromptDialogType DialogType => PromptDialogType.Compact;

        public override PromptDialogTitleIcon Icon => new PromptDialogTitleIcon("Images/dialog/LightBulb10x14.svg", new Size(10, 14));

        public override Size? MinSize => new Size(380, 280);
        public override Size? InitialSize => new Size(380, 280);

        protected CxxViewResult InputMeta
        {
            get { return inputMeta; }
        }

        /// <summary>
        /// The prompt is initialized by running the ReplaceValues method with the current settings
        /// </summary>
        /// <param name="viewId">The view id to send script to</param>
        /// <param name="scriptBuilder">Script to run in the view</param>
        public override void Initialize(Guid viewId, StringBuilder scriptBuilder)
        {
            this.viewId = viewId;

            // Passing true adds the list of selectable column names, which only this first render
            // sends; later updates pass false.
            JsonBundle settings = this.GetSettings(true);
            settings["style"] = this.GetStyleBundle();

            // The view id is written inside quotes as a script string, and the settings are
            // embedded directly as a JSON literal.
            scriptBuilder.AppendFormat("Elteno.Controls.ReplaceValuesPromptControl.initializePromptControl('{0}', {1});",
                viewId,
                settings.ToJson());
        }

        // This method is called from JavaScript when the promptcontrol needs to ask something from the server.
        public override void Modify(string method, string args)
        {
            // Every call sends its arguments as one JSON object, and each case reads its own keys
            // from it. A method name matching no case changes nothing and sends no update.
            var settings =
                JsonSerializer.Deserialize<JsonBundle>(args);
            switch (method)
            {
                case "setColumn":
                    {
                        string columnName = settings.GetString("selectedItemName");
                        // Undefined stands for "no column before", and the first condition below
                        // uses it so the first selection always resets both inputs.
                        DataType oldDataType = DataType.Undefined;
                        if (this.selectedColumnSignature != null)
                        {
                            oldDataType = this.selectedColumnSignature.DataType;
                        }

                        this.selectedColumnSignature = new DataColumnSignature(this.inputMeta[columnName]);

                        var newDataType = selectedColumnSignature.DataType;
                        bool newIsDataOrDateTime = selectedColumnSignature.DataType == DataType.Date || selectedColumnSignature.DataType == DataType.DateTime;
                        bool oldIsDateOrDateTime = oldDataType == DataType.Date || oldDataType == DataType.DateTime;
                        var formatter = ReplaceValuesBaseTransformation.GetGeneralFormatter(newDataType);

                        // Both inputs are reset only when the type family changes. String, Time,
                        // TimeSpan and Date/DateTime are each their own family, and all other
                        // types share one. For example, switching from Integer to Real keeps the
                        // typed text, while switching from Integer to String, or from Date to
                        // Time, replaces both inputs with the new type's default value formatted
                        // by its general formatter.
                        if ((oldDataType == DataType.Undefined)
                            || (oldDataType == DataType.String && selectedColumnSignature.DataType != DataType.String)
                            || (oldDataType != DataType.String && selectedColumnSignature.DataType == DataType.String)
                            || (oldDataType == DataType.Time && selectedColumnSignature.DataType != DataType.Time)
                            || (oldDataType != DataType.Time && selectedColumnSignature.DataType == DataType.Time)
                            || (oldDataType == DataType.TimeSpan && selectedColumnSignature.DataType != DataType.TimeSpan)
                            || (oldDataType != DataType.TimeSpan && selectedColumnSignature.DataType == DataType.TimeSpan)
                            || (oldIsDateOrDateTime && !newIsDataOrDateTime)
                            || (!oldIsDateOrDateTime && newIsDataOrDateTime))
                        {
                            this.newValueInputString = formatter.Format(newDataType.DefaultValue);
                            this.previousValueInputString = formatter.Format(newDataType.DefaultValue);
                        }

                        // Sends the settings without the column list so the script can redraw
                        // previews and validity for the new column.
                        this.DoUpdate();
                        break;
                    }

                case "changeInput":
                    {
                        string value = settings.GetString("value");

                        // Any field name other than "previous" is treated as the new-value input.
                        if (settings.GetString("field").EqualsOrdinal("previous"))
                        {
                            this.previousValueInputString = value;
                        }
                        else
                        {
                            this.newValueInputString = value;
                        }
                        this.DoUpdate();
                        break;
                    }

                case "okSettings":
                    {
                        // A column must be selected here, and the allValid flag sent to the script
                        // stays false while none is.
                        var formatter = ReplaceValuesBaseTransformation.GetGeneralFormatter(this.selectedColumnSignature.DataType);

                        // Parsing uses the type's general formatter, not the column's display
                        // formatter, and empty text becomes null rather than a default value.
                        object value = GetValueAsObject(newValueInputString, formatter);
                        object previousValue = GetValueAsObject(previousValueInputString, formatter);
                        this.UpdatePromptModel(value, previousValue, this.selectedColumnSignature);
                        break;
                    }
            }
        }

        /// <summary>
        /// Called only from "okSettings", with parsed values (null for empty input) and the
        /// selected column, so a subclass can write them into its transformation.
        /// </summary>
        public abstract void UpdatePromptModel(object newValue, object previousValue, DataColumnSignature changedColumn);

        /// <summary>
        /// Checks whether a column is among the valid ones, and if not gets the custom error messages suitable for the current scenario together with the replacement column name for dependent properties
        /// </summary>
        /// <param name="inputColumnName">The column name to use when displaying properties depending on the selected column</param>
        /// <returns>Builds the error message suitable for the current context</returns>
        protected bool TryGetColumnSelectorErrorMessage(DataColumnSignature column, out string errorMessage, out string inputColumnName)
        {
            errorMessage = string.Empty;
            inputColumnName = column.Name;
            CxxDataColumn resultDataColumn;
            // An exact signature match returns false and reports the input column's own name. The
            // method returns true only when it has also set an error message.
            if (!this.inputMeta.TryGetColumn(column, out resultDataColumn))
            {
                DataType matchingDataType;
                IDataFormatter matchingFormatter;
                // A column that matches only with a different data type gets a type-changed
                // message. The display name is then built from the two type names, e.g. "Real
                // (Integer)" when the stored column was Integer and the matching input column is
                // Real.
                if (this.inputMeta.TryGetColumnDataTypeAllowingDifferentTypes(column, out matchingDataType, out matchingFormatter))
                {
                    errorMessage = Localization.Format(WebControlResources.ColumnDataTypeChanged, column.Name, column.DataType.Name, matchingDataType.Name);
                    inputColumnName = Localization.Format("{0} ({1})", matchingDataType.Name, column.DataType.Name);
                }
                else
                {
                    // No column matches at all; the display name stays the stored column name.
                    errorMessage = Localization.Format(WebControlResources.CouldNotFindColumn, column.Name);
                }

                return true;
            }

            inputColumnName = resultDataColumn.Name;
            return false;
        }

        protected ReplaceValuesBasePromptControl(ReplaceValuesBaseTransformation promptModel, CxxViewResult inputMeta)
        {
            this.inputMeta = inputMeta;
            // A user resize sends an update with an empty bundle, so the script redraws for the
            // new size without receiving any changed values.
            this.OnUserSetSize += (sender, args) => this.DoUpdateDueToUserChangedSize();
            this.promptModel = promptModel;
            // Existing transformation settings prefill the dialog. A null value shows as empty
            // text, which GetValueAsObject turns back into null on OK.
            if (this.promptModel.Column != null)
            {
                this.selectedColumnSignature = this.promptModel.Column;
                this.newValueInputString = this.promptModel.NewValue == null
                                               ? string.Empty
                                               : this.promptModel.GetNewValueFormatted();
                this.previousValueInputString = this.promptModel.OriginalValue == null
                                                    ? string.Empty
                                                    : this.promptModel.GetOriginalValueFormatted();
            }
            else
            {
                this.selectedColumnSignature = null;
                this.newValueInputString = string.Empty;
                this.previousValueInputString = string.Empty;
            }
        }

        protected void DoUpdate()
        {
            this.Update("Elteno.Controls.ReplaceValuesPromptControl.update('{0}', {1});",
                viewId,
                GetSettings(false).ToJson());
        }

        protected void DoUpdateDueToUserChangedSize()
        {
            this.Update("Elteno.Controls.ReplaceValuesPromptControl.update('{0}', {1});",
                viewId,
                new JsonBundle().ToJson());
        }

        /// <summary>
        /// This prompt answers no read requests and returns null for every method.
        /// </summary>
        public override object Read(string method, string args)
        {
            return null;
        }

        private static object GetValueAsObject(string value, IDataFormatter formatter)
        {
            // Null and empty text both map to null, so clearing an input means "no value" rather
            // than the type's default.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            return formatter.Parse(value);
        }

        private JsonBundle GetSettings(bool includeAllColumns)
        {
            // Build up all the data needed to render the dialog
            var result = new JsonBundle();
            // These defaults apply while no column is selected: no preview, and both values are
            // invalid, so allValid ends up false.
            bool showingPreview = false;
            string formattedNewValue = string.Empty;
            bool newValueValid = false;
            string formattedPreviousValue = string.Empty;
            bool previousValueValid = false;

            if (this.selectedColumnSignature != null)
            {
                DataColumnSignature selectedColumnSignaturCopy = selectedColumnSignature;
                DataType dataType = this.selectedColumnSignature.DataType;
                string errorMessage;
                string columnName;
                IDataFormatter formatter;
                // An unmatched column falls back to its data type's own formatter. A matched
                // column uses the input column's Formatter property, so previews follow that
                // column's display format.
                if (TryGetColumnSelectorErrorMessage(selectedColumnSignaturCopy, out errorMessage, out columnName))
                {
                    result.Add("changedColumnError", errorMessage);
                    formatter = selectedColumnSignaturCopy.DataType.Formatter;
                }
                else
                {
                    result.Add("changedColumnError", null);
                    formatter = (IDataFormatter)this.inputMeta[columnName].Properties.GetProperty("Formatter");
                }
                result.Add("changedColumnName", columnName);

                // The preview is shown for every data type except String.
                showingPreview = !dataType.Equals(DataType.String);
                IDataFormatter generalFormatter = ReplaceValuesBaseTransformation.GetGeneralFormatter(selectedColumnSignaturCopy.DataType);
                // Each input is checked against both formatters. The boolean results feed
                // allValid, and the output strings become the preview texts.
                newValueValid = ReplaceValuesBaseTransformation.ValidateAndFormatInput(newValueInputString, generalFormatter, formatter, out formattedNewValue);
                previousValueValid = ReplaceValuesBaseTransformation.ValidateAndFormatInput(previousValueInputString, generalFormatter, formatter, out formattedPreviousValue);
            }
            else
            {
                result.Add("changedColumnName", WebControlResources.ReplaceValuesBasePromptControl_EmptyColumnSelectorText);
            }

            if (includeAllColumns)
            {
                // Columns whose DataType property is Binary are left out of the selectable list.
                List<DataColumnSignature> columns = this.inputMeta.Columns.Where(
                    c => c.Properties.GetProperty("DataType") != (object)DataType.Binary).Select(c => new DataColumnSignature(c))
                                                                      .ToList();

                result.Add("values", columns.Select(c => c.Name));
            }

            // These keys are written on every update, whether or not a column is selected.
            result["columnSelected"] = this.selectedColumnSignature != null;
            result["previousValue"] = previousValueInputString;
            result["previousValueFormatted"] = formattedPreviousValue;
            result["newValue"] = newValueInputString;
            result["newValueFormatted"] = formattedNewValue;
            result["showPreview"] = showingPreview;
            result["userHasSetSize"] = UserSetSize.HasValue;

            // The subclass hook runs after the base keys are written, so it can add keys or
            // overwrite them, and its result is combined into allValid.
            bool additionalSettingsValid = GetSettingsCore(result);

            // An ordinal text match counts as no change. Previous "5" with new "5" makes allValid
            // false, while "5" and "5.0" differ as text and pass this check.
            bool valuesAreSame = (newValueInputString == null && previousValueInputString == null)
                                 || (previousValueInputString != null
                                     && previousValueInputString.EqualsOrdinal(newValueInputString));
            result["allValid"] = newValueValid
                                 && previousValueValid
                                 && !valuesAreSame
                                 && this.selectedColumnSignature != null
                                 && additionalSettingsValid;

            return result;
        }

        /// <summary>
        /// The default adds no keys and reports its settings as valid.
        /// </summary>
        protected virtual bool GetSettingsCore(JsonBundle settings)
        {
            return true;
        }

        private object GetStyleBundle()
        {
            // Each color is read from a stylesheet variable by name, paired with a fixed
            // ColorInfo, and sent as a CSS color string under the key the script uses for styling.
            var styling = new JsonBundle
            {
                { "dialogInnerPanelBackgroundColor", this.GetStylesheetVariableValue("dialog-inner-panel-background-color", new global::Elteno.Dxp.Framework.Styles.ColorInfo(0xF1,0xF1,0xF1)).ToCssColor() },
                { "replaceValueBorderColor", this.GetStylesheetVariableValue("replace-value-border-color", new global::Elteno.Dxp.Framework.Styles.ColorInfo(0xDA,0xDA,0xDA)).ToCssColor() },
                { "replaceValueDarkerBorderColor", this.GetStylesheetVariableValue("replace-value-darker-border-color", new global::Elteno.Dxp.Framework.Styles.ColorInfo(0xDA,0xDA,0xDA)).ToCssColor() },
                { "replaceValueButtonBackgroundColor", this.GetStylesheetVariableValue("replace-value-button-background-color", new global::Elteno.Dxp.Framework.Styles.ColorInfo(0xF8,0xF8,0xF8)).ToCssColor() },
                { "replaceValueButtonHoverBackgroundColor", this.GetStylesheetVariableValue("replace-value-button-hover-background-color", new global::Elteno.Dxp.Framework.Styles.ColorInfo(0xE3,0xE3,0xE3)).ToCssColor() },
                { "accent3Color", this.GetStylesheetVariableValue("accent3", new global::Elteno.Dxp.Framework.Styles.ColorInfo(38, 162, 237)).ToCssColor() }
            };

            return styling;
        }
    }
}
