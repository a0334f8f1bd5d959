using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using static Elteno.Dxp.Forms.Data.PropertySelector;
using Elteno.Dxp.Forms.Properties;
using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;

namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport {
	/// <summary>
	/// Dialog to manage a PropertyControl.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PropertyControlDialog : Form {
		/// <summary>
		/// The control being managed.
		/// </summary>
		private readonly PropertyControl propertyControl;
		private readonly DataManager dataManager;

		/// <summary>
		/// The external event manager.
		/// </summary>
		private ExternalEventManager externalEventManager;

		/// <summary>
		/// True if the dialog is updating.
		/// </summary>
		private bool isUpdating;

		/// <summary>
		/// The last selected data type.
		/// </summary>
		private DataType lastSelectedDataType;

		private IContainer components;
		private Button helpButton;
		private Button okButton;
		private Button cancelButton;
		private TableLayoutPanel tableLayoutPanel;
		private Panel controlTypePanel;
		private Panel valueTypePanel;
		private ComboBox controlTypeComboBox;
		private Label controlTypeLabel;
		private ComboBox valueTypeComboBox;
		private Label valueTypeLabel;
		private GroupBox controlSettingsGroupBox;
		private TabbedPropertySelector tabbedPropertySelector;
		private DxpHelpProvider helpProvider;

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyControlDialog"/> class.
		/// </summary>
		public PropertyControlDialog() {
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyControlDialog"/> class.
		/// </summary>
		/// <param name="propertyControl">The property control.</param>
		public PropertyControlDialog(PropertyControl propertyControl)
			: this() {
			this.propertyControl = propertyControl;
			
			dataManager = propertyControl.Context.GetService<DataManager>();
			var licenseManager = propertyControl.Context.GetService<LicenseManager>();
			var scriptService = propertyControl.Context.GetService<ScriptService>();
			// Editing data property scripts is allowed only when the license permits authoring
			// Python.
			tabbedPropertySelector.AllowDataPropertyScriptEditing = scriptService.MayAuthorPython(licenseManager);

			SetPropertySelectorOptions(this.propertyControl);
			tabbedPropertySelector.Init(dataManager);

			if (this.propertyControl.DataProperty != null) {
				// set property selector defaults from data property
				if (this.propertyControl.DataProperty.DataPropertyClass == DataPropertyClass.Column) {
					var column = this.propertyControl.DataProperty.GetOwningDataColumn();
					if (column != null)
						tabbedPropertySelector.ColumnName = column.Name;
				}
				if (this.propertyControl.DataProperty.DataPropertyClass == DataPropertyClass.Table) {
					var table = this.propertyControl.DataProperty.GetOwningDataTable();
					if (table != null)
						tabbedPropertySelector.DataTable = table;
				}
			}
			// With no property-derived table, the selector starts on the document's default table.
			if (tabbedPropertySelector.DataTable == null)
				tabbedPropertySelector.DataTable = dataManager.Tables.DefaultTableReference;

			// setup external event manager
			externalEventManager = new ExternalEventManager();

			var propertyChangeTrigger1 = Trigger.CreatePropertyTrigger(this.propertyControl, PropertyControl.PropertyNames.DataPropertyReference);
			externalEventManager.AddEventHandler(PropertyControlDataPropertyChanged, propertyChangeTrigger1);

			var propertyChangeTrigger2 = Trigger.CreatePropertyTrigger(this.propertyControl, PropertyControl.PropertyNames.ValueProvider);
			externalEventManager.AddEventHandler(PropertyControlValueProviderChanged, propertyChangeTrigger2);

			var propertyChangeTrigger3 = Trigger.CreatePropertyTrigger(this.propertyControl, PropertyControl.PropertyNames.RenderType);
			externalEventManager.AddEventHandler(PropertyControlRenderTypeChanged, propertyChangeTrigger3);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be
		/// disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			// Disposing the event manager releases the three property triggers, so changes to the
			// control no longer reach this dialog.
			if (disposing && externalEventManager != null) {
				externalEventManager.Dispose();
				externalEventManager = null;
			}

			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Called when the dialog is loading.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			if (DesignMode)
				return;

			// While isUpdating is set, the three selection handlers return at once, so filling the
			// combo boxes and the selector in code does not write back into the property control.
			isUpdating = true;

			PopulateControlTypeComboBox();
			PopulateValueTypeComboBox();
			LoadValueSettingsControl();

			if (propertyControl.DataProperty != null) {
				tabbedPropertySelector.SetSelectedManagedProperty(propertyControl.DataProperty);
				// This seeds the remembered type, so that clearing the selection and then picking
				// a property is judged against the property bound at load.
				lastSelectedDataType = propertyControl.DataProperty.Metadata.DataType;
			}
			else
				SetDefaultDataProperty();

			UpdateUi();

			// These handlers are attached only after the initial values are set, so the selections
			// made during load never raise them.
			tabbedPropertySelector.SelectedPropertyChanged += TabbedPropertySelectorSelectionChanged;
			valueTypeComboBox.SelectedValueChanged += ValueTypeComboBoxSelectedValueChanged;
			controlTypeComboBox.SelectedValueChanged += ControlTypeComboBoxSelectedValueChanged;

			tabbedPropertySelector.Select();
			isUpdating = false;
		}

		/// <summary>
		/// Create a value provider from the value type enumeration.
		/// </summary>
		/// <param name="valueType">The value type.</param>
		/// <returns>A value provider.</returns>
		private static ValueProvider CreateValueProviderFromValueType(ValueTypeEnum valueType) {
			// LabelSettings and TextBoxSettings give null, meaning the control has no value
			// provider. GetValueType maps that back through the render type.
			switch (valueType) {
				case ValueTypeEnum.ColumnSelection:
					return new ColumnNamesValueProvider();

				case ValueTypeEnum.ColumnValues:
					return new ColumnValuesProvider();

				case ValueTypeEnum.FixedValues: {
					// Fixed values and expressions share one provider class. Only
					// HasExpressionValues tells them apart, and GetValueType reads it back.
					return new FixedValuesProvider {HasExpressionValues = false};
				}

				case ValueTypeEnum.Expressions: {
					return new FixedValuesProvider {HasExpressionValues = true};
				}

				case ValueTypeEnum.NumericalRange:
					return new NumericalRangeValueProvider();

				default:
					return null;
			}
		}

		/// <summary>
		/// Gets the value type for the control.
		/// </summary>
		/// <param name="control">The control.</param>
		/// <returns>The value type.</returns>
		private static ValueTypeEnum GetValueType(PropertyControl control) {
			if (control.ValueProvider != null) {
				var valueProviderType = control.ValueProvider.GetType();
				// Exact type equality is used, so a subclass of one of these providers is not
				// recognised and falls through to the exception.
				if (valueProviderType == typeof (ColumnNamesValueProvider))
					return ValueTypeEnum.ColumnSelection;

				if (valueProviderType == typeof(ColumnValuesProvider))
					return ValueTypeEnum.ColumnValues;

				if (valueProviderType == typeof(FixedValuesProvider)) {
					if (((FixedValuesProvider) control.ValueProvider).HasExpressionValues)
						return ValueTypeEnum.Expressions;

					return ValueTypeEnum.FixedValues;
				}

				if (valueProviderType == typeof(NumericalRangeValueProvider))
					return ValueTypeEnum.NumericalRange;
			}
			else {
				if (control.RenderType == RenderType.Label)
					return ValueTypeEnum.LabelSettings;

				if ((control.RenderType == RenderType.TextBox) || (control.RenderType == RenderType.MultiLineTextBox))
					return ValueTypeEnum.TextBoxSettings;
			}

			// This is reached for a provider of an unlisted type, or for a null provider whose
			// render type is neither Label, TextBox nor MultiLineTextBox.
			throw ExceptionHelper.InvalidOperation("Cannot determine value type for the control of type '{0}'.", control.GetType().FullName);
		}

		/// <summary>
		/// Gets the value types supported by the control type.
		/// </summary>
		/// <param name="typeIdentifier">The type identifier.</param>
		/// <returns>The supported value types.</returns>
		private static IEnumerable<ValueTypeEnum> TypeIdentifierToValueTypes(TypeIdentifier typeIdentifier) {
			var valueTypes = new List<ValueTypeEnum>();

			if (HtmlTextAreaControlTypeIdentifiers.Label.Equals(typeIdentifier))
				valueTypes.Add(ValueTypeEnum.LabelSettings);
			else {
				if (HtmlTextAreaControlTypeIdentifiers.TextBox.Equals(typeIdentifier) ||
					HtmlTextAreaControlTypeIdentifiers.MultiLineTextBox.Equals(typeIdentifier))
					valueTypes.Add(ValueTypeEnum.TextBoxSettings);
				else {
					if (HtmlTextAreaControlTypeIdentifiers.ListBox.Equals(typeIdentifier) ||
						HtmlTextAreaControlTypeIdentifiers.MultiSelectListBox.Equals(typeIdentifier) ||
						HtmlTextAreaControlTypeIdentifiers.DropDown.Equals(typeIdentifier) ||
						HtmlTextAreaControlTypeIdentifiers.Slider.Equals(typeIdentifier)) {
						// The order matters, because SelectDefaultValueType picks index 0.
						// List-style controls therefore default to ColumnSelection.
						valueTypes.Add(ValueTypeEnum.ColumnSelection);
						valueTypes.Add(ValueTypeEnum.ColumnValues);
						valueTypes.Add(ValueTypeEnum.Expressions);
						valueTypes.Add(ValueTypeEnum.FixedValues);
						valueTypes.Add(ValueTypeEnum.NumericalRange);
					}
				}
			}

			return valueTypes;
		}

		/// <summary>
		/// Happens when selected value of control type combo box is changed.
		/// </summary>
		/// <param name="sender">The control type combo box.</param>
		/// <param name="e">The event arguments.</param>
		private void ControlTypeComboBoxSelectedValueChanged(object sender, EventArgs e) {
			if (isUpdating)
				return;

			var selectedItem = (TypeIdentifier)controlTypeComboBox.SelectedItem;
			// DataProperty is not valid if supported mode has changed.
			var prevSupportsMultiSelect = propertyControl.SupportsMultiSelect;
			propertyControl.RenderType = HtmlTextAreaControlTypeIdentifiers.TypeIdentifierToRenderType(selectedItem);
			if (propertyControl.SupportsMultiSelect != prevSupportsMultiSelect)
				propertyControl.DataProperty = null;

			PopulateValueTypeComboBox();
			SettingsControl settingsControl = GetSettingsControl();
			if (settingsControl != null)
				settingsControl.OnRenderTypeChanged(propertyControl.RenderType);
		}

		/// <summary>
		/// Disposes the settings control.
		/// </summary>
		private void DisposeSettingsControl() {
			SettingsControl settingsControl = GetSettingsControl();
			controlSettingsGroupBox.Controls.Clear();

			if (settingsControl != null) {
				settingsControl.SettingsChanged -= SettingsControlSettingsChanged;
				settingsControl.Dispose();
			}
		}

		/// <summary>
		/// Gets the settings control.
		/// </summary>
		/// <returns>The settings control.</returns>
		private SettingsControl GetSettingsControl() {
			SettingsControl settingsControl = null;
			// The group box is expected to hold at most one child, and that child is the active
			// settings control. An empty box yields null.
			if (controlSettingsGroupBox.Controls.Count > 0)
				settingsControl = controlSettingsGroupBox.Controls[0] as SettingsControl;
			return settingsControl;
		}

		/// <summary>
		/// Gets the first supported property.
		/// </summary>
		/// <param name="dataType">The required data type.</param>
		/// <param name="userEditable">True if user editable property.</param>
		/// <returns>The first supported property.</returns>
		private PropertyDisplayItem GetSupportedProperty(DataType dataType, bool userEditable) {
			PropertyDisplayItem property = null;
			// The first match in the selector's list order wins, and only properties that the data
			// manager can resolve are considered.
			foreach (var item in tabbedPropertySelector.Properties) {
				DataProperty dataProperty;
				if (dataManager.Properties.TryGetProperty(item.DataPropertyClass, item.Name, out dataProperty)) {
					if ((dataType == null) || (dataType == dataProperty.DataType)) {
						if (!userEditable || dataProperty.IsUserEditable) {
							if (propertyControl.SupportsDataType(dataProperty.DataType)) {
								property = item;
								break;
							}
						}
					}
				}
			}
			return property;
		}

		/// <summary>
		/// Gets the value type resource.
		/// </summary>
		/// <param name="valueType">The value type.</param>
		/// <returns>The resource string.</returns>
		private static string GetValueTypeResource(ValueTypeEnum valueType) {
			string valueTypeString = string.Empty;
			switch (valueType) {
				case ValueTypeEnum.ColumnSelection:
					valueTypeString = Resources.PropertyValue_ColumnSelection;
					break;

				case ValueTypeEnum.ColumnValues:
					valueTypeString = Resources.PropertyValue_UniqueValues;
					break;

				case ValueTypeEnum.FixedValues:
					valueTypeString = Resources.PropertyValue_FixedValues;
					break;

				case ValueTypeEnum.Expressions:
					valueTypeString = Resources.PropertyValue_Expressions;
					break;

				case ValueTypeEnum.NumericalRange:
					valueTypeString = Resources.PropertyValue_NumericalRange;
					break;
			}
			return valueTypeString;
		}

		/// <summary>
		/// Happens when help button is clicked.
		/// </summary>
		/// <param name="sender">The help button.</param>
		/// <param name="e">The event arguments.</param>
		private void HelpButtonClick(object sender, EventArgs e) {
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Is data property null or empty.
		/// </summary>
		/// <returns>True if data property is null or empty.</returns>
		private bool IsDataPropertyNullOrEmpty() {
			// Empty means no property, a null value, a list-valued property with zero items, or a
			// String property holding null or "".
			return propertyControl.DataProperty == null ||
				propertyControl.DataProperty.Value == null ||
				(propertyControl.DataProperty.Metadata.IsListValued ? ((IList) propertyControl.DataProperty.Value).Count == 0 : propertyControl.DataProperty.Metadata.DataType == DataType.String && string.IsNullOrEmpty((string)propertyControl.DataProperty.Value));
		}

		/// <summary>
		/// Is incompatible property types.
		/// </summary>
		/// <param name="newProperty">The new property.</param>
		/// <param name="oldProperty">The old property.</param>
		/// <returns>True if incompatible property types</returns>
		private bool IsIncompatiblePropertyTypes(ManagedDataProperty newProperty, ManagedDataProperty oldProperty) {
			// When nothing was selected before, the new property is compared with the data type
			// remembered when the selection was cleared. For example, going from a Real property
			// to no selection and then to a String property still counts as a type change.
			if (oldProperty == null && newProperty != null && lastSelectedDataType != null)
				return !newProperty.Metadata.DataType.Equals(lastSelectedDataType);

			if (newProperty == null)
				return false;

			if (oldProperty == null)
				return true;

			return !newProperty.Metadata.DataType.Equals(oldProperty.Metadata.DataType);
		}

		/// <summary>
		/// Loads the value settings control for the selected value type.
		/// </summary>
		private void LoadValueSettingsControl() {
			// This relies on PopulateValueTypeComboBox having selected an item, either the one
			// matching the current provider or the first one.
			var valueType = (ValueTypeItem)valueTypeComboBox.SelectedItem;
			SettingsControl newControl = null;
			SettingsControl oldControl = GetSettingsControl();
			switch (valueType.ValueType) {
				case ValueTypeEnum.LabelSettings: {
					var settingsControl = oldControl as FormatSettings;
					if (settingsControl == null)
						newControl = new FormatSettings(propertyControl);
					else
						settingsControl.PropertyControl = propertyControl;
					break;
				}

				case ValueTypeEnum.TextBoxSettings: {
					var settingsControl = oldControl as FormatSettings;
					if (settingsControl == null)
						newControl = new FormatSettings(propertyControl);
					else
						settingsControl.PropertyControl = propertyControl;
					break;
				}

				case ValueTypeEnum.ColumnSelection: {
					var settingsControl = oldControl as ColumnNamesValueProviderControl;
					if (settingsControl == null)
						newControl = settingsControl = new ColumnNamesValueProviderControl();
					// The cast holds because the selected value type was derived from the
					// provider's exact type in GetValueType, or the provider was created from it.
					settingsControl.ColumnControl = (ColumnNamesValueProvider) propertyControl.ValueProvider;
					break;
				}

				case ValueTypeEnum.ColumnValues: {
					var settingsControl = oldControl as ColumnValuesProviderControl;
					if (settingsControl == null)
						newControl = settingsControl = new ColumnValuesProviderControl();

					// Column values can be edited only if at least one table is not continuously
					// streaming. With no tables at all, Any is false and the control is disabled.
					settingsControl.Enabled = dataManager.Tables.Any(table => table.IsContinuousStreaming == false);
					settingsControl.ColumnValuesControl = (ColumnValuesProvider) propertyControl.ValueProvider;
					break;
				}

				case ValueTypeEnum.FixedValues:
				case ValueTypeEnum.Expressions: {
					var settingsControl = oldControl as FixedValuesProviderControl;
					if (settingsControl == null)
						newControl = settingsControl = new FixedValuesProviderControl();
					settingsControl.FixedValuesControl = (FixedValuesProvider) propertyControl.ValueProvider;
					break;
				}

				case ValueTypeEnum.NumericalRange: {
					var settingsControl = oldControl as NumericalRangeSettingsControl;
					if (settingsControl == null)
						newControl = settingsControl = new NumericalRangeSettingsControl();
					settingsControl.NumericalRangeValueProvider = (NumericalRangeValueProvider) propertyControl.ValueProvider;
					break;
				}

				default:
					DisposeSettingsControl();
					break;
			}
			if (newControl != null) {
				newControl.SettingsChanged += SettingsControlSettingsChanged;
				newControl.OnRenderTypeChanged(propertyControl.RenderType);
				newControl.Dock = DockStyle.Fill;

				// The old control is removed only after the new one has been wired up. This clears
				// the group box, so the new control becomes Controls[0], the only slot
				// GetSettingsControl reads.
				DisposeSettingsControl();
				controlSettingsGroupBox.Controls.Add(newControl);
			}
		}

		/// <summary>
		/// Happens when OK button is clicked.
		/// </summary>
		/// <param name="sender">The OK button.</param>
		/// <param name="e">The event arguments.</param>
		private void OkButtonClick(object sender, EventArgs e) {
			SettingsControl settingsControl = GetSettingsControl();
			if (settingsControl != null)
				settingsControl.Save();

			// Only these list-style render types get a default value on OK. Save runs first so the
			// provider's values are current.
			if (propertyControl.RenderType == RenderType.DropDown || propertyControl.RenderType == RenderType.ListBox || propertyControl.RenderType == RenderType.MultiSelectListBox)
				SetDefaultValueForListControls();
		}

		/// <summary>
		/// Populates the control type combo box.
		/// </summary>
		private void PopulateControlTypeComboBox() {
			controlTypeComboBox.Items.Clear();
			controlTypeComboBox.DisplayMember = "DisplayName";
			foreach (HtmlTextAreaControlFactory factory in dataManager.Context.GetService<HtmlTextAreaControlRegistry>().GetRegisteredFactories()) {
				// Only factories that produce a PropertyControl are offered. The current render
				// type is then mapped to its identifier for the initial selection.
				if (factory.ControlType == typeof(PropertyControl))
					controlTypeComboBox.Items.Add(factory.TypeId);
			}
			controlTypeComboBox.SelectedItem = HtmlTextAreaControlTypeIdentifiers.RenderTypeToTypeIdentifier(propertyControl.RenderType);
		}

		/// <summary>
		/// Populate data property list.
		/// </summary>
		private void PopulateDataPropertyList() {
			SetPropertySelectorOptions(propertyControl);
			tabbedPropertySelector.RefreshPropertyList();
		}

		/// <summary>
		/// Populates the value type combo box with supported value types for the selected control type.
		/// </summary>
		private void PopulateValueTypeComboBox() {
			var controlType = (TypeIdentifier) controlTypeComboBox.SelectedItem;

			valueTypeComboBox.Items.Clear();
			foreach (var valueType in TypeIdentifierToValueTypes(controlType))
				valueTypeComboBox.Items.Add(new ValueTypeItem(valueType, GetValueTypeResource(valueType)));

			var currentValueType = GetValueType(propertyControl);
			foreach (ValueTypeItem item in valueTypeComboBox.Items) {
				if (item.ValueType == currentValueType) {
					valueTypeComboBox.SelectedItem = item;
					break;
				}
			}
			if (valueTypeComboBox.SelectedItem == null)
				SelectDefaultValueType();
			UpdateUi();
		}

		/// <summary>
		/// Gets the preferred default data type.
		/// </summary>
		/// <param name="renderType">The render type.</param>
		/// <returns>The data type.</returns>
		private static DataType PreferredDefaultDataType(RenderType renderType) {
			// Render types not listed keep String as the preferred type.
			DataType dataType = DataType.String;
			switch (renderType) {
				case RenderType.Label:
					dataType = DataType.Real;
					break;

				case RenderType.TextBox:
					dataType = DataType.Real;
					break;

				case RenderType.MultiLineTextBox:
					dataType = DataType.String;
					break;

				case RenderType.ListBox:
					dataType = DataType.String;
					break;

				case RenderType.MultiSelectListBox:
					dataType = DataType.String;
					break;

				case RenderType.DropDown:
					dataType = DataType.String;
					break;

				case RenderType.Slider:
					dataType = DataType.String;
					break;

				case RenderType.CheckBox:
					dataType = DataType.Real;
					break;
			}
			return dataType;
		}

		/// <summary>
		/// Happens when the property control for this control has changed.
		/// </summary>
		private void PropertyControlDataPropertyChanged() {
			UpdateUi();
		}

		/// <summary>
		/// Happens when the render type for the control has changed.
		/// </summary>
		private void PropertyControlRenderTypeChanged() {
			isUpdating = true;

			// Populate data property list
			PopulateDataPropertyList();

			isUpdating = false;
		}

		/// <summary>
		/// Happens when the value provider for the control has changed.
		/// </summary>
		private void PropertyControlValueProviderChanged() {
			// The flag is set before the combo box is refilled, so the programmatic selection does
			// not create yet another value provider through ValueTypeComboBoxSelectedValueChanged.
			isUpdating = true;

			DisposeSettingsControl();
			PopulateValueTypeComboBox();
			LoadValueSettingsControl();
			PopulateDataPropertyList();
			isUpdating = false;
			// UpdateUi runs after the flag is cleared, so the OK button reflects the newly loaded
			// settings control.
			UpdateUi();
		}

		/// <summary>
		/// Selects the default value type.
		/// </summary>
		private void SelectDefaultValueType() {
			if (valueTypeComboBox.Items.Count > 0)
				valueTypeComboBox.SelectedIndex = 0;
		}

		/// <summary>
		/// Sets the default data property.
		/// </summary>
		private void SetDefaultDataProperty() {
			// Falls back in three steps: the preferred type among user-editable properties, then
			// any user-editable property, then any property at all. If none is found, nothing is
			// bound and OK stays disabled.
			DataType preferredDefaultDataType = PreferredDefaultDataType(propertyControl.RenderType);

			var defaultProperty = GetSupportedProperty(preferredDefaultDataType, true);

			if (defaultProperty == null)
				defaultProperty = GetSupportedProperty(null, true);

			if (defaultProperty == null)
				defaultProperty = GetSupportedProperty(null, false);

			if (defaultProperty != null) {
				propertyControl.DataProperty = tabbedPropertySelector.GetManagedDataProperty(defaultProperty.Name, defaultProperty.DataPropertyClass);
				tabbedPropertySelector.SelectedProperty = defaultProperty;
			}
		}

		/// <summary>
		/// Set the default value for list controls.
		/// </summary>
		private void SetDefaultValueForListControls() {
			if (!IsDataPropertyNullOrEmpty())
				return;

			// No default is forced when the provider offers a "none" choice, since leaving the
			// value empty is then a valid state.
			if (propertyControl.ValueProvider.IncludeNoneAlternative)
				return;

			object defaultValue = null;
			// Only the first value is taken. If the provider has no values, defaultValue stays
			// null and nothing is written.
			foreach (NameValuePair nameValuePair in propertyControl.ValueProvider.Values) {
				defaultValue = nameValuePair.Value;
				break;
			}

			if (defaultValue == null)
				return;

			// A list-valued property gets a one-item list rather than the bare value.
			if (propertyControl.DataProperty.Metadata.IsListValued) {
				IList list = new List<object>();
				list.Add(defaultValue);
				propertyControl.DataProperty.Value = list;
			}
			else
				propertyControl.DataProperty.Value = defaultValue;
		}

		/// <summary>
		/// Sets the property selector options.
		/// </summary>
		/// <param name="control">The control.</param>
		private void SetPropertySelectorOptions(PropertyControl control) {
			// Labels only display a value, so they may bind to any property, including read-only
			// and list-valued ones.
			if (control.RenderType == RenderType.Label) {
				tabbedPropertySelector.ShowOnlyUserEditable = false;
				tabbedPropertySelector.ShowSingleValued = true;
				tabbedPropertySelector.ShowListValued = true;
			}
			else {
				tabbedPropertySelector.ShowOnlyUserEditable = true;
				tabbedPropertySelector.ShowListValued = control.SupportsMultiSelect;
				tabbedPropertySelector.ShowSingleValued = !control.SupportsMultiSelect;
			}
		}

		/// <summary>
		/// Happens when the settings control values have changed.
		/// </summary>
		/// <param name="sender">The settings control.</param>
		/// <param name="e">The event arguments.</param>
		private void SettingsControlSettingsChanged(object sender, EventArgs e) {
			UpdateUi();
		}

		/// <summary>
		/// Happens when the selection has changed in the tabbed property selector.
		/// </summary>
		/// <param name="sender">The tabbed property selector.</param>
		/// <param name="e">The event arguments.</param>
		private void TabbedPropertySelectorSelectionChanged(object sender, EventArgs e) {

			if (isUpdating)
				return;

			ManagedDataProperty selectedProperty = tabbedPropertySelector.GetSelectedManagedDataProperty();

			ManagedDataProperty oldProperty = propertyControl.DataProperty;

			if (IsIncompatiblePropertyTypes(selectedProperty, oldProperty))
				SelectDefaultValueType();

			// This remembers the type of the property being deselected, so that
			// IsIncompatiblePropertyTypes can compare against it on the next selection.
			if (selectedProperty == null && oldProperty != null)
				lastSelectedDataType = oldProperty.Metadata.DataType;

			propertyControl.DataProperty = selectedProperty;
		}

		/// <summary>
		/// Update UI.
		/// </summary>
		private void UpdateUi() {
			// OK button is enabled if we have a data property whose data type is supported
			// and the settings are valid.
			bool okButtonEnabled = false;
			if (propertyControl.DataProperty != null) {
				okButtonEnabled = propertyControl.SupportsDataType(propertyControl.DataProperty.Metadata.DataType);
			}

			// Enable/disable controls as appropriate.
			controlSettingsGroupBox.Enabled = okButtonEnabled;
			// The value type choice is only offered when a property is bound and there is more
			// than one option. Label and text box controls have a single option.
			valueTypePanel.Enabled = propertyControl.DataProperty != null && valueTypeComboBox.Items.Count > 1;

			// Enable/disable OK button.
			SettingsControl settingsControl = GetSettingsControl();
			if (settingsControl != null)
				okButtonEnabled &= settingsControl.IsValid;
			okButton.Enabled = okButtonEnabled;
		}

		/// <summary>
		/// Happens when the selected value in the value type combo box has changed.
		/// </summary>
		/// <param name="sender">The value type combo box.</param>
		/// <param name="e">The event arguments.</param>
		private void ValueTypeComboBoxSelectedValueChanged(object sender, EventArgs e) {
			if (isUpdating)
				return;

			var valueType = (ValueTypeItem) valueTypeComboBox.SelectedItem;
			propertyControl.ValueProvider = CreateValueProviderFromValueType(valueType.ValueType);
		}

		/// <summary>
		/// Creates and lays out the dialog's controls.
		/// </summary>
		private void InitializeComponent() {
			var resources = new ComponentResourceManager(typeof(PropertyControlDialog));
			helpButton = new Button();
			okButton = new Button();
			cancelButton = new Button();
			valueTypeComboBox = new ComboBox();
			valueTypeLabel = new Label();
			tableLayoutPanel = new TableLayoutPanel();
			controlTypePanel = new Panel();
			controlTypeComboBox = new ComboBox();
			controlTypeLabel = new Label();
			valueTypePanel = new Panel();
			controlSettingsGroupBox = new GroupBox();
			tabbedPropertySelector = new TabbedPropertySelector();
			helpProvider = new DxpHelpProvider();
			tableLayoutPanel.SuspendLayout();
			controlTypePanel.SuspendLayout();
			valueTypePanel.SuspendLayout();
			SuspendLayout();

			// helpButton
			resources.ApplyResources(helpButton, "helpButton");
			helpButton.CausesValidation = false;
			helpButton.Name = "helpButton";
			helpButton.Click += HelpButtonClick;

			// okButton
			resources.ApplyResources(okButton, "okButton");
			okButton.DialogResult = DialogResult.OK;
			okButton.Name = "okButton";
			okButton.UseVisualStyleBackColor = true;
			okButton.Click += OkButtonClick;

			// cancelButton
			resources.ApplyResources(cancelButton, "cancelButton");
			cancelButton.CausesValidation = false;
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Name = "cancelButton";
			cancelButton.UseVisualStyleBackColor = true;

			// valueTypeComboBox
			resources.ApplyResources(valueTypeComboBox, "valueTypeComboBox");
			valueTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			valueTypeComboBox.FormattingEnabled = true;
			valueTypeComboBox.Name = "valueTypeComboBox";

			// valueTypeLabel
			resources.ApplyResources(valueTypeLabel, "valueTypeLabel");
			valueTypeLabel.Name = "valueTypeLabel";

			// tableLayoutPanel
			resources.ApplyResources(tableLayoutPanel, "tableLayoutPanel");
			tableLayoutPanel.Controls.Add(controlTypePanel, 0, 0);
			tableLayoutPanel.Controls.Add(valueTypePanel, 0, 2);
			tableLayoutPanel.Controls.Add(controlSettingsGroupBox, 0, 3);
			tableLayoutPanel.Controls.Add(tabbedPropertySelector, 0, 1);
			tableLayoutPanel.Name = "tableLayoutPanel";

			// controlTypePanel
			controlTypePanel.Controls.Add(controlTypeComboBox);
			controlTypePanel.Controls.Add(controlTypeLabel);
			resources.ApplyResources(controlTypePanel, "controlTypePanel");
			controlTypePanel.Name = "controlTypePanel";

			// controlTypeComboBox
			resources.ApplyResources(controlTypeComboBox, "controlTypeComboBox");
			controlTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			controlTypeComboBox.FormattingEnabled = true;
			controlTypeComboBox.Name = "controlTypeComboBox";

			// controlTypeLabel
			resources.ApplyResources(controlTypeLabel, "controlTypeLabel");
			controlTypeLabel.Name = "controlTypeLabel";

			// valueTypePanel
			valueTypePanel.Controls.Add(valueTypeComboBox);
			valueTypePanel.Controls.Add(valueTypeLabel);
			resources.ApplyResources(valueTypePanel, "valueTypePanel");
			valueTypePanel.Name = "valueTypePanel";

			// controlSettingsGroupBox
			resources.ApplyResources(controlSettingsGroupBox, "controlSettingsGroupBox");
			controlSettingsGroupBox.Name = "controlSettingsGroupBox";
			controlSettingsGroupBox.TabStop = false;

			// tabbedPropertySelector
			tabbedPropertySelector.DataTypeFilter = null;
			resources.ApplyResources(tabbedPropertySelector, "tabbedPropertySelector");
			tabbedPropertySelector.Name = "tabbedPropertySelector";
			tabbedPropertySelector.ShowListValued = false;

			// helpProvider
			resources.ApplyResources(helpProvider, "helpProvider");

			// PropertyControlDialog
			AcceptButton = okButton;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			Controls.Add(tableLayoutPanel);
			Controls.Add(cancelButton);
			Controls.Add(okButton);
			Controls.Add(helpButton);
			helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "PropertyControlDialog";
			helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			tableLayoutPanel.ResumeLayout(false);
			controlTypePanel.ResumeLayout(false);
			controlTypePanel.PerformLayout();
			valueTypePanel.ResumeLayout(false);
			valueTypePanel.PerformLayout();
			ResumeLayout(false);
		}

		/// <summary>
		/// Enumeration with value types.
		/// </summary>
		private enum ValueTypeEnum {
			ColumnSelection,
			ColumnValues,
			FixedValues,
			Expressions,
			NumericalRange,
			LabelSettings,
			TextBoxSettings,
		}

		/// <summary>
		/// Class that represents a value type item.
		/// </summary>
		private class ValueTypeItem {
			/// <summary>
			/// The display name.
			/// </summary>
			private readonly string displayName;

			/// <summary>
			/// Initializes a new instance of the <see cref="ValueTypeItem"/> class.
			/// </summary>
			/// <param name="valueType">The value type.</param>
			/// <param name="displayName">The display name.</param>
			public ValueTypeItem(ValueTypeEnum valueType, string displayName) {
				ValueType = valueType;
				this.displayName = displayName;
			}

			/// <summary>
			/// Gets the value type.
			/// </summary>
			public ValueTypeEnum ValueType { get; private set; }

			/// <summary>
			/// Returns the display name of the control type.
			/// </summary>
			/// <returns>Returns the display name of the control type.</returns>
			public override string ToString() {
				// The value type combo box sets no DisplayMember, so it shows this text.
				// LabelSettings and TextBoxSettings get an empty string from GetValueTypeResource.
				return displayName;
			}
		}
	}
}
