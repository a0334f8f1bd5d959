using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Application.Predictives;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Framework;

namespace Elteno.Dxp.Forms.Data.Predictives
{
	/// <summary>
	/// Internal dialog used to configure imported predictive models.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class ImportModelDialog : PromptControl
	{
		private readonly Elteno.Dxp.Application.Document document;
		private readonly ImportModelDialogModel promptModel;
		private bool initializingDialog;

		private IContainer components;
		private Label nameLabel;
		private TextBox nameTextBox;
		private TextBox commentTextBox;
		private Label commentLabel;
		private Label modelMethodLabel;
		private ComboBox modelMethodComboBox;
		private Button modelMethodHelpButton;
		private ErrorProvider errorProvider1;
		private DxpHelpProvider helpProvider1;
		private ToolTip toolTip1;
		private TextBox formulaTextBox;
		private Label formulaLabel;

		/// <summary>
		/// Default constructor needed for accessing the control in the forms designer
		/// </summary>
		public ImportModelDialog()
		{
			initializingDialog = false;
			InitializeComponent();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="thePromptModel">Model containing model-specific data for the model.</param>
		public ImportModelDialog(ImportModelDialogModel thePromptModel)
			: this()
		{
			promptModel = thePromptModel;
			document = promptModel.Document;

			Title = Resources.ImportModelDialog_Title;
			TopicId = "315022";
		}

		/// <summary>
		/// Default handler for OK, overridable in a derived class if required
		/// </summary>
		/// <returns>True if the exit code resulted in saving, False otherwise.</returns>
		public override bool Ok()
		{
			// IsValid is not reset here, so a failure from the last ValidateControls run also
			// blocks OK. Only this call checks for existing names.
			ValidateNameTextBox(true, true);
			if (!IsValid)
			{
				return false;
			}

			UpdateSettings(promptModel);
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Updates model settings of import model dialog prompt model, according to input values
		/// specified in the <see cref="ImportModelDialog">dialog</see>.
		/// </summary>
		/// <param name="myPromptModel">Model containing model-specific data for the model.</param>
		private void UpdateSettings(PredictiveModelingToolPromptModel myPromptModel)
		{
			if (myPromptModel == null)
			{
				return;
			}

			var modelName = nameTextBox.Text.Trim();
			var promptName = myPromptModel.ModelingName;
			myPromptModel.ModelingName = modelName;
			myPromptModel.ModelingComment = commentTextBox.Text.Trim();

			// Must set the DialogAction property before ModelingType and ModelingMethod!
			var promptMethod = myPromptModel.ModelingMethod;
			// SelectedItem is null when nothing is selected; the method then stays as the prompt
			// model already had it.
			var selectedMethod = modelMethodComboBox.SelectedItem as string;

			if (!string.IsNullOrEmpty(selectedMethod))
			{
				// Regression methods
				if (selectedMethod.Equals(ModelingMethod.LinearRegression.GetLocalizedDescription(), StringComparison.OrdinalIgnoreCase))
				{
					promptMethod = ModelingMethod.LinearRegression;
				}
				else if (selectedMethod.Equals(ModelingMethod.RegressionTree.GetLocalizedDescription(), StringComparison.OrdinalIgnoreCase))
				{
					promptMethod = ModelingMethod.RegressionTree;
				}

				// Classification methods
				else if (selectedMethod.Equals(ModelingMethod.LogisticRegression.GetLocalizedDescription(), StringComparison.OrdinalIgnoreCase))
				{
					promptMethod = ModelingMethod.LogisticRegression;
				}
				else if (selectedMethod.Equals(ModelingMethod.ClassificationTree.GetLocalizedDescription(), StringComparison.OrdinalIgnoreCase))
				{
					promptMethod = ModelingMethod.ClassificationTree;
				}
			}

			// ModelingMethod is assigned only after DialogAction, so the comparison here sees the
			// method the prompt model held before this dialog changed it.
			myPromptModel.DialogAction =
				(string.Equals(modelName, promptName, StringComparison.Ordinal) &&
				 promptMethod == myPromptModel.ModelingMethod) ?
				PredictiveModelingDialogAction.UpdateExistingModel :
				PredictiveModelingDialogAction.CreateNewModel;
			myPromptModel.ModelingMethod = promptMethod;
		}

		/// <summary>
		/// Attempts to set the provided error message if there is not already an error set.
		/// 
		/// This method also ensures that control layout is adjust so that there is sufficient
		/// room for the error icon to be drawn by the error provider.
		/// </summary>        
		private void SetErrorForControl(Control control, string errorMessage)
		{
			// Ensure layout is correctly adjusted according to the error provider settings.
			if (string.IsNullOrEmpty(errorProvider1.GetError(control)))
			{
				// The icon width is taken off only when no error was showing, so replacing one
				// message with another does not shrink the box again.
				errorProvider1.SetError(control, errorMessage);

				// Compensate for the space the icon takes up.
				// This will ensure the textbox width stays the same.
				control.Width -= errorProvider1.Icon.Width;
			}
			else
			{
				errorProvider1.SetError(control, errorMessage);
			}
		}

		/// <summary>
		/// Clears any error for the provided control
		/// 
		/// This method also ensures that control layout is adjust so that there is sufficient
		/// room for the error icon to be drawn by the error provider.
		/// </summary>        
		private void ClearErrorForControl(Control control)
		{
			// Ensure layout is correctly adjusted according to the error provider settings.
			if (!string.IsNullOrEmpty(errorProvider1.GetError(control)))
			{
				// The width is given back only if an error was showing. This pairs with
				// SetErrorForControl so the width returns to its original value.
				errorProvider1.SetError(control, string.Empty);

				// Last error has been consumed so extend texbox widths to their normal size.
				control.Width += errorProvider1.Icon.Width;
			}
		}

		/// <summary>
		/// Validates the model name.
		/// </summary>
		/// <param name="showErrors">If set to true, visual errors will be shown.</param>
		/// <param name="checkForExistingModelsWithSameName">If set to true, check for existing models with the same name.
		/// Should normally only be set to true when the dialog is accepted.</param>
		private void ValidateNameTextBox(bool showErrors, bool checkForExistingModelsWithSameName = false)
		{
			var modelName = nameTextBox.Text.Trim();

			// Name text box.
			PredictiveModelingUtilities.ModelNameValidity nameValidity = PredictiveModelingUtilities.IsValidModelName(modelName);

			if (nameValidity != PredictiveModelingUtilities.ModelNameValidity.Valid)
			{
				if (showErrors)
				{
					if (nameValidity == PredictiveModelingUtilities.ModelNameValidity.Empty)
					{
						SetErrorForControl(nameTextBox, Resources.PredictiveModelingDialog_ModelName_TextBox_ValidationError_Empty);
					}
					else if (nameValidity == PredictiveModelingUtilities.ModelNameValidity.InvalidChars)
					{
						SetErrorForControl(nameTextBox, Resources.PredictiveModelingDialog_ModelName_TextBox_ValidationError_InvalidChars);
					}
					else if (nameValidity == PredictiveModelingUtilities.ModelNameValidity.StartsWithNumber)
					{
						SetErrorForControl(nameTextBox, Resources.PredictiveModelingDialog_ModelName_TextBox_ValidationError_StartsWithNumber);
					}
				}
			}
			else
			{
				ClearErrorForControl(nameTextBox);
			}

			// The &= keeps any failure recorded earlier in the same pass. ValidateControls sets
			// IsValid to true before calling this.
			IsValid &= (nameValidity == PredictiveModelingUtilities.ModelNameValidity.Valid);

			// If the name is valid, see if there are any existing models with that name. Need to open a modal dialog if so.
			if (checkForExistingModelsWithSameName && IsValid)
			{
				// The duplicate check runs for every new import, but when editing only if the name
				// differs (ordinal) from the model's current name, so keeping its own name is not
				// a clash.
				if ((!string.Equals(modelName, promptModel.ModelingName, StringComparison.Ordinal) &&
					 promptModel.IsEditingModel) ||
					!promptModel.IsEditingModel)
				{
					foreach (var df in document.Data.DataFunctions)
					{
						// Existing data function names clash regardless of case, compared with the
						// current culture.
						if (string.Equals(df.Name, modelName, StringComparison.CurrentCultureIgnoreCase))
						{
							MessageBoxOptions options = RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
							// The message box appears whenever a clash is found, even when
							// showErrors is false.
							MessageBox.Show(
								Resources.PredictiveModelingDialog_ModelName_TextBox_ValidationError_SameAsExisting,
								Resources.PredictiveModelingDialog_SameNameAsExistingModel_Dialog_Title,
								MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, options);

							if (showErrors)
							{
								SetErrorForControl(nameTextBox, Resources.PredictiveModelingDialog_ModelName_TextBox_ValidationError_SameAsExisting);
							}

							IsValid = false;
							// Stops at the first clashing data function; IsValid stays false.
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks the validity of all controls.
		/// </summary>
		/// <param name="showErrors">If set to true, errors will be shown.</param>
		private void ValidateControls(bool showErrors = false)
		{
			IsValid = true;
			ValidateNameTextBox(showErrors);
		}

		/// <summary>
		/// Populate the modeling method drop down list with valid alternatives for the provided predictive type.
		/// </summary>       
		private void PopulateModelingMethodList()
		{
			// Any other ModelingType leaves the list empty, and the selection in the Load handler
			// then fails.
			switch (promptModel.ModelingType)
			{
				case ModelingType.RegressionModeling:
					// Populate the drop down list with regression methods.
					modelMethodComboBox.Items.Clear();
					modelMethodComboBox.Items.Add(ModelingMethod.LinearRegression.GetLocalizedDescription());
					modelMethodComboBox.Items.Add(ModelingMethod.RegressionTree.GetLocalizedDescription());

					break;
				case ModelingType.ClassificationModeling:
					// Populate the drop down list with classification methods.
					modelMethodComboBox.Items.Clear();
					modelMethodComboBox.Items.Add(ModelingMethod.LogisticRegression.GetLocalizedDescription());
					modelMethodComboBox.Items.Add(ModelingMethod.ClassificationTree.GetLocalizedDescription());
					break;
			}
		}

		private void NameTextBoxTextChanged(object sender, EventArgs e)
		{
			ValidateControls(!initializingDialog);
		}

		private void ModelMethodHelpButton_Click(object sender, EventArgs e)
		{
			string helpTopic = null;
			// The indices follow the item order in PopulateModelingMethodList, where index 0 is
			// linear or logistic regression and index 1 is boosted tree.
			switch (modelMethodComboBox.SelectedIndex)
			{
				case 0: // Linear regression / Logistic regression
					helpTopic = promptModel.ModelingType == ModelingType.RegressionModeling ? "315015" : "315017";
					break;
				case 1: // Boosted tree
					helpTopic = promptModel.ModelingType == ModelingType.RegressionModeling ? "315016" : "315018";
					break;
			}

			if (!string.IsNullOrEmpty(helpTopic))
			{
				// TopicId keeps the method topic after this, so the keyword restored below is that
				// topic as well.
				TopicId = helpTopic;
				helpProvider1.SetHelpNavigator(this, HelpNavigator.TopicId);
				helpProvider1.SetHelpKeyword(this, helpTopic);
				Help.ShowHelp(this, helpProvider1.HelpNamespace, helpProvider1.GetHelpNavigator(this), helpProvider1.GetHelpKeyword(this));
				helpProvider1.SetHelpKeyword(this, TopicId);
			}
		}

		private void PredictiveModelingDialog_Load(object sender, EventArgs e)
		{
			// Setting the text boxes below raises TextChanged. This flag stops those events from
			// showing errors before the dialog is filled in.
			initializingDialog = true;

			// Set the default name to avoid conflict with existing models
			if (!string.IsNullOrEmpty(promptModel.ModelingName))
			{
				nameTextBox.Text = promptModel.ModelingName;
			}
			else
			{
				// With no name supplied, a default name is taken that does not clash with models
				// already in the document.
				nameTextBox.Text = PredictiveModelingUtilities.GetAvailableDefaultModelName(document, null);
			}

			if (!string.IsNullOrEmpty(promptModel.ModelingComment))
			{
				commentTextBox.Text = promptModel.ModelingComment;
			}

			PopulateModelingMethodList();

			// The index relies on PopulateModelingMethodList having added the methods for the
			// matching ModelingType in this order.
			switch (promptModel.ModelingMethod)
			{
				// Regression methods
				case ModelingMethod.LinearRegression:
					modelMethodComboBox.SelectedIndex = 0;
					break;
				case ModelingMethod.RegressionTree:
					modelMethodComboBox.SelectedIndex = 1;
					break;

				// Classification methods
				case ModelingMethod.LogisticRegression:
					modelMethodComboBox.SelectedIndex = 0;
					break;
				case ModelingMethod.ClassificationTree:
					modelMethodComboBox.SelectedIndex = 1;
					break;
			}

			// The method and formula come from the imported model and cannot be edited here; they
			// are only shown.
			modelMethodComboBox.Enabled = false;
			formulaTextBox.ReadOnly = true;
			formulaTextBox.Text = promptModel.ModelingFormula;

			// One pass that shows errors, so a bad initial name is flagged as soon as the dialog
			// opens.
			ValidateControls(true);

			nameTextBox.Select();
			initializingDialog = false;
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ImportModelDialog));
			this.nameLabel = new Label();
			this.toolTip1 = new ToolTip(this.components);
			this.nameTextBox = new TextBox();
			this.modelMethodHelpButton = new Button();
			this.modelMethodComboBox = new ComboBox();
			this.commentTextBox = new TextBox();
			this.modelMethodLabel = new Label();
			this.commentLabel = new Label();
			this.errorProvider1 = new ErrorProvider(this.components);
			this.helpProvider1 = new DxpHelpProvider();
			this.formulaTextBox = new TextBox();
			this.formulaLabel = new Label();
			((ISupportInitialize)this.errorProvider1).BeginInit();
			this.SuspendLayout();

			// nameLabel
			resources.ApplyResources(this.nameLabel, "nameLabel");
			this.nameLabel.Name = "nameLabel";

			// toolTip1
			this.toolTip1.AutomaticDelay = 300;
			this.toolTip1.AutoPopDelay = 32000;
			this.toolTip1.InitialDelay = 300;
			this.toolTip1.ReshowDelay = 0;

			// nameTextBox
			resources.ApplyResources(this.nameTextBox, "nameTextBox");
			this.nameTextBox.Name = "nameTextBox";
			this.helpProvider1.SetShowHelp(this.nameTextBox, (bool)resources.GetObject("nameTextBox.ShowHelp"));
			this.toolTip1.SetToolTip(this.nameTextBox, resources.GetString("nameTextBox.ToolTip"));
			this.nameTextBox.TextChanged += new EventHandler(this.NameTextBoxTextChanged);

			// modelMethodHelpButton
			this.modelMethodHelpButton.Image = Resources.predictives_dialog_help_button;
			resources.ApplyResources(this.modelMethodHelpButton, "modelMethodHelpButton");
			this.modelMethodHelpButton.Name = "modelMethodHelpButton";
			this.modelMethodHelpButton.UseVisualStyleBackColor = true;
			this.modelMethodHelpButton.Click += new EventHandler(this.ModelMethodHelpButton_Click);

			// modelMethodComboBox
			this.modelMethodComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.modelMethodComboBox.DropDownWidth = 620;
			this.modelMethodComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.modelMethodComboBox, "modelMethodComboBox");
			this.modelMethodComboBox.Name = "modelMethodComboBox";
			this.helpProvider1.SetShowHelp(this.modelMethodComboBox, (bool)resources.GetObject("modelMethodComboBox.ShowHelp"));

			// commentTextBox
			resources.ApplyResources(this.commentTextBox, "commentTextBox");
			this.commentTextBox.Name = "commentTextBox";
			this.helpProvider1.SetShowHelp(this.commentTextBox, (bool)resources.GetObject("commentTextBox.ShowHelp"));

			// modelMethodLabel
			resources.ApplyResources(this.modelMethodLabel, "modelMethodLabel");
			this.modelMethodLabel.Name = "modelMethodLabel";

			// commentLabel
			resources.ApplyResources(this.commentLabel, "commentLabel");
			this.commentLabel.Name = "commentLabel";

			// errorProvider1
			this.errorProvider1.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			this.errorProvider1.ContainerControl = this;

			// helpProvider1
			resources.ApplyResources(this.helpProvider1, "helpProvider1");

			// formulaTextBox
			resources.ApplyResources(this.formulaTextBox, "formulaTextBox");
			this.formulaTextBox.Name = "formulaTextBox";
			this.helpProvider1.SetShowHelp(this.formulaTextBox, (bool)resources.GetObject("formulaTextBox.ShowHelp"));

			// formulaLabel
			resources.ApplyResources(this.formulaLabel, "formulaLabel");
			this.formulaLabel.Name = "formulaLabel";
			this.helpProvider1.SetShowHelp(this.formulaLabel, (bool)resources.GetObject("formulaLabel.ShowHelp"));

			// ImportModelDialog
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.formulaTextBox);
			this.Controls.Add(this.formulaLabel);
			this.Controls.Add(this.nameLabel);
			this.Controls.Add(this.modelMethodHelpButton);
			this.Controls.Add(this.modelMethodComboBox);
			this.Controls.Add(this.commentTextBox);
			this.Controls.Add(this.modelMethodLabel);
			this.Controls.Add(this.commentLabel);
			this.Controls.Add(this.nameTextBox);
			this.Name = "ImportModelDialog";
			this.helpProvider1.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			this.Load += new EventHandler(this.PredictiveModelingDialog_Load);
			((ISupportInitialize)this.errorProvider1).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
