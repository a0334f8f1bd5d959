/*
 * Provides the task editor that lets a user choose a target data table and the library source that
 * replaces it, either an SBDF file or an information link with its filter parameters.
 * UpdateControlsCore rebuilds every control from the ReplaceDataTable model, and it runs again
 * after each edit and after every application DocumentChanged event. User actions write into the
 * shared model, either through SaveChangesAndNotify or by setting fields and calling
 * EditingContext.NotifyChange, and then call UpdateControls, so the model stays the only source of
 * what is shown. Browsing and offline messages depend on ConnectivityService.IsOnline.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Automation.Tasks.Views.Dialogs;
using Elteno.Dxp.Automation.Tasks.Views.Properties;
using Elteno.Dxp.Automation.Tasks.Views.SubControls;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Tasks.Views
{
	/// <summary>
	/// Editor control bound to one ReplaceDataTable model; the parameterless constructor leaves the
	/// model null, so any path that refreshes or edits needs the parameterized constructor.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ReplaceDataTableControl : BaseTasksControl
	{
		//*************************************************************************************
		#region Members

		private readonly ReplaceDataTable model;

		/// <summary>
		/// Container that owns the error provider; it is disposed in Dispose.
		/// </summary>
		private IContainer components;
		private Label dataTableLlabel;
		private TextBox sbdfPathTextBox;
		private Button sbdfBrowseButton;
		private ColumnHeader ParameterId;
		private ColumnHeader ColumnDataType;
		private ColumnHeader Expression;
		private ColumnHeader ValueList;
		private ListView informationLinkParametersListView;
		private Label informationLinkParametersLabel;
		private Button informationLinkEditParameterButton;
		private DataTableComboBox dataTableComboBox;
		private RadioButton sbdfRadioButton;
		private RadioButton informationLinkRadioButton;
		private TextBox informationLinkTextBox;
		private Button informationLinkBrowsButton;
		/// <summary>
		/// Shows per-radio-button messages such as offline, missing file or missing link, and the
		/// data table combo box's own error text on the label.
		/// </summary>
		private InformationErrorProvider errorProvider;
		private static readonly log4net.ILog Log = LogManager.GetLogger(typeof(ReplaceDataTableControl));
		#endregion

		//*************************************************************************************
		#region Constructors

		/// <summary>
		/// Specific default constructor for compatibility with the tasklistview
		/// </summary>
		internal ReplaceDataTableControl()
		{
			this.InitializeComponent();
			// Runs after InitializeComponent, so it overrides the designer's false and lets the
			// combo box also list external tables.
			this.dataTableComboBox.AddExternalTables = true;
		}

		/// <summary>
		/// Parameterized constructor
		/// </summary>
		public ReplaceDataTableControl(ReplaceDataTable model) : this()
		{
			this.model = model;
		}

		/// <summary>
		/// Updates the controls in the dialog.
		/// </summary>
		protected override void UpdateControlsCore()
		{
			base.UpdateControlsCore();

			// Fills the combo box and selects the model's table by id, passing the stored name for
			// display.
			this.dataTableComboBox.FillAndSet(this.EditingContext, new BaseComboBox<DataTableComboBox.DataTableInfo>.ComboBoxItem(new DataTableComboBox.DataTableInfo(this.model.TableId), this.model.TableName));
			this.errorProvider.SetError(this.dataTableLlabel, this.dataTableComboBox.GetErrorProviderText());

			ConnectivityService connectivityService = this.EditingContext.Application.GetService<ConnectivityService>();
			bool isOnline = connectivityService.IsOnline;

			// Browse buttons need both the matching source type and an online connection; the path
			// boxes follow only the source type.
			this.sbdfBrowseButton.Enabled = this.model.LibraryDataType == ReplaceDataTable.LibraryType.Sbdf && isOnline;
			this.sbdfPathTextBox.Enabled = this.model.LibraryDataType == ReplaceDataTable.LibraryType.Sbdf;

			this.informationLinkTextBox.Enabled = this.model.LibraryDataType == ReplaceDataTable.LibraryType.InformationLink;
			this.informationLinkBrowsButton.Enabled = this.model.LibraryDataType == ReplaceDataTable.LibraryType.InformationLink && isOnline;
			this.informationLinkParametersLabel.Enabled = this.model.LibraryDataType == ReplaceDataTable.LibraryType.InformationLink;
			this.informationLinkParametersListView.Enabled = this.model.LibraryDataType == ReplaceDataTable.LibraryType.InformationLink;
			// Always off after a refresh; only a selection change in the rebuilt list view turns
			// it back on.
			this.informationLinkEditParameterButton.Enabled = false;

			this.sbdfRadioButton.Checked = this.model.LibraryDataType == ReplaceDataTable.LibraryType.Sbdf;
			// The information link button is checked for every type other than Sbdf, so the pair
			// never shows both or neither checked.
			this.informationLinkRadioButton.Checked = !this.sbdfRadioButton.Checked;
			// Text, list rows and errors are reset before the branches below, so nothing from the
			// previous source type lingers.
			this.sbdfPathTextBox.Text = string.Empty;
			this.informationLinkTextBox.Text = string.Empty;
			this.informationLinkParametersListView.Items.Clear();
			this.errorProvider.SetError(this.sbdfRadioButton, null);
			this.errorProvider.SetError(this.informationLinkRadioButton, null);

			// When offline, both boxes show the offline text and both buttons get the info
			// message; the early return skips all library lookups.
			if (!isOnline)
			{
				this.sbdfPathTextBox.Text = Resources.Offline;
				this.informationLinkTextBox.Text = Resources.Offline;
				this.errorProvider.SetError(this.sbdfRadioButton, Resources.OfflineInfoText);
				this.errorProvider.SetError(this.informationLinkRadioButton, Resources.OfflineInfoText);
				return;
			}

			if (this.model.LibraryDataType == ReplaceDataTable.LibraryType.Sbdf)
			{
				// An empty Guid means no file chosen yet, which is reported as an error rather
				// than looked up.
				if (model.SbdfLibraryId != Guid.Empty)
				{
					LibraryItem sbdfFileItem = Common.GetLibraryItemFromId(this.EditingContext.Application, model.SbdfLibraryId, LibraryItemType.SbdfDataFile);
					var message = Localization.FormatInvariant(Resources.SbdfFileNotFound, model.SbdfLibraryId);
					// A failed lookup puts the same formatted not-found message, containing the
					// id, in the text box and on the radio button.
					sbdfPathTextBox.Text = sbdfFileItem != null ? sbdfFileItem.Path : message;
					errorProvider.SetError(this.sbdfRadioButton, sbdfFileItem != null ? null : message);
				}
				else
				{
					this.errorProvider.SetError(this.sbdfRadioButton, Resources.NoSbdfFileSelected);
				}
			}
			else if (this.model.LibraryDataType == ReplaceDataTable.LibraryType.InformationLink)
			{
				// Rows are rebuilt from model.Parameters in order, so row index equals parameter
				// index, which EditParameter relies on.
				informationLinkParametersListView.Items.Clear();
				if (model.InformationLinkId != Guid.Empty)
				{
					InformationLinkDescriptor informationModelElementDescriptor = ReplaceDataTable.TryGetInformationLinkDescriptor(model.InformationLinkId);
					var message = Localization.FormatInvariant(Resources.InformationLinkNotFound, model.InformationLinkId);
					this.informationLinkTextBox.Text = informationModelElementDescriptor != null ? informationModelElementDescriptor.Path : message;
					this.errorProvider.SetError(this.informationLinkRadioButton, informationModelElementDescriptor != null ? null : message);

					foreach (ReplaceDataTable.InformationLinkParameter parameter in model.Parameters)
					{
						List<string> strings = new List<string>();
						// The first column falls back to the column-not-found text when the link
						// is missing, the element is not found or its name is empty.
						string idText = Resources.ColumnNotFound;
						if (informationModelElementDescriptor != null)
						{
							InformationModelElementDescriptor id = informationModelElementDescriptor.GetReferencedElementDescriptor(parameter.ColumnId);

							if (id != null && !string.IsNullOrEmpty(id.Name))
							{
								idText = id.Name;
							}
						}
						strings.Add(idText);
						strings.Add(parameter.DataType.ToString());
						strings.Add(parameter.Expression);
						// The cast requires Values to be a List<object> at runtime;
						// InformationLinkBrowsButtonClick creates parameters that way. Values are
						// joined with CommonView.ListSeparator into the fourth column.
						List<string> values = CommonView.ConvertValueArrayToStringList(parameter.DataType, (List<object>)parameter.Values);
						strings.Add(string.Join(CommonView.ListSeparator, values.ToArray()));
						ListViewItem listViewItem = new ListViewItem(strings.ToArray());
						this.informationLinkParametersListView.Items.Add(listViewItem);
					}
				}
				else
				{
					this.errorProvider.SetError(this.informationLinkRadioButton, Resources.NoInformationLinkSelected);
				}
			}
			else
			{
				// Any library type beyond Sbdf and InformationLink throws here.
				throw new EnumNotImplementedException<ReplaceDataTable.LibraryType>(this.model.LibraryDataType);
			}
		}
		#endregion

		//*************************************************************************************
		#region Add/Remove Events

		/// <summary>
		/// Registers for events from the application.
		/// </summary>
		protected override void AddEventsCore()
		{
			base.AddEventsCore();
			// Refreshing on every document change keeps table names and library paths current.
			this.EditingContext.Application.DocumentChanged += this.OnDocumentChanged;
		}

		/// <summary>
		/// Unregisters for events from the application.
		/// </summary>
		protected override void RemoveEventsCore()
		{
			// EditingContext can be null by the time events are removed, so unsubscribing is
			// skipped then.
			if (this.EditingContext != null)
			{
				this.EditingContext.Application.DocumentChanged -= this.OnDocumentChanged;
			}
		}

		#endregion

		//*************************************************************************************
		#region private

		/// <summary>
		/// Event handler for when the document has changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
		{
			this.UpdateControls();
		}

		#endregion

		//*************************************************************************************
		#region Events

		/// <summary>
		/// SelectedIndexChanged event for the data table box
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DataTablesComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			var table = this.dataTableComboBox.SelectedItem;

			// Ignores changes raised while IsUpdating is set, as when UpdateControlsCore fills the
			// combo box, and selections without table data.
			if (this.IsUpdating || table == null || table.Data == null)
			{
				return;
			}

			this.SaveChangesAndNotify<ReplaceDataTable>(this.model, m =>
			{
				m.TableId = table.Data.Id;
				m.TableName = table.Name;
			});

			this.UpdateControls();
		}

		/// <summary>
		/// Event handler for the load type change radio buttons
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ReplaceRadioButtonCheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			// Both radio buttons share this handler; the type is read from the SBDF button alone,
			// whichever button raised the event.
			ReplaceDataTable.LibraryType libraryDataType = (this.sbdfRadioButton.Checked ? ReplaceDataTable.LibraryType.Sbdf : ReplaceDataTable.LibraryType.InformationLink);
			this.SaveChangesAndNotify<ReplaceDataTable>(this.model, m => { m.LibraryDataType = libraryDataType; });
			this.UpdateControls();
		}

		/// <summary>
		/// Event handler for the load type tab stop radio buttons
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ReplaceRadioButtonTabStopChanged(object sender, EventArgs e)
		{
			RadioButton radioButton = ((RadioButton)sender);
			// Whenever TabStop changes it is forced back to true, so both radio buttons stay
			// reachable with the Tab key.
			radioButton.TabStop = true;
		}

		/// <summary>
		/// Event handler for the Sbdf browse files button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SbdfBrowseButtonClick(object sender, EventArgs e)
		{
			// Does nothing without an editing context or when offline, matching the disabled
			// button state.
			if (this.EditingContext == null ||
				!this.EditingContext.Application.GetService<ConnectivityService>().IsOnline)
			{
				return;
			}

			LibraryItem item = this.BrowsForLibraryItem(model.SbdfLibraryId, LibraryItemType.SbdfDataFile);
			if (item == null)
			{
				ReplaceDataTableControl.Log.Debug("User canceled selecting sbdf file.");
				return;
			}

			// Picking a file also switches the source type to Sbdf; the model is set directly and
			// the change announced through NotifyChange.
			this.model.LibraryDataType = ReplaceDataTable.LibraryType.Sbdf;
			this.model.SbdfLibraryId = item.Id;
			this.EditingContext.NotifyChange();
			this.UpdateControls();
		}

		/// <summary>
		/// Event handler for the Information Link button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void InformationLinkBrowsButtonClick(object sender, EventArgs e)
		{
			if (this.EditingContext == null ||
				!this.EditingContext.Application.GetService<ConnectivityService>().IsOnline)
			{
				return;
			}

			LibraryItem item = this.BrowsForLibraryItem(model.InformationLinkId, LibraryItemType.InformationLink);
			if (item == null)
			{
				ReplaceDataTableControl.Log.Debug("User canceled selecting IL.");
				return;
			}

			// The chosen item is resolved to a descriptor; if that fails the error is logged and
			// the model stays unchanged.
			InformationLinkDescriptor informationLinkDescriptor = ReplaceDataTable.TryGetInformationLinkDescriptor(item.Id);
			if (informationLinkDescriptor == null)
			{
				ReplaceDataTableControl.Log.Error("IL link was not found.");
				return;
			}

			this.model.LibraryDataType = ReplaceDataTable.LibraryType.InformationLink;
			this.model.InformationLinkId = informationLinkDescriptor.Identifier;
			// Existing parameters are replaced by the link's filter parameters; null entries are
			// skipped and a null value list becomes an empty List<object>.
			this.model.Parameters.Clear();

			foreach (InformationLinkParameter iParameter in informationLinkDescriptor.FilterParameters)
			{
				if (iParameter == null)
				{
					continue;
				}

				ExternalDataType dataType = iParameter.ExternalDataType;
				List<object> values = new List<object>();
				if (iParameter.Values != null)
				{
					values.AddRange(iParameter.Values);
				}

				ReplaceDataTable.InformationLinkParameter parameter = new ReplaceDataTable.InformationLinkParameter(iParameter.ElementIdentifier, dataType, iParameter.Expression, values);
				this.model.Parameters.Add(parameter);
			}

			this.EditingContext.NotifyChange();
			this.UpdateControls();
		}

		/// <summary>
		/// Preselects the current item when its id is not empty; callers treat a null result as a
		/// cancelled dialog.
		/// </summary>
		private LibraryItem BrowsForLibraryItem(Guid libraryIdCurrent, LibraryItemType libraryItemType)
		{
			LibraryItem libraryItem = null;
			if (libraryIdCurrent != Guid.Empty)
			{
				libraryItem = Common.GetLibraryItemFromId(this.EditingContext.Application, libraryIdCurrent, libraryItemType);
			}

			return CommonView.BrowseForLibraryItem(this, libraryItemType, libraryItem, this.EditingContext.Application);
		}

		/// <summary>
		/// Event handler for the parameter edit button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void EditParameterButtonClick(object sender, EventArgs e)
		{
			this.EditParameter();
		}

		/// <summary>
		/// Double Click event for the parameters list view
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ParametersListViewMouseDoubleClick(object sender, MouseEventArgs e)
		{
			this.EditParameter();
		}

		/// <summary>
		/// Selected index changed event for the parameters list view
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ParametersListViewSelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			bool selected = this.informationLinkParametersListView.SelectedIndices.Count > 0;

			// Editing is allowed only with a selected row while the information link source is
			// active.
			this.informationLinkEditParameterButton.Enabled = selected && this.model.LibraryDataType == ReplaceDataTable.LibraryType.InformationLink;
		}

		private void EditParameter()
		{
			if (this.informationLinkParametersListView.SelectedIndices.Count <= 0)
			{
				return;
			}

			// MultiSelect is false, so the first selected index is the only one.
			int index = this.informationLinkParametersListView.SelectedIndices[0];
			// Guards against a row index beyond the model's parameter list.
			if (index < this.model.Parameters.Count)
			{
				// The dialog edits a clone, so cancelling leaves the model untouched; only OK
				// writes the clone back at the same index.
				ReplaceDataTable.InformationLinkParameter parameter = this.model.Parameters[index].Clone();
				// The dialog title uses the first column text, which may be the column-not-found
				// fallback.
				string facetName = this.informationLinkParametersListView.SelectedItems[0].SubItems[0].Text;
				using (InformationLinkParametersDialog parametersDialog = new InformationLinkParametersDialog(parameter, this.EditingContext.ShowGuidFields, facetName))
				{
					if (parametersDialog.ShowDialog(this) == DialogResult.OK)
					{
						// Skips saving if a refresh is in progress when the dialog closes.
						if (!this.IsUpdating)
						{
							SaveChangesAndNotify<ReplaceDataTable>(this.model, model => { model.Parameters[index] = parameter; });
							UpdateControls();
						}
					}
				}
			}
		}
		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only managed disposal releases the components container; the base class handles the
			// rest.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Method to initialize the components of the control.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReplaceDataTableControl));
			dataTableLlabel = new Label();
			sbdfPathTextBox = new TextBox();
			sbdfBrowseButton = new Button();
			ParameterId = new ColumnHeader();
			ColumnDataType = new ColumnHeader();
			Expression = new ColumnHeader();
			ValueList = new ColumnHeader();
			informationLinkParametersListView = new ListView();
			informationLinkParametersLabel = new Label();
			informationLinkEditParameterButton = new Button();
			dataTableComboBox = new DataTableComboBox();
			sbdfRadioButton = new RadioButton();
			informationLinkRadioButton = new RadioButton();
			informationLinkTextBox = new TextBox();
			informationLinkBrowsButton = new Button();
			errorProvider = new InformationErrorProvider(components);
			((ISupportInitialize)(this.errorProvider)).BeginInit();
			SuspendLayout();
			// 
			// dataTableLlabel
			// 
			resources.ApplyResources(dataTableLlabel, "dataTableLlabel");
			dataTableLlabel.Name = "dataTableLlabel";
			// 
			// sbdfPathTextBox
			// 
			resources.ApplyResources(sbdfPathTextBox, "sbdfPathTextBox");
			sbdfPathTextBox.Name = "sbdfPathTextBox";
			sbdfPathTextBox.ReadOnly = true;
			// 
			// sbdfBrowseButton
			// 
			resources.ApplyResources(sbdfBrowseButton, "sbdfBrowseButton");
			sbdfBrowseButton.Name = "sbdfBrowseButton";
			sbdfBrowseButton.UseVisualStyleBackColor = true;
			sbdfBrowseButton.Click += new EventHandler(this.SbdfBrowseButtonClick);
			// 
			// ParameterId
			// 
			resources.ApplyResources(ParameterId, "ParameterId");
			// 
			// ColumnDataType
			// 
			resources.ApplyResources(ColumnDataType, "ColumnDataType");
			// 
			// Expression
			// 
			resources.ApplyResources(Expression, "Expression");
			// 
			// ValueList
			// 
			resources.ApplyResources(ValueList, "ValueList");
			// 
			// informationLinkParametersListView
			// 
			resources.ApplyResources(informationLinkParametersListView, "informationLinkParametersListView");
			informationLinkParametersListView.Columns.AddRange(new ColumnHeader[] {
            ParameterId,
            ColumnDataType,
            Expression,
            ValueList});
			informationLinkParametersListView.FullRowSelect = true;
			informationLinkParametersListView.MultiSelect = false;
			informationLinkParametersListView.Name = "informationLinkParametersListView";
			informationLinkParametersListView.UseCompatibleStateImageBehavior = false;
			informationLinkParametersListView.View = System.Windows.Forms.View.Details;
			informationLinkParametersListView.SelectedIndexChanged += new EventHandler(this.ParametersListViewSelectedIndexChanged);
			informationLinkParametersListView.MouseDoubleClick += new MouseEventHandler(this.ParametersListViewMouseDoubleClick);
			// 
			// informationLinkParametersLabel
			// 
			resources.ApplyResources(informationLinkParametersLabel, "informationLinkParametersLabel");
			informationLinkParametersLabel.Name = "informationLinkParametersLabel";
			// 
			// informationLinkEditParameterButton
			// 
			resources.ApplyResources(informationLinkEditParameterButton, "informationLinkEditParameterButton");
			informationLinkEditParameterButton.Name = "informationLinkEditParameterButton";
			informationLinkEditParameterButton.UseVisualStyleBackColor = true;
			informationLinkEditParameterButton.Click += new EventHandler(this.EditParameterButtonClick);
			// 
			// dataTableComboBox
			// 
			this.dataTableComboBox.AddExternalTables = false;
			resources.ApplyResources(dataTableComboBox, "dataTableComboBox");
			dataTableComboBox.DisplayMember = "DisplayName";
			dataTableComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			dataTableComboBox.FormattingEnabled = true;
			dataTableComboBox.Name = "dataTableComboBox";
			dataTableComboBox.SelectedIndexChanged += new EventHandler(this.DataTablesComboBoxSelectedIndexChanged);
			// 
			// sbdfRadioButton
			// 
			resources.ApplyResources(sbdfRadioButton, "sbdfRadioButton");
			sbdfRadioButton.Name = "sbdfRadioButton";
			sbdfRadioButton.TabStop = true;
			sbdfRadioButton.UseVisualStyleBackColor = true;
			sbdfRadioButton.CheckedChanged += new EventHandler(this.ReplaceRadioButtonCheckedChanged);
			sbdfRadioButton.TabStopChanged += new EventHandler(this.ReplaceRadioButtonTabStopChanged);
			// 
			// informationLinkRadioButton
			// 
			resources.ApplyResources(informationLinkRadioButton, "informationLinkRadioButton");
			informationLinkRadioButton.Name = "informationLinkRadioButton";
			informationLinkRadioButton.TabStop = true;
			informationLinkRadioButton.UseVisualStyleBackColor = true;
			informationLinkRadioButton.CheckedChanged += new EventHandler(this.ReplaceRadioButtonCheckedChanged);
			informationLinkRadioButton.TabStopChanged += new EventHandler(this.ReplaceRadioButtonTabStopChanged);
			// 
			// informationLinkTextBox
			// 
			resources.ApplyResources(informationLinkTextBox, "informationLinkTextBox");
			informationLinkTextBox.Name = "informationLinkTextBox";
			informationLinkTextBox.ReadOnly = true;
			// 
			// informationLinkBrowsButton
			// 
			resources.ApplyResources(informationLinkBrowsButton, "informationLinkBrowsButton");
			informationLinkBrowsButton.Name = "informationLinkBrowsButton";
			informationLinkBrowsButton.UseVisualStyleBackColor = true;
			informationLinkBrowsButton.Click += new EventHandler(this.InformationLinkBrowsButtonClick);
			// 
			// errorProvider
			// 
			errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			errorProvider.ContainerControl = this;
			resources.ApplyResources(errorProvider, "errorProvider");
			// 
			// ReplaceDataTableControl
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(this.informationLinkRadioButton);
			Controls.Add(this.sbdfRadioButton);
			Controls.Add(this.dataTableComboBox);
			Controls.Add(this.informationLinkEditParameterButton);
			Controls.Add(this.informationLinkParametersLabel);
			Controls.Add(this.informationLinkParametersListView);
			Controls.Add(this.informationLinkBrowsButton);
			Controls.Add(this.sbdfBrowseButton);
			Controls.Add(this.informationLinkTextBox);
			Controls.Add(this.sbdfPathTextBox);
			Controls.Add(this.dataTableLlabel);
			Name = "ReplaceDataTableControl";
			((ISupportInitialize)(this.errorProvider)).EndInit();
			ResumeLayout(false);
			PerformLayout();

		}
		#endregion
	}
}
