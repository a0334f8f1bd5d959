/*
 * Lets the user pick one member for a variable, either from the list in the loaded-values control
 * or by typing text that is checked on a background worker over a data source connection. Every
 * handler changes shared state (the isLoading and isValidating flags, selectedValue,
 * manualInputTextInvalid) and then calls EnableOrDisableControls, which derives all control states
 * from it. In manual mode, OK keeps the dialog open while validation runs, and the completion
 * handler closes it only when exactly one member matches. Closing the form cancels any validation
 * through the shared token source and stops value loading.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

using log4net;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.SapBw;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.Adapters.SapBw.Properties;
using Elteno.Dxp.Framework.ApplicationModel;


namespace Elteno.Dxp.Forms.Data.Adapters.SapBw
{
	/// <summary>
	/// The UI for a variable dialog with a single member entry type.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Controlled by Designer.")]
	internal class SapBwMemberSingleSelectionDialog : VariableDialog
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(SapBwMemberSingleSelectionDialog));
		private readonly SapBwVariableMetadata variable;
		private readonly IDataSourceLinkExecutionContext dataSourceLink;
		/// <summary>
		/// Source for cancelling validation, used by the cancel link and by Quit. After a
		/// cancellation it is replaced, so a later OK click can validate again.
		/// </summary>
		private CancellationTokenSource validationCancellationTokenSource = new CancellationTokenSource();
		/// <summary>
		/// Token that ValidationWorkerDoWork passes to the connection and validator. It must be
		/// re-read whenever the source is replaced, or new runs would start already cancelled.
		/// </summary>
		private CancellationToken validationCancellationToken;
		/// <summary>
		/// Stays null until OK produces a value, and is exposed through SelectedValue.
		/// </summary>
		private VariableValueInput resultValue;
		/// <summary>
		/// Member picked in the list; null keeps OK disabled in list mode.
		/// </summary>
		private VariableValue selectedValue;

		/// <summary>
		/// True between the control's LoadingStarted and LoadingStopped events; together with
		/// isValidating it makes the dialog busy.
		/// </summary>
		private bool isLoading;
		private bool isValidating;

		/// <summary>Indicates that input text to be not valid.</summary>
		private bool manualInputTextInvalid;

		/// <summary>
		/// Initializes a new instance of the <see cref="SapBwMemberSingleSelectionDialog"/> class.
		/// </summary>
		public SapBwMemberSingleSelectionDialog(
			SapBwVariableMetadata variable,
			VariableValueInput initialValue,
			StandardValueDisplayFormat formatter,
			VariableMembersContainer loadedMembers,
			IDataSourceLinkExecutionContext dataSourceLink) : this()
		{
			this.variable = variable;
			this.dataSourceLink = dataSourceLink;
			this.validationCancellationToken = this.validationCancellationTokenSource.Token;
			selectVariableLabel.Text = string.Format(CultureInfo.InvariantCulture, selectVariableLabel.Text, variable.Caption);

			// A negative padding equal to the current padding plus the icon width moves the error
			// icon back over the text box's right edge. For example, padding 3 and width 16 give
			// -19.
			int iconPadding = errorProvider.GetIconPadding(manualInputTextBox);
			int iconWidth = errorProvider.Icon.Width;
			errorProvider.SetIconPadding(manualInputTextBox, -(iconPadding + iconWidth));

			// The designer checks the list radio button, so only a missing or manual initial value
			// switches to manual mode. A list value is kept as the preselection instead.
			if (initialValue == null || initialValue.ManualInput)
			{
				manualInputTextBox.Text = initialValue == null ? string.Empty : initialValue.Value.Caption;
				manualInputRadioButton.Checked = true;
			}
			else
			{
				selectedValue = initialValue.Value;
			}

			// The control receives a preselected member only when the initial value came from the
			// list, matching the branch above.
			loadVariableValuesContextControl.Initialize(loadedMembers, variable, initialValue == null || initialValue.ManualInput ? null : initialValue.Value, dataSourceLink, false);
			loadVariableValuesContextControl.ValueDisplayStyle = formatter;
			loadVariableValuesContextControl.LoadingStarted += LoadingValuesStarted;
			loadVariableValuesContextControl.LoadingStopped += LoadingValuesStopped;
			loadVariableValuesContextControl.SelectedVariableValueChanged += SelectedVariableValueChanged;
			EnableOrDisableControls();
		}

		private SapBwMemberSingleSelectionDialog()
		{
			this.InitializeComponent();
		}

		/// <inheritdoc />
		public override VariableValueInput SelectedValue
		{
			get
			{
				return resultValue;
			}
		}

		/// <summary>
		/// OK is enabled only when the dialog is not busy and the active mode has a usable value.
		/// In manual mode that is non-empty text not flagged by a failed validation; in list mode
		/// it is a non-null selection. For example, while validating, OK and both radio buttons are
		/// disabled and the indicator and label show.
		/// </summary>
		private void EnableOrDisableControls()
		{
			bool busy = isLoading || isValidating;
			bool manualInput = manualInputRadioButton.Checked;

			manualInputRadioButton.Enabled = !busy;
			selectionInputRadioButton.Enabled = !busy;
			manualInputTextBox.Enabled = !busy && manualInput;
			// The list control's enabled state depends only on the mode, not on busy.
			loadVariableValuesContextControl.Enabled = !manualInput;
			asynchronousTaskStatusIndicator.IsBusy = isValidating;
			validationLabel.Visible = isValidating;

			bool validSelectedValue = manualInput ? !manualInputTextInvalid && manualInputTextBox.Text.Length > 0 : selectedValue != null;

			okButton.Enabled = !busy && validSelectedValue;
			helpButton.Visible = !isValidating;
			helpButton.Enabled = !busy;
		}

		/// <summary>
		/// Loading handlers are detached before the control is told to quit, so its loading events
		/// no longer change the dialog's state.
		/// </summary>
		private void Quit()
		{
			loadVariableValuesContextControl.LoadingStopped -= LoadingValuesStopped;
			loadVariableValuesContextControl.LoadingStarted -= LoadingValuesStarted;
			this.validationCancellationTokenSource.Cancel();
			this.loadVariableValuesContextControl.Quit();
		}

		private void LoadingValuesStarted(object sender, EventArgs e)
		{
			isLoading = true;
			EnableOrDisableControls();
		}

		private void LoadingValuesStopped(object sender, EventArgs e)
		{
			isLoading = false;
			EnableOrDisableControls();
		}

		private void SelectedVariableValueChanged(object sender, VariableValue selectedVariableValue)
		{
			selectedValue = selectedVariableValue;
			EnableOrDisableControls();
		}

		private void ManualInputRadioButtonCheckedChanged(object sender, EventArgs e)
		{
			EnableOrDisableControls();
		}

		private void ManualInputTextBoxTextChanged(object sender, EventArgs e)
		{
			// A failed validation left red text and an error icon; any edit clears both so the
			// user can retry.
			if (manualInputTextInvalid)
			{
				manualInputTextBox.ForeColor = SystemColors.WindowText;
				manualInputTextInvalid = false;
				errorProvider.SetError(manualInputTextBox, string.Empty);
			}
			EnableOrDisableControls();
		}

		private void CancelValidationLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			this.validationCancellationTokenSource.Cancel();
		}

		/// <summary>
		/// okButton's DialogResult is OK, so returning without changing it closes the dialog with
		/// resultValue set.
		/// </summary>
		private void OkButtonClick(object sender, EventArgs e)
		{
			if (manualInputRadioButton.Checked)
			{
				string textInput = manualInputTextBox.Text;

				// Text equal to the default value's caption or first identifier (ordinal,
				// case-sensitive) is accepted without a server round trip.
				if (variable.DefaultValue != null)
				{
					VariableValue defaultValue = variable.DefaultValue;

					if (textInput.Equals(defaultValue.Caption, StringComparison.Ordinal) ||
						textInput.Equals(defaultValue.FirstIdentifier, StringComparison.Ordinal))
					{
						resultValue = new VariableValueInput(true, defaultValue);
						return;
					}
				}

				this.isValidating = true;
				// Setting None stops this click from closing the form; the completion handler
				// closes it on success.
				DialogResult = DialogResult.None;
				EnableOrDisableControls();

				validationWorker.RunWorkerAsync(new ValidationParameter(textInput, null));
			}
			else
			{
				// List mode needs no validation: the selection is returned as non-manual input.
				resultValue = new VariableValueInput(false, selectedValue);
			}
		}

		private void HelpButtonClick(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		private void SapBwMemberSingleSelectionDialogFormClosing(object sender, FormClosingEventArgs e)
		{
			this.Quit();
		}

		/// <summary>
		/// Runs on the worker thread inside a connection scope bound to the validation token.
		/// Values are stored under the empty-string key, which the completion handler reads back.
		/// Exceptions thrown here, cancellation among them, arrive as e.Error in the completion
		/// handler.
		/// </summary>
		private void ValidationWorkerDoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			this.dataSourceLink.ExecuteWithConnection<SapBwAdapterConnection>(
				this.validationCancellationToken,
				connection =>
				{
					ValidationParameter validationParameter = (ValidationParameter)e.Argument;

					IList<MemberVariableValue> values;
					DataAdapterMethodError error = new VariableValidator(variable, connection).ValidateMemberVariableValue(validationParameter, this.validationCancellationToken, out values);

					if (error == null)
					{
						var result = new Dictionary<string, IList<MemberVariableValue>> { { string.Empty, values } };
						e.Result = new ValidationResult(result);
					}
					else
					{
						e.Result = new ValidationResult(error);
					}
				});
		}

		/// <summary>
		/// Runs on the UI thread. Exactly one matching member closes the dialog with OK. Zero or
		/// several members mark the text invalid with different messages and keep the dialog open.
		/// An adapter error or an exception clears the busy state and is then either logged as a
		/// cancellation or shown in a message box.
		/// </summary>
		private void ValidationWorkerRunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			// The dialog is disposed when the user clicks Cancel but the BackgroundWorker is still executing.
			if (this.IsDisposed)
			{
				return;
			}
			this.isValidating = false;
			Exception error = e.Error;
			if (error == null)
			{
				ValidationResult result = (ValidationResult)e.Result;

				if (result.Error == null)
				{
					IList<MemberVariableValue> items = result.Result[string.Empty];

					if (items.Count == 1)
					{
						this.resultValue = new VariableValueInput(true, items[0]);
						DialogResult = DialogResult.OK;
						Close();
					}
					else
					{
						string message = items.Count == 0 ? Resources.IncorrectValueError : Resources.SingleSelectionBerlinError;
						errorProvider.SetError(manualInputTextBox, message);
						manualInputTextBox.ForeColor = Color.Red;
						manualInputTextInvalid = true;
						EnableOrDisableControls();
					}
					return;
				}
				else
				{
					// Wraps the adapter error as an exception so it follows the same reporting
					// path as a thrown failure.
					error = new InvalidOperationException(result.Error.GetDetailedError());
				}
			}

			// Re-enables the controls after isValidating was cleared above.
			EnableOrDisableControls();

			// A cancelled source stays cancelled, so a new source and token are created before the
			// next run. A cancellation shows no message.
			bool wasCancelled = (error is ProgressCanceledException) || (error is OperationCanceledException);
			if (wasCancelled)
			{
				this.validationCancellationTokenSource = new CancellationTokenSource();
				this.validationCancellationToken = this.validationCancellationTokenSource.Token;

				if (Logger.IsDebugEnabled)
				{
					Logger.Debug("Background validation task was cancelled.", error);
				}
			}
			else
			{
				if (Logger.IsErrorEnabled)
				{
					Logger.Error("Failed to validate member " + this.manualInputTextBox.Text, e.Error);
				}
				string message = string.Format(CultureInfo.CurrentCulture, Resources.DataBaseErrorMessage, error);
				// Message box text follows the form's right-to-left setting.
				MessageBoxOptions options = RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading : (MessageBoxOptions)0;
				MessageBox.Show(this, message, Resources.ValidationErrorMessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, options);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
				this.validationCancellationTokenSource.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private System.ComponentModel.IContainer components;
		private Button cancellButton;
		private Button okButton;
		private Button helpButton;
		private Label selectVariableLabel;
		private RadioButton manualInputRadioButton;
		private TextBox manualInputTextBox;
		private RadioButton selectionInputRadioButton;
		private LoadVariableValuesContextControl loadVariableValuesContextControl;
		private ErrorProvider errorProvider;
		private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
		private System.ComponentModel.BackgroundWorker validationWorker;
		private Label validationLabel;
		private LinkLabel cancelValidationLinkLabel;
		private DxpHelpProvider helpProvider;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SapBwMemberSingleSelectionDialog));
			this.cancellButton = new Button();
			this.okButton = new Button();
			this.helpButton = new Button();
			this.selectVariableLabel = new Label();
			this.manualInputRadioButton = new RadioButton();
			this.manualInputTextBox = new TextBox();
			this.selectionInputRadioButton = new RadioButton();
			this.errorProvider = new ErrorProvider(this.components);
			this.asynchronousTaskStatusIndicator = new AsynchronousTaskStatusIndicator();
			this.validationWorker = new System.ComponentModel.BackgroundWorker();
			this.validationLabel = new Label();
			this.cancelValidationLinkLabel = new LinkLabel();
			this.loadVariableValuesContextControl = new LoadVariableValuesContextControl();
			this.helpProvider = new DxpHelpProvider();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// cancellButton
			// 
			resources.ApplyResources(this.cancellButton, "cancellButton");
			this.cancellButton.DialogResult = DialogResult.Cancel;
			this.cancellButton.Name = "cancellButton";
			this.cancellButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.OkButtonClick);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new EventHandler(this.HelpButtonClick);
			// 
			// selectVariableLabel
			// 
			resources.ApplyResources(this.selectVariableLabel, "selectVariableLabel");
			this.selectVariableLabel.Name = "selectVariableLabel";
			// 
			// manualInputRadioButton
			// 
			resources.ApplyResources(this.manualInputRadioButton, "manualInputRadioButton");
			this.manualInputRadioButton.Name = "manualInputRadioButton";
			this.manualInputRadioButton.UseVisualStyleBackColor = true;
			this.manualInputRadioButton.CheckedChanged += new EventHandler(this.ManualInputRadioButtonCheckedChanged);
			// 
			// manualInputTextBox
			// 
			resources.ApplyResources(this.manualInputTextBox, "manualInputTextBox");
			this.manualInputTextBox.Name = "manualInputTextBox";
			this.manualInputTextBox.TextChanged += new EventHandler(this.ManualInputTextBoxTextChanged);
			// 
			// selectionInputRadioButton
			// 
			resources.ApplyResources(this.selectionInputRadioButton, "selectionInputRadioButton");
			this.selectionInputRadioButton.Checked = true;
			this.selectionInputRadioButton.Name = "selectionInputRadioButton";
			this.selectionInputRadioButton.TabStop = true;
			this.selectionInputRadioButton.UseVisualStyleBackColor = true;
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// asynchronousTaskStatusIndicator
			// 
			resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
			this.asynchronousTaskStatusIndicator.ErrorDetails = null;
			this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
			// 
			// validationWorker
			// 
			this.validationWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.ValidationWorkerDoWork);
			this.validationWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.ValidationWorkerRunWorkerCompleted);
			// 
			// validationLabel
			// 
			resources.ApplyResources(this.validationLabel, "validationLabel");
			this.validationLabel.Name = "validationLabel";
			// 
			// cancelValidationLinkLabel
			// 
			resources.ApplyResources(this.cancelValidationLinkLabel, "cancelValidationLinkLabel");
			this.cancelValidationLinkLabel.Name = "cancelValidationLinkLabel";
			this.cancelValidationLinkLabel.TabStop = true;
			this.cancelValidationLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.CancelValidationLinkLabelLinkClicked);
			// 
			// loadVariableValuesContextControl
			// 
			resources.ApplyResources(this.loadVariableValuesContextControl, "loadVariableValuesContextControl");
			this.loadVariableValuesContextControl.Name = "loadVariableValuesContextControl";
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// SapBwMemberSingleSelectionDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancellButton;
			this.Controls.Add(this.cancelValidationLinkLabel);
			this.Controls.Add(this.validationLabel);
			this.Controls.Add(this.loadVariableValuesContextControl);
			this.Controls.Add(this.selectionInputRadioButton);
			this.Controls.Add(this.manualInputTextBox);
			this.Controls.Add(this.manualInputRadioButton);
			this.Controls.Add(this.selectVariableLabel);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.asynchronousTaskStatusIndicator);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancellButton);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SapBwMemberSingleSelectionDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.FormClosing += new FormClosingEventHandler(this.SapBwMemberSingleSelectionDialogFormClosing);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
