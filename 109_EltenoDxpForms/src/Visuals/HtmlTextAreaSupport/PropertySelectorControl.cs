using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Data.DataProperties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport {
	
	/// <summary>
	/// Internal Only.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed partial class PropertySelectorControl : UserControl {
		private DataPropertyClass dataPropertyClass;
		private Elteno.Dxp.Framework.DocumentModel.DocumentNode documentContext;
		private bool showScriptButton;

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertySelectorControl"/> class.
		/// </summary>
		public PropertySelectorControl() {
			InitializeComponent();
			// Subscriptions to the inner selector are made on Load, not here, so selection changes
			// before Load do not reach SelectionChanged or update the buttons.
			Load += PropertySelectorControlLoad;
		}

		/// <summary>
		/// Occurs when a property is double-clicked.
		/// </summary>
		public event EventHandler<EventArgs> PropertySelectDoubleClick;

		/// <summary>
		/// Occurs when the selection is changed.
		/// </summary>
		public event EventHandler<EventArgs> SelectionChanged;

		/// <summary>
		/// Gets or sets the name of the column for which we show data properties
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ColumnName {
			get => propertySelector.ColumnName;
			set => propertySelector.ColumnName = value;
		}

		/// <summary>
		/// Gets or sets the data table.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public DataTable DataTable {
			get => (DataTable)propertySelector.DataTable;
			set => propertySelector.DataTable = value;
		}

		/// <summary>
		/// Gets the options.
		/// </summary>
		/// <value>The options.</value>
		public PropertySelector.ControlOptions Options => propertySelector.Options;

		/// <summary>
		/// Gets the properties.
		/// </summary>
		/// <value>The properties.</value>
		public IList<PropertySelector.PropertyDisplayItem> Properties => propertySelector.Properties;

		/// <summary>
		/// Gets or sets the selected property.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PropertySelector.PropertyDisplayItem SelectedProperty {
			get => propertySelector.SelectedProperty;
			set => propertySelector.SelectedProperty = value;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the script edit button should be available.
		/// </summary>
		/// <value>
		/// <c>true</c> if the script edit button should be available; otherwise, <c>false</c>.
		/// </value>
		public bool ShowScriptButton {
			get => showScriptButton;
			set => showScriptButton = value;
		}

		/// <summary>
		/// Gets the managed data property for the given property and data class.
		/// </summary>
		/// <param name="name">The property name.</param>
		/// <param name="propertyClass">The property class.</param>
		/// <returns>The managed property.</returns>
		public ManagedDataProperty GetManagedDataProperty(string name, DataPropertyClass propertyClass) {
			// Returns null when the class needs a table or column that is not set, or for any
			// class value not listed here.
			ManagedDataProperty result = null;
			switch (propertyClass) {
				case DataPropertyClass.Document:
					// Uses the context given to Init, so Init must run before a document-level
					// lookup.
					result = documentContext.Context.GetService<Document>().DataPropertyContainer.GetManagedDataProperty(name);
					break;
				case DataPropertyClass.Column:
					if (DataTable != null && !String.IsNullOrEmpty(ColumnName)) {
						result = DataTable.Columns[ColumnName].DataPropertyContainer.GetManagedDataProperty(name);
					}
					break;
				case DataPropertyClass.Table:
					if (DataTable != null) {
						result = DataTable.DataPropertyContainer.GetManagedDataProperty(name);
					}
					break;
			}
			return result;
		}


		/// <summary>
		/// Initializes the specified context.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="propertyClass">The property class.</param>
		public void Init(Elteno.Dxp.Framework.DocumentModel.DocumentNode context, DataPropertyClass propertyClass) {
			documentContext = context;
			dataPropertyClass = propertyClass;
			propertySelector.Init(context);
			propertySelector.RefreshPropertyList();
			IList<PropertySelector.PropertyDisplayItem> ls = propertySelector.Properties;
			// Selects the first property so the buttons start out matching a real selection. An
			// empty list leaves nothing selected.
			if (ls.Count > 0) {
				propertySelector.SelectedProperty = ls[0];
			}
			// Init may run before Load, so the buttons are set here and again when Load fires.
			SetButtonsEnabledStatus();
		}


		/// <summary>
		/// Refreshes the property list.
		/// </summary>
		public void RefreshPropertyList() {
			propertySelector.RefreshPropertyList();
		}

		
		private void AddPropertyButtonClick(object sender, EventArgs e) {
			propertySelector.AddNewProperty(dataPropertyClass);
		}


		private void EditPropertyButtonClick(object sender, EventArgs e) {
			// Editing acts only on exactly one selected property. With zero or several selected,
			// the click does nothing.
			if (propertySelector.SelectedProperties.Count == 1) {
				//Edit single property dialog
				propertySelector.EditSelectedProperty();
			}
		}


		private void PropertySelectorControlLoad(object sender, EventArgs e) {
			SetButtonsEnabledStatus();
			propertySelector.SelectionChanged += PropertySelectorSelectionChanged;
			propertySelector.PropertySelectDoubleClick += PropertySelectorPropertySelectDoubleClick;
		}

		private void PropertySelectorPropertySelectDoubleClick(object sender, EventArgs e) {
			if (PropertySelectDoubleClick != null) {
				PropertySelectDoubleClick(sender, e);
			}
		}

		private void PropertySelectorSelectionChanged(object sender, EventArgs e) {
			// Button states are refreshed before the event is forwarded, so handlers see them
			// already updated.
			SetButtonsEnabledStatus();
			if (SelectionChanged != null) {
				SelectionChanged(sender, e);
			}
		}

		private void RemovePropertyButtonClick(object sender, EventArgs e) {
			if (propertySelector.IsDeleteAllowed()) {
				propertySelector.DeleteSelectedProperties();
			}
		}

		private void ScriptButtonClick(object sender, EventArgs e) {
			var property = propertySelector.SelectedProperty;
			if (property == null) {
				return;
			}

			// Always looks in the document container. This matches SetButtonsEnabledStatus, which
			// shows the script button only for the Document class.
			var document = documentContext.Context.GetService<Document>();
			var managedProperty = document.DataPropertyContainer.GetManagedDataProperty(property.Name);
			using (var dialog = new ScriptEventHandlerDialog(document.ScriptManager, managedProperty)) {
				// The transaction is opened before the dialog is shown, so every script change
				// made in the dialog is kept or undone as one unit, depending on OK or Cancel.
				using (var transaction =((DocumentNode)document.ScriptManager).BeginAggregatedTransaction("Edit script details")) {
					if (dialog.ShowDialog(this) == DialogResult.OK) {
						transaction.Commit();
						// The list is refreshed only after commit, so it shows the saved script
						// state.
						propertySelector.RefreshPropertyList();
					} else {
						transaction.Rollback();
					}
				}
			}
		}


		private void SetButtonsEnabledStatus() {
			PropertySelector.PropertyDisplayItem currentProperty = propertySelector.SelectedProperty;
			editPropertyButton.Enabled = currentProperty != null && propertySelector.IsEditPropertyEnabled();
			removePropertyButton.Enabled = propertySelector.IsDeleteAllowed();
			// Visibility and enabled state are set separately. A hidden button can still be
			// enabled.
			scriptButton.Visible = showScriptButton && dataPropertyClass == DataPropertyClass.Document;
			// Implicitly defined properties cannot take a script.
			scriptButton.Enabled = currentProperty != null && !(currentProperty.DataProperty is ImplicitlyDefinedDataProperty);
		}
	}
}
