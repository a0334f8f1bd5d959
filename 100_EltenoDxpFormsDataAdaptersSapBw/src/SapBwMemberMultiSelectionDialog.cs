/*
 * Lets the user choose members for an SAP BW variable, either by picking a value in a selection
 * control or by typing or loading a delimited list of member keys or captions. Manual text is
 * split into value and separator tokens. Each edit rebuilds the box as RTF, painting values the
 * server has rejected in red, and refreshes a value counter. On OK, manual input is first compared
 * with the variable's default value. Otherwise it is validated on a background worker over the
 * data source link, and the completion handler closes the dialog, marks unknown values or reports
 * an error.
 */
namespace Elteno.Dxp.Forms.Data.Adapters.SapBw;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.SapBw;
using Elteno.Dxp.Forms.Data.Access;

internal class SapBwMemberMultiSelectionDialog : VariableDialog
{
    /// <summary>
    /// One piece of manual input. It is either value text or a separator; a separator with empty
    /// text marks the end of a line.
    /// </summary>
    private class ManualInputToken
    {
        internal ManualInputToken(string text, bool isSeparator)
        {
            this.Text = text;
            this.IsSeparator = isSeparator;
        }

        internal string Text { get; }

        internal bool IsSeparator { get; }
    }

    /// <summary>
    /// Color index 1 is defined as red. RtfErrorTextFormat wraps escaped text in a group using
    /// \cf1, so rejected values render red; its braces are doubled because it is a composite format
    /// string.
    /// </summary>
    private const string RtfColorTable = "{\\colortbl;\\red255\\green0\\blue0;}";
    private const string RtfErrorTextFormat = "{{\\cf1{0}}}";
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(SapBwMemberMultiSelectionDialog));
    private readonly SapBwVariableMetadata variable;
    private readonly IDataSourceLinkExecutionContext dataSourceLink;
    private readonly int topPanelInitialHeight;
    private readonly int manualInputPanelInitialHeight;
    private readonly int selectionInputPanelTop;
    private readonly int panelSeparation;
    private readonly string rtfPrefix;
    private readonly string rtfSuffix;
    /// <summary>
    /// Trimmed values for which validation found no member, filled by
    /// ValidationWorkerRunWorkerCompleted and read by ManualInputUpdate to paint matching tokens.
    /// The sorted set ignores duplicates.
    /// </summary>
    private readonly SortedSet<string> erroneousValues = new SortedSet<string>();
    /// <summary>
    /// Replaced after a cancellation, because a cancelled source stays cancelled; the cached token
    /// below must be refreshed along with it.
    /// </summary>
    private CancellationTokenSource validationCancellationTokenSource = new CancellationTokenSource();
    private CancellationToken validationCancellationToken;
    /// <summary>
    /// Returned through SelectedValue; stays null unless OK produces a result.
    /// </summary>
    private VariableValueInput resultValue;
    private VariableValue selectedValue;
    private bool isLoading;
    private bool isValidating;
    private bool isUpdatingManualInput;
    /// <summary>
    /// True while at least one token matches an entry in erroneousValues; it keeps OK disabled in
    /// manual mode.
    /// </summary>
    private bool manualInputTextInvalid;
    /// <summary>
    /// Last count written to numberOfValuesLabel. It starts at 0, so an update with 0 leaves the
    /// label text as designed.
    /// </summary>
    private int numberOfManualValues;
    private IContainer components;
    private Button cancelButton;
    private Button okButton;
    private Button helpButton;
    private Label selectVariableLabel;
    private Panel topPanel;
    private Panel selectionInputPanel;
    private Panel manualInputPanel;
    private RadioButton selectionInputRadioButton;
    private RadioButton manualInputRadioButton;
    private LoadVariableValuesContextControl loadVariableValuesContextControl;
    private RichTextBox manualInputRichTextBox;
    private Label numberOfValuesLabel;
    private Button loadFromFileButton;
    private PictureBox errorIndicationIcon;
    private Label errorLabel;
    private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
    private BackgroundWorker validationWorker;
    private Label validationLabel;
    private LinkLabel cancelValidationLinkLabel;
    private OpenFileDialog openFileDialog;
    private DxpHelpProvider helpProvider;

    /// <summary>
    /// Chains to the parameterless constructor first, because the layout values read below come
    /// from the controls that InitializeComponent creates.
    /// </summary>
    public SapBwMemberMultiSelectionDialog(SapBwVariableMetadata variable, VariableValueInput initialValue, StandardValueDisplayFormat formatter, VariableMembersContainer loadedMembers, IDataSourceLinkExecutionContext dataSourceLink)
        : this()
    {
        this.variable = variable;
        this.dataSourceLink = dataSourceLink;
        this.validationCancellationToken = this.validationCancellationTokenSource.Token;
        this.topPanelInitialHeight = this.topPanel.Size.Height;
        this.manualInputPanelInitialHeight = this.manualInputPanel.Size.Height;
        this.selectionInputPanelTop = this.selectionInputPanel.Top;
        // Vertical gap between the two stacked panels, kept fixed by TopPanelResize. Example: top
        // panel 300, manual panel 120, selection panel 160 gives a separation of 20.
        this.panelSeparation = this.topPanelInitialHeight - this.manualInputPanel.Size.Height - this.selectionInputPanel.Size.Height;

        // The designer text of the label serves as the composite format, with the variable caption
        // as argument {0}.
        this.selectVariableLabel.Text = string.Format(CultureInfo.InvariantCulture, this.selectVariableLabel.Text, variable.Caption);
        // The ErrorProvider is used only to obtain its standard error icon for the picture box.
        ErrorProvider errorProvider = new ErrorProvider();
        this.errorIndicationIcon.Image = errorProvider.Icon.ToBitmap();

        // Clearing the box and reading Rtf yields an empty document skeleton. Splitting it at the
        // last \par gives a header and a trailer, so ManualInputUpdate can insert a generated body
        // between them. Example: a skeleton ending in "\par\r\n}" gives the suffix "\r\n}".
        // Without \par, only the final character goes to the suffix.
        this.manualInputRichTextBox.Text = string.Empty;
        string rtf = this.manualInputRichTextBox.Rtf;
        int rtfPosition = rtf.LastIndexOf("\\par", StringComparison.Ordinal);
        if (rtfPosition < 0)
        {
            this.rtfPrefix = rtf.Substring(0, rtf.Length - 1);
            this.rtfSuffix = rtf.Substring(rtf.Length - 1);
        }
        else
        {
            this.rtfPrefix = rtf.Substring(0, rtfPosition);
            this.rtfSuffix = rtf.Substring(rtfPosition + 4);
        }

        // Appending the color table to the header makes \cf1 in generated bodies refer to red.
        this.rtfPrefix += RtfColorTable;
        this.SetError(false);

        // Without an initial value, or with one that was typed manually, the dialog opens in
        // manual mode. A multi-member value is shown as its captions joined by ';'.
        if ((initialValue == null) || initialValue.ManualInput)
        {
            this.manualInputRadioButton.Checked = true;
            this.selectionInputRadioButton.Checked = false;
            if (initialValue?.Value is MultiMemberVariableValue multiMemberValue)
            {
                bool first = true;
                StringBuilder strValue = new StringBuilder();
                foreach (MemberVariableValue member in multiMemberValue.MemberValues)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        strValue.Append(';');
                    }

                    strValue.Append(member.Caption);
                }

                try
                {
                    // The flag stops ManualInputRichTextBoxTextChanged from re-rendering while the
                    // text is assigned here. The finally block clears it even if the assignment
                    // throws.
                    this.isUpdatingManualInput = true;
                    this.manualInputRichTextBox.Text = strValue.ToString();
                }
                finally
                {
                    this.isUpdatingManualInput = false;
                }

                // Tokenizing here serves only to obtain the count for the label; the tokens are
                // discarded.
                _ = this.TokenizeManualInput(out int numberOfValues);
                this.UpdateNumberOfManualValues(numberOfValues);
            }
        }
        else
        {
            // In selection mode the stored value lets OK be enabled before the user touches the
            // selection control.
            this.selectedValue = initialValue.Value;
        }

        // The selection control receives the initial value only in selection mode. Events are
        // attached after Initialize.
        this.loadVariableValuesContextControl.Initialize(loadedMembers, variable, (initialValue == null) || initialValue.ManualInput ? null : initialValue.Value, dataSourceLink, true);
        this.loadVariableValuesContextControl.ValueDisplayStyle = formatter;
        this.loadVariableValuesContextControl.LoadingStarted += this.LoadingValuesStarted;
        this.loadVariableValuesContextControl.LoadingStopped += this.LoadingValuesStopped;
        this.loadVariableValuesContextControl.SelectedVariableValueChanged += this.SelectedVariableValueChanged;
        this.EnableOrDisableControls();
    }

    private SapBwMemberMultiSelectionDialog()
    {
        this.InitializeComponent();
    }

    public override VariableValueInput SelectedValue => this.resultValue;

    /// <summary>
    /// Applies every enabling rule in one place and is called after each change of mode, busy
    /// flags, text or selection. While loading or validating, everything except the selection
    /// control and Cancel is disabled.
    /// </summary>
    private void EnableOrDisableControls()
    {
        bool busy = this.isLoading || this.isValidating;
        bool manualInput = this.manualInputRadioButton.Checked;

        this.manualInputRadioButton.Enabled = !busy;
        this.selectionInputRadioButton.Enabled = !busy;

        this.manualInputRichTextBox.Enabled = !busy && manualInput;
        this.numberOfValuesLabel.Enabled = !busy && manualInput;
        this.loadFromFileButton.Enabled = !busy && manualInput;

        this.loadVariableValuesContextControl.Enabled = !manualInput;

        bool okButtonEnabled;
        if (manualInput)
        {
            // In manual mode OK needs non-empty text and no flagged value. Text made only of
            // whitespace or delimiters still passes this check, and OkButtonClick handles that
            // case.
            okButtonEnabled = !this.manualInputTextInvalid && (this.manualInputRichTextBox.Text.Length > 0);
        }
        else
        {
            okButtonEnabled = this.selectedValue != null;
        }

        this.okButton.Enabled = !busy && okButtonEnabled;
        this.helpButton.Enabled = !busy;
    }

    /// <summary>
    /// Splits each line of the box at tab, comma and semicolon. A backslash skips the next
    /// character, so "B\,C" stays one value with the backslash kept in its text. Example: "A;B\,C"
    /// yields "A", separator ";", "B\,C" and an end-of-line separator. Consecutive delimiters
    /// produce no empty value. numberOfValues counts every non-empty piece, including pieces made
    /// only of whitespace, which are flagged as separators.
    /// </summary>
    private IList<ManualInputToken> TokenizeManualInput(out int numberOfValues)
    {
        numberOfValues = 0;
        List<ManualInputToken> result = new List<ManualInputToken>();
        string[] lines = this.manualInputRichTextBox.Lines;
        foreach (string line in lines)
        {
            int tokenStart = 0;
            for (int i = 0; i < line.Length; i++)
            {
                switch (line[i])
                {
                    case '\t':
                    case ',':
                    case ';':
                        if (tokenStart < i)
                        {
                            numberOfValues++;
                            string token = line.Substring(tokenStart, i - tokenStart);
                            result.Add(new ManualInputToken(token, string.IsNullOrWhiteSpace(token)));
                        }

                        // The delimiter is kept as a separator token, so the text can be rebuilt
                        // character for character in ManualInputUpdate.
                        result.Add(new ManualInputToken(new string(line[i], 1), true));
                        tokenStart = i + 1;
                        break;

                    case '\\':
                        i++;
                        break;
                }
            }

            if (tokenStart < line.Length)
            {
                numberOfValues++;
                string token = line.Substring(tokenStart);
                result.Add(new ManualInputToken(token, string.IsNullOrWhiteSpace(token)));
            }

            // Every line, even an empty one, ends with an empty-text separator, which
            // ManualInputUpdate turns into \par.
            result.Add(new ManualInputToken(string.Empty, true));
        }

        return result;
    }

    /// <summary>
    /// Regenerates the box content as RTF from the current tokens on every text change. Assigning
    /// Rtf raises TextChanged again, which the isUpdatingManualInput guard turns into an immediate
    /// return.
    /// </summary>
    private void ManualInputUpdate()
    {
        if (this.isUpdatingManualInput)
        {
            return;
        }

        this.isUpdatingManualInput = true;
        int numberOfErrors = 0;
        // Replacing Rtf moves the caret, so its position is saved and then restored in the finally
        // block, even if the assignment throws.
        int selectionStart = this.manualInputRichTextBox.SelectionStart;
        int numberOfValues;
        try
        {
            IList<ManualInputToken> tokens = this.TokenizeManualInput(out numberOfValues);
            if (tokens.Count == 0)
            {
                this.manualInputTextInvalid = false;
                this.SetError(false);
            }

            StringBuilder stringBuilder = new StringBuilder();
            foreach (ManualInputToken token in tokens)
            {
                if (token.IsSeparator)
                {
                    // End-of-line separators become a paragraph break. Delimiters and
                    // whitespace-only pieces are written unchanged.
                    stringBuilder.Append(string.IsNullOrEmpty(token.Text) ? "\\par" + Environment.NewLine : token.Text);
                    continue;
                }

                // RTF control characters are escaped, backslash first; otherwise the backslashes
                // added for braces would be doubled. Spaces become \~, the RTF non-breaking space.
                string tokenText = token.Text.Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}").Replace(" ", "\\~");
                // The lookup uses trimmed text, matching the keys stored by the completion
                // handler.
                if (this.erroneousValues.Contains(token.Text.Trim()))
                {
                    numberOfErrors++;
                    tokenText = string.Format(CultureInfo.InvariantCulture, RtfErrorTextFormat, tokenText);
                }

                stringBuilder.Append(tokenText);
            }

            this.manualInputRichTextBox.Rtf = this.rtfPrefix + stringBuilder + this.rtfSuffix;
        }
        finally
        {
            this.manualInputRichTextBox.SelectionStart = selectionStart;
            this.isUpdatingManualInput = false;
        }

        // Every flagged occurrence counts. Example: "X;Y;X" with X rejected gives two errors.
        this.manualInputTextInvalid = numberOfErrors != 0;
        this.SetError(numberOfErrors != 0);
        this.UpdateNumberOfManualValues(numberOfValues);
    }

    private void SetError(bool hasInputErrors)
    {
        this.errorIndicationIcon.Visible = hasInputErrors;
        this.errorLabel.Visible = hasInputErrors;
    }

    /// <summary>
    /// Keeps the right edge of the counter label in place when the new text changes its width.
    /// Example: if the label grows 15 pixels wider, its left edge moves 15 pixels left, but never
    /// past 0.
    /// </summary>
    private void UpdateNumberOfManualValues(int valuesCount)
    {
        if (this.numberOfManualValues != valuesCount)
        {
            int left = this.numberOfValuesLabel.Left;
            int right = this.numberOfValuesLabel.Right;
            this.numberOfValuesLabel.Text = string.Format(CultureInfo.CurrentCulture, Elteno.Dxp.Forms.Data.Adapters.SapBw.Properties.Resources.NumberOfValuesFormatString, valuesCount);
            int newRight = this.numberOfValuesLabel.Right;
            int newLeft = Math.Max(left - (newRight - right), 0);
            this.numberOfValuesLabel.Left = newLeft;
            this.numberOfManualValues = valuesCount;
        }
    }

    /// <summary>
    /// Called while the form closes. Detaching the loading events stops late notifications from
    /// updating a closing form. A running validation is cancelled before the selection control is
    /// told to quit.
    /// </summary>
    private void Quit()
    {
        this.loadVariableValuesContextControl.LoadingStopped -= this.LoadingValuesStopped;
        this.loadVariableValuesContextControl.LoadingStarted -= this.LoadingValuesStarted;

        this.validationCancellationTokenSource.Cancel();

        this.loadVariableValuesContextControl.Quit();
    }

    private void LoadingValuesStarted(object sender, EventArgs e)
    {
        this.isLoading = true;
        this.EnableOrDisableControls();
    }

    private void LoadingValuesStopped(object sender, EventArgs e)
    {
        this.isLoading = false;
        this.EnableOrDisableControls();
    }

    private void SelectedVariableValueChanged(object sender, VariableValue selectedVariableValue)
    {
        this.selectedValue = selectedVariableValue;
        this.EnableOrDisableControls();
    }

    /// <summary>
    /// Divides extra height between the two panels: the manual panel gets half the growth and the
    /// selection panel takes the rest above it. Example: initial height 300, manual 120, separation
    /// 20; resized to 400 gives a difference of 100, manual 170, selection 400 - 20 - 170 = 210.
    /// </summary>
    private void TopPanelResize(object sender, EventArgs e)
    {
        if (!(sender is Panel panel))
        {
            return;
        }

        int width = panel.Size.Width;
        int height = panel.Size.Height;
        // Heights too small to hold the gap and two non-empty panels leave the layout unchanged,
        // as do the non-positive panel heights checked below.
        if (height < this.panelSeparation + 2)
        {
            return;
        }

        int heightDifference = height - this.topPanelInitialHeight;
        int newManualInputPanelHeight = this.manualInputPanelInitialHeight + (heightDifference / 2);
        int newSelectionInputPanelHeight = height - this.panelSeparation - newManualInputPanelHeight;

        if ((newManualInputPanelHeight <= 0) || (newSelectionInputPanelHeight <= 0))
        {
            return;
        }

        this.selectionInputPanel.Top = this.selectionInputPanelTop;
        this.manualInputPanel.Top = this.selectionInputPanelTop + newSelectionInputPanelHeight + this.panelSeparation;
        this.manualInputPanel.Size = new System.Drawing.Size(width, newManualInputPanelHeight);
        this.selectionInputPanel.Size = new System.Drawing.Size(width, newSelectionInputPanelHeight);
    }

    /// <summary>
    /// The two radio buttons sit in different panels, so WinForms does not make them exclusive;
    /// each handler unchecks the other. Unchecking the manual button runs its handler, which
    /// refreshes the controls.
    /// </summary>
    private void SelectionInputRadioButtonCheckedChanged(object sender, EventArgs e)
    {
        if (this.selectionInputRadioButton.Checked)
        {
            this.manualInputRadioButton.Checked = false;
        }
    }

    private void ManualInputRadioButtonCheckedChanged(object sender, EventArgs e)
    {
        if (this.manualInputRadioButton.Checked)
        {
            this.selectionInputRadioButton.Checked = false;
        }

        this.EnableOrDisableControls();
    }

    /// <summary>
    /// While the box has focus there is no accept button, so Enter inserts a new line instead of
    /// pressing OK. Leaving the box restores OK as the accept button.
    /// </summary>
    private void ManualInputRichTextBoxEnter(object sender, EventArgs e)
    {
        this.AcceptButton = null;
    }

    private void ManualInputRichTextBoxLeave(object sender, EventArgs e)
    {
        this.AcceptButton = this.okButton;
    }

    /// <summary>
    /// Re-rendering comes first, because it updates manualInputTextInvalid, which the enabling
    /// rules read.
    /// </summary>
    private void ManualInputRichTextBoxTextChanged(object sender, EventArgs e)
    {
        this.ManualInputUpdate();
        this.EnableOrDisableControls();
    }

    /// <summary>
    /// Cancels the token used by the running validation; the completion handler then recreates the
    /// source.
    /// </summary>
    private void CancelValidationLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        this.validationCancellationTokenSource.Cancel();
    }

    /// <summary>
    /// Replaces the manual text with the whole file, and TextChanged re-tokenizes it. Only
    /// argument, out-of-memory and I/O exceptions are caught. The finally block reports them, while
    /// the normal return leaves thrownException null and shows nothing.
    /// </summary>
    private void LoadFromFileButtonClick(object sender, EventArgs e)
    {
        Exception thrownException = null;
        try
        {
            if (this.openFileDialog.ShowDialog() == DialogResult.OK)
            {
                using (StreamReader reader = new StreamReader(this.openFileDialog.OpenFile()))
                {
                    this.manualInputRichTextBox.Text = reader.ReadToEnd();
                }
            }

            return;
        }
        catch (ArgumentException ex)
        {
            thrownException = ex;
        }
        catch (OutOfMemoryException ex)
        {
            thrownException = ex;
        }
        catch (IOException ex)
        {
            thrownException = ex;
        }
        finally
        {
            if (thrownException != null)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("Error when loading keys from file " + this.openFileDialog.FileName, thrownException);
                }

                string msg = string.Format(CultureInfo.CurrentCulture, Elteno.Dxp.Forms.Data.Adapters.SapBw.Properties.Resources.LoadFromFileErrorMessage, thrownException);
                MessageBoxOptions options = this.RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
                MessageBox.Show(this, msg, Elteno.Dxp.Forms.Data.Adapters.SapBw.Properties.Resources.LoadFromFileErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, options);
            }
        }
    }

    /// <summary>
    /// okButton carries DialogResult.OK, so the form closes after this handler unless the handler
    /// sets DialogResult to None. In manual mode, input equal to the variable's default value is
    /// accepted without a server round trip.
    /// </summary>
    private void OkButtonClick(object sender, EventArgs e)
    {
        if (this.manualInputRadioButton.Checked)
        {
            IList<ManualInputToken> tokens = this.TokenizeManualInput(out int _);
            if (this.variable.DefaultValue != null)
            {
                VariableValue defaultValue = this.variable.DefaultValue;
                if (defaultValue is MultiMemberVariableValue multiValue)
                {
                    // For a multi-member default, the distinct trimmed inputs must equal the
                    // member count, and each must match a caption or first identifier by ordinal
                    // comparison. Example: default members A and B with input "B;A;A" gives {A,
                    // B}, count 2, a match.
                    SortedSet<string> inputtedValues = new SortedSet<string>();
                    foreach (ManualInputToken token in tokens)
                    {
                        if (!token.IsSeparator)
                        {
                            _ = inputtedValues.Add(token.Text.Trim());
                        }
                    }

                    bool match = false;
                    if (inputtedValues.Count == multiValue.MemberValues.Count)
                    {
                        match = true;
                        foreach (string validationValue in inputtedValues)
                        {
                            if (!multiValue.MemberValues.Any(member => validationValue.Equals(member.Caption, StringComparison.Ordinal) || validationValue.Equals(member.FirstIdentifier, StringComparison.Ordinal)))
                            {
                                match = false;
                                break;
                            }
                        }
                    }

                    if (match)
                    {
                        this.resultValue = new VariableValueInput(true, multiValue);
                        return;
                    }
                }
                else if (defaultValue is MemberVariableValue mdefaultValue)
                {
                    // For a single-member default, exactly one value token may appear and it must
                    // match. A second value token resets match to false and stops the loop.
                    // Whitespace-only tokens count as separators and are ignored.
                    bool match = false;
                    foreach (ManualInputToken token in tokens)
                    {
                        if (!token.IsSeparator)
                        {
                            if (match)
                            {
                                match = false;
                                break;
                            }

                            string validationValue = token.Text.Trim();
                            match = validationValue.Equals(mdefaultValue.Caption, StringComparison.Ordinal) || validationValue.Equals(mdefaultValue.FirstIdentifier, StringComparison.Ordinal);
                        }
                    }

                    if (match)
                    {
                        this.resultValue = new VariableValueInput(true, new MultiMemberVariableValue(new[] { mdefaultValue }));
                        return;
                    }
                }
            }

            // Keying by trimmed text removes duplicates, so each distinct value is validated once.
            Dictionary<string, ValidationParameter> validationValues = new Dictionary<string, ValidationParameter>();
            foreach (ManualInputToken token in tokens)
            {
                if (!token.IsSeparator)
                {
                    string validationValue = token.Text.Trim();
                    validationValues[validationValue] = new ValidationParameter(validationValue, null);
                }
            }

            // Input with only delimiters or whitespace shows the error indicator and keeps the
            // dialog open.
            if (validationValues.Count == 0)
            {
                this.SetError(true);
                this.DialogResult = DialogResult.None;

                return;
            }

            // Marks the dialog busy, keeps it open and starts validation. The completion handler
            // sets the result and closes the dialog.
            this.asynchronousTaskStatusIndicator.IsBusy = true;

            this.validationLabel.Visible = true;
            this.helpButton.Visible = false;
            this.isValidating = true;
            this.DialogResult = DialogResult.None;
            this.EnableOrDisableControls();
            this.validationWorker.RunWorkerAsync(validationValues);
        }
        else
        {
            // In selection mode the dialog closes through the button's DialogResult with the
            // current selection.
            this.resultValue = new VariableValueInput(false, this.selectedValue);
        }
    }

    private void HelpButtonClick(object sender, EventArgs e)
    {
        Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
    }

    private void SapBwMemberMultiSelectionDialogFormClosing(object sender, FormClosingEventArgs e)
    {
        this.Quit();
    }

    /// <summary>
    /// Runs on a worker thread. The validator resolves each value to matching members over the
    /// adapter connection. The outcome is wrapped as either the member map or the error; exceptions
    /// thrown here reach the completion handler as e.Error.
    /// </summary>
    private void ValidationWorkerDoWork(object sender, DoWorkEventArgs e)
    {
        this.dataSourceLink.ExecuteWithConnection(this.validationCancellationToken, (SapBwAdapterConnection connection) =>
        {
            Dictionary<string, ValidationParameter> validationValues = (Dictionary<string, ValidationParameter>)e.Argument;
            DataAdapterMethodError error = new VariableValidator(this.variable, connection).ValidateMemberVariableValues(validationValues, this.validationCancellationToken, out IDictionary<string, IList<MemberVariableValue>> memberValues);

            e.Result = error == null ? new ValidationResult(memberValues) : new ValidationResult(error);
        });
    }

    /// <summary>
    /// Runs when validation ends. The IsDisposed check skips all work if the form was disposed
    /// while the worker ran.
    /// </summary>
    private void ValidationWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        if (this.IsDisposed)
        {
            return;
        }

        this.isValidating = false;
        this.asynchronousTaskStatusIndicator.IsBusy = false;

        this.validationLabel.Visible = false;
        this.cancelValidationLinkLabel.Visible = false;

        this.helpButton.Visible = true;

        Exception exception = e.Error;
        if (exception == null)
        {
            ValidationResult result = (ValidationResult)e.Result;
            if (result.Error == null)
            {
                int numberOfErrors = 0;
                List<MemberVariableValue> memberValues = new List<MemberVariableValue>();
                foreach (KeyValuePair<string, IList<MemberVariableValue>> validationResult in result.Result)
                {
                    string validationValue = validationResult.Key;
                    IList<MemberVariableValue> matchingMembers = validationResult.Value;
                    // No match marks the value as rejected and one match accepts it. Several
                    // matches set an exception, and the loop continues over the remaining values.
                    switch (matchingMembers.Count)
                    {
                        case 0:
                            this.erroneousValues.Add(validationValue);
                            numberOfErrors++;
                            break;

                        case 1:
                            memberValues.Add(matchingMembers[0]);
                            break;

                        default:
                            exception = new DataAdapterMethodException(DataAdapterMethodError.CreateKnownRuntimeError(Elteno.Dxp.Forms.Data.Adapters.SapBw.Properties.Resources.MultiSelectionBerlinError));
                            break;
                    }
                }

                if (exception == null)
                {
                    // Rejected values are repainted red through ManualInputUpdate, and the dialog
                    // stays open for correction.
                    if (numberOfErrors != 0)
                    {
                        this.ManualInputUpdate();
                        this.EnableOrDisableControls();

                        return;
                    }

                    // Every value resolved to exactly one member, so the dialog closes with OK.
                    // Member order follows the enumeration of the result map.
                    this.resultValue = new VariableValueInput(true, new MultiMemberVariableValue(memberValues));
                    this.EnableOrDisableControls();
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                    return;
                }
            }
            else
            {
                // A reported validation error is turned into an exception, so it shares the
                // reporting path below.
                exception = new InvalidOperationException(result.Error.GetDetailedError());
            }
        }

        this.EnableOrDisableControls();

        // After a cancellation a fresh token source is created, so the next validation does not
        // start out cancelled. Cancellation is only logged at debug level, while other failures
        // are logged and shown in a message box.
        if (exception is Elteno.Dxp.Framework.ApplicationModel.ProgressCanceledException || exception is OperationCanceledException)
        {
            this.validationCancellationTokenSource = new CancellationTokenSource();
            this.validationCancellationToken = this.validationCancellationTokenSource.Token;

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Background validation task was cancelled.", exception);
            }
        }
        else
        {
            if (Logger.IsErrorEnabled)
            {
                Logger.Error("Failed to validate members: " + this.manualInputRichTextBox.Text, exception);
            }

            string msg = string.Format(CultureInfo.CurrentCulture, Elteno.Dxp.Forms.Data.Adapters.SapBw.Properties.Resources.DataBaseErrorMessage, exception);
            MessageBoxOptions options = this.RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
            _ = MessageBox.Show(this, msg, Elteno.Dxp.Forms.Data.Adapters.SapBw.Properties.Resources.ValidationErrorMessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, options);
        }
    }

    /// <summary>
    /// The validation token source is disposed only together with the designer components.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
            this.validationCancellationTokenSource.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer-generated layout: positions and texts come from the form resources, and this method
    /// wires the event handlers defined above.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new Container();
        Panel manualInputBorderPanel;
        ComponentResourceManager resources = new ComponentResourceManager(typeof(SapBwMemberMultiSelectionDialog));
        this.manualInputRichTextBox = new RichTextBox();
        this.cancelButton = new Button();
        this.okButton = new Button();
        this.helpButton = new Button();
        this.selectVariableLabel = new Label();
        this.topPanel = new Panel();
        this.selectionInputPanel = new Panel();
        this.loadVariableValuesContextControl = new LoadVariableValuesContextControl();
        this.selectionInputRadioButton = new RadioButton();
        this.manualInputPanel = new Panel();
        this.errorIndicationIcon = new PictureBox();
        this.errorLabel = new Label();
        this.numberOfValuesLabel = new Label();
        this.loadFromFileButton = new Button();
        this.manualInputRadioButton = new RadioButton();
        this.asynchronousTaskStatusIndicator = new AsynchronousTaskStatusIndicator(this.components);
        this.validationWorker = new BackgroundWorker();
        this.validationLabel = new Label();
        this.cancelValidationLinkLabel = new LinkLabel();
        this.openFileDialog = new OpenFileDialog();
        this.helpProvider = new DxpHelpProvider();
        manualInputBorderPanel = new Panel();
        manualInputBorderPanel.SuspendLayout();
        this.topPanel.SuspendLayout();
        this.selectionInputPanel.SuspendLayout();
        this.manualInputPanel.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)this.errorIndicationIcon).BeginInit();
        base.SuspendLayout();

        resources.ApplyResources(manualInputBorderPanel, "manualInputBorderPanel");
        manualInputBorderPanel.BorderStyle = BorderStyle.FixedSingle;
        manualInputBorderPanel.Controls.Add(this.manualInputRichTextBox);
        manualInputBorderPanel.Name = "manualInputBorderPanel";

        this.manualInputRichTextBox.BorderStyle = BorderStyle.None;
        resources.ApplyResources(this.manualInputRichTextBox, "manualInputRichTextBox");
        this.manualInputRichTextBox.Name = "manualInputRichTextBox";
        this.manualInputRichTextBox.TextChanged += new EventHandler(this.ManualInputRichTextBoxTextChanged);
        this.manualInputRichTextBox.Enter += new EventHandler(this.ManualInputRichTextBoxEnter);
        this.manualInputRichTextBox.Leave += new EventHandler(this.ManualInputRichTextBoxLeave);

        resources.ApplyResources(this.cancelButton, "cancelButton");
        this.cancelButton.DialogResult = DialogResult.Cancel;
        this.cancelButton.Name = "cancelButton";
        this.cancelButton.UseVisualStyleBackColor = true;

        resources.ApplyResources(this.okButton, "okButton");
        this.okButton.DialogResult = DialogResult.OK;
        this.okButton.Name = "okButton";
        this.okButton.UseVisualStyleBackColor = true;
        this.okButton.Click += new EventHandler(this.OkButtonClick);

        resources.ApplyResources(this.helpButton, "helpButton");
        this.helpButton.Name = "helpButton";
        this.helpButton.UseVisualStyleBackColor = true;
        this.helpButton.Click += new EventHandler(this.HelpButtonClick);

        resources.ApplyResources(this.selectVariableLabel, "selectVariableLabel");
        this.selectVariableLabel.Name = "selectVariableLabel";

        resources.ApplyResources(this.topPanel, "topPanel");
        this.topPanel.Controls.Add(this.selectionInputPanel);
        this.topPanel.Controls.Add(this.manualInputPanel);
        this.topPanel.Name = "topPanel";
        this.topPanel.Resize += new EventHandler(this.TopPanelResize);

        resources.ApplyResources(this.selectionInputPanel, "selectionInputPanel");
        this.selectionInputPanel.Controls.Add(this.loadVariableValuesContextControl);
        this.selectionInputPanel.Controls.Add(this.selectionInputRadioButton);
        this.selectionInputPanel.Name = "selectionInputPanel";

        resources.ApplyResources(this.loadVariableValuesContextControl, "loadVariableValuesContextControl");
        this.loadVariableValuesContextControl.Name = "loadVariableValuesContextControl";

        resources.ApplyResources(this.selectionInputRadioButton, "selectionInputRadioButton");
        this.selectionInputRadioButton.Checked = true;
        this.selectionInputRadioButton.Name = "selectionInputRadioButton";
        this.selectionInputRadioButton.TabStop = true;
        this.selectionInputRadioButton.UseVisualStyleBackColor = true;
        this.selectionInputRadioButton.CheckedChanged += new EventHandler(this.SelectionInputRadioButtonCheckedChanged);

        resources.ApplyResources(this.manualInputPanel, "manualInputPanel");
        this.manualInputPanel.Controls.Add(manualInputBorderPanel);
        this.manualInputPanel.Controls.Add(this.errorIndicationIcon);
        this.manualInputPanel.Controls.Add(this.errorLabel);
        this.manualInputPanel.Controls.Add(this.numberOfValuesLabel);
        this.manualInputPanel.Controls.Add(this.loadFromFileButton);
        this.manualInputPanel.Controls.Add(this.manualInputRadioButton);
        this.manualInputPanel.Name = "manualInputPanel";

        resources.ApplyResources(this.errorIndicationIcon, "errorIndicationIcon");
        this.errorIndicationIcon.Name = "errorIndicationIcon";
        this.errorIndicationIcon.TabStop = false;

        resources.ApplyResources(this.errorLabel, "errorLabel");
        this.errorLabel.Name = "errorLabel";

        resources.ApplyResources(this.numberOfValuesLabel, "numberOfValuesLabel");
        this.numberOfValuesLabel.Name = "numberOfValuesLabel";

        resources.ApplyResources(this.loadFromFileButton, "loadFromFileButton");
        this.loadFromFileButton.Name = "loadFromFileButton";
        this.loadFromFileButton.UseVisualStyleBackColor = true;
        this.loadFromFileButton.Click += new EventHandler(this.LoadFromFileButtonClick);

        resources.ApplyResources(this.manualInputRadioButton, "manualInputRadioButton");
        this.manualInputRadioButton.Name = "manualInputRadioButton";
        this.manualInputRadioButton.TabStop = true;
        this.manualInputRadioButton.UseVisualStyleBackColor = true;
        this.manualInputRadioButton.CheckedChanged += new EventHandler(this.ManualInputRadioButtonCheckedChanged);

        resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
        this.asynchronousTaskStatusIndicator.ErrorDetails = null;
        this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";

        this.validationWorker.DoWork += new DoWorkEventHandler(this.ValidationWorkerDoWork);
        this.validationWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.ValidationWorkerRunWorkerCompleted);

        resources.ApplyResources(this.validationLabel, "validationLabel");
        this.validationLabel.Name = "validationLabel";

        resources.ApplyResources(this.cancelValidationLinkLabel, "cancelValidationLinkLabel");
        this.cancelValidationLinkLabel.Name = "cancelValidationLinkLabel";
        this.cancelValidationLinkLabel.TabStop = true;
        this.cancelValidationLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.CancelValidationLinkLabelLinkClicked);

        resources.ApplyResources(this.openFileDialog, "openFileDialog");

        resources.ApplyResources(this.helpProvider, "helpProvider");

        this.AcceptButton = this.okButton;
        resources.ApplyResources(this, "$this");
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this.cancelButton;
        this.Controls.Add(this.cancelValidationLinkLabel);
        this.Controls.Add(this.validationLabel);
        this.Controls.Add(this.topPanel);
        this.Controls.Add(this.selectVariableLabel);
        this.Controls.Add(this.helpButton);
        this.Controls.Add(this.okButton);
        this.Controls.Add(this.cancelButton);
        this.Controls.Add(this.asynchronousTaskStatusIndicator);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
        this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "SapBwMemberMultiSelectionDialog";
        this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.SizeGripStyle = SizeGripStyle.Hide;
        this.FormClosing += new FormClosingEventHandler(this.SapBwMemberMultiSelectionDialogFormClosing);
        manualInputBorderPanel.ResumeLayout(false);
        this.topPanel.ResumeLayout(false);
        this.selectionInputPanel.ResumeLayout(false);
        this.selectionInputPanel.PerformLayout();
        this.manualInputPanel.ResumeLayout(false);
        this.manualInputPanel.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)this.errorIndicationIcon).EndInit();
        base.ResumeLayout(false);
        this.PerformLayout();
    }
}
