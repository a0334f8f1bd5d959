/*
 * Hosts a dialog for creating, opening, importing, editing, saving, exporting and running data
 * function definitions. The service type combo box holds one FunctionDefinitionModel per usable
 * executor, and the selected model drives every action. AddProviderControl swaps in an
 * executor-specific settings view, and that view's UIChanged event marks the form dirty. The
 * isDirty flag, set only through SetDirty, feeds SetSaveButtonsEnabledState and
 * UpdateRunButtonState, and AllowUserToSaveOrCancel checks it before New, Open and closing. The
 * owner-drawn icon combo box reads from a shared SVG cache and writes the chosen category or
 * custom icon into the selected model, while connectivity changes toggle the library-backed Open
 * and Save actions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.Properties;
using static Elteno.Dxp.Web.Actions.Services;
using Elteno.Dxp.Forms.Application.Library.LibraryOpenSave;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.Data;
using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;
using Panel = System.Windows.Forms.Panel;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	internal class FunctionRegisterForm : Form
	{
		/// <summary>
		/// Edge length in pixels of every rendered icon; it is used both when rasterizing through
		/// the cache and when laying out icon and text in each owner-drawn combo row.
		/// </summary>
		private const int IconSize = 24;
		/// <summary>
		/// Static, so rendered icons are shared across form instances; entries are keyed by a
		/// category's relative icon path or, for a custom icon, by a generated Guid string.
		/// </summary>
		private static readonly SvgIconCache iconCache = new SvgIconCache();

		private readonly AnalysisApplication context;
		/// <summary>
		/// Persisted preferences holding the recently opened library ids and the last chosen
		/// executor type name; each change to them here is followed by Save.
		/// </summary>
		private readonly RecentlyUsedFunctionDefinitionsSettings recentFunctionDefinitionsSettings;
		private readonly ConnectivityService connectivityService;
		private readonly LicenseManager licenseManager;
		private readonly LibraryManager libraryManager;
		private readonly InternalInformationModelManager informationModelManager;
		private readonly PreferenceManager preferenceManager;
		/// <summary>
		/// True once settings, script or icon change after a new, open or successful save; it gates
		/// the Save button and the unsaved-changes prompt.
		/// </summary>
		private bool isDirty;
		/// <summary>
		/// Set after a Run is accepted and never cleared here; it switches the unsaved-changes
		/// prompt to the embed-specific message.
		/// </summary>
		private bool isEmbedded;

		private IContainer components;
		private Label typeLabel;
		private ComboBox ServiceTypeComboBox;
		private Panel ServiceSettingsPanel;
		private Button helpButton;
		private Button CloseButton;
		private ToolStrip toolStrip1;
		private ToolStripButton NewFunctionToolStripButton;
		private ToolStripButton SaveToolStripButton;
		private ToolStripButton SaveAsToolStripButton;
		private Label nameLabel;
		private TextBox NameTextBox;
		private DxpHelpProvider helpProvider;
		private ToolStripButton RunToolStripButton;
		private ToolStripSplitButton OpenToolStripButton;
		private ToolStripButton ImportToolStripButton;
		private ToolStripButton ExportToolStripButton;
		private Panel errorProviderPanel;
		private ErrorProvider errorProvider;
		private Label iconLabel;
		private ComboBox iconComboBox;

		/// <summary>
		/// Services are fetched before the combo boxes are populated because
		/// PopulateServiceTypeComboBox reads connectivity, preferences and recent settings. The
		/// selection handlers wired in InitializeComponent also fire during population and use the
		/// license manager and connectivity service.
		/// </summary>
		public FunctionRegisterForm(AnalysisApplication context) : this()
		{
			this.toolStrip1.Renderer = new Components.DialogToolStripRenderer();

			this.context = context;
			this.connectivityService = this.context.GetService<ConnectivityService>();
			// Detached in Dispose so the longer-lived service stops calling into a disposed form.
			this.connectivityService.ServerAvailabilityChanged += this.ConnectivityServiceOnServerAvailabilityChanged;

			this.licenseManager = this.context.GetService<LicenseManager>();

			this.libraryManager = this.context.GetService<LibraryManager>();
			this.informationModelManager = this.context.GetService<Elteno.Dxp.Data.InformationModel.InternalInformationModelManager>();

			this.isEmbedded = false;
			this.preferenceManager = this.context.GetService<PreferenceManager>();
			this.recentFunctionDefinitionsSettings = this.preferenceManager.GetPreference<RecentlyUsedFunctionDefinitionsSettings>();

			// A document appearing or going away changes whether Run can be enabled, because some
			// models need a document.
			this.context.DocumentChanged += Context_DocumentChanged;

			this.PopulateServiceTypeComboBox();
			this.PopulateIconComboBox();

			// Opening reads from the library, so it is offered only while the server is reachable;
			// ConnectivityServiceOnServerAvailabilityChanged keeps this in step afterwards.
			this.OpenToolStripButton.Enabled = this.connectivityService.IsOnline;

			// PopulateIconComboBox selects its first item, which runs
			// IconComboBoxSelectedIndexChanged and marks the form dirty; this resets the flag so a
			// fresh form starts clean and computes the initial button states.
			this.SetDirty(isDirty: false);

			Icon = Properties.Resources.Application;
		}

		// This is only used by the designer.
		private FunctionRegisterForm()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// True when at least one executor passed the filters in PopulateServiceTypeComboBox; false
		/// leaves SelectedModel null.
		/// </summary>
		public bool HasExecutors
		{
			get
			{
				return this.ServiceTypeComboBox.Items.Count > 0;
			}
		}

		/// <summary>
		/// Loads a duplicate of an existing definition. The builder clears the library identifier
		/// so the copy counts as unsaved and wraps the display name in localized prepend and append
		/// text. It stops before touching the form if the registry cannot model the type, and the
		/// name is still written when no combo item has that type.
		/// </summary>
		internal void PrefillCopy(DataFunctionDefinition dataFunctionDefinition)
		{
			DataFunctionDefinition copyDataFunctionDefinition = new DataFunctionDefinitionBuilder(dataFunctionDefinition)
			{
				LibraryIdentifier = Guid.Empty,
				DisplayName = Localization.Format(Properties.Resources.DataFunctionCopyDisplayNameSpec, Properties.Resources.DataFunctionCopyDisplayNamePrependText, dataFunctionDefinition.DisplayName, Properties.Resources.DataFunctionCopyDisplayNameAppendText)
			}
			.Build();
			if (!this.ServiceTypeExists(copyDataFunctionDefinition.ServiceType))
			{
				return;
			}

			this.NameTextBox.Text = copyDataFunctionDefinition.DisplayName;

			FunctionDefinitionModel functionDefinitionModel = null;
			// Matching by ServiceType reuses the model already in the list; selecting it fires the
			// type-change handler before OpenFunctionDefinition loads the copy into it.
			foreach (object item in this.ServiceTypeComboBox.Items)
			{
				FunctionDefinitionModel model = item as FunctionDefinitionModel;
				if (model.ServiceType == copyDataFunctionDefinition.ServiceType)
				{
					this.ServiceTypeComboBox.SelectedItem = item;
					functionDefinitionModel = model;
					break;
				}
			}

			if (functionDefinitionModel == null)
			{
				return;
			}

			this.OpenFunctionDefinition(functionDefinitionModel, copyDataFunctionDefinition);
		}

		/// <summary>
		/// Unhooks the application and connectivity events, which outlive the form, so they no
		/// longer reach it after disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}

				if (this.context != null)
				{
					this.context.DocumentChanged -= Context_DocumentChanged;
				}

				if (this.connectivityService != null)
				{
					this.connectivityService.ServerAvailabilityChanged -= this.ConnectivityServiceOnServerAvailabilityChanged;
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Rebuilds the recent-items drop-down each time it opens. Each stored id is looked up in
		/// the library, and a found entry becomes a menu item numbered with an access key (&amp;1,
		/// &amp;2, ...), tagged with its id and given its path as the tooltip. Ids with no entry
		/// are removed from the settings, and the position counter advances only for found entries,
		/// so numbering has no gaps. While offline the list stays empty.
		/// </summary>
		private void PopulateOpenToolStripButton()
		{
			this.OpenToolStripButton.DropDown.Items.Clear();
			this.OpenToolStripButton.DropDown.ResumeLayout();
			if (this.connectivityService.IsOnline)
			{
				int position = 1;
				foreach (Guid item in this.recentFunctionDefinitionsSettings.RecentFunctionDefinitionGuids)
				{
					LibraryEntry entry = this.libraryManager.InternalLibraryManager.TryGetEntry(item, LibraryEntry.Fields.Title | LibraryEntry.Fields.Path);
					if (entry != null)
					{
						ToolStripMenuItem menuItem = new ToolStripMenuItem(Localization.FormatInvariant("&{0} {1}", position, entry.Title));
						menuItem.Click += this.OpenToolStripButtonItem_Clicked;
						menuItem.Tag = entry.Id;
						menuItem.ToolTipText = entry.Path;
						this.OpenToolStripButton.DropDown.Items.Add(menuItem);
						position++;
					}
					else
					{
						this.recentFunctionDefinitionsSettings.RemoveFunctionDefinitionGuid(item);
						this.recentFunctionDefinitionsSettings.Save();
					}
				}
			}
			this.OpenToolStripButton.DropDown.Update();
		}

		/// <summary>
		/// Opens the recent entry whose Guid sits in the clicked item's Tag. A true result from
		/// AllowUserToSaveOrCancel means the user cancelled or the save failed, so the current work
		/// is kept. On a library error the id is dropped from the recent list before the message,
		/// so a broken entry is not offered again.
		/// </summary>
		private void OpenToolStripButtonItem_Clicked(object sender, EventArgs e)
		{
			if (this.AllowUserToSaveOrCancel())
			{
				return;
			}

			if (!this.connectivityService.IsOnline)
			{
				return; // Network down?
			}
			Guid id = (Guid)(sender as ToolStripItem).Tag;
			LibraryEntry entry = this.libraryManager.InternalLibraryManager.TryGetEntry(id, LibraryEntry.Fields.Title | LibraryEntry.Fields.Content);
			if (entry != null)
			{
				try
				{
					this.OpenFunctionDefinition(new LibraryItem(entry));
				}
				catch (LibraryException libraryException)
				{
					this.recentFunctionDefinitionsSettings.RemoveFunctionDefinitionGuid(entry.Id);
					this.recentFunctionDefinitionsSettings.Save();

					if (libraryException.FaultCode == LibraryExceptionFaultCode.ClientIsOffline)
					{
						Application.Library.LibraryUtilities.ShowErrorMessage(Properties.Resources.LibraryClientOfflineMessage);
					}
					else
					{
						Application.Library.LibraryUtilities.ShowLibraryExceptionErrorMessage(libraryException);
					}
				}
			}
		}

		/// <summary>
		/// Adds one model for each registered executor that is enabled and can produce a model.
		/// While offline, SPlusExecutor and SPlusScriptExecutor are skipped when the data function
		/// preferences hold no custom server. The item whose type name matches the saved choice is
		/// selected, and each such selection runs ServiceTypeComboBox_SelectedIndexChanged, which
		/// builds the view and saves the name back.
		/// </summary>
		private void PopulateServiceTypeComboBox()
		{
			FunctionExecutorRegistry registry = this.context.GetService<FunctionExecutorRegistry>();
			foreach (TypeIdentifier typeIdentifier in registry.RegisteredFunctionExecutorTypeIdentifiers)
			{
				IFunctionExecutor functionExecutor;
				if (registry.TryGetFunctionProvider(typeIdentifier, out functionExecutor) && functionExecutor.IsEnabled(this.context))
				{
					FunctionDefinitionModel model;
					if (registry.TryCreateFunctionDefinitionModel(typeIdentifier, this.context.ImportContext, out model))
					{
						if (!this.connectivityService.IsOnline)
						{
							if (typeIdentifier == DataFunctionExecutorTypeIdentifiers.SPlusExecutor || typeIdentifier == DataFunctionExecutorTypeIdentifiers.SPlusScriptExecutor)
							{
								if (null != this.preferenceManager)
								{
									DataFunctionPreferences dataFunctionPreferences = this.preferenceManager.GetPreference<DataFunctionPreferences>();
									if (null != dataFunctionPreferences && String.IsNullOrEmpty(dataFunctionPreferences.GetCustomSplusServer()))
									{
										continue;
									}
								}
							}
						}

						int index = this.ServiceTypeComboBox.Items.Add(model);
						if (this.recentFunctionDefinitionsSettings.DataFunctionExecutorTypeIdentifierName == typeIdentifier.Name)
						{
							this.ServiceTypeComboBox.SelectedIndex = index;
						}
					}
				}
			}

			// Falls back to the first executor when no saved name matched, as on a first run or
			// when the saved type is no longer offered.
			if (this.ServiceTypeComboBox.SelectedItem == null && this.HasExecutors)
			{
				this.ServiceTypeComboBox.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Open and both save buttons depend on the library being reachable, so they are
		/// re-evaluated whenever server availability changes.
		/// </summary>
		private void ConnectivityServiceOnServerAvailabilityChanged(object sender, EventArgs eventArgs)
		{
			this.OpenToolStripButton.Enabled = this.connectivityService.IsOnline;
			this.SetSaveButtonsEnabledState();
		}

		/// <summary>
		/// Only checks that the registry can create a model for the type; the model created here is
		/// thrown away.
		/// </summary>
		private bool ServiceTypeExists(TypeIdentifier typeIdentifier)
		{
			FunctionDefinitionModel model;
			return this.context.GetService<FunctionExecutorRegistry>().TryCreateFunctionDefinitionModel(typeIdentifier, this.context.ImportContext, out model);
		}

		/// <summary>
		/// Replaces the settings view with one made for the model. The old view is unhooked and
		/// disposed before the panel is cleared, so its UIChanged can no longer mark the form
		/// dirty. If no view is registered, a message is shown and the panel stays empty.
		/// </summary>
		private void AddProviderControl(FunctionDefinitionModel model)
		{
			foreach (Control control in this.ServiceSettingsPanel.Controls)
			{
				((BaseRegisterFunctionControl)control).UIChanged -= RegisterFunctionControl_UIChanged;
				control.Dispose();
			}
			this.ServiceSettingsPanel.Controls.Clear();

			// The view is looked up by the model's runtime type, so each executor's model gets its
			// own settings control.
			BaseRegisterFunctionControl providerControl = this.context.GetService<ViewRegistry>().CreateView<BaseRegisterFunctionControl>(model, model.GetType());
			if (providerControl == null)
			{
				MessageBox.Show(Localization.Format(Properties.Resources.DataFunctionNoRegisteredViewDescription, model.ServiceType.DisplayName), Properties.Resources.DataFunctionNoRegisteredViewCaption, MessageBoxButtons.OK);
				return;
			}

			providerControl.Dock = DockStyle.Fill;
			this.ServiceSettingsPanel.Controls.Add(providerControl);

			// The panel's scroll minimum takes the view's MinimumSize, so a small dialog scrolls
			// instead of clipping the view.
			this.ServiceSettingsPanel.AutoScrollMinSize = providerControl.MinimumSize;

			providerControl.UIChanged += this.RegisterFunctionControl_UIChanged;
		}

		private void RegisterFunctionControl_UIChanged(object sender, EventArgs e)
		{
			this.SetDirty(isDirty: true);
		}

		/// <summary>
		/// Switches to the newly selected executor. If a view is present, the common settings of
		/// its model are copied into the new model first. Between the RScriptExecutor,
		/// SPlusScriptExecutor and DALDATROScriptExecutor types, the package and script values and
		/// both parameter lists also carry over. The view is then rebuilt, the type name remembered
		/// and button states refreshed.
		/// </summary>
		private void ServiceTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			FunctionDefinitionModel model = this.SelectedModel;

			// If we already have a model, copy as many common settings from the old one as possible.
			if (this.ServiceSettingsPanel.Controls.Count > 0 && this.ServiceSettingsPanel.Controls[0] != null)
			{
				BaseRegisterFunctionControl uiControl = this.ServiceSettingsPanel.Controls[0] as BaseRegisterFunctionControl;
				if (uiControl != null)
				{
					FunctionDefinitionModel oldModel = uiControl.FunctionDefinitionModel;
					model.CopySettings(oldModel);

					// When the type is unchanged, as when the current model is selected again,
					// only CopySettings applies.
					if (oldModel.ServiceType != model.ServiceType)
					{
						// Script, package and parameters are carried over only between the R, S+
						// and DALDATRO script executors, whose scripts share a language.
						if (oldModel.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.RScriptExecutor) || oldModel.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.SPlusScriptExecutor) || oldModel.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor))
						{
							if (model.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.RScriptExecutor) || model.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.SPlusScriptExecutor) || model.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor))
							{
								string value;
								// A key missing from the old model leaves the new model's value as
								// it was; only values the old model holds overwrite.
								if (oldModel.Settings.TryGetValue("package", out value))
								{
									model.Settings["package"] = value;
								}

								string value2;
								if (oldModel.Settings.TryGetValue("script", out value2))
								{
									model.Settings["script"] = value2;
								}

								// An old model with no input parameters leaves the new model's
								// list as it is rather than emptying it; output parameters below
								// follow the same rule.
								if (oldModel.InputParameters != null && oldModel.InputParameters.Count > 0)
								{
									model.InputParameters.Clear();
									foreach (InputParameter inputParameter in oldModel.InputParameters)
									{
										// Currency is allowed only by DALDATRO, so it is removed from
										// parameters moving from DALDATRO to another script executor.
										// A parameter whose sole allowed type is Currency would be
										// left with none, so the user is warned first.
										if (oldModel.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor) &&
											!model.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor) &&
											inputParameter.AllowedDataTypes != null &&
											inputParameter.AllowedDataTypes.Contains(DataType.Currency))
										{
											// Only a parameter whose sole allowed type is Currency
											// reaches the warning. For example, allowed types
											// [Currency] prompts, while [Currency, X] quietly
											// becomes [X] below.
											if (inputParameter.AllowedDataTypes.Count == 1 && inputParameter.AllowedDataTypes[0] == DataType.Currency)
											{
												// Mirrors the form's right-to-left setting in the
												// message box; 0 adds no options.
												MessageBoxOptions options = RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading : 0;
												// The box offers only an OK button. When it returns
												// OK, the selection goes back to the old model and
												// the method returns before the new view is built or
												// the type name is saved.
												if (MessageBox.Show(Localization.Format(Properties.Resources.DataFunctionInputParameterCurrencyDataTypeWarning, DataType.Currency.Name, DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor.DisplayName), Localization.Format(Properties.Resources.DataFunctionInputParameterCurrencyDataTypeWarningCaption), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2, options) == DialogResult.OK)
												{
													ServiceTypeComboBox.SelectedItem = oldModel;
													return;
												}
											}

											// A fresh list and a new InputParameter are built
											// instead of editing the old one, so the old model's
											// parameter keeps Currency among its allowed types.
											var newAllowedDataTypes = new List<DataType>();
											newAllowedDataTypes.AddRange(inputParameter.AllowedDataTypes);
											newAllowedDataTypes.RemoveAll(x => x == DataType.Currency);

											var newInputParameter = new InputParameter(inputParameter.Name, inputParameter.DisplayName, inputParameter.ParameterType, inputParameter.Description, inputParameter.IsOptional, inputParameter.Settings, newAllowedDataTypes);
											model.InputParameters.Add(newInputParameter);
										}
										else
										{
											// Parameters without Currency, and every parameter
											// when the move does not start from
											// DALDATROScriptExecutor, are added unchanged.
											model.InputParameters.Add(inputParameter);
										}
									}
								}

								if (oldModel.OutputParameters != null && oldModel.OutputParameters.Count > 0)
								{
									model.OutputParameters.Clear();
									foreach (OutputParameter outputParameter in oldModel.OutputParameters)
									{
										model.OutputParameters.Add(outputParameter);
									}
								}
							}
						}
					}
				}
			}

			// The view is built only after the model holds the carried-over values, so it shows
			// them.
			this.AddProviderControl(model);

			// Saved so the next form opens with this executor preselected through the name match
			// in PopulateServiceTypeComboBox.
			this.recentFunctionDefinitionsSettings.DataFunctionExecutorTypeIdentifierName = model.ServiceType.Name;
			this.recentFunctionDefinitionsSettings.Save();

			this.SetSaveButtonsEnabledState();
			this.UpdateRunButtonState();
		}

		/// <summary>
		/// Starts a blank definition on the current executor once pending changes are saved or
		/// discarded. The name is emptied, the model cleared, its view rebuilt and the icon reset
		/// to the default item. Resetting the icon can run IconComboBoxSelectedIndexChanged, which
		/// marks the form dirty, so SetDirty(false) comes last.
		/// </summary>
		private void NewFunctionToolStripButton_Click(object sender, EventArgs e)
		{
			if (this.AllowUserToSaveOrCancel())
			{
				return;
			}

			this.NameTextBox.Text = string.Empty;
			var model = this.SelectedModel;
			model.Clear();
			this.AddProviderControl(model);

			this.iconComboBox.SelectedIndex = 0;

			this.SetDirty(isDirty: false);
		}

		/// <summary>
		/// Rebuilt on every opening so the list reflects recent saves and entries removed from the
		/// library.
		/// </summary>
		private void OpenToolStripButton_DropDownOpening(object sender, EventArgs e)
		{
			this.PopulateOpenToolStripButton();
		}

		/// <summary>
		/// Click can arrive while the drop-down arrow is pressed, and that case is left to the
		/// menu. The button part shows the library open dialog limited to data function entries and
		/// opens the first selected entry, reporting an offline client separately from other
		/// library errors.
		/// </summary>
		private void OpenToolStripButton_Click(object sender, EventArgs e)
		{
			ToolStripSplitButton toolStripSplitButton = sender as ToolStripSplitButton;
			if (toolStripSplitButton != null && toolStripSplitButton.DropDownButtonPressed)
			{
				return;
			}

			if (this.AllowUserToSaveOrCancel())
			{
				return;
			}

			if (!this.connectivityService.IsOnline)
			{
				return; // Network down?
			}
			try
			{
				var types = new List<InternalLibraryItemType>(new[] { InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataFunction) });
				using (LibraryOpenDialog dialog = new LibraryOpenDialog(this.libraryManager.InternalLibraryManager, this.informationModelManager, this.preferenceManager, types))
				{
					if (dialog.ShowDialog(this) == DialogResult.OK)
					{
						LibraryEntry entry = dialog.SelectedEntries[0];
						this.OpenFunctionDefinition(new LibraryItem(entry));
					}
				}
			}
			catch (LibraryException libraryException)
			{
				if (libraryException.FaultCode == LibraryExceptionFaultCode.ClientIsOffline)
				{
					Application.Library.LibraryUtilities.ShowErrorMessage(Properties.Resources.LibraryClientOfflineMessage);
				}
				else
				{
					Application.Library.LibraryUtilities.ShowLibraryExceptionErrorMessage(libraryException);
				}
			}
		}

		/// <summary>
		/// Loads a definition from the library and makes its executor the selected one, refusing
		/// types the registry cannot model. If no combo item has the type, for example because the
		/// executor was filtered out in PopulateServiceTypeComboBox, a model is created and
		/// appended so the definition can still be edited. LibraryException from Load reaches the
		/// callers, which catch it.
		/// </summary>
		private void OpenFunctionDefinition(LibraryItem libraryItem)
		{
			if (!this.connectivityService.IsOnline)
			{
				return; // Network down?
			}

			DataFunctionDefinition functionDefinition = DataFunctionDefinition.Load(libraryItem, this.libraryManager);

			if (!this.ServiceTypeExists(functionDefinition.ServiceType))
			{
				MessageBoxUtilities.ShowLocalizedInformation(this, Properties.Resources.FunctionDefinitionCannotBeEdited);
				return;
			}

			FunctionDefinitionModel functionDefinitionModel = null;

			this.NameTextBox.Text = functionDefinition.DisplayName;

			foreach (object item in this.ServiceTypeComboBox.Items)
			{
				FunctionDefinitionModel model = item as FunctionDefinitionModel;
				if (model.ServiceType == functionDefinition.ServiceType)
				{
					this.ServiceTypeComboBox.SelectedItem = item;
					functionDefinitionModel = model;
					break;
				}
			}

			if (functionDefinitionModel == null)
			{
				if (!context.GetService<FunctionExecutorRegistry>().TryCreateFunctionDefinitionModel(functionDefinition.ServiceType, this.context.ImportContext, out functionDefinitionModel))
				{
					throw new InvalidOperationException("No function definition model");
				}
				int modelIndex = this.ServiceTypeComboBox.Items.Add(functionDefinitionModel);
				this.ServiceTypeComboBox.SelectedIndex = modelIndex;
			}

			this.OpenFunctionDefinition(functionDefinitionModel, functionDefinition);
		}

		/// <summary>
		/// Shared last step for open, import and copy. The model takes the definition's values
		/// before its view is rebuilt, so the view shows them. The icon combo then follows the
		/// category: a custom icon gets a new item, and a built-in category is matched against the
		/// items with the default item as fallback. Those selections run
		/// IconComboBoxSelectedIndexChanged, which writes the category back and marks the form
		/// dirty, so SetDirty(false) runs last.
		/// </summary>
		private void OpenFunctionDefinition(FunctionDefinitionModel model, DataFunctionDefinition functionDefinition)
		{
			model.Open(functionDefinition);
			this.AddProviderControl(model);

			// Ignore if the function definition doesn't yet have an ID assigned.
			if (functionDefinition.HasLibraryIdentifier)
			{
				// Recorded so the Open drop-down lists this definition next time.
				this.recentFunctionDefinitionsSettings.AddFunctionDefinitionGuid(functionDefinition.LibraryIdentifier);
				this.recentFunctionDefinitionsSettings.Save();
			}

			if (functionDefinition.Category == DataFunctionCategory.Default)
			{
				this.iconComboBox.SelectedIndex = 0;
			}
			else if (functionDefinition.Category == DataFunctionCategory.Custom)
			{
				this.AddAndSelectCustomIconItem(functionDefinition.CustomIconName, functionDefinition.CustomIcon);
			}
			else
			{
				var currentItem = this.iconComboBox.Items.OfType<BuiltinIconComboBoxItem>().FirstOrDefault(item => item.Category == functionDefinition.Category);
				if (currentItem != null)
				{
					this.iconComboBox.SelectedItem = currentItem;
				}
				else
				{
					this.iconComboBox.SelectedIndex = 0;
				}
			}
			this.SetDirty(isDirty: false);
		}

		private void SaveToolStripButton_Click(object sender, EventArgs e)
		{
			this.SaveFunctionDefinition();
		}

		/// <summary>
		/// Saves a function definition in the library, under a new name, identifier or folder
		/// </summary>
		/// <returns>
		/// Was the save-as successful.
		/// </returns>
		private bool SaveFunctionDefinitionAs()
		{
			// Save As writes to the library, so while offline it returns false, and
			// AllowUserToSaveOrCancel then treats it as a failed save and keeps the form open.
			if (!this.connectivityService.IsOnline)
			{
				return false; // Network down?
			}

			FunctionDefinitionModel model = this.SelectedModel;

			// The user can stop here when parameters are not referenced in the script; false
			// cancels the save.
			if (!DataFunctionsDialog.ValidateParametersInScript(this, model, Properties.Resources.DataFunctions_ParametersNotReferedToInScriptQuestionYesNo))
			{
				return false;
			}

			using (SaveLibraryEntryDialog dialog = new SaveLibraryEntryDialog(this.context, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataFunction), string.Empty))
			{
				// A blank name box keeps the model's current display name as the suggested title.
				if (!string.IsNullOrEmpty(this.NameTextBox.Text))
				{
					model.DisplayName = this.NameTextBox.Text;
				}

				dialog.LibraryEntryTitle = model.DisplayName;

				dialog.Keywords = LibraryPropertyCollection.MakeKeywordString(model.KeyWords);

				// When the model has no keywords, the keywords of the selected built-in category
				// are suggested; the default and custom icon items supply none.
				if (string.IsNullOrEmpty(dialog.Keywords))
				{
					if (this.iconComboBox.SelectedItem is BuiltinIconComboBoxItem selectedIcon)
					{
						dialog.Keywords = LibraryPropertyCollection.MakeKeywordString(selectedIcon.Category.Keywords);
					}
				}

				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return false;
				}

				LibraryEntry newOrExistingEntry = dialog.SelectedLibraryEntry;
				if (newOrExistingEntry == null)
				{
					return false;
				}

				// The title chosen in the dialog takes precedence over the typed name and is
				// written back to both the box and the model before the definition is built.
				string entryTitle = newOrExistingEntry.Title;
				this.NameTextBox.Text = entryTitle;
				model.DisplayName = entryTitle;

				DataFunctionDefinition functionDefinition = model.Build();
				DataFunctionDefinition newDefinition;
				try
				{
					// An empty id means the dialog returned an entry that does not exist yet, so
					// the entry for its ParentId is fetched and used as the save target.
					if (newOrExistingEntry.Id == Guid.Empty)
					{
						newOrExistingEntry = this.libraryManager.InternalLibraryManager.GetEntry(newOrExistingEntry.ParentId, 0);
					}

					functionDefinition.SaveAs(new LibraryItem(newOrExistingEntry), LibraryPropertyCollection.MakeKeywordList(dialog.Keywords), this.libraryManager, out newDefinition);
				}
				catch (LibraryException libraryException)
				{
					Application.Library.LibraryUtilities.ShowErrorMessageIncludingOffline(libraryException);
					return false;
				}

				// Reopening from the stored definition makes the model carry what SaveAs returned,
				// including its library identifier, before the form is marked clean.
				model.Open(newDefinition);

				this.SetDirty(isDirty: false);

				this.recentFunctionDefinitionsSettings.AddFunctionDefinitionGuid(newDefinition.LibraryIdentifier);
				this.recentFunctionDefinitionsSettings.Save();
			}
			return true;
		}

		/// <summary>
		/// Saves a function definition in the library
		/// </summary>
		/// <returns>
		/// Was the save successful.
		/// </returns>
		private bool SaveFunctionDefinition()
		{
			// Overwrites the stored entry, then checks whether the open document holds data
			// functions linked to the same library identifier. If so, it asks whether to
			// synchronize them. Each linked function is synchronized on its own, and a library
			// error on one is reported without stopping the others. A declined prompt or a
			// synchronization error still returns true, because the save itself succeeded.
			if (!this.connectivityService.IsOnline)
			{
				return false; // Network down?
			}
			FunctionDefinitionModel model = this.SelectedModel;

			if (!DataFunctionsDialog.ValidateParametersInScript(this, model, Properties.Resources.DataFunctions_ParametersNotReferedToInScriptQuestionYesNo))
			{
				return false;
			}

			DataFunctionDefinition functionDefinition = model.Build();

			try
			{
				functionDefinition.Save(this.libraryManager);
			}
			catch (LibraryException libraryException)
			{
				Application.Library.LibraryUtilities.ShowErrorMessageIncludingOffline(libraryException);
				return false;
			}

			this.SetDirty(false);

			// With no open document, the check below is skipped and the save ends without a
			// prompt.
			bool askSyncInstances = false;

			if (context.Document != null && context.Document.Data.DataFunctions.Any(function => function.DataFunctionDefinition.HasLibraryIdentifier && function.DataFunctionDefinition.LibraryIdentifier == functionDefinition.LibraryIdentifier))
			{
				askSyncInstances = true;
			}
			if (!askSyncInstances)
			{
				return true;
			}

			if (MessageBoxUtilities.ShowLocalizedQuestionYesNo(this, Properties.Resources.SyncFunctionDefinitionQuestion) != DialogResult.Yes)
			{
				return true;
			}

			ApplicationThread applicationThread = context.GetService<ApplicationThread>();
			// One log context, tagged with the session and analysis instance ids, is shared by
			// every synchronization in this save.
			DataFunctionActionLogContext logContext = new DataFunctionActionLogContext(context.GetService<ServerLoggerManager>(), "Register data functions - Save to library", applicationThread.SessionId, applicationThread.AnalysisInstanceId);
			foreach (DataFunction dataFunction in this.context.Document.Data.DataFunctions)
			{
				if (dataFunction.DataFunctionDefinition.HasLibraryIdentifier && dataFunction.DataFunctionDefinition.LibraryIdentifier == functionDefinition.LibraryIdentifier)
				{
					try
					{
						dataFunction.SynchronizeWithLibrary(logContext);
					}
					catch (LibraryException libraryException)
					{
						Application.Library.LibraryUtilities.ShowErrorMessageIncludingOffline(libraryException);
					}
				}
			}
			
			return true;
		}

		private void SaveAsToolStripButton_Click(object sender, EventArgs e)
		{
			this.SaveFunctionDefinitionAs();
		}

		private void HelpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// While offline, both save buttons are off. Otherwise a model that validates enables Save
		/// As, and Save is enabled only when that model is already in the library and has unsaved
		/// changes. A model that fails validation shows its message beside errorProviderPanel, or
		/// clears the error when the message is blank. A null model takes the failing branch with
		/// an empty message.
		/// </summary>
		private void SetSaveButtonsEnabledState()
		{
			FunctionDefinitionModel model = this.SelectedModel;

			if (!this.connectivityService.IsOnline)
			{
				this.SaveAsToolStripButton.Enabled = false;
				this.SaveToolStripButton.Enabled = false;
				return;
			}

			string errorMessage = string.Empty;
			if (model != null && model.ValidateModel(out errorMessage))
			{
				this.SaveAsToolStripButton.Enabled = true;
				this.SaveToolStripButton.Enabled = model.IsSavedToLibrary && this.isDirty;
				this.errorProvider.Clear();
			}
			else
			{
				this.SaveAsToolStripButton.Enabled = false;
				this.SaveToolStripButton.Enabled = false;
				if (string.IsNullOrWhiteSpace(errorMessage))
				{
					this.errorProvider.Clear();
				}
				else
				{
					this.errorProvider.SetError(this.errorProviderPanel, errorMessage);
				}
			}
		}

		/// <summary>
		/// Validates the model, then passes a callback to context.Open. The callback applies the
		/// typed name, builds the definition and shows the parameter dialog owned by the main
		/// window, returning false when that dialog is not accepted. On acceptance the form is
		/// flagged as embedded, and while offline the dirty flag is also cleared, so closing then
		/// skips the prompt.
		/// </summary>
		private void RunButton_Click(object sender, EventArgs e)
		{
			FunctionDefinitionModel functionDefinitionModel = this.SelectedModel;

			if (!DataFunctionsDialog.ValidateParametersInScript(this, functionDefinitionModel, Properties.Resources.TheParametersAreNotReferredToInTheScriptDoYouWantToRunAnyway))
			{
				return;
			}

			string errorMessage;
			if (!functionDefinitionModel.ValidateModel(out errorMessage))
			{
				MessageBoxUtilities.ShowLocalizedError(this, errorMessage);
				return;
			}

			this.context.Open((document, _) =>
			{
				if (!string.IsNullOrEmpty(this.NameTextBox.Text))
				{
					functionDefinitionModel.DisplayName = this.NameTextBox.Text;
				}

				ApplicationThread applicationThread = this.context.GetService<ApplicationThread>();
				var logContext = new DataFunctionActionLogContext(this.context.GetService<ServerLoggerManager>(), "Register data functions - Run", applicationThread.SessionId, applicationThread.AnalysisInstanceId);
				using (ExecuteFunctionParametersDialog dialog = new ExecuteFunctionParametersDialog(document, functionDefinitionModel.Build(), logContext))
				{
					if (dialog.ShowDialog(MainForm.Current) != DialogResult.OK)
					{
						return false;
					}
				}

				this.isEmbedded = true;

				if (!this.connectivityService.IsOnline)
				{
					this.SetDirty(isDirty: false);
				}


				return true;
			});
		}

		/// <summary>
		/// Run and Export start disabled and are enabled only for a model that validates. Run also
		/// needs the ExecuteDataFunctions license and either an open document or a model that can
		/// run without one. Export is limited to the six script executor types listed below.
		/// Validation errors use the same error provider as SetSaveButtonsEnabledState, and
		/// SetDirty calls the two methods one after the other.
		/// </summary>
		private void UpdateRunButtonState()
		{
			var licenseEnabled = this.licenseManager.IsEnabled(LicensedFeatures.ExecuteDataFunctions);

			this.RunToolStripButton.Enabled = false;
			this.ExportToolStripButton.Enabled = false;

			var model = this.SelectedModel;
			if (model == null)
			{
				return;
			}

			// Cleared first so an earlier error does not linger once the model becomes valid.
			this.errorProvider.Clear();

			string errorMessage;
			if (!model.ValidateModel(out errorMessage))
			{
				if (!string.IsNullOrWhiteSpace(errorMessage))
				{
					this.errorProvider.SetError(this.errorProviderPanel, errorMessage);
				}
				return;
			}

			this.RunToolStripButton.Enabled = licenseEnabled && (context.Document != null || model.CanBeUsedWithoutDocument);

			this.ExportToolStripButton.Enabled = model.ServiceType == DataFunctionExecutorTypeIdentifiers.MatlabScriptExecutor
				|| model.ServiceType == DataFunctionExecutorTypeIdentifiers.RScriptExecutor
				|| model.ServiceType == DataFunctionExecutorTypeIdentifiers.SPlusScriptExecutor
				|| model.ServiceType == DataFunctionExecutorTypeIdentifiers.SasScriptExecutor
				|| model.ServiceType == DataFunctionExecutorTypeIdentifiers.PythonScriptExecutor
				|| model.ServiceType == DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor;
		}

		private void Context_DocumentChanged(object sender, DocumentChangedEventArgs e)
		{
			this.UpdateRunButtonState();
		}

		/// <summary>
		/// Cancelling the close keeps the form open when the user cancels the prompt or the chosen
		/// save fails.
		/// </summary>
		private void FunctionRegisterForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			e.Cancel = this.AllowUserToSaveOrCancel();
		}

		/// <summary>
		/// Returns true when the pending action should be abandoned, and a clean form returns false
		/// at once. A dirty model with Save As disabled, whether offline or invalid, can only be
		/// discarded, and answering No aborts. A savable model gets Yes, No and Cancel: Cancel
		/// aborts and sets DialogResult to Cancel, and No proceeds. Yes saves through Save As for a
		/// model not yet in the library, otherwise through Save, and aborts only if that save
		/// returns false.
		/// </summary>
		private bool AllowUserToSaveOrCancel()
		{
			if (this.isDirty && !this.SaveAsToolStripButton.Enabled)
			{
				return MessageBoxUtilities.ShowLocalizedQuestionYesNo(this, Properties.Resources.AskToDiscardUnsavableFunctionDefinition) == DialogResult.No;
			}

			if (this.isDirty && this.SaveAsToolStripButton.Enabled)
			{
				string message;
				if (this.isEmbedded)
				{
					message = Properties.Resources.DataFunctionDefinitionWarningEmbedConfirmSaveToLibrary;
				}
				else
				{
					message = Properties.Resources.SaveFunctionDefinition;
				}
				switch (MessageBoxUtilities.ShowLocalizedQuestion(this, MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Button1, message))
				{
					case DialogResult.Cancel:
						this.DialogResult = DialogResult.Cancel;
						return true;
					case DialogResult.Yes:
						this.DialogResult = DialogResult.None;

						if (!this.SelectedModel.IsSavedToLibrary)
						{
							return !this.SaveFunctionDefinitionAs();
						}

						return !this.SaveFunctionDefinition();
					case DialogResult.No:
						return false;
				}
			}

			return false;
		}

		private void CloseButton_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void ImportToolStripButton_Click(object sender, EventArgs events)
		{
			// The chosen file either becomes raw script text for a matching script executor or is
			// parsed as a saved definition and opened through OpenFunctionDefinition.
			using (OpenFileDialog fileDialog = new OpenFileDialog())
			{
				fileDialog.CheckFileExists = true;
				fileDialog.Filter = Localization.Format(Properties.Resources.DataFunctionOpenFileTypeFilterDisplayName);
				fileDialog.Multiselect = false;

				if (fileDialog.ShowDialog(MainForm.Current) != DialogResult.OK)
				{
					return;
				}

				// Plain .py and .r files are taken as raw script text for the Python or DALDATRO
				// executor. Any other file is parsed as a saved definition below.
				if (fileDialog.FileName.EndsWith(".py", StringComparison.InvariantCultureIgnoreCase) || fileDialog.FileName.EndsWith(".r", StringComparison.InvariantCultureIgnoreCase))
				{
					try
					{
						using (StreamReader reader = new StreamReader(fileDialog.FileName))
						{
							FunctionDefinitionModel scriptFunctionDefinitionModel = null;
							// The extension check ignores case, so .py picks PythonScriptExecutor
							// and .r or .R picks DALDATROScriptExecutor; if that executor is not
							// in the combo, the import is refused.
							bool isPython = fileDialog.FileName.EndsWith(".py", StringComparison.InvariantCultureIgnoreCase);
							foreach (FunctionDefinitionModel model in this.ServiceTypeComboBox.Items.Cast<FunctionDefinitionModel>())
							{
								if (model.ServiceType == (isPython ? DataFunctionExecutorTypeIdentifiers.PythonScriptExecutor : DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor))
								{
									scriptFunctionDefinitionModel = model;
									break;
								}
							}

							if (null == scriptFunctionDefinitionModel)
							{
								MessageBoxUtilities.ShowLocalizedError(this, Resources.DataFunction_ScriptTypeNotSupported);
								return;
							}

							// Selecting the item first lets the type-change handler carry settings
							// over. The script is then replaced by the file's text, and the view
							// is rebuilt so it shows that text even when the selection did not
							// change.
							this.ServiceTypeComboBox.SelectedItem = scriptFunctionDefinitionModel;
							scriptFunctionDefinitionModel.Settings["script"] = reader.ReadToEnd();
							this.AddProviderControl(scriptFunctionDefinitionModel);
							// Imported text is not in the library yet, so the form counts as
							// changed.
							this.SetDirty(true);
						}

						return;
					}
					catch (UnauthorizedAccessException exception)
					{
						MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.FailedToImportScriptDataFunction, exception.Message);
						return;
					}
					catch (SecurityException securityException)
					{
						MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.FailedToImportScriptDataFunction, securityException.Message);
						return;
					}
					catch (IOException exception)
					{
						MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.FailedToImportScriptDataFunction, exception.Message);
						return;
					}
					catch (InvalidOperationException exception)
					{
						MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.FailedToImportScriptDataFunction, exception.Message);
						return;
					}
					catch (ArgumentException exception)
					{
						MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.FailedToImportScriptDataFunction, exception.Message);
						return;
					}
				}

				// After any caught error functionDefinition stays null, so the null check below
				// also shows its message.
				DataFunctionDefinition functionDefinition = null;
				try
				{
					using (Stream fileStream = fileDialog.OpenFile())
					{
						functionDefinition = DataFunctionDefinition.LoadScriptFile(fileStream);
					}
				}
				catch (UnauthorizedAccessException exception)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.FailedToImportScriptDataFunction, exception.Message);
				}
				catch (SecurityException securityException)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.FailedToImportScriptDataFunction, securityException.Message);
				}
				catch (IOException exception)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.FailedToImportScriptDataFunction, exception.Message);
				}
				catch (InvalidOperationException exception)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.FailedToImportScriptDataFunction, exception.Message);
				}
				catch (ArgumentException exception)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.FailedToImportScriptDataFunction, exception.Message);
				}

				// A null result from LoadScriptFile is treated the same as an unsupported script
				// type.
				if (null == functionDefinition)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Resources.DataFunction_ScriptTypeNotSupported);
					return;
				}

				if (!this.ServiceTypeExists(functionDefinition.ServiceType))
				{
					MessageBoxUtilities.ShowLocalizedError(this, Resources.DataFunction_ScriptTypeNotSupported);
					return;
				}

				FunctionDefinitionModel functionDefinitionModel = null;
				this.NameTextBox.Text = functionDefinition.DisplayName;

				foreach (object item in this.ServiceTypeComboBox.Items)
				{
					FunctionDefinitionModel model = item as FunctionDefinitionModel;
					if (model.ServiceType == functionDefinition.ServiceType)
					{
						this.ServiceTypeComboBox.SelectedItem = item;
						functionDefinitionModel = model;
						break;
					}
				}

				// As in OpenFunctionDefinition(LibraryItem), a type missing from the combo gets a
				// model appended; here a registry failure just returns without a message.
				if (functionDefinitionModel == null)
				{
					if (!context.GetService<FunctionExecutorRegistry>().TryCreateFunctionDefinitionModel(functionDefinition.ServiceType, this.context.ImportContext, out functionDefinitionModel))
					{
						return;
					}
					int modelIndex = this.ServiceTypeComboBox.Items.Add(functionDefinitionModel);
					this.ServiceTypeComboBox.SelectedIndex = modelIndex;
				}

				this.OpenFunctionDefinition(functionDefinitionModel, functionDefinition);
			}
		}

		/// <summary>
		/// Builds the current model, taking the typed name when there is one, and writes it to a
		/// user-chosen file through SaveScriptFile. Definitions that do not support file saving are
		/// refused before the file dialog opens. File errors are reported in a message box.
		/// </summary>
		private void ExportToolStripButton_Click(object sender, EventArgs e)
		{
			FunctionDefinitionModel functionDefinitionModel = this.SelectedModel;
			if (functionDefinitionModel == null)
			{
				return;
			}

			if (!string.IsNullOrEmpty(this.NameTextBox.Text))
			{
				functionDefinitionModel.DisplayName = this.NameTextBox.Text;
			}

			DataFunctionDefinition functionDefinition = functionDefinitionModel.Build();

			if (!functionDefinition.IsSavingAsFileSupported())
			{
				MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.FunctionRegisterForm_FailedToExportScript, Resources.DataFunction_ScriptTypeNotSupported);
				return;
			}

			using (SaveFileDialog fileDialog = new SaveFileDialog())
			{
				fileDialog.DefaultExt = Localization.Format("sfd");
				fileDialog.Filter = Localization.Format(Properties.Resources.DataFunctionSaveFileTypeFilterDisplayName);

				if (fileDialog.ShowDialog(MainForm.Current) != DialogResult.OK)
				{
					return;
				}

				try
				{
					using (var stream = fileDialog.OpenFile())
					{
						functionDefinition.SaveScriptFile(stream);
					}

					return;
				}
				catch (UnauthorizedAccessException exception)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.FunctionRegisterForm_FailedToExportScript, exception.Message);
				}
				catch (SecurityException exception)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.FunctionRegisterForm_FailedToExportScript, exception.Message);
				}
				catch (IOException exception)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.FunctionRegisterForm_FailedToExportScript, exception.Message);
				}
				catch (InvalidOperationException exception)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.FunctionRegisterForm_FailedToExportScript, exception.Message);
				}
				catch (ArgumentException exception)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.FunctionRegisterForm_FailedToExportScript, exception.Message);
				}
			}
		}

		/// <summary>
		/// Null when nothing is selected, as when no executor is available.
		/// </summary>
		private FunctionDefinitionModel SelectedModel
		{
			get
			{
				return this.ServiceTypeComboBox.SelectedItem as FunctionDefinitionModel;
			}
		}

		/// <summary>
		/// Sets the item order the rest of the form relies on: the default item at index 0, one
		/// item per built-in category, then the item that picks a custom icon, which stays last.
		/// Icons for each category with a path are rendered asynchronously into the shared cache,
		/// and each completion invalidates the combo so the rows redraw. Rows drawn before
		/// rendering finishes show only text.
		/// </summary>
		private void PopulateIconComboBox()
		{
			this.iconComboBox.Items.Add(new DefaultIconComboBoxItem(DataFunctionCategory.Default.IconPathRelative));

			DataFunctionCategory.AllBuiltinCategories.ForEach(cat => this.iconComboBox.Items.Add(new BuiltinIconComboBoxItem(cat)));

			this.iconComboBox.Items.Add(new SelectCustomIconComboBoxItem());

			this.iconComboBox.SelectedIndex = 0;
			foreach (var cat in DataFunctionCategory.AllCategories.Where(cat => cat.IconPathRelative != null))
			{
				iconCache.RenderIconAsync(context, this, IconSize, cat.IconPathRelative, cat.ReadIconBytes, data => iconComboBox.Invalidate());
			}
		}

		/// <summary>
		/// Base of the icon combo entries. Subclasses supply the text through ToString and pick the
		/// cache key of their image, and UpdateModel writes the choice into the function model.
		/// Drawing puts a rounded background square, the icon inside it and the text to its right.
		/// </summary>
		private abstract class IconComboBoxItem
		{
			/// <summary>
			/// 8 pixels from the left, vertically centered
			/// </summary>
			private static Point GetIconPosition(DrawItemEventArgs e)
			{
				// Example: a row at Y=40 with height 32 puts the icon at Y = 40 + (32 - 24) / 2 =
				// 44, and at X = left + 8.
				return new Point(e.Bounds.X + 8, e.Bounds.Y + (e.Bounds.Height - IconSize) / 2);
			}

			protected void DrawBackground(ComboBox sender, DrawItemEventArgs e)
			{
				e.DrawBackground();

				// A 23 by 23 square at the icon position, outlined and filled in the combo's back
				// colour behind the icon.
				var iconRect = new Rectangle(GetIconPosition(e), new Size(IconSize - 1, IconSize - 1));

				using (var path = CreateRoundRectangle(iconRect, 4))
				using (var brush = new SolidBrush(sender.BackColor))
				using (var pen = new Pen(brush))
				{
					e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
					e.Graphics.DrawPath(pen, path);
					e.Graphics.FillPath(brush, path);
				}
			}

			protected void DrawIcon(DrawItemEventArgs e, Image icon)
			{
				e.Graphics.DrawImage(icon, GetIconPosition(e));
			}

			protected void DrawText(DrawItemEventArgs e)
			{
				// Text starts 8 pixels after the icon, at left + 8 + 24 + 8, which is 40 pixels
				// from the row's left edge, and is centred vertically in the row.
				Rectangle textRect = Rectangle.FromLTRB(GetIconPosition(e).X + IconSize + 8, e.Bounds.Top, e.Bounds.Right, e.Bounds.Bottom);
				using (SolidBrush brush = new SolidBrush(e.ForeColor))
				using (StringFormat format = new StringFormat { LineAlignment = StringAlignment.Center })
				{
					e.Graphics.DrawString(this.ToString(), e.Font, brush, textRect, format);
				}
			}

			/// <summary>
			/// Builds a closed path from four quarter arcs, one per corner, starting at the
			/// top-left and running clockwise on screen. The diameter is capped by the smaller
			/// side, so an oversized radius gives fully rounded ends instead of overlapping arcs.
			/// For the 23 by 23 icon square with radius 4, the diameter is min(23, 8) = 8.
			/// </summary>
			private static GraphicsPath CreateRoundRectangle(Rectangle rect, int cornerRadius)
			{
				int diameter = Math.Min(Math.Min(rect.Width, rect.Height), cornerRadius * 2);
				GraphicsPath path = new GraphicsPath();
				path.AddArc(rect.Left, rect.Top, diameter, diameter, 180f, 90f);
				path.AddArc(rect.Right - diameter, rect.Top, diameter, diameter, 270f, 90f);
				path.AddArc(rect.Right - diameter, rect.Bottom - diameter, diameter, diameter, 0f, 90f);
				path.AddArc(rect.Left, rect.Bottom - diameter, diameter, diameter, 90f, 90f);
				path.CloseFigure();
				return path;
			}

			public abstract void Draw(ComboBox sender, DrawItemEventArgs e);

			public abstract void UpdateModel(FunctionDefinitionModel model);
		}

		/// <summary>
		/// The combo box item for the symbol "Undefined" or a user configured symbol
		/// </summary>
		private sealed class DefaultIconComboBoxItem : IconComboBoxItem
		{
			/// <summary>
			/// Cache key of the default category's icon, used to fetch its rendered image at draw
			/// time.
			/// </summary>
			private readonly string iconKey;

			public DefaultIconComboBoxItem(string iconKey)
			{
				this.iconKey = iconKey;
			}

			public override string ToString()
			{
				return Properties.Resources.DefaultDataFunctionIconTitle;
			}

			public override void Draw(ComboBox sender, DrawItemEventArgs e)
			{
				DrawBackground(sender, e);
				// Each draw fetches the cached image and disposes it afterwards; when the image is
				// missing, only the text is drawn.
				using (var image = iconCache.GetIconFromCache(iconKey))
				{
					if (image != null)
					{
						DrawIcon(e, image);
					}
					DrawText(e);
				}
			}

			public override void UpdateModel(FunctionDefinitionModel model)
			{
				// Choosing this item puts the model back on the default category.
				model.Category = DataFunctionCategory.Default;
			}
		}

		/// <summary>
		/// The combo box items representing built-in categories with a standard icon.
		/// </summary>
		private sealed class BuiltinIconComboBoxItem : IconComboBoxItem
		{
			public BuiltinIconComboBoxItem(DataFunctionCategory category)
			{
				this.Category = category;
			}

			public DataFunctionCategory Category { get; }

			public override string ToString()
			{
				return this.Category.DisplayName;
			}

			public override void Draw(ComboBox sender, DrawItemEventArgs e)
			{
				DrawBackground(sender, e);
				using (var image = iconCache.GetIconFromCache(this.Category.IconPathRelative))
				{
					if (image != null)
					{
						DrawIcon(e, image);
					}
					DrawText(e);
				}
			}

			public override void UpdateModel(FunctionDefinitionModel model)
			{
				model.Category = this.Category;
			}
		}

		/// <summary>
		/// The combo box item for an entry with an user defined icon.
		/// </summary>
		private sealed class CustomIconComboBoxItem : IconComboBoxItem
		{
			private readonly string name;
			private readonly byte[] data;
			/// <summary>
			/// A Guid generated per item keys its rendered image in the shared cache, because
			/// custom icons have no relative path to key by.
			/// </summary>
			private readonly Guid cacheKey;

			public CustomIconComboBoxItem(string name, byte[] data, Guid cacheKey)
			{
				this.name = name;
				this.data = data;
				this.cacheKey = cacheKey;
			}

			public override string ToString()
			{
				return this.name;
			}

			public override void Draw(ComboBox sender, DrawItemEventArgs e)
			{
				DrawBackground(sender, e);
				using (var image = iconCache.GetIconFromCache(this.cacheKey.ToString()))
				{
					if (image != null)
					{
						DrawIcon(e, image);
					}
					DrawText(e);
				}
			}

			public override void UpdateModel(FunctionDefinitionModel model)
			{
				model.SetCustomIcon(this.name, this.data);
			}
		}

		/// <summary>
		/// The combo box item that a user clicks on when choosing to select a custom icon.
		/// </summary>
		private sealed class SelectCustomIconComboBoxItem : IconComboBoxItem
		{
			public override string ToString()
			{
				return Properties.Resources.CustomDataFunctionIconTitle;
			}

			public override void Draw(ComboBox sender, DrawItemEventArgs e)
			{
				e.DrawBackground(); // Don't draw the icon background or icon for this option.
				DrawText(e);
			}

			/// <summary>
			/// Left empty because the selection handler replaces this item with a custom item or
			/// the default one before UpdateModel runs.
			/// </summary>
			public override void UpdateModel(FunctionDefinitionModel model)
			{
			}
		}

		/// <summary>
		/// Owner-draw handler; each item draws itself through its own Draw override.
		/// </summary>
		private void IconComboBoxDrawItem(object sender, DrawItemEventArgs e)
		{
			var comboBox = sender as ComboBox;
			((IconComboBoxItem)comboBox.Items[e.Index]).Draw(comboBox, e);
		}

		/// <summary>
		/// Keeps at most one custom item. The selection first moves to the default item, earlier
		/// custom items are removed, and the new item is inserted just before the trailing item
		/// that picks a custom icon, then selected. Its SVG data renders asynchronously under a new
		/// Guid key, so the row may show text only until the combo is invalidated when rendering
		/// completes.
		/// </summary>
		private void AddAndSelectCustomIconItem(string name, byte[] data)
		{
			this.iconComboBox.SuspendLayout();
			// Moving to index 0 first keeps the selection off any custom item about to be removed.
			this.iconComboBox.SelectedIndex = 0;
			this.iconComboBox.Items.OfType<CustomIconComboBoxItem>().ToList().ForEach(this.iconComboBox.Items.Remove);

			var guid = Guid.NewGuid();

			var customIconComboBoxItem = new CustomIconComboBoxItem(name, data, guid);
			// Count - 1 is the index of the trailing pick-custom item, so the new item lands just
			// before it; with 5 items, for example, the insert goes at index 4.
			this.iconComboBox.Items.Insert(this.iconComboBox.Items.Count - 1, customIconComboBoxItem);
			this.iconComboBox.SelectedItem = customIconComboBoxItem;
			this.iconComboBox.ResumeLayout();
			iconCache.RenderIconAsync(context, this, IconSize, guid.ToString(), () => data, _ => iconComboBox.Invalidate());
		}

		/// <summary>
		/// Choosing the pick-custom item opens an SVG file picker. Cancelling returns to the
		/// default item, and choosing a file adds it as the custom item. Either nested change
		/// re-enters this handler, and the item left selected afterwards writes its category or
		/// icon into the model before the form is marked dirty.
		/// </summary>
		private void IconComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			var comboBox = sender as ComboBox;
			if (comboBox.SelectedItem is SelectCustomIconComboBoxItem)
			{
				using (var dialog = new OpenFileDialog())
				{
					dialog.CheckFileExists = true;
					dialog.Filter = Properties.Resources.SVGOpenFileDialogFilter;
					if (dialog.ShowDialog(this) != DialogResult.OK)
					{
						comboBox.SelectedIndex = 0;
						return;
					}

					string filename = dialog.FileName;
					AddAndSelectCustomIconItem(Path.GetFileName(filename), File.ReadAllBytes(filename));
				}
			}
			var selectedItem = comboBox.SelectedItem as IconComboBoxItem;
			// Null when no executor is available, in which case only the dirty flag changes.
			if (this.SelectedModel != null)
			{
				selectedItem.UpdateModel(this.SelectedModel);
			}
			this.SetDirty(isDirty: true);
		}

		/// <summary>
		/// The only place the flag is set, and it is always followed by recomputing the save, Run
		/// and Export states.
		/// </summary>
		private void SetDirty(bool isDirty)
		{
			this.isDirty = isDirty;
			this.SetSaveButtonsEnabledState();
			this.UpdateRunButtonState();
		}

		/// <summary>
		/// Creates the controls, applies the localized layout from the form's resources and wires
		/// the handlers. Both combos' SelectedIndexChanged handlers are attached before any items
		/// exist, so the later population in the constructor fires them. CloseButton serves as both
		/// accept and cancel button and carries DialogResult.OK, and closing still passes through
		/// FunctionRegisterForm_FormClosing.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FunctionRegisterForm));
			this.typeLabel = new Label();
			this.ServiceTypeComboBox = new ComboBox();
			this.ServiceSettingsPanel = new Panel();
			this.helpButton = new Button();
			this.CloseButton = new Button();
			this.toolStrip1 = new ToolStrip();
			this.NewFunctionToolStripButton = new ToolStripButton();
			this.OpenToolStripButton = new ToolStripSplitButton();
			this.ImportToolStripButton = new ToolStripButton();
			this.SaveToolStripButton = new ToolStripButton();
			this.SaveAsToolStripButton = new ToolStripButton();
			this.ExportToolStripButton = new ToolStripButton();
			this.RunToolStripButton = new ToolStripButton();
			this.nameLabel = new Label();
			this.NameTextBox = new TextBox();
			this.helpProvider = new DxpHelpProvider();
			this.errorProviderPanel = new Panel();
			this.errorProvider = new ErrorProvider(this.components);
			this.iconComboBox = new ComboBox();
			this.iconLabel = new Label();
			this.toolStrip1.SuspendLayout();
			((ISupportInitialize)this.errorProvider).BeginInit();
			this.SuspendLayout();
			// 
			// typeLabel
			// 
			resources.ApplyResources(this.typeLabel, "typeLabel");
			this.typeLabel.Name = "typeLabel";
			this.helpProvider.SetShowHelp(this.typeLabel, (bool)resources.GetObject("typeLabel.ShowHelp"));
			// 
			// ServiceTypeComboBox
			// 
			resources.ApplyResources(this.ServiceTypeComboBox, "ServiceTypeComboBox");
			this.ServiceTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.ServiceTypeComboBox.FormattingEnabled = true;
			this.ServiceTypeComboBox.Name = "ServiceTypeComboBox";
			this.helpProvider.SetShowHelp(this.ServiceTypeComboBox, (bool)resources.GetObject("ServiceTypeComboBox.ShowHelp"));
			this.ServiceTypeComboBox.SelectedIndexChanged += new EventHandler(this.ServiceTypeComboBox_SelectedIndexChanged);
			// 
			// ServiceSettingsPanel
			// 
			resources.ApplyResources(this.ServiceSettingsPanel, "ServiceSettingsPanel");
			this.ServiceSettingsPanel.Name = "ServiceSettingsPanel";
			this.helpProvider.SetShowHelp(this.ServiceSettingsPanel, (bool)resources.GetObject("ServiceSettingsPanel.ShowHelp"));
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, (bool)resources.GetObject("helpButton.ShowHelp"));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new EventHandler(this.HelpButton_Click);
			// 
			// CloseButton
			// 
			resources.ApplyResources(this.CloseButton, "CloseButton");
			this.CloseButton.DialogResult = DialogResult.OK;
			this.CloseButton.Name = "CloseButton";
			this.helpProvider.SetShowHelp(this.CloseButton, (bool)resources.GetObject("CloseButton.ShowHelp"));
			this.CloseButton.UseVisualStyleBackColor = true;
			this.CloseButton.Click += new EventHandler(this.CloseButton_Click);
			// 
			// toolStrip1
			// 
			this.toolStrip1.BackColor = SystemColors.MenuBar;
			this.toolStrip1.GripMargin = new Padding(6, 2, 2, 2);
			this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
			this.toolStrip1.Items.AddRange(new ToolStripItem[]
			{
				this.NewFunctionToolStripButton,
				this.OpenToolStripButton,
				this.ImportToolStripButton,
				this.SaveToolStripButton,
				this.SaveAsToolStripButton,
				this.ExportToolStripButton,
				this.RunToolStripButton
			});
			resources.ApplyResources(this.toolStrip1, "toolStrip1");
			this.toolStrip1.Name = "toolStrip1";
			this.helpProvider.SetShowHelp(this.toolStrip1, (bool)resources.GetObject("toolStrip1.ShowHelp"));
			// 
			// NewFunctionToolStripButton
			// 
			this.NewFunctionToolStripButton.Image = Properties.Resources.NewFunction;
			resources.ApplyResources(this.NewFunctionToolStripButton, "NewFunctionToolStripButton");
			this.NewFunctionToolStripButton.Margin = new Padding(0, 1, 10, 2);
			this.NewFunctionToolStripButton.Name = "NewFunctionToolStripButton";
			this.NewFunctionToolStripButton.Click += new EventHandler(this.NewFunctionToolStripButton_Click);
			// 
			// OpenToolStripButton
			// 
			this.OpenToolStripButton.Image = Properties.Resources.Open;
			resources.ApplyResources(this.OpenToolStripButton, "OpenToolStripButton");
			this.OpenToolStripButton.Margin = new Padding(0, 1, 10, 2);
			this.OpenToolStripButton.Name = "OpenToolStripButton";
			this.OpenToolStripButton.DropDownOpening += new EventHandler(this.OpenToolStripButton_DropDownOpening);
			this.OpenToolStripButton.Click += new EventHandler(this.OpenToolStripButton_Click);
			// 
			// ImportToolStripButton
			// 
			this.ImportToolStripButton.Image = Properties.Resources.ImportScript;
			resources.ApplyResources(this.ImportToolStripButton, "ImportToolStripButton");
			this.ImportToolStripButton.Name = "ImportToolStripButton";
			this.ImportToolStripButton.Click += new EventHandler(this.ImportToolStripButton_Click);
			// 
			// SaveToolStripButton
			// 
			this.SaveToolStripButton.Image = Properties.Resources.Save;
			resources.ApplyResources(this.SaveToolStripButton, "SaveToolStripButton");
			this.SaveToolStripButton.Margin = new Padding(0, 1, 10, 2);
			this.SaveToolStripButton.Name = "SaveToolStripButton";
			this.SaveToolStripButton.Click += new EventHandler(this.SaveToolStripButton_Click);
			// 
			// SaveAsToolStripButton
			// 
			this.SaveAsToolStripButton.Image = Properties.Resources.SaveAs;
			resources.ApplyResources(this.SaveAsToolStripButton, "SaveAsToolStripButton");
			this.SaveAsToolStripButton.Margin = new Padding(0, 1, 10, 2);
			this.SaveAsToolStripButton.Name = "SaveAsToolStripButton";
			this.SaveAsToolStripButton.Click += new EventHandler(this.SaveAsToolStripButton_Click);
			// 
			// ExportToolStripButton
			// 
			this.ExportToolStripButton.Image = Properties.Resources.ExportScript;
			resources.ApplyResources(this.ExportToolStripButton, "ExportToolStripButton");
			this.ExportToolStripButton.Name = "ExportToolStripButton";
			this.ExportToolStripButton.Click += new EventHandler(this.ExportToolStripButton_Click);
			// 
			// RunToolStripButton
			// 
			this.RunToolStripButton.Image = Properties.Resources.Run;
			resources.ApplyResources(this.RunToolStripButton, "RunToolStripButton");
			this.RunToolStripButton.Name = "RunToolStripButton";
			this.RunToolStripButton.Click += new EventHandler(this.RunButton_Click);
			// 
			// nameLabel
			// 
			resources.ApplyResources(this.nameLabel, "nameLabel");
			this.nameLabel.Name = "nameLabel";
			this.helpProvider.SetShowHelp(this.nameLabel, (bool)resources.GetObject("nameLabel.ShowHelp"));
			// 
			// NameTextBox
			// 
			resources.ApplyResources(this.NameTextBox, "NameTextBox");
			this.NameTextBox.Name = "NameTextBox";
			this.helpProvider.SetShowHelp(this.NameTextBox, (bool)resources.GetObject("NameTextBox.ShowHelp"));
			this.NameTextBox.TabStop = false;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// errorProviderPanel
			// 
			resources.ApplyResources(this.errorProviderPanel, "errorProviderPanel");
			this.errorProviderPanel.Name = "errorProviderPanel";
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// iconComboBox
			// 
			resources.ApplyResources(this.iconComboBox, "iconComboBox");
			this.iconComboBox.DrawMode = DrawMode.OwnerDrawFixed;
			this.iconComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.iconComboBox.FormattingEnabled = true;
			this.iconComboBox.Name = "iconComboBox";
			this.iconComboBox.DrawItem += new DrawItemEventHandler(this.IconComboBoxDrawItem);
			this.iconComboBox.SelectedIndexChanged += new EventHandler(this.IconComboBoxSelectedIndexChanged);
			// 
			// iconLabel
			// 
			resources.ApplyResources(this.iconLabel, "iconLabel");
			this.iconLabel.Name = "iconLabel";
			// 
			// FunctionRegisterForm
			// 
			this.AcceptButton = this.CloseButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.CloseButton;
			this.Controls.Add(this.iconLabel);
			this.Controls.Add(this.iconComboBox);
			this.Controls.Add(this.errorProviderPanel);
			this.Controls.Add(this.NameTextBox);
			this.Controls.Add(this.nameLabel);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.CloseButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.ServiceSettingsPanel);
			this.Controls.Add(this.ServiceTypeComboBox);
			this.Controls.Add(this.typeLabel);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			this.helpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
			this.Name = "FunctionRegisterForm";
			this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.FormClosing += new FormClosingEventHandler(this.FunctionRegisterForm_FormClosing);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			((ISupportInitialize)this.errorProvider).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
