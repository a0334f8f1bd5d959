/*
 * Shows a modal form for adding a data property to a table, column or row registry, or for editing
 * the value of an existing property. The constructor first copies its arguments into fields. It
 * then lays out the form for the mode, fills the type list, and attaches the type-change handler
 * last. On OK, the form checks the name if it can still be typed and parses the value text with
 * the chosen type's formatter. It then checks column names and raises ValidatePropertyValue; any
 * failure keeps the form open. The read-only properties expose the field values, which hold the
 * parsed results once OK succeeds.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Exceptions;
using Elteno.Dxp.Internal.Utilities;
using CoreLocalization = Elteno.Dxp.Internal.Utilities.Localization;
using ExceptionHelper = Elteno.Dxp.Internal.Utilities.ExceptionHelper;

namespace Elteno.Dxp.Forms.Data.DataProperties
{
	/// <summary>
	/// Provides a dialog for creating or editing a property in a <see cref="IDataPropertyRegistry"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class AddEditDataPropertyDialog : Form
	{
		/// <summary>
		/// Mode for add or edit.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal enum DialogMode
		{
			/// <summary>
			/// The mode when adding a new data property.
			/// </summary>
			Add,
			
			/// <summary>
			/// The mode when editing an existing data property.
			/// </summary>
			Edit
		}

		/// <summary>
		/// Working copies of the property's settings. They start from the constructor arguments and
		/// are overwritten from the controls during OK validation, or by the type-change and
		/// default-edit handlers.
		/// </summary>
		private DataType propertyType;
		private string propertyName;
		private string description;
		private object propertyValue;
		private object defaultValue;
		private bool isStandard;
		private bool isListValued;
		private IDataPropertyRegistry propertyRegistry;
		private DataPropertyClass dataPropertyClass;
        private IDataPropertyContainer propertyContainer;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox propertyNameTextBox;
		private System.Windows.Forms.Label dataTypeLabel;
		private System.Windows.Forms.ComboBox propertyTypeComboBox;
		private System.Windows.Forms.Label valueLabel;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button helpButton;
		private DxpHelpProvider helpProvider;
		private System.Windows.Forms.Label defaultLabel;
		private System.Windows.Forms.TextBox defaultTextBox;
		private System.Windows.Forms.Button editButton;
		private System.Windows.Forms.Label descriptionLabel;
		private Elteno.Dxp.Forms.Application.MultilineTextbox descriptionTextBox;
		private Elteno.Dxp.Forms.Application.MultilineTextbox propertyValueTextBox;
               
        /// <summary>
        /// Occurs when validation of user input in edit property value textbox is required.
        /// </summary>
        public event ValidatePropertyValueEventHandler ValidatePropertyValue;

        /// <summary>
		/// Default constructor.
		/// </summary>
		private AddEditDataPropertyDialog()
            : this(DialogMode.Add, string.Empty, string.Empty, DataType.String, string.Empty, string.Empty, false, null, DataPropertyClass.Table, null, false) { }

        /// <summary>
        /// Constructor with dataproperty registry.
        /// </summary>
        public AddEditDataPropertyDialog(IDataPropertyRegistry propertyRegistry, DataPropertyClass dataPropertyClass, IDataPropertyContainer propertyContainer, bool isListValued)
			:this(DialogMode.Add, string.Empty, string.Empty, DataType.String, string.Empty, string.Empty, false, propertyRegistry, dataPropertyClass, propertyContainer, isListValued, null) { }
		
        /// <summary>
        /// Constructor for adding new property
        /// </summary>
        /// <param name="propertyRegistry">registry</param>
        /// <param name="dataPropertyClass">dataproperty class</param>
        /// <param name="propertyContainer">Container</param>
        /// <param name="isListValued">Sets list valued or not</param>
        /// <param name="dataTypeFilter">Filters the datatype</param>
        public AddEditDataPropertyDialog(IDataPropertyRegistry propertyRegistry, DataPropertyClass dataPropertyClass, IDataPropertyContainer propertyContainer, bool isListValued, IEnumerable<DataType> dataTypeFilter)
            : this(DialogMode.Add, string.Empty, string.Empty, DataType.String, string.Empty, string.Empty, false, propertyRegistry, dataPropertyClass, propertyContainer, isListValued, dataTypeFilter) { }
        
        /// <summary>
        /// Constructor to be use if editing an existing property value.
        /// </summary>
        public AddEditDataPropertyDialog(DialogMode dialogMode, string propertyName, string description, DataType propertyType, object propertyValue, object defaultValue, bool isStandard, IDataPropertyRegistry propertyRegistry, DataPropertyClass dataPropertyClass, IDataPropertyContainer propertyContainer, bool isListValued)
            : this(dialogMode, propertyName, description, propertyType, propertyValue, defaultValue, isStandard, propertyRegistry, dataPropertyClass, propertyContainer, isListValued,null) { }

        /// <summary>
        /// Constructor to be use if editing an existing property value.
        /// </summary>
        public AddEditDataPropertyDialog(DialogMode dialogMode, string propertyName, string description, DataType propertyType, object propertyValue, object defaultValue, bool isStandard, IDataPropertyRegistry propertyRegistry, DataPropertyClass dataPropertyClass, IDataPropertyContainer propertyContainer, bool isListValued, IEnumerable<DataType> dataTypeFilter)
        {
            // The controls must exist before any step below touches them, so the designer setup
            // runs first.
            InitializeComponent();
            this.propertyContainer = propertyContainer;
			this.propertyName = propertyName;
			this.description = description;
			this.propertyType = propertyType;
			this.propertyValue = propertyValue;
			this.defaultValue = defaultValue;
			this.isStandard = isStandard;
			this.isListValued = isListValued;
			this.propertyRegistry = propertyRegistry;
			this.dataPropertyClass = dataPropertyClass;

			if (dialogMode == DialogMode.Add)
			{
				Text = CoreLocalization.Format(Elteno.Dxp.Forms.Properties.Resources.AnalysisPropertyDialogAdd);
				// Adding has no default value to edit, so the default label, default box and edit
				// button are removed and the form shrinks by their height.
				RemoveEditDefault();
				
				if (dataPropertyClass == DataPropertyClass.Row || dataPropertyClass == DataPropertyClass.Column)
				{
					valueLabel.Text = defaultLabel.Text;
				}

                // The text is formatted from the incoming value before the list replacement below,
                // so a list-valued property still shows the value that was passed in.
                propertyValueTextBox.Text = DataPropertyUtility.FormatNewPropertyValue(propertyType, DataPropertyValue, dataPropertyClass, propertyContainer);
					
				if (isListValued)
				{
					// IsEditAllowed is false for list-valued properties, so OK never parses text
					// into this value and the empty list is what the dialog returns.
					this.propertyValue = new List<object>();
				}
			}
			else if (dialogMode == DialogMode.Edit)
			{
				Text = CoreLocalization.Format(Elteno.Dxp.Forms.Properties.Resources.AnalysisPropertyDialogEdit);
					
				// Table properties drop the default label and box in edit mode, but the edit
				// button stays on the form.
				if (dataPropertyClass == DataPropertyClass.Table)
				{
					Controls.Remove(defaultLabel);
					Controls.Remove(defaultTextBox);
				}
				else
				{
                    defaultTextBox.Text = DataPropertyUtility.FormatExistingPropertyValue(DataPropertyName, DataPropertyDefaultValue, dataPropertyClass, propertyContainer, propertyRegistry);
				}

				if (isStandard)
				{
					// Standard properties keep the edit button disabled. SetEditFieldsEnabled
					// below leaves it disabled as well.
					editButton.Enabled = false;
				}        
                        
                // Line endings are normalised in two steps so mixed input comes out uniform:
                // "a\r\nb\nc" becomes "a\nb\nc" and then "a\r\nb\r\nc" on Windows, without
                // producing "\r\r\n".
                string value = DataPropertyUtility.FormatExistingPropertyValue(DataPropertyName, DataPropertyValue, dataPropertyClass, propertyContainer, propertyRegistry)
                                                 .Replace("\r\n","\n")
                                                 .Replace("\n", Environment.NewLine);
                propertyValueTextBox.Text = value;
			}

			// Value, default and edit controls are enabled only for single simple values; a
			// standard property's edit button stays disabled either way.
			SetEditFieldsEnabled(IsEditAllowed());

			propertyTypeComboBox.BeginUpdate();
			propertyTypeComboBox.Items.Clear();

			// Without a filter every available type is offered, while an empty filter leaves the
			// list empty.
			IEnumerable<DataType> dataTypes = dataTypeFilter ?? DataType.AvailableDataTypes;
			
			foreach (DataType dataType in dataTypes)
			{
				propertyTypeComboBox.Items.Add(dataType.Name);
			}

			// Setting Text selects an item only when the type's string matches an entry; otherwise
			// SelectedIndex stays at -1 and the first item is chosen below.
			propertyTypeComboBox.Text = propertyType.ToString();

			if (propertyTypeComboBox.SelectedIndex == -1 && propertyTypeComboBox.Items.Count > 0)
			{
				propertyTypeComboBox.SelectedIndex = 0;
			}

			propertyTypeComboBox.EndUpdate();
			
			propertyNameTextBox.Text = this.propertyName;
			descriptionTextBox.Text = this.description;

			// In edit mode only the value can change: the type list, name, description and default
			// are locked, and focus goes to the value box.
			if (dialogMode == DialogMode.Edit)
			{
				propertyTypeComboBox.Enabled = false;
				propertyNameTextBox.ReadOnly = true;
				descriptionTextBox.ReadOnly = true;
				defaultTextBox.ReadOnly = true;

				propertyValueTextBox.Select();
			}

			string helpKeyword = string.Empty;
			// Each supported property class has its own help keyword. Any other class throws, so
			// the dialog cannot be built for it.
			switch (dataPropertyClass)
			{
				case DataPropertyClass.Table:
					helpKeyword = "206003";
					break;
				case DataPropertyClass.Column:
					helpKeyword = "205008";
					break;
				case DataPropertyClass.Row:
					helpKeyword = "205018";
					break;
				default:
					throw ExceptionHelper.InvalidOperation(CoreLocalization.FormatInvariant("{0} property class does not have a helpkeyword", dataPropertyClass.ToString()));
			}

			// Replaces the keyword that InitializeComponent loaded from resources.
			helpProvider.SetHelpKeyword(this, helpKeyword);
			// The handler is attached last so the selections made above do not run it, because it
			// would overwrite the formatted value text with the type's default.
			propertyTypeComboBox.SelectedIndexChanged += PropertyTypeComboBox_SelectedIndexChanged;
        }
        #region Private Fuctions        
        /// <summary>
        /// Typing a value is allowed only for a single value of a simple type; list-valued and
        /// non-simple types keep the value held in the field.
        /// </summary>
        private bool IsEditAllowed()
		{
			return !isListValued && propertyType.IsSimple;
		}

		/// <summary>
		/// The value box and default box follow the flag; the edit button also requires a
		/// non-standard property.
		/// </summary>
		private void SetEditFieldsEnabled(bool enabled)
		{
			propertyValueTextBox.Enabled = enabled;
			defaultTextBox.Enabled = enabled;
			editButton.Enabled = enabled && !isStandard;
		}

		/// <summary>
		/// The form closes the gap left by the default row. For example, with the default label at
		/// Y=100 and the value label at Y=130, removedHeight is 30. Controls above 100 move down
		/// 15, the rest move up 15, and the form becomes 30 pixels shorter.
		/// </summary>
		private void RemoveEditDefault()
		{
		    int defaultLabelY = defaultLabel.Location.Y;
			int removedHeight = valueLabel.Location.Y - defaultLabelY;

			Controls.Remove(defaultLabel);
			Controls.Remove(defaultTextBox);
			Controls.Remove(editButton);

			foreach (Control control in Controls)
			{
				control.Location = control.Location.Y < defaultLabelY
				                   	? new System.Drawing.Point(control.Location.X, control.Location.Y + (removedHeight/2))
				                   	: new System.Drawing.Point(control.Location.X, control.Location.Y - (removedHeight/2));
			}

			Size = new System.Drawing.Size(Size.Width, Size.Height - removedHeight);
		}

		/// <summary>
		/// Checks run in order and stop at the first failure, each showing its own message: empty
		/// name, name already in the registry for this class, reserved name, then name syntax.
		/// </summary>
		private bool ValidateCustomPropertyName(string propertyName)
		{
			if (string.IsNullOrEmpty(propertyName))
			{
                ShowMessage(Elteno.Dxp.Forms.Properties.Resources.AddEditPropertyDialog_EmptyName);
				return false;
			}

			if (propertyRegistry.ContainsProperty(dataPropertyClass, propertyName))
			{
				MessageBoxUtilities.ShowLocalizedError(this, Elteno.Dxp.Forms.Properties.Resources.AddEditDataPropertyDialog_PropertyNameExists,
					DataPropertyUtility.DataPropertyClassDisplayName(dataPropertyClass), propertyName);
				return false;
			}
			
			if (DataPropertyRegistry.ReservedPropertyName(dataPropertyClass, propertyName))
			{
				MessageBoxUtilities.ShowLocalizedError(this, DataPropertyRegistry.GetReservedPropertyNameNotAllowedErrorMessage(dataPropertyClass, propertyName));
				return false;
			}

		    // The syntax check reports problems by throwing NameArgumentException, whose user
		    // message is shown.
		    try
			{
				NameString.ValidateCustomPropertyName(propertyName);
			}
			catch (NameArgumentException ex)
			{
				ShowMessage(ExceptionHelper.GetUserMessageOrMessage(ex));
				return false;
			}
			return true;
		}

        /// <summary>
        /// Raised only when there are subscribers; with none, every value passes.
        /// </summary>
        private void OnValidatePropertyValue(ValidatePropertyValueEventArgs args)
        {
            if (ValidatePropertyValue != null)
            {
                ValidatePropertyValue(this, args);
            }
        }

		private bool ValidateCurrentPropertyValueAndUpdateResult()
		{
			// The fields are updated before any check, so they keep the typed values even when
			// this method returns false.
			propertyType = DataType.GetDataType((string)propertyTypeComboBox.Items[propertyTypeComboBox.SelectedIndex]);
			propertyName = propertyNameTextBox.Text;
			description = descriptionTextBox.Text;

			if (IsEditAllowed())
			{
				// TryParse writes straight into propertyValue, so the stored value is replaced
				// even when parsing fails.
				if (!propertyType.Formatter.TryParse(propertyValueTextBox.Text, out propertyValue))
				{
					DataType dataType = DataPropertyType;
					ShowMessage(dataType.GetParseErrorMessage());
					return false;
				}
			}

            // A column property named exactly "Name" must hold a non-empty value that is also a
            // valid name.
            if (dataPropertyClass == DataPropertyClass.Column && propertyName.Equals("Name"))
            {
                if (propertyValue == null || string.IsNullOrEmpty(propertyValue.ToString()) || !NameString.IsValidName(propertyValue.ToString()))
                {
					MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.None, Elteno.Dxp.Forms.Properties.Resources.ColumnNameInvalid);
                    return false;
                }
            }

			string error;
			if (!ValidateCellValue(propertyName, propertyValue, out error))
			{
                 MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.None, error);
				return false;
			}

			return true;
		}
		#endregion

		/// <summary>
		/// Subscribers reject a value by throwing FormatException, which becomes the generic
		/// invalid-content message; other exceptions pass through.
		/// </summary>
		private bool ValidateCellValue(string propName, object value, out string error)
		{
			try
			{
				OnValidatePropertyValue(new ValidatePropertyValueEventArgs(propName, value));
				error = string.Empty;
				return true;
			}
			catch(FormatException)
			{
                error = Elteno.Dxp.Forms.Properties.Resources.ContentType_Invalid;
				return false;
			}			
		}

		#region Public Properties

        /// <summary>
        /// Gets the Data Property Type
        /// </summary>
		public DataType DataPropertyType
		{
            get
            {
                return propertyType;
            }
		}

        /// <summary>
        /// Gets the Data Property Name
        /// </summary>
        public string DataPropertyName
		{
			get
			{
				return propertyName;
			}
        }
        
        /// <summary>
        /// Gets the DataProperty value
        /// </summary>
		public object DataPropertyValue
		{
			get
			{
				return propertyValue;
			}
		}

        /// <summary>
        /// Gets the Data Property Default Value
        /// </summary>
		public object DataPropertyDefaultValue
		{
			get
			{
				return defaultValue;
			}
		}

        /// <summary>
        /// Gets the description
        /// </summary>
		public string Description
		{
			get
			{
				return description;
			}
		}
		#endregion
        
		/// <summary>
		/// The form's title is used as the message caption.
		/// </summary>
		private void ShowMessage(string message)
		{
			MessageBox.Show(message, Text, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, MessageBoxUtilities.GetMessageBoxOptions(this));;
		}

		private void helpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// The name is checked only when it can still be typed and the property is not
			// standard, which excludes edit mode.
			if (!propertyNameTextBox.ReadOnly && !isStandard && !ValidateCustomPropertyName(propertyNameTextBox.Text))
			{
				// The OK button's DialogResult is set to OK in the designer, so resetting it to
				// None keeps the modal form open for correction.
				DialogResult = DialogResult.None;
				return;
			}

			if (!ValidateCurrentPropertyValueAndUpdateResult())
			{
				DialogResult = DialogResult.None;
				return;
			}

			DialogResult = DialogResult.OK;
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void AnalysisPropertyDialog_KeyUp(object sender, KeyEventArgs e)
		{
			okButton_Click(sender, e);
		}
        
		private void editButton_Click(object sender, EventArgs e)
		{
			// The nested dialog gets the current default value, description, formatted default and
			// type, plus a flag that is false only for table properties.
			var dialog =
				new EditDefaultPropertyValueDialog(DataPropertyDefaultValue, Description,
                                                   DataPropertyUtility.FormatExistingPropertyValue(DataPropertyName, DataPropertyDefaultValue, dataPropertyClass, propertyContainer, propertyRegistry),
                                                   DataPropertyType,
                                                   dataPropertyClass != DataPropertyClass.Table);

			dialog.ShowDialog(this);

			// Only on OK are the default value and description replaced, and the default box is
			// reformatted from the new value.
			if (dialog.DialogResult == DialogResult.OK)
			{
				defaultValue = dialog.Value;
				defaultTextBox.Text = DataPropertyUtility.FormatExistingPropertyValue(DataPropertyName, DataPropertyDefaultValue, dataPropertyClass, propertyContainer, propertyRegistry);
				descriptionTextBox.Text = dialog.Description;
			}
		}

		private void PropertyTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (propertyTypeComboBox.SelectedIndex >= 0)
			{
				propertyType = DataType.GetDataType((string)propertyTypeComboBox.Items[propertyTypeComboBox.SelectedIndex]);
			}

			// Changing to Binary discards any held value, since that type cannot be typed in.
			if (propertyType == DataType.Binary)
			{
				propertyValue = null;
			}

			SetEditFieldsEnabled(IsEditAllowed());

			// Every type change resets the value text to the type's default string, discarding
			// what was typed.
			propertyValueTextBox.Text = DataPropertyUtility.GetDefaultValue(propertyType);
		}
		
		private void DescriptionTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Ctrl+A selects the whole description, and the key press is suppressed so it is not
			// handled further as input.
			if (e.Control && e.KeyCode == Keys.A)
			{
				descriptionTextBox.SelectAll();
				e.SuppressKeyPress = true;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// The resource manager applies the localised texts, positions and sizes. The order in
		/// which controls are added to Controls is the order that RemoveEditDefault walks.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddEditDataPropertyDialog));
			this.label1 = new System.Windows.Forms.Label();
			this.propertyNameTextBox = new System.Windows.Forms.TextBox();
			this.dataTypeLabel = new System.Windows.Forms.Label();
			this.propertyTypeComboBox = new System.Windows.Forms.ComboBox();
			this.valueLabel = new System.Windows.Forms.Label();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.defaultLabel = new System.Windows.Forms.Label();
			this.defaultTextBox = new System.Windows.Forms.TextBox();
			this.editButton = new System.Windows.Forms.Button();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.descriptionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
			this.helpProvider = new DxpHelpProvider();
			this.propertyValueTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// propertyNameTextBox
			// 
			resources.ApplyResources(this.propertyNameTextBox, "propertyNameTextBox");
			this.propertyNameTextBox.Name = "propertyNameTextBox";
			// 
			// dataTypeLabel
			// 
			resources.ApplyResources(this.dataTypeLabel, "dataTypeLabel");
			this.dataTypeLabel.Name = "dataTypeLabel";
			// 
			// propertyTypeComboBox
			// 
			resources.ApplyResources(this.propertyTypeComboBox, "propertyTypeComboBox");
			this.propertyTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.propertyTypeComboBox.FormattingEnabled = true;
			this.propertyTypeComboBox.Name = "propertyTypeComboBox";
			// 
			// valueLabel
			// 
			resources.ApplyResources(this.valueLabel, "valueLabel");
			this.valueLabel.Name = "valueLabel";
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// defaultLabel
			// 
			resources.ApplyResources(this.defaultLabel, "defaultLabel");
			this.defaultLabel.Name = "defaultLabel";
			// 
			// defaultTextBox
			// 
			resources.ApplyResources(this.defaultTextBox, "defaultTextBox");
			this.defaultTextBox.Name = "defaultTextBox";
			this.defaultTextBox.ReadOnly = true;
			// 
			// editButton
			// 
			resources.ApplyResources(this.editButton, "editButton");
			this.editButton.Name = "editButton";
			this.editButton.UseVisualStyleBackColor = true;
			this.editButton.Click += new System.EventHandler(this.editButton_Click);
			// 
			// descriptionLabel
			// 
			resources.ApplyResources(this.descriptionLabel, "descriptionLabel");
			this.descriptionLabel.Name = "descriptionLabel";
			// 
			// descriptionTextBox
			// 
			this.descriptionTextBox.AcceptsReturn = true;
			resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
			this.descriptionTextBox.Name = "descriptionTextBox";
			this.descriptionTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DescriptionTextBox_KeyDown);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// propertyValueTextBox
			// 
			this.propertyValueTextBox.AcceptsReturn = true;
			resources.ApplyResources(this.propertyValueTextBox, "propertyValueTextBox");
			this.propertyValueTextBox.Name = "propertyValueTextBox";
			// 
			// AddEditDataPropertyDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.propertyValueTextBox);
			this.Controls.Add(this.descriptionTextBox);
			this.Controls.Add(this.descriptionLabel);
			this.Controls.Add(this.editButton);
			this.Controls.Add(this.defaultTextBox);
			this.Controls.Add(this.defaultLabel);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.valueLabel);
			this.Controls.Add(this.propertyTypeComboBox);
			this.Controls.Add(this.dataTypeLabel);
			this.Controls.Add(this.propertyNameTextBox);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddEditDataPropertyDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowInTaskbar = false;
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.AnalysisPropertyDialog_KeyUp);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
