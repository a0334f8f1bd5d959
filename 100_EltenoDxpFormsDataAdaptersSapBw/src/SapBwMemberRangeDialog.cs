/*
 * Shows a modal dialog where the user sets a from/to interval for one variable, either by typing
 * two captions or by picking two members from drop-down lists that share one member collection.
 * Members come from the shared loadedMembers cache or are fetched on loadingWorker, and the link
 * label starts, cancels or retries that fetch depending on loadingState. Typed input is checked on
 * validationWorker before the dialog closes with OK, while picked members are turned into the
 * result at once. EnableOrDisableControls is rerun after every state change to work out which
 * controls are usable and whether OK may be pressed. The isSelectionUpdated flag silences the
 * drop-down handlers while code swaps or resets the lists.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data.Adapters.SapBw;
using Elteno.Dxp.Data.Access.Adapters;
using log4net;
using System.Globalization;
using System.Threading;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Data.Adapters.SapBw.Properties;

namespace Elteno.Dxp.Forms.Data.Adapters.SapBw
{
  /// <summary>
  /// Returns the chosen interval through SelectedValue. That value stays null until OkButtonClick
  /// or the validation completion handler assigns resultValue.
  /// </summary>
  internal class SapBwMemberRangeDialog : VariableDialog
  {
    /// <summary>
    /// List entry for one member. Name returns the unique identifier, and DisplayName returns the
    /// text that UpdateText formats, or the raw caption if UpdateText was never called.
    /// </summary>
    private class VariableValueListBoxItem : VirtualComboBoxItem
    {
      private string displayText;

      public VariableValueListBoxItem(MemberInfo member)
      {
        System.Diagnostics.Debug.Assert(member != null);
        UniqueIdentifier = member.UniqueIdentifier;
        displayText = Caption = member.Caption;
      }

      public VariableValueListBoxItem(string uniqueIdentifier, string caption)
      {
        UniqueIdentifier = uniqueIdentifier;
        displayText = Caption = caption;
      }

      public string UniqueIdentifier { get; }

      public string Caption { get; }

      public override string Name { get { return UniqueIdentifier; } }

      public override string DisplayName { get { return displayText; } }

      public void UpdateText(StandardValueDisplayFormat formatter)
      {
        // A null formatter leaves the plain caption, so the lists work without a display format.
        displayText = formatter != null ? formatter.Format(Caption, UniqueIdentifier) : Caption;
      }
    }

    /// <summary>
    /// Placeholder entry shown in both lists while members load. It is not a
    /// VariableValueListBoxItem, so the selection handlers must not cast it.
    /// </summary>
    private class LoadingListBoxItem : VirtualComboBoxItem
    {
      public LoadingListBoxItem() { }

      public override string DisplayName
      {
        get { return Resources.LoadingEllipsis; }
      }
    }

    /// <summary>
    /// Drives the link label: Initial and Loaded start a fetch, and Loading cancels the running
    /// one.
    /// </summary>
    private enum State
    {
      Initial,
      Loading,
      Loaded
    }

    /// <summary>
    /// Static, so one placeholder collection is shared by every dialog instance and by both lists.
    /// </summary>
    private static readonly VirtualComboBoxItemCollection LoadingComboBoxItemCollection =
      new VirtualComboBoxItemCollection(new[] { new LoadingListBoxItem() });

    private static readonly ILog Logger = LogManager.GetLogger(typeof(SapBwMemberRangeDialog));
    private readonly SapBwVariableMetadata variable;
    private readonly StandardValueDisplayFormat valueDisplayFormat;
    private readonly VariableMembersContainer loadedMembers;
    private readonly IDataSourceLinkExecutionContext dataSourceLink;
    /// <summary>
    /// Layout baselines recorded once in the constructor after InitializeComponent. The resize
    /// handlers measure every later width against them.
    /// </summary>
    private readonly int manualInputPanelInitialWidth;
    private readonly int manualInputToTextBoxInitialLeft;
    private readonly int manualInputToTextBoxInitialWidth;
    private readonly int manualInputToLabelInitialLeft;
    private readonly int manualInputTextBoxSeparation;
    private readonly int selectionPanelInitialWidth;
    private readonly int toDropDownListInitialWidth;
    private readonly int toDropDownListInitialLeft;
    private readonly int selectionToLabelInitialLeft;
    private readonly int selectionDropDownListSeparation;

    /// <summary>
    /// A new loading source is created for each fetch attempt. The worker thread reads
    /// loadingCancellationToken, so it must be set before RunWorkerAsync.
    /// </summary>
    private CancellationTokenSource loadingCancellationTokenSource;
    private CancellationToken loadingCancellationToken;
    /// <summary>
    /// Created at construction. It is replaced after a cancelled validation, because a cancelled
    /// source cannot be reset.
    /// </summary>
    private CancellationTokenSource validationCancellationTokenSource = new CancellationTokenSource();
    private CancellationToken validationCancellationToken;
    private VariableValueInput resultValue;
    private VariableValueListBoxItem fromSelectedValue;
    private VariableValueListBoxItem toSelectedValue;
    private State loadingState;
    /// <summary>
    /// True from StartLoadingVariablesValues until the loading worker reports completion, and it
    /// disables input in the meantime. loadingState tracks the link label's mode separately.
    /// </summary>
    private bool isLoading;
    private bool isValidating;
    private bool manualInputFromTextInvalid;
    private bool manualInputToTextInvalid;
    /// <summary>
    /// While true, the SelectedItemChanged handlers leave fromSelectedValue and toSelectedValue
    /// untouched.
    /// </summary>
    private bool isSelectionUpdated;

    /// <summary>
    /// Snapshot taken before a fetch and restored by LoadingCancelled. Only the from list's items
    /// are saved, because both lists are always assigned the same collection.
    /// </summary>
    private VirtualComboBoxItemCollection savedItems;
    private int savedFromSelectedIndex;
    private int savedToSelectedIndex;
    private State savedState;

    private System.ComponentModel.IContainer components;
    private Label selectVariableLabel;
    private RadioButton manualInputRadioButton;
    private Panel manualInputPanel;
    private Button cancelButton;
    private Button okButton;
    private Button helpButton;
    private TextBox manualInputToTextBox;
    private Label manualInputToLabel;
    private TextBox manualInputFromTextBox;
    private Label manualInputFromLabel;
    private RadioButton selectionInputRadioButton;
    private Panel selectionPanel;
    private LinkLabel selectionStateLinkLabel;
    private Label selectionToLabel;
    private Label selectionFromLabel;
    private VirtualComboBox fromDropDownList;
    private VirtualComboBox toDropDownList;
    private System.ComponentModel.BackgroundWorker loadingWorker;
    private System.ComponentModel.BackgroundWorker validationWorker;
    private ErrorProvider errorProvider;
    private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
    private Label validationLabel;
    private LinkLabel cancelValidationLinkLabel;
    private DxpHelpProvider helpProvider;

    /// <summary>
    /// Sets the dialog up from the current value. A null or manual value fills the text boxes. A
    /// selection value seeds the two picks and then fills the lists either from the cache or by
    /// starting a fetch.
    /// </summary>
    public SapBwMemberRangeDialog(
      SapBwVariableMetadata variable,
      VariableValueInput initialValue,
      StandardValueDisplayFormat formatter,
      VariableMembersContainer loadedMembers,
      IDataSourceLinkExecutionContext dataSourceLink
      )
      : this()
    {
      this.variable = variable;
      this.valueDisplayFormat = formatter;
      this.loadedMembers = loadedMembers;
      this.dataSourceLink = dataSourceLink;
      validationCancellationToken = validationCancellationTokenSource.Token;

      manualInputPanelInitialWidth = manualInputPanel.Width;
      manualInputToTextBoxInitialWidth = manualInputToTextBox.Width;
      manualInputToTextBoxInitialLeft = manualInputToTextBox.Left;
      manualInputToLabelInitialLeft = manualInputToLabel.Left;
      // Width of the gap that stays fixed when resizing. For example, a 300-wide panel holding two
      // 120-wide boxes keeps a gap of 60.
      manualInputTextBoxSeparation = manualInputPanel.Width - manualInputFromTextBox.Width - manualInputToTextBox.Width;

      selectionPanelInitialWidth = selectionPanel.Width;
      toDropDownListInitialWidth = toDropDownList.Width;
      toDropDownListInitialLeft = toDropDownList.Left;
      selectionToLabelInitialLeft = selectionToLabel.Left;
      selectionDropDownListSeparation = selectionPanel.Width - fromDropDownList.Width - toDropDownList.Width;

      // The designer label text is a format string, and the variable caption fills its
      // placeholder.
      selectVariableLabel.Text = string.Format(
        CultureInfo.InvariantCulture,
        selectVariableLabel.Text,
        variable.Caption);

      int iconWidth = errorProvider.Icon.Width;
      int iconPadding = errorProvider.GetIconPadding(manualInputFromTextBox);
      // A negative padding equal to the default padding plus the icon width moves the error icon
      // leftwards, over the right end of the text box.
      errorProvider.SetIconPadding(manualInputFromTextBox, -(iconPadding + iconWidth));
      iconPadding = errorProvider.GetIconPadding(manualInputToTextBox);
      errorProvider.SetIconPadding(manualInputToTextBox, -(iconPadding + iconWidth));

      if (initialValue == null || initialValue.ManualInput)
      {
        // Text boxes are filled only when the value is an interval. A null initial value leaves
        // them empty and still selects manual mode.
        IntervalMemberVariableValue manualInputInterval = initialValue?.Value as IntervalMemberVariableValue;

        if (manualInputInterval != null)
        {
          manualInputFromTextBox.Text = manualInputInterval.FromMemberValue.Caption;
          manualInputToTextBox.Text = manualInputInterval.ToMemberValue.Caption;
        }

        manualInputRadioButton.Checked = true;
      }
      else
      {
        IntervalMemberVariableValue selectionInterval = initialValue.Value as IntervalMemberVariableValue;

        if (selectionInterval != null)
        {
          // It is sufficient to have the first identifier. Both from and to members are single selections.
          fromSelectedValue = new VariableValueListBoxItem(
            selectionInterval.FromMemberValue.FirstIdentifier,
            selectionInterval.FromMemberValue.Caption);

          toSelectedValue = new VariableValueListBoxItem(
            selectionInterval.ToMemberValue.FirstIdentifier,
            selectionInterval.ToMemberValue.Caption);
        }

        // loadingState is still Initial here, so LoadingCompleted keeps the seeded picks when the
        // cache already holds members.
        IList<MemberInfo> members = loadedMembers.GetVariableMembers(variable);

        if (members.Any())
        {
          LoadingCompleted(members, loadingState);
        }
        else
        {
          // not loaded - start loading asynchronously
          if (selectionInterval != null)
          {
            // A fetch starts only when there is a selection to show. With no selection and an
            // empty cache, the lists stay empty until the link label is clicked. savedState is
            // Initial here, so the completed fetch also keeps the picks.
            StartLoadingVariablesValues();
            LoadValuesAsynchronously();
          }
        }
      }

      EnableOrDisableControls();
    }

    private SapBwMemberRangeDialog()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Read by the caller after the dialog closes.
    /// </summary>
    public override VariableValueInput SelectedValue { get { return resultValue; } }

    #region Methods

    // Methods used for loading variable values

    private void LoadValuesAsynchronously()
    {
      try
      {
        // Each attempt, retries included, gets its own token source, so cancelling one attempt
        // leaves later attempts unaffected.
        loadingCancellationTokenSource = new CancellationTokenSource();
        loadingCancellationToken = loadingCancellationTokenSource.Token;
        loadingWorker.RunWorkerAsync(new LoadVariableValuesParameters(variable, dataSourceLink));
      }
      catch (Exception exception)
      {
        // RunWorkerAsync throws if the worker is already busy. Any failure to start is sent to
        // LoadingFailed, which offers a retry.
        if (Logger.IsErrorEnabled)
        {
          Logger.Error("Failed to start background task.", exception);
        }

        LoadingFailed(exception);
      }
    }

    private void StartLoadingVariablesValues()
    {
      // Save the current items and selections in case the user tries to refresh the values.

      savedItems = fromDropDownList.Items;
      savedFromSelectedIndex = fromDropDownList.SelectedIndex;
      savedToSelectedIndex = toDropDownList.SelectedIndex;
      savedState = loadingState;

      // Update labels for and clear both lists.

      selectionStateLinkLabel.Text = Resources.CancelMemberLoading;

      try
      {
        // Set before the placeholder is assigned. Otherwise a selection-change event would cast
        // LoadingListBoxItem to VariableValueListBoxItem.
        isSelectionUpdated = true;

        fromDropDownList.Items = LoadingComboBoxItemCollection;
        fromDropDownList.SelectedIndex = 0;

        toDropDownList.Items = LoadingComboBoxItemCollection;
        toDropDownList.SelectedIndex = 0;
      }
      finally
      {
        isSelectionUpdated = false;
      }

      // Set last: from here on, a link label click cancels the fetch instead of starting another.
      isLoading = true;
      loadingState = State.Loading;
    }

    private void LoadingCancelled()
    {
      // The label offers a retry only if a list had been loaded before; otherwise it offers the
      // first load again.
      selectionStateLinkLabel.Text
        = savedState == State.Loaded ? Resources.RetryMemberLoading : Resources.LoadVariableValues;

      loadingState = savedState;

      try
      {
        isSelectionUpdated = true;

        // Clear the list lists - this avoids potential IndexOutOfRangeExceptions.
        fromDropDownList.SelectedIndex = -1;
        toDropDownList.SelectedIndex = -1;

        // Assign the saved items and selections.

        fromDropDownList.Items = savedItems;
        toDropDownList.Items = savedItems;

        fromDropDownList.SelectedIndex = savedFromSelectedIndex;
        toDropDownList.SelectedIndex = savedToSelectedIndex;

        if (savedFromSelectedIndex != -1)
        {
          fromSelectedValue = fromDropDownList.Items[savedFromSelectedIndex] as VariableValueListBoxItem;
        }

        if (savedToSelectedIndex != -1)
        {
          toSelectedValue = toDropDownList.Items[savedToSelectedIndex] as VariableValueListBoxItem;
        }
      }
      finally
      {
        isSelectionUpdated = false;
      }

      EnableOrDisableControls();
    }

    private void LoadingFailed(Exception error)
    {
      // The exception text is placed into the resource message. Retry restarts the worker without
      // taking a new snapshot, so savedState from the first attempt still applies.
      string message =
        string.Format(
          CultureInfo.CurrentCulture,
          Resources.DataBaseErrorMessage,
          error);

      // Mirrors the form's right-to-left setting in the message box.
      MessageBoxOptions messageBoxOptions =
        RightToLeft == RightToLeft.Yes
        ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign
        : 0;

      if (
        MessageBox.Show(
          this,
          message,
          Resources.LoadVariableValues,
          MessageBoxButtons.RetryCancel,
          MessageBoxIcon.Error,
          MessageBoxDefaultButton.Button2,
          messageBoxOptions) == DialogResult.Cancel)
      {
        LoadingCancelled();
      }
      else
      {
        LoadValuesAsynchronously();
      }
    }

    /// <summary>
    /// The state argument picks how selections are set. The constructor passes Initial for cached
    /// members, and the worker completion passes savedState, which is Initial for a first load and
    /// Loaded for a refresh.
    /// </summary>
    private void LoadingCompleted(IList<MemberInfo> loadedValues, State state)
    {
      try
      {
        isSelectionUpdated = true;

        fromDropDownList.SelectedIndex = -1;
        toDropDownList.SelectedIndex = -1;

        int memberCount = loadedValues.Count;
        List<VariableValueListBoxItem> items = new List<VariableValueListBoxItem>(memberCount);

        items.AddRange(
          loadedValues.Select(
            memberInfo =>
            {
              VariableValueListBoxItem item = new VariableValueListBoxItem(memberInfo);
              item.UpdateText(valueDisplayFormat);
              return item;
            }));

        VirtualComboBoxItemCollection virtualItems = new VirtualComboBoxItemCollection(items);

        fromDropDownList.Items = virtualItems;
        toDropDownList.Items = virtualItems;

        // With no members both picks are cleared, so OK stays disabled in selection mode.
        if (memberCount == 0)
        {
          fromDropDownList.SelectedIndex = toDropDownList.SelectedIndex = -1;
          fromSelectedValue = toSelectedValue = null;
        }
        else if (state == State.Initial)
        {
          // Preserve the initial selections.
          string fromUniqueId = fromSelectedValue == null ? string.Empty : fromSelectedValue.UniqueIdentifier;
          string toUniqueId = toSelectedValue == null ? string.Empty : toSelectedValue.UniqueIdentifier;

          int fromDropDownListSelectedIndex = 0;
          int toDropDownListSelectedIndex = 0;
          int index = 0;

          // The loop does not stop at a match, so if identifiers repeat the last match wins. For
          // example, with ids A, B, C, from = B and to missing, from becomes 1 and to becomes 0.
          foreach (VariableValueListBoxItem item in items)
          {
            if (item.UniqueIdentifier.Equals(fromUniqueId, StringComparison.Ordinal))
            {
              fromDropDownListSelectedIndex = index;
            }

            if (item.UniqueIdentifier.Equals(toUniqueId, StringComparison.Ordinal))
            {
              toDropDownListSelectedIndex = index;
            }
            index++;
          }

          fromDropDownList.SelectedIndex = fromDropDownListSelectedIndex;
          fromSelectedValue = items[fromDropDownListSelectedIndex];

          toDropDownList.SelectedIndex = toDropDownListSelectedIndex;
          toSelectedValue = items[toDropDownListSelectedIndex];
        }
        else
        {
          // refresh: select first value as default
          fromDropDownList.SelectedIndex = toDropDownList.SelectedIndex = 0;
          // On a refresh, earlier picks are discarded, even ones still present in the new list.
          fromSelectedValue = toSelectedValue = items[0];
        }
      }
      finally
      {
        isSelectionUpdated = false;
      }

      loadingState = State.Loaded;

      // After any successful load, the link offers a reload.
      selectionStateLinkLabel.Text = Resources.RetryMemberLoading;

      EnableOrDisableControls();
    }

    private void Quit()
    {
      // The loading source is null if no fetch was ever started. Cancelling only signals the
      // token; the workers still complete later.
      loadingCancellationTokenSource?.Cancel();
      validationCancellationTokenSource.Cancel();
    }

    private void EnableOrDisableControls()
    {
      // Input is locked while either worker runs. The link label still ignores the loading flag,
      // so it stays clickable during a fetch in order to cancel it.
      bool loading = isLoading || isValidating;
      bool manual = manualInputRadioButton.Checked;

      manualInputRadioButton.Enabled = !loading;
      selectionInputRadioButton.Enabled = !loading;

      manualInputFromLabel.Enabled = !loading & manual;
      manualInputFromTextBox.Enabled = !loading & manual;
      manualInputToLabel.Enabled = !loading & manual;
      manualInputToTextBox.Enabled = !loading & manual;

      selectionStateLinkLabel.Enabled = !(isValidating | manual);
      selectionFromLabel.Enabled = !(loading | manual);
      fromDropDownList.Enabled = !(loading | manual);
      selectionToLabel.Enabled = !(loading | manual);
      toDropDownList.Enabled = !(loading | manual);

      asynchronousTaskStatusIndicator.IsBusy = isValidating;
      validationLabel.Visible = isValidating;

      bool isInputValid;

      if (manual)
      {
        // Manual mode needs both boxes non-empty and not marked invalid by the last validation.
        isInputValid =
          !manualInputFromTextInvalid && manualInputFromTextBox.Text.Length > 0 &&
          !manualInputToTextInvalid && manualInputToTextBox.Text.Length > 0;
      }
      else
      {
        // Selection mode needs both picks. They can be non-null while loading, but okButton is
        // still disabled by the loading flag.
        isInputValid = fromSelectedValue != null && toSelectedValue != null;
      }

      okButton.Enabled = !loading & isInputValid;
      helpButton.Visible = !isValidating;
      helpButton.Enabled = !loading;
    }

    #endregion

    #region Event Handling

    /// <summary>
    /// Splits any change in panel width between the two text boxes. For example, with baseline 300,
    /// boxes 120 and 120 and gap 60, a width of 340 gives an offset of 20. The To box becomes 140
    /// wide and moves 20 right, and the From box becomes 340 − 140 − 60 = 140. With odd growth,
    /// integer division hands the extra pixel to the From box.
    /// </summary>
    private void ManualInputPanelResize(object sender, EventArgs e)
    {
      Panel panel = sender as Panel;

      if (panel != null)
      {
        int offset = (panel.Width - manualInputPanelInitialWidth) / 2;
        int toTextBoxWidth = manualInputToTextBoxInitialWidth + offset;

        manualInputToLabel.Left = manualInputToLabelInitialLeft + offset;
        manualInputToTextBox.Left = manualInputToTextBoxInitialLeft + offset;

        manualInputToTextBox.Size = new Size(toTextBoxWidth, manualInputToTextBox.Height);

        manualInputFromTextBox.Size =
          new Size(
            panel.Width - toTextBoxWidth - manualInputTextBoxSeparation,
            manualInputFromTextBox.Height);
      }
    }

    /// <summary>
    /// Same split as ManualInputPanelResize, applied to the two drop-down lists and the To label.
    /// </summary>
    private void SelectionPanelResize(object sender, EventArgs e)
    {
      Panel panel = sender as Panel;

      if (panel != null)
      {
        int offset = (panel.Width - selectionPanelInitialWidth) / 2;
        int toDropDownListWidth = toDropDownListInitialWidth + offset;

        selectionToLabel.Left = selectionToLabelInitialLeft + offset;
        toDropDownList.Left = toDropDownListInitialLeft + offset;

        toDropDownList.Size = new Size(toDropDownListWidth, toDropDownList.Height);

        fromDropDownList.Size =
          new Size(
            panel.Width - toDropDownListWidth - selectionDropDownListSeparation,
            fromDropDownList.Height);
      }
    }

    /// <summary>
    /// Switching modes changes this radio button's Checked value in both directions, so this one
    /// handler covers both.
    /// </summary>
    private void ManualInputRadioButtonCheckedChanged(object sender, EventArgs e)
    {
      EnableOrDisableControls();
    }

    private void ManualInputFromTextBoxTextChanged(object sender, EventArgs e)
    {
      // Editing clears the red text and error icon that ValidateValueCount set, so OK can be
      // enabled again.
      if (manualInputFromTextInvalid)
      {
        manualInputFromTextBox.ForeColor = SystemColors.WindowText;
        manualInputFromTextInvalid = false;
        errorProvider.SetError(manualInputFromTextBox, string.Empty);
      }

      EnableOrDisableControls();
    }

    private void ManualInputToTextBoxTextChanged(object sender, EventArgs e)
    {
      if (manualInputToTextInvalid)
      {
        manualInputToTextBox.ForeColor = SystemColors.WindowText;
        manualInputToTextInvalid = false;
        errorProvider.SetError(manualInputToTextBox, string.Empty);
      }

      EnableOrDisableControls();
    }

    /// <summary>
    /// Dispatches on loadingState. A cancel only signals the token; LoadingCancelled then runs when
    /// the worker completion handler receives a cancellation exception.
    /// </summary>
    private void SelectionStateLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      switch (loadingState)
      {
        case State.Initial:
        case State.Loaded:
          {
            // Start load.

            StartLoadingVariablesValues();
            // Locks the lists before the worker starts, so nothing can be picked while loading.
            EnableOrDisableControls();
            LoadValuesAsynchronously();
            break;
          }
        case State.Loading:
          {
            // Cancel load.

            loadingCancellationTokenSource.Cancel();
            break;
          }
      }
    }

    private void FromDropDownListSelectedItemChanged(object sender, EventArgs e)
    {
      // Skipped while code swaps lists. Otherwise the cast would run on the loading placeholder,
      // or on a list that is midway through being replaced.
      if (!isSelectionUpdated)
      {
        fromSelectedValue = (VariableValueListBoxItem)fromDropDownList.SelectedItem;
      }
    }

    private void ToDropDownListSelectedItemChanged(object sender, EventArgs e)
    {
      if (!isSelectionUpdated)
      {
        toSelectedValue = (VariableValueListBoxItem)toDropDownList.SelectedItem;
      }
    }

    private void CancelValidationLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // The completion handler sees the cancellation, shows no message and creates a fresh token
      // source.
      validationCancellationTokenSource.Cancel();
    }

    private void SapBwMemberRangeDialogFormClosing(object sender, FormClosingEventArgs e)
    {
      Quit();
    }

    /// <summary>
    /// okButton carries DialogResult.OK, so the dialog closes after this handler unless it resets
    /// DialogResult. Only the path that validates typed text resets it.
    /// </summary>
    private void OkButtonClick(object sender, EventArgs e)
    {
      if (manualInputRadioButton.Checked)
      {
        // Compare to old value - use them and close the dialog if it is the same.

        if (variable.DefaultValue != null)
        {
          IntervalMemberVariableValue intervalMemberVariableValue = variable.DefaultValue as IntervalMemberVariableValue;
          MemberVariableValue fromMemberValue = intervalMemberVariableValue?.FromMemberValue;
          MemberVariableValue toMemberValue = intervalMemberVariableValue?.ToMemberValue;

          if (fromMemberValue != null && toMemberValue != null)
          {
            string fromMemberCaption = manualInputFromTextBox.Text;
            string toMemberCaption = manualInputToTextBox.Text;

            // Typed text counts as unchanged if each side equals the default member's caption or
            // first identifier, compared ordinally. The default value is then reused without a
            // server round trip.
            if (
              (fromMemberCaption.Equals(fromMemberValue.Caption, StringComparison.Ordinal) ||
               fromMemberCaption.Equals(fromMemberValue.FirstIdentifier, StringComparison.Ordinal)) &&
              (toMemberCaption.Equals(toMemberValue.Caption, StringComparison.Ordinal) ||
               toMemberCaption.Equals(toMemberValue.FirstIdentifier, StringComparison.Ordinal)))
            {
              resultValue = new VariableValueInput(true, intervalMemberVariableValue);
              return;
            }
          }
        }

        // Manual input - validate and set DialogResult if ok.

        string sFromMemberCaption = manualInputFromTextBox.Text;
        string sToMemberCaption = manualInputToTextBox.Text;

        isValidating = true;
        // Clearing DialogResult cancels the close that the OK button started, and the dialog stays
        // open until validation finishes.
        DialogResult = DialogResult.None;
        EnableOrDisableControls();

        // The keys "from" and "to" are read back by ValidationWorkerRunWorkerCompleted.
        validationWorker.RunWorkerAsync(
          new Dictionary<string, ValidationParameter>
          {
            { "from", new ValidationParameter(sFromMemberCaption, null) },
            { "to", new ValidationParameter(sToMemberCaption, null) }
          });
      }
      else
      {
        // Selection - no validation needed.

        MemberVariableValue fromMemberValue = new MemberVariableValue(
          fromSelectedValue.UniqueIdentifier,
          fromSelectedValue.Caption,
          null);

        MemberVariableValue toMemberValue = new MemberVariableValue(
          toSelectedValue.UniqueIdentifier,
          toSelectedValue.Caption,
          null);

        resultValue = new VariableValueInput(
          false,
          new IntervalMemberVariableValue(fromMemberValue, toMemberValue));
      }
    }

    private void HelpButtonClick(object sender, EventArgs e)
    {
      // Opens help using the keyword and navigator set on this form in InitializeComponent.
      Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
    }

    #endregion

    #region Event Handling for Background Workers

    /// <summary>
    /// Runs on a worker thread. The variable and link come from the argument, and the cancellation
    /// token comes from the field set before the start.
    /// </summary>
    private void LoadingWorkerDoWork(object sender, DoWorkEventArgs e)
    {
      LoadVariableValuesParameters parameters = (LoadVariableValuesParameters)e.Argument;

      IList<MemberInfo> members;

      DataAdapterMethodError error =
        VariableMembersContainer.RetrieveVariableMembers(
          parameters.DataSourceLink,
          parameters.Variable,
          true,
          null,
          loadingCancellationToken,
          out members);

      e.Result = members;

      // The error is thrown so that it reaches the completion handler as e.Error. In that case
      // Result is not read, since reading it throws once Error is set.
      if (error != null)
      {
        throw new InvalidOperationException(error.GetDetailedError());
      }
    }

    /// <summary>
    /// Runs on the UI thread once the fetch ends, and clears isLoading first so that every branch
    /// unlocks the controls.
    /// </summary>
    private void LoadingWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      isLoading = false;

      if (e.Error == null)
      {
        IList<MemberInfo> members = (IList<MemberInfo>)e.Result;

        // Replaces the cached list for this variable, so a later dialog built over the same
        // container can fill its lists without fetching.
        loadedMembers.RemoveVariableMembers(variable);
        loadedMembers.AddVariableMembers(variable, members);

        LoadingCompleted(members, savedState);
      }
      else if (e.Error is ProgressCanceledException || e.Error is OperationCanceledException)
      {
        if (Logger.IsDebugEnabled)
        {
          Logger.Debug("Background task was cancelled.", e.Error);
        }

        LoadingCancelled();
      }
      else
      {
        if (Logger.IsErrorEnabled)
        {
          Logger.Error("Background task failed", e.Error);
        }

        LoadingFailed(e.Error);
      }
    }

    private void ValidationWorkerDoWork(object sender, DoWorkEventArgs e)
    {
      // Validation runs against an open connection. Validator errors are returned inside
      // ValidationResult, while exceptions from the connection or cancellation arrive as e.Error.
      dataSourceLink.ExecuteWithConnection(
        validationCancellationToken,
        (SapBwAdapterConnection connection) =>
        {
          Dictionary<string, ValidationParameter> parameters = (Dictionary<string, ValidationParameter>)e.Argument;

          IDictionary<string, IList<MemberVariableValue>> validatedValues;

          DataAdapterMethodError error =
            new VariableValidator(variable, connection).ValidateMemberVariableValues(
              parameters,
              validationCancellationToken,
              out validatedValues);

          e.Result = error == null ? new ValidationResult(validatedValues) : new ValidationResult(error);
        }
      );
    }

    private void ValidationWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // The dialog may already be closed, since Quit cancels but does not wait, so a late
      // completion is ignored.
      if (IsDisposed)
      {
        return;
      }

      isValidating = false;

      Exception error = e.Error;

      if (error == null)
      {
        ValidationResult result = (ValidationResult)e.Result;

        if (result.Error == null)
        {
          IDictionary<string, IList<MemberVariableValue>> validationResult = result.Result;

          IList<MemberVariableValue> fromMemberValues = validationResult["from"];
          IList<MemberVariableValue> toMemberValues = validationResult["to"];

          // Each side must resolve to exactly one member. ValidateValueCount marks any side that
          // fails.
          manualInputFromTextInvalid = !ValidateValueCount(fromMemberValues, manualInputFromTextBox);
          manualInputToTextInvalid = !ValidateValueCount(toMemberValues, manualInputToTextBox);

          if (!manualInputFromTextInvalid && !manualInputToTextInvalid)
          {
            resultValue =
              new VariableValueInput(
                true,
                new IntervalMemberVariableValue(fromMemberValues[0], toMemberValues[0]));

            // Setting DialogResult closes the dialog, with resultValue already holding the
            // interval.
            DialogResult = DialogResult.OK;
            return;
          }

          // At least one side is marked invalid. The flags keep OK disabled until the text
          // changes.
          EnableOrDisableControls();
          return;
        }

        // A validator error takes the same path as a thrown exception.
        error = new InvalidOperationException(result.Error.GetDetailedError());
      }

      // Unlocks the controls before any message box is shown.
      EnableOrDisableControls();

      if (error is ProgressCanceledException || error is OperationCanceledException)
      {
        // A cancelled source stays cancelled, so a new one is needed before the user can validate
        // again.
        validationCancellationTokenSource = new CancellationTokenSource();
        validationCancellationToken = validationCancellationTokenSource.Token;

        if (Logger.IsDebugEnabled)
        {
          Logger.Debug("Background validation task was cancelled.", e.Error);
        }
      }
      else
      {
        if (Logger.IsErrorEnabled)
        {
          Logger.Error("Failed to validate members", error);
        }

        string message =
          string.Format(
            CultureInfo.CurrentCulture,
            Resources.DataBaseErrorMessage,
            error);

        string title = Resources.ValidationErrorMessageBoxTitle;

        MessageBoxOptions messageBoxOptions =
          RightToLeft == RightToLeft.Yes
          ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign
          : 0;

        MessageBox.Show(
          this,
          message,
          title,
          MessageBoxButtons.OK,
          MessageBoxIcon.Error,
          MessageBoxDefaultButton.Button1,
          messageBoxOptions);
      }
    }

    /// <summary>
    /// Exactly one value is valid. Zero values shows the incorrect-value error, and two or more
    /// shows the single-selection error. A marked box keeps its red text and icon until its
    /// TextChanged handler clears them.
    /// </summary>
    private bool ValidateValueCount(IList<MemberVariableValue> values, TextBox textBox)
    {
      if (values.Count == 1)
      {
        return true;
      }

      errorProvider.SetError(
        textBox,
        values.Count == 0
        ? Resources.IncorrectValueError
        : Resources.SingleSelectionBerlinError);

      textBox.ForeColor = Color.Red;
      return false;
    }
    #endregion

    #region Miscellaneous
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();

        // Runs only when disposing with a non-null components, which InitializeComponent assigns.
        // The loading source is nulled so that it is not disposed twice.
        if (loadingCancellationTokenSource != null)
        {
          loadingCancellationTokenSource.Dispose();
          loadingCancellationTokenSource = null;
        }

        validationCancellationTokenSource.Dispose();
      }

      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Designer layout. It wires every event handler. selectionInputRadioButton starts checked, so
    /// the dialog opens in selection mode unless the constructor checks manual input. okButton is
    /// both the AcceptButton and a DialogResult.OK button.
    /// </summary>
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SapBwMemberRangeDialog));
      selectVariableLabel = new Label();
      manualInputRadioButton = new RadioButton();
      manualInputPanel = new Panel();
      manualInputToTextBox = new TextBox();
      manualInputToLabel = new Label();
      manualInputFromTextBox = new TextBox();
      manualInputFromLabel = new Label();
      cancelButton = new Button();
      okButton = new Button();
      helpButton = new Button();
      selectionInputRadioButton = new RadioButton();
      selectionPanel = new Panel();
      selectionStateLinkLabel = new LinkLabel();
      selectionToLabel = new Label();
      selectionFromLabel = new Label();
      fromDropDownList = new VirtualComboBox();
      toDropDownList = new VirtualComboBox();
      loadingWorker = new System.ComponentModel.BackgroundWorker();
      validationWorker = new System.ComponentModel.BackgroundWorker();
      errorProvider = new ErrorProvider(components);
      asynchronousTaskStatusIndicator = new AsynchronousTaskStatusIndicator();
      validationLabel = new Label();
      cancelValidationLinkLabel = new LinkLabel();
      helpProvider = new DxpHelpProvider();
      manualInputPanel.SuspendLayout();
      selectionPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(errorProvider)).BeginInit();
      SuspendLayout();
      // 
      // selectVariableLabel
      // 
      resources.ApplyResources(selectVariableLabel, "selectVariableLabel");
      selectVariableLabel.Name = "selectVariableLabel";
      // 
      // manualInputRadioButton
      // 
      resources.ApplyResources(manualInputRadioButton, "manualInputRadioButton");
      manualInputRadioButton.Name = "manualInputRadioButton";
      manualInputRadioButton.UseVisualStyleBackColor = true;
      manualInputRadioButton.CheckedChanged += ManualInputRadioButtonCheckedChanged;
      // 
      // manualInputPanel
      // 
      resources.ApplyResources(manualInputPanel, "manualInputPanel");
      manualInputPanel.Controls.Add(manualInputToTextBox);
      manualInputPanel.Controls.Add(manualInputToLabel);
      manualInputPanel.Controls.Add(manualInputFromTextBox);
      manualInputPanel.Controls.Add(manualInputFromLabel);
      manualInputPanel.Name = "manualInputPanel";
      manualInputPanel.Resize += ManualInputPanelResize;
      // 
      // manualInputToTextBox
      // 
      resources.ApplyResources(manualInputToTextBox, "manualInputToTextBox");
      manualInputToTextBox.BorderStyle = BorderStyle.FixedSingle;
      manualInputToTextBox.Name = "manualInputToTextBox";
      manualInputToTextBox.TextChanged += ManualInputToTextBoxTextChanged;
      // 
      // manualInputToLabel
      // 
      resources.ApplyResources(manualInputToLabel, "manualInputToLabel");
      manualInputToLabel.Name = "manualInputToLabel";
      // 
      // manualInputFromTextBox
      // 
      manualInputFromTextBox.BorderStyle = BorderStyle.FixedSingle;
      resources.ApplyResources(manualInputFromTextBox, "manualInputFromTextBox");
      manualInputFromTextBox.Name = "manualInputFromTextBox";
      manualInputFromTextBox.TextChanged += ManualInputFromTextBoxTextChanged;
      // 
      // manualInputFromLabel
      // 
      resources.ApplyResources(manualInputFromLabel, "manualInputFromLabel");
      manualInputFromLabel.Name = "manualInputFromLabel";
      // 
      // cancelButton
      // 
      resources.ApplyResources(cancelButton, "cancelButton");
      cancelButton.DialogResult = DialogResult.Cancel;
      cancelButton.Name = "cancelButton";
      cancelButton.UseVisualStyleBackColor = true;
      // 
      // okButton
      // 
      resources.ApplyResources(okButton, "okButton");
      okButton.DialogResult = DialogResult.OK;
      okButton.Name = "okButton";
      okButton.UseVisualStyleBackColor = true;
      okButton.Click += OkButtonClick;
      // 
      // helpButton
      // 
      resources.ApplyResources(helpButton, "helpButton");
      helpButton.Name = "helpButton";
      helpButton.UseVisualStyleBackColor = true;
      helpButton.Click += HelpButtonClick;
      // 
      // selectionInputRadioButton
      // 
      resources.ApplyResources(selectionInputRadioButton, "selectionInputRadioButton");
      selectionInputRadioButton.Checked = true;
      selectionInputRadioButton.Name = "selectionInputRadioButton";
      selectionInputRadioButton.TabStop = true;
      selectionInputRadioButton.UseVisualStyleBackColor = true;
      // 
      // selectionPanel
      // 
      resources.ApplyResources(selectionPanel, "selectionPanel");
      selectionPanel.Controls.Add(selectionStateLinkLabel);
      selectionPanel.Controls.Add(selectionToLabel);
      selectionPanel.Controls.Add(selectionFromLabel);
      selectionPanel.Controls.Add(fromDropDownList);
      selectionPanel.Controls.Add(toDropDownList);
      selectionPanel.Name = "selectionPanel";
      selectionPanel.Resize += SelectionPanelResize;
      // 
      // selectionStateLinkLabel
      // 
      resources.ApplyResources(selectionStateLinkLabel, "selectionStateLinkLabel");
      selectionStateLinkLabel.Name = "selectionStateLinkLabel";
      selectionStateLinkLabel.TabStop = true;
      selectionStateLinkLabel.LinkClicked += SelectionStateLinkLabelLinkClicked;
      // 
      // selectionToLabel
      // 
      resources.ApplyResources(selectionToLabel, "selectionToLabel");
      selectionToLabel.Name = "selectionToLabel";
      // 
      // selectionFromLabel
      // 
      resources.ApplyResources(selectionFromLabel, "selectionFromLabel");
      selectionFromLabel.Name = "selectionFromLabel";
      // 
      // fromDropDownList
      // 
      fromDropDownList.Items = null;
      resources.ApplyResources(fromDropDownList, "fromDropDownList");
      fromDropDownList.Name = "fromDropDownList";
      fromDropDownList.SelectedIndex = -1;
      fromDropDownList.SelectedItem = null;
      fromDropDownList.SelectedItemChanged += FromDropDownListSelectedItemChanged;
      // 
      // toDropDownList
      // 
      toDropDownList.Items = null;
      resources.ApplyResources(toDropDownList, "toDropDownList");
      toDropDownList.Name = "toDropDownList";
      toDropDownList.SelectedIndex = -1;
      toDropDownList.SelectedItem = null;
      toDropDownList.SelectedItemChanged += ToDropDownListSelectedItemChanged;
      // 
      // loadingWorker
      // 
      loadingWorker.DoWork += LoadingWorkerDoWork;
      loadingWorker.RunWorkerCompleted += LoadingWorkerRunWorkerCompleted;
      // 
      // validationWorker
      // 
      validationWorker.DoWork += ValidationWorkerDoWork;
      validationWorker.RunWorkerCompleted += ValidationWorkerRunWorkerCompleted;
      // 
      // errorProvider
      // 
      errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
      errorProvider.ContainerControl = this;
      // 
      // asynchronousTaskStatusIndicator
      // 
      resources.ApplyResources(asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
      asynchronousTaskStatusIndicator.ErrorDetails = null;
      asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
      // 
      // validationLabel
      // 
      resources.ApplyResources(validationLabel, "validationLabel");
      validationLabel.Name = "validationLabel";
      // 
      // cancelValidationLinkLabel
      // 
      resources.ApplyResources(cancelValidationLinkLabel, "cancelValidationLinkLabel");
      cancelValidationLinkLabel.Name = "cancelValidationLinkLabel";
      cancelValidationLinkLabel.TabStop = true;
      cancelValidationLinkLabel.LinkClicked += CancelValidationLinkLabelLinkClicked;
      // 
      // helpProvider
      // 
      resources.ApplyResources(helpProvider, "helpProvider");
      // 
      // SapBwMemberRangeDialog
      // 
      AcceptButton = okButton;
      resources.ApplyResources(this, "$this");
      AutoScaleMode = AutoScaleMode.Font;
      CancelButton = cancelButton;
      Controls.Add(cancelValidationLinkLabel);
      Controls.Add(validationLabel);
      Controls.Add(selectionPanel);
      Controls.Add(selectionInputRadioButton);
      Controls.Add(helpButton);
      Controls.Add(okButton);
      Controls.Add(cancelButton);
      Controls.Add(manualInputPanel);
      Controls.Add(manualInputRadioButton);
      Controls.Add(selectVariableLabel);
      Controls.Add(asynchronousTaskStatusIndicator);
      helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
      helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "SapBwMemberRangeDialog";
      helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
      ShowIcon = false;
      ShowInTaskbar = false;
      SizeGripStyle = SizeGripStyle.Hide;
      FormClosing += SapBwMemberRangeDialogFormClosing;
      manualInputPanel.ResumeLayout(false);
      manualInputPanel.PerformLayout();
      selectionPanel.ResumeLayout(false);
      selectionPanel.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(errorProvider)).EndInit();
      ResumeLayout(false);
      PerformLayout();

    }
    #endregion
    #endregion
  }
}
