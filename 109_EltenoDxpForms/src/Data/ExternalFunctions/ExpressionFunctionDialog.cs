/*
 * Lets the user define or edit a named expression function: its name, section, return type, method
 * type, description and script. The private constructor sets up the script editor. The public
 * constructors chain through it, fill the combo boxes and, for an existing function, preload its
 * values. UpdateButtonState runs at the end of each public constructor and on every name or script
 * edit. It enables OK only for a trimmed, valid identifier that is not already taken, together
 * with a non-blank script. OkButton_Click copies the control values into the public properties,
 * which keep their defaults if the dialog is cancelled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.UserPreferences;
using ScintillaNET;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Scintilla;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
    internal partial class ExpressionFunctionDialog : Form
    {
        /// <summary>
        /// Case-insensitive, so "Mean" collides with an existing "mean"; names are trimmed before
        /// the lookup.
        /// </summary>
        private readonly HashSet<string> alreadyUsedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Runs InitializeComponent first and then overrides the designer's editor settings (line
        /// numbers, border, scroll bars, folding, tab indentation), since the designer turns most
        /// of these off.
        /// </summary>
        private ExpressionFunctionDialog()
        {
            InitializeComponent();
            DescriptionTextBox.AcceptsReturn = true;
            ScriptTextBox.AcceptsTab = true;
            ScriptTextBox.ShowLineNumbers = true;
            ScriptTextBox.SelectionBackColor = SystemColors.Highlight;
            ScriptTextBox.SelectionForeColor = SystemColors.HighlightText;
            ScriptTextBox.BorderStyle = BorderStyle.Fixed3D;
            ScriptTextBox.Scintilla.Margin = new Padding(20);
            ScriptTextBox.ScrollBars = ScrollBars.Both;
            // The designer sets Language.None, so after InitializeComponent this normally switches
            // highlighting to R.
            if (ScriptTextBox.SyntaxHighlightLanguage == ScintillaTextBox.Language.None)
            {
                ScriptTextBox.SyntaxHighlightLanguage = ScintillaTextBox.Language.R;
            }

            ScriptTextBox.Font = new Font("Courier New", 8.25f);
            ScriptTextBox.Scintilla.Commands.RemoveBinding(Keys.I, Keys.Control, BindableCommand.LineIndent);
            // Folding
            ScriptTextBox.ShowFoldMargin = true;
            ScriptTextBox.Scintilla.Folding.IsEnabled = true;
            ScriptTextBox.Scintilla.Folding.UseCompactFolding = true;

            // Configure margins
            // Using built-in default is pretty boring, so we customize a few things
            ScriptTextBox.Scintilla.Margins.Margin2.Type = MarginType.Symbol;
            ScriptTextBox.Scintilla.Margins.Margin2.Mask = Marker.MaskFolders;
            ScriptTextBox.Scintilla.Margins.Margin2.Width = 20;
            ScriptTextBox.Scintilla.Margins.Margin2.IsFoldMargin = true;
            ScriptTextBox.Scintilla.Margins.Margin2.IsClickable = true;
            ScriptTextBox.Scintilla.Margins.FoldMarginColor = Color.FromArgb(248, 248, 248);

            // Enable support for the built-in folding markers
            ScriptTextBox.Scintilla.Folding.MarkerScheme = FoldMarkerScheme.BoxPlusMinus;

            // Indentation - using tab indents
            ScriptTextBox.Scintilla.Indentation.SmartIndentType = SmartIndent.CPP;
            ScriptTextBox.Scintilla.Indentation.TabIndents = true;
            ScriptTextBox.Scintilla.Indentation.BackspaceUnindents = true;
            ScriptTextBox.Scintilla.Indentation.UseTabs = true;
            ScriptTextBox.Scintilla.Indentation.TabWidth = 4;

            ScriptTextBox.StyleScintillaCustomLexerText();
            
        }

        public ExpressionFunctionDialog(IEnumerable<string> alreadyUsedNames)
            : this()
        {
            // When a PreferenceManager service exists, the font from ExpressionPreferences
            // replaces the Courier New font set in the private constructor; otherwise Courier New
            // stays.
            var preferenceManager = AnalysisServices.GetService<PreferenceManager>();
            if (preferenceManager != null)
            {
                var preferences = preferenceManager.GetPreference<ExpressionPreferences>();
                ScriptTextBox.Font = preferences.FontInfo.ToCachedFont().ConvertToSystemDrawing();
            }
            // A null list is accepted and means no names are taken.
            if (alreadyUsedNames != null)
            {
                this.alreadyUsedNames.AddRange(alreadyUsedNames);
            }

            // Currency, Date, Time, LongInteger and SingleReal are left out of the choices; the
            // editing constructor adds a function's excluded type back so it is kept.
            foreach (var dataType in DataType.AvailableDataTypesInDisplayOrder)
            {
                if (!(dataType == DataType.Currency ||
                      dataType == DataType.Date ||
                      dataType == DataType.Time ||
                      dataType == DataType.LongInteger ||
                      dataType == DataType.SingleReal))
                {
                    ReturnTypeComboBox.Items.Add(dataType);
                }
            }

            // New functions default to Real and, below, to the statistical section.
            ReturnTypeComboBox.SelectedItem = DataType.Real;

            SectionComboBox.Items.Add(Sections.BinningFunctions);
            SectionComboBox.Items.Add(Sections.ConversionFunctions);
            SectionComboBox.Items.Add(Sections.DateAndTimeFunctions);
            SectionComboBox.Items.Add(Sections.LogicalFunctions);
            SectionComboBox.Items.Add(Sections.MathFunctions);
            SectionComboBox.Items.Add(Sections.RankingFunctions);
            SectionComboBox.Items.Add(Sections.SpatialFunctions);
            SectionComboBox.Items.Add(Sections.StatisticalFunctions);
            SectionComboBox.Items.Add(Sections.TextFunctions);
            SectionComboBox.SelectedItem = Sections.StatisticalFunctions;

            // Index 0 means a non-aggregation method and index 1 an aggregation method, matching
            // OkButton_Click and the editing constructor.
            MethodTypeComboBox.SelectedIndex = 0;
            // With an empty name the check fails, so OK starts disabled.
            UpdateButtonState();
        }

        /// <summary>
        /// Loads an existing function. Its own name goes through the same in-use check as any
        /// other, so the caller's list decides whether keeping the current name is accepted.
        /// </summary>
        public ExpressionFunctionDialog(DataFunctionExpressionFunction function, IEnumerable<string> alreadyUsedNames)
            : this(alreadyUsedNames)
        {
            NameTextBox.Text = function.Name;

            // Each item is cast to string and compared case-sensitively. A section not in the list
            // is appended and selected, so custom sections survive editing.
            var found = false;
            foreach (string comboBoxItem in SectionComboBox.Items)
            {
                if (comboBoxItem == function.Section)
                {
                    SectionComboBox.SelectedItem = comboBoxItem;
                    found = true;
                }
            }
            if (!found)
            {
                SectionComboBox.Items.Add(function.Section);
                SectionComboBox.SelectedItem = function.Section;
            }

            // Keeps a return type that the filter above excluded, so it can stay selected.
            if (!ReturnTypeComboBox.Items.Contains(function.ReturnType))
            {
                ReturnTypeComboBox.Items.Add(function.ReturnType);
            }
            ReturnTypeComboBox.SelectedItem = function.ReturnType;


            // AggregationMethod maps to index 1; every other category maps to 0.
            MethodTypeComboBox.SelectedIndex = function.MethodCategory == DataMethodCategory.AggregationMethod ? 1 : 0;
            DescriptionTextBox.Text = function.Description;
            ScriptTextBox.Text = function.Script;
            // Puts the caret at the start of the loaded script.
            ScriptTextBox.SelectionStart = 0;
            // Repeats the private constructor's editor setup, including the Courier New font at
            // the next font line, so this editor ends with Courier New rather than the preference
            // font.
            ScriptTextBox.AcceptsTab = true;
            ScriptTextBox.ShowLineNumbers = true;
            ScriptTextBox.SelectionBackColor = SystemColors.Highlight;
            ScriptTextBox.SelectionForeColor = SystemColors.HighlightText;
            ScriptTextBox.BorderStyle = BorderStyle.Fixed3D;
            ScriptTextBox.Scintilla.Margin = new Padding(20);
            ScriptTextBox.ScrollBars = ScrollBars.Both;
            if (ScriptTextBox.SyntaxHighlightLanguage == ScintillaTextBox.Language.None)
            {
                ScriptTextBox.SyntaxHighlightLanguage = ScintillaTextBox.Language.R;
            }

            ScriptTextBox.Font = new Font("Courier New", 8.25f);
            ScriptTextBox.Scintilla.Commands.RemoveBinding(Keys.I, Keys.Control, BindableCommand.LineIndent);
            // Folding
            ScriptTextBox.ShowFoldMargin = true;
            ScriptTextBox.Scintilla.Folding.IsEnabled = true;
            ScriptTextBox.Scintilla.Folding.UseCompactFolding = true;

            // Configure margins
            // Using built-in default is pretty boring, so we customize a few things
            ScriptTextBox.Scintilla.Margins.Margin2.Type = MarginType.Symbol;
            ScriptTextBox.Scintilla.Margins.Margin2.Mask = Marker.MaskFolders;
            ScriptTextBox.Scintilla.Margins.Margin2.Width = 20;
            ScriptTextBox.Scintilla.Margins.Margin2.IsFoldMargin = true;
            ScriptTextBox.Scintilla.Margins.Margin2.IsClickable = true;
            ScriptTextBox.Scintilla.Margins.FoldMarginColor = Color.FromArgb(248, 248, 248);

            // Enable support for the built-in folding markers
            ScriptTextBox.Scintilla.Folding.MarkerScheme = FoldMarkerScheme.BoxPlusMinus;

            // Indentation - using tab indents
            ScriptTextBox.Scintilla.Indentation.SmartIndentType = SmartIndent.CPP;
            ScriptTextBox.Scintilla.Indentation.TabIndents = true;
            ScriptTextBox.Scintilla.Indentation.BackspaceUnindents = true;
            ScriptTextBox.Scintilla.Indentation.UseTabs = true;
            ScriptTextBox.Scintilla.Indentation.TabWidth = 4;

            ScriptTextBox.StyleScintillaCustomLexerText();
            // Revalidates against the loaded name and script.
            UpdateButtonState();
        }

        /// <summary>
        /// These properties are assigned only in OkButton_Click.
        /// </summary>
        public string Script { get; set; }

        public string FunctionName { get; set; }

        public string Section { get; set; }

        public string Description { get; set; }

        public DataType ResultType { get; set; }

        public bool Aggregation { get; set; }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            // Opens help using the namespace, navigator and keyword that the resources assign to
            // the form through helpProvider.
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        private void NameTextBox_TextChanged(object sender, EventArgs e)
        {
            UpdateButtonState();
        }

        /// <summary>
        /// Sets at most one error on the name box and decides OK's enabled state. Example: with
        /// "Mean" in the used set and the name typed as " mean ", trimming gives "mean". It passes
        /// the identifier check, hits the in-use set and disables OK.
        /// </summary>
        private void UpdateButtonState()
        {
            // Clears any earlier message first, so a corrected name shows no stale error.
            errorProvider1.SetError(NameTextBox, null);
            var functionName = NameTextBox.Text?.Trim();

            var nameNotEmpty = !string.IsNullOrWhiteSpace(functionName);
            var hasWhiteSpace = false;
            // Short-circuits on an empty name: the parser is not called, hasWhiteSpace stays
            // false, and the general invalid-name message is shown.
            var valid = nameNotEmpty && ExpressionParser.IsValidNonQuotedIdentifier(functionName, out hasWhiteSpace);
            if (!valid)
            {
                // The whitespace-specific message appears only when the parser reports whitespace
                // through its out flag.
                if (hasWhiteSpace)
                {
                    errorProvider1.SetError(NameTextBox, Resources.ExpressionFunctionDialog_InvalidFunctionNameHasWhiteSpace);
                }
                else
                {
                    errorProvider1.SetError(NameTextBox, Resources.ExpressionFunctionDialog_InvalidFunctionName);
                }
            }
            else if (alreadyUsedNames.Contains(functionName))
            {
                errorProvider1.SetError(NameTextBox, Resources.ExpressionFunctionDialog_The_name_is_already_in_use);
                valid = false;
            }

            // A blank script disables OK but sets no error icon.
            OkButton.Enabled = valid && !string.IsNullOrWhiteSpace(ScriptTextBox.Text);
        }

        /// <summary>
        /// OkButton has DialogResult.OK, so the form closes after this handler. The name is trimmed
        /// the same way as in validation, so the stored name is the one that was checked.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            Script = ScriptTextBox.Text;
            FunctionName = NameTextBox.Text.Trim();
            Section = (string)SectionComboBox.SelectedItem;
            Description = DescriptionTextBox.Text;
            ResultType = (DataType)ReturnTypeComboBox.SelectedItem;
            // Index 1 is the aggregation choice.
            Aggregation = MethodTypeComboBox.SelectedIndex == 1;
        }

        private void ScriptTextBox_TextChanged(object sender, EventArgs e)
        {
            // Script edits can enable or disable OK, so each change revalidates.
            UpdateButtonState();
        }
    }
}
