/*
 * Edits one cached data source element in the information designer and keeps its controls and the
 * element in step both ways. Control events write user edits into the element, and the element's
 * change events write values back into the controls. Each handler compares the two sides before
 * assigning, so a change stops after one round trip. InitializeControlCore builds and wires the
 * controls, InitializeFromNodeCore loads the element and subscribes to its events, and
 * DeregisterNodeEventHandlersCore removes those subscriptions. Save and Save As can then move
 * dependent elements to another catalog or schema, and Test redirect previews which elements that
 * would change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Text;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	[DoNotUseOutsideAssembly]
    internal class DataSourcePanel : NodeDesignerPanelControlBase
	{
		/// <summary>
		/// Set in InitializeControlCore from a server capability check and false until then. It
		/// decides whether the credentials timeout controls are shown, loaded and subscribed, and
		/// whether UpdateCredentialsTimeout does anything.
		/// </summary>
		private bool hasValidCredentialsTimeout;

		#region Constructors

		/// <summary>
		/// Only hands the controller and element to the base class; this constructor does not build
		/// any controls itself.
		/// </summary>
		public DataSourcePanel(DesignerForm controller, CachedDataSource element)
			: base(controller, element)
		{
		}

		#endregion

		/// <summary>
		/// Loads the element into the controls. Each value is copied in before its change event is
		/// subscribed, so loading does not run the element-side handlers for these properties.
		/// </summary>
		protected override void InitializeFromNodeCore()
		{
			// The redirect group is hidden for a new data source, and UpdateDataSource checks this
			// same Visible flag before it redirects anything.
			visibleOnEditGroupBox.Visible = !DataSource.IsNew;
			// Test redirect stays disabled until a redirect box gets text. Clearing the boxes
			// below raises no dirty marking, because their handlers act only on non-empty text.
			testRedirect.Enabled = false;
			fromCatalogTextBox.Text = null;
			toCatalogTextBox.Text = null;
			fromSchemaTextBox.Text = null;
			toSchemaTextBox.Text = null;
			forTheCatalogTextBox.Text = null;

			// The list holds the types present on the server plus the element's own type even if
			// it is absent, so the current type can still be selected and flagged with an error.
			dataSourceTypeCombo.Items.Clear();
			foreach (var dataSourceType in Controller.Cache.DataSourceTypes)
			{
				if (dataSourceType.IsPresentOnTheServer || dataSourceType == DataSource.DataSourceType)
				{
					dataSourceTypeCombo.Items.Add(dataSourceType);
				}
			}
			// Runs the type sync once by hand before subscribing: it selects the type, sets the
			// error text and may force DataSourceAuthentication to true or false.
			DataSource_DataSourceTypeChanged();
			DataSource.DataSourceTypeChanged += DataSource_DataSourceTypeChanged;

			nameTextBox.Text = DataSource.Name;
			DataSource.NameChanged += DataSource_NameChanged;

			urlTextBox.Text = DataSource.ConnectionUrl;
			DataSource.ConnectionUrlChanged += DataSource_ConnectionUrlChanged;

			// NumericUpDown.Value throws ArgumentOutOfRangeException for a value outside the
			// control's Minimum and Maximum, so element values must fit those ranges.
			minUpDown.Value = DataSource.MinConnections;
			DataSource.MinConnectionsChanged += DataSource_MinConnectionsChanged;

			maxUpDown.Value = DataSource.MaxConnections;
			DataSource.MaxConnectionsChanged += DataSource_MaxConnectionsChanged;

			DataSource.DataSourceTypeChanged += DataSource_DataSourceTypeChanged;

			userNameTextBox.Text = DataSource.UserName;
			DataSource.UserNameChanged += DataSource_UserNameChanged;

			passwordTextBox.Text = DataSource.Password;
			DataSource.PasswordChanged += DataSource_PasswordChanged;

			// Shows the box checked when the type requires user authentication, even if the
			// element's flag is false.
			userAuthCheckBox.Checked = DataSource.DataSourceAuthentication || DataSource.DataSourceType.UserAuthenticationBehavior == DataSourceType.UserAuthenticationBehaviorType.Required;
			DataSource.DataSourceAuthenticationChanged += DataSource_DataSourceAuthenticationChanged;

			writeTempTablesCheckBox.Checked = DataSource.WriteAllowed;
			DataSource.WriteAllowedChanged += DataSource_WriteAllowedChanged;

			sessionOpenCommandsTextBox.Text = DataSource.SessionOpenCommands;
			DataSource.SessionOpenCommandsChanged += DataSource_SessionOpenCommandsChanged;

			sessionCloseCommandsTextBox.Text = DataSource.SessionCloseCommands;
			DataSource.SessionCloseCommandsChanged += DataSource_SessionCloseCommandsChanged;

			initTextBox.Text = DataSource.InitializationCommands;
			DataSource.InitializationCommandsChanged += DataSource_InitializationCommandsChanged;

			fetchSizeUpDown.Value = DataSource.FetchSize;
			DataSource.FetchSizeChanged += DataSource_FetchSizeChanged;

			batchSizeUpDown.Value = DataSource.BatchSize;
			DataSource.BatchSizeChanged += DataSource_batchSizeChanged;

			// The timeout is read and watched only when the server supports it; the controls are
			// hidden otherwise.
			if (hasValidCredentialsTimeout)
			{
				UpdateCredentialsTimeout();
				DataSource.CredentialsTimeoutChanged += DataSource_CredentialsTimeoutChanged;
			}
		}
		/// <summary>
		/// Turns "" and null into null so the redirect code treats a blank box as unset. A box that
		/// holds only spaces stays non-null and counts as filled.
		/// </summary>
		private static string GetValOrNull(string val)
		{
			return !string.IsNullOrEmpty(val) ? val : null;
		}

		/// <summary>
		/// The comparison keeps the loop short: setting Value raises ValueChanged, which writes the
		/// same number back to the element.
		/// </summary>
		void DataSource_MaxConnectionsChanged(object sender, EventArgs e)
		{
			if (DataSource.MaxConnections != maxUpDown.Value)
			{
				maxUpDown.Value = DataSource.MaxConnections;
			}
		}

		void DataSource_MinConnectionsChanged(object sender, EventArgs e)
		{
			if (DataSource.MinConnections != minUpDown.Value)
			{
				minUpDown.Value = DataSource.MinConnections;
			}
		}


		/// <summary>
		/// Builds the controls without a controller or element, so none of the wiring in
		/// InitializeControlCore or InitializeFromNodeCore happens.
		/// </summary>
		private DataSourcePanel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Creates the controls and attaches the handlers that push control edits into the element.
		/// These handlers read DataSource, so they expect the node to be set before the user edits
		/// anything.
		/// </summary>
		protected override void InitializeControlCore()
		{
			InitializeComponent();

			nameTextBox.TextChanged += nameTextBox_TextChanged;
			urlTextBox.TextChanged += urlTextBox_TextChanged;
			minUpDown.ValueChanged += minUpDown_ValueChanged;
			maxUpDown.ValueChanged += maxUpDown_ValueChanged;
			userNameTextBox.TextChanged += userNameTextBox_TextChanged;
			passwordTextBox.TextChanged += passwordTextBox_TextChanged;
			userAuthCheckBox.CheckedChanged += userAuthCheckBox_CheckedChanged;
			writeTempTablesCheckBox.CheckedChanged += writeTempTablesCheckBox_CheckedChanged;
			sessionOpenCommandsTextBox.TextChanged += sessionOpenCommandsTextBox_TextChanged;
			sessionCloseCommandsTextBox.TextChanged += sessionCloseCommandsTextBox_TextChanged;
			initTextBox.TextChanged += initTextBox_TextChanged;
			fetchSizeUpDown.ValueChanged += fetchSizeUpDown_ValueChanged;
			batchSizeUpDown.ValueChanged += batchSizeUpDown_ValueChanged;

			// Makes the combo show each DataSourceType's DisplayName property instead of its
			// ToString text.
			dataSourceTypeCombo.DisplayMember = "DisplayName";
			dataSourceTypeCombo.SelectedIndexChanged += dataSourceTypeCombo_SelectedIndexChanged;

			credentialsTimeoutUpDown.ValueChanged += CredentialsTimeoutUpDown_ValueChanged;

			// Asks the connected server once whether it supports a credentials timeout. The answer
			// is kept in the field and also used to hide the timeout controls.
			hasValidCredentialsTimeout = DataSourceInformationElement.HasValidCredentialsTimeout(
				Controller.Manager.GetService<ConnectivityService>().Server);

			credentialsTimeoutUpDown.Visible = hasValidCredentialsTimeout;
			credentialsTimeoutLabel.Visible = hasValidCredentialsTimeout;
		}

		/// <summary>
		/// Undoes the subscriptions made in InitializeFromNodeCore for the given element. The cast
		/// throws InvalidCastException for anything that is not a CachedDataSource. Removing a
		/// handler that was never added is a no-op for C# events.
		/// </summary>
		protected override void DeregisterNodeEventHandlersCore(CachedModelElement element)
		{
			CachedDataSource elementToChange = (CachedDataSource)element;

			elementToChange.DataSourceTypeChanged -= DataSource_DataSourceTypeChanged;
			elementToChange.NameChanged -= DataSource_NameChanged;
			elementToChange.ConnectionUrlChanged -= DataSource_ConnectionUrlChanged;
			elementToChange.DataSourceTypeChanged -= DataSource_DataSourceTypeChanged;
			elementToChange.UserNameChanged -= DataSource_UserNameChanged;
			elementToChange.PasswordChanged -= DataSource_PasswordChanged;
			elementToChange.DataSourceAuthenticationChanged -= DataSource_DataSourceAuthenticationChanged;
			elementToChange.WriteAllowedChanged -= DataSource_WriteAllowedChanged;
			elementToChange.SessionOpenCommandsChanged -= DataSource_SessionOpenCommandsChanged;
			elementToChange.SessionCloseCommandsChanged -= DataSource_SessionCloseCommandsChanged;
			elementToChange.InitializationCommandsChanged -= DataSource_InitializationCommandsChanged;
			elementToChange.FetchSizeChanged -= DataSource_FetchSizeChanged;
			elementToChange.BatchSizeChanged -= DataSource_batchSizeChanged;
			elementToChange.MaxConnectionsChanged -= DataSource_MaxConnectionsChanged;
			elementToChange.MinConnectionsChanged -= DataSource_MinConnectionsChanged;
			elementToChange.CredentialsTimeoutChanged -= DataSource_CredentialsTimeoutChanged;
		}

		/// <summary>
		/// Returns a new array on each read and lists both save buttons for the base class's error
		/// handling.
		/// </summary>
		protected override IList<Control> ErrorDisabledControls
		{
			get { return new Control[] { saveAsButton, saveButton }; }
		}

		protected override IList<Control> DirtyDisabledControls
		{
			// Lists only the Save button; Save As is left out of this list.
			get { return new Control[] { saveButton }; }
		}

		private void DataSource_batchSizeChanged(object sender, EventArgs e)
		{
			if (DataSource.BatchSize != batchSizeUpDown.Value)
			{
				batchSizeUpDown.Value = DataSource.BatchSize;
			}
		}

		/// <summary>
		/// The cast to int drops the fraction of the control's decimal value before it is stored on
		/// the element.
		/// </summary>
		private void batchSizeUpDown_ValueChanged(object sender, EventArgs e)
		{
			if (DataSource.BatchSize != batchSizeUpDown.Value)
			{
				DataSource.BatchSize = (int)batchSizeUpDown.Value;
			}
		}

		/// <summary>
		/// The control shows hours and the element stores whole seconds. For example, 1.5 h becomes
		/// 5400 s and 0.01 h becomes 36 s; the cast drops any fraction of a second.
		/// </summary>
		void CredentialsTimeoutUpDown_ValueChanged(object sender, EventArgs e)
		{
			DataSource.CredentialsTimeout = (int)(credentialsTimeoutUpDown.Value * 3600);
			// Change the increment according to size of the value.
			credentialsTimeoutUpDown.Increment = (credentialsTimeoutUpDown.Value >= 0.25M) ? 0.25M : 0.01M;
		}

		void DataSource_CredentialsTimeoutChanged(object sender, EventArgs e)
		{
			UpdateCredentialsTimeout();
		}

		/// <summary>
		/// Converts seconds back to hours, so 7200 s shows as 2.00. The control is enabled only
		/// when the element has user authentication on and its type does not require it.
		/// </summary>
		void UpdateCredentialsTimeout()
		{
			if (hasValidCredentialsTimeout)
			{
				credentialsTimeoutUpDown.Value = (decimal)DataSource.CredentialsTimeout / 3600;
				
				var shouldBeEnabled = DataSource.DataSourceAuthentication &&
					DataSource.DataSourceType.UserAuthenticationBehavior != DataSourceType.UserAuthenticationBehaviorType.Required;

				// Uses the same enabling rule as the end of DataSource_DataSourceTypeChanged, so
				// the timeout state matches after either a type change or an authentication
				// change.
				this.credentialsTimeoutUpDown.Enabled = shouldBeEnabled;
				this.credentialsTimeoutLabel.Enabled = shouldBeEnabled;
			}
		}

		void DataSource_FetchSizeChanged(object sender, EventArgs e)
		{
			if (DataSource.FetchSize != fetchSizeUpDown.Value)
			{
				fetchSizeUpDown.Value = DataSource.FetchSize;
			}
		}

		void fetchSizeUpDown_ValueChanged(object sender, EventArgs e)
		{
			if (DataSource.FetchSize != fetchSizeUpDown.Value)
			{
				DataSource.FetchSize = (int)fetchSizeUpDown.Value;
			}
		}

		void DataSource_InitializationCommandsChanged(object sender, EventArgs e)
		{
			if (DataSource.InitializationCommands != initTextBox.Text)
			{
				initTextBox.Text = DataSource.InitializationCommands;
			}
		}

		void initTextBox_TextChanged(object sender, EventArgs e)
		{
			if (DataSource.InitializationCommands != initTextBox.Text)
			{
				DataSource.InitializationCommands = initTextBox.Text;
			}
		}

		void DataSource_SessionCloseCommandsChanged(object sender, EventArgs e)
		{
			if (DataSource.SessionCloseCommands != sessionCloseCommandsTextBox.Text)
			{
				sessionCloseCommandsTextBox.Text = DataSource.SessionCloseCommands;
			}
		}

		void sessionCloseCommandsTextBox_TextChanged(object sender, EventArgs e)
		{
			if (DataSource.SessionCloseCommands != sessionCloseCommandsTextBox.Text)
			{
				DataSource.SessionCloseCommands = sessionCloseCommandsTextBox.Text;
			}
		}

		void DataSource_SessionOpenCommandsChanged(object sender, EventArgs e)
		{
			if (DataSource.SessionOpenCommands != sessionOpenCommandsTextBox.Text)
			{
				sessionOpenCommandsTextBox.Text = DataSource.SessionOpenCommands;
			}
		}

		void sessionOpenCommandsTextBox_TextChanged(object sender, EventArgs e)
		{
			if (DataSource.SessionOpenCommands != sessionOpenCommandsTextBox.Text)
			{
				DataSource.SessionOpenCommands = sessionOpenCommandsTextBox.Text;
			}
		}

		void DataSource_WriteAllowedChanged(object sender, EventArgs e)
		{
			if (DataSource.WriteAllowed != writeTempTablesCheckBox.Checked)
			{
				writeTempTablesCheckBox.Checked = DataSource.WriteAllowed;
			}
		}

		void writeTempTablesCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (DataSource.WriteAllowed != writeTempTablesCheckBox.Checked)
			{
				DataSource.WriteAllowed = writeTempTablesCheckBox.Checked;
			}
		}

		/// <summary>
		/// Checks the box when the element's flag is on or the type requires authentication. A
		/// CheckBox raises CheckedChanged only when its state actually changes, so assigning the
		/// same value does not feed back.
		/// </summary>
		void DataSource_DataSourceAuthenticationChanged(object sender, EventArgs e)
		{
			userAuthCheckBox.Checked = DataSource.DataSourceAuthentication || DataSource.DataSourceType.UserAuthenticationBehavior == DataSourceType.UserAuthenticationBehaviorType.Required;
			// The timeout enabling depends on the authentication flag, so it is recomputed here.
			UpdateCredentialsTimeout();
		}

		/// <summary>
		/// Copies the box into the element only when they differ.
		/// </summary>
		void userAuthCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (DataSource.DataSourceAuthentication != userAuthCheckBox.Checked)
			{
				DataSource.DataSourceAuthentication = userAuthCheckBox.Checked;
			}
		}

		void DataSource_PasswordChanged(object sender, EventArgs e)
		{
			if (DataSource.Password != passwordTextBox.Text)
			{
				passwordTextBox.Text = DataSource.Password;
			}
		}

		void passwordTextBox_TextChanged(object sender, EventArgs e)
		{
			if (DataSource.Password != passwordTextBox.Text)
			{
				DataSource.Password = passwordTextBox.Text;
			}
		}

		void DataSource_UserNameChanged(object sender, EventArgs e)
		{
			if (DataSource.UserName != userNameTextBox.Text)
			{
				userNameTextBox.Text = DataSource.UserName;
			}
		}

		void userNameTextBox_TextChanged(object sender, EventArgs e)
		{
			if (DataSource.UserName != userNameTextBox.Text)
			{
				DataSource.UserName = userNameTextBox.Text;
			}
		}

		void DataSource_ConnectionUrlChanged(object sender, EventArgs e)
		{
			if (DataSource.ConnectionUrl != urlTextBox.Text)
			{
				urlTextBox.Text = DataSource.ConnectionUrl;
			}
		}

		/// <summary>
		/// Stores the URL trimmed, so "  abc  " is stored as "abc". A blank or whitespace-only URL
		/// sets an error and is not stored, so the element keeps its last non-empty URL.
		/// </summary>
		void urlTextBox_TextChanged(object sender, EventArgs e)
		{
			string text = urlTextBox.Text.Trim();
			if (string.IsNullOrEmpty(text))
			{
				SetError(urlTextBox, Localization.Format(Resources.ToolTipMissingUrl));
				return;
			}
			// An empty string clears the error shown by SetError.
			SetError(urlTextBox, "");
			if (DataSource.ConnectionUrl != text)
			{
				DataSource.ConnectionUrl = text;
			}
		}

		void DataSource_NameChanged(object sender, EventArgs e)
		{
			if (DataSource.Name != nameTextBox.Text)
			{
				nameTextBox.Text = DataSource.Name;
			}
		}

		/// <summary>
		/// Rejects a whitespace-only name, then any name that ValidateName refuses, and shows the
		/// offending character in the error. Only a valid name reaches SetName, and it is stored
		/// untrimmed.
		/// </summary>
		void nameTextBox_TextChanged(object sender, EventArgs e)
		{
			string name = nameTextBox.Text;
			if (string.IsNullOrEmpty(name.Trim()))
			{
				SetError(nameTextBox, Localization.Format(Resources.ToolTipNameMustBeSpecified));
				return;
			}

			char illegalCharacter;
			if (CachedModelElement.ValidateName(name, out illegalCharacter) == false)
			{
				SetError(nameTextBox, Localization.Format(Resources.ToolTipIllegalCharacterInName, illegalCharacter));
				return;
			}

			SetError(nameTextBox, "");
			if (DataSource.Name != name)
			{
				DataSource.SetName(name);
			}
		}

		private void dataSourceTypeCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			DataSource.DataSourceType = (DataSourceType)dataSourceTypeCombo.SelectedItem;
		}

		/// <summary>
		/// Casts Node on every access, so it reflects whichever node the base class currently
		/// holds.
		/// </summary>
		internal CachedDataSource DataSource
		{
			get { return (CachedDataSource)Node; }
		}

		/// <summary>
		/// Unlike most handlers here, this one assigns to the element without comparing first.
		/// </summary>
		void minUpDown_ValueChanged(object sender, EventArgs e)
		{
			DataSource.MinConnections = (int)minUpDown.Value;
		}

		void maxUpDown_ValueChanged(object sender, EventArgs e)
		{
			DataSource.MaxConnections = (int)maxUpDown.Value;
		}

		/// <summary>
		/// The redirect inputs and the Id are read before Save runs, so the redirect uses the
		/// values and element identity from the moment of the click. The redirect runs only if Save
		/// returns true.
		/// </summary>
		void saveButton_Click(object sender, EventArgs e)
		{
			long changedElementsCount;
			string fromCatalog = GetValOrNull(fromCatalogTextBox.Text),
				toCatalog = GetValOrNull(toCatalogTextBox.Text),
				fromSchema = GetValOrNull(fromSchemaTextBox.Text),
				toSchema = GetValOrNull(toSchemaTextBox.Text),
				forTheCatalog = GetValOrNull(forTheCatalogTextBox.Text);

			var id = DataSource.Id;
			if (Save())
			{
				try
				{
					changedElementsCount = 0;

					// The lambda writes the outer count, which is read once ExecuteWithProgress
					// returns. A popup appears only when at least one element changed.
					Controller.Manager.GetService<ProgressService>().ExecuteWithProgress(
					 Resources.ProgressTitle_RedirectDependenElement,
					 Resources.ProgressDescription_RedirectDependenElement, () =>
					 {
						 changedElementsCount = UpdateDataSource(id, fromCatalog, toCatalog, fromSchema,
						 toSchema, forTheCatalog);
					 });

					if (changedElementsCount > 0)
					{
						MessageBoxUtilities.ShowLocalizedInformation(this, Resources.ElementsUpdatedCount,
						changedElementsCount);
					}
				}
				catch (Exception ex)
				{
					log4net.LogManager.GetLogger(typeof(DataSourcePanel)).Error("Failed to update data source with name: " + DataSource.Name + " and id: " + DataSource.Id.ToString(), ex);
					string errorMessage = Localization.Format(Resources.IsRedirectFaulire, DataSource.Name);
					ErrorDialog.ShowDialog(this.ParentForm, errorMessage, errorMessage, ex);
				}
			}
		}

		/// <summary>
		/// Returns 0 when the redirect group is hidden or every input is empty. When all four
		/// from/to values are set, one combined call is made. Otherwise a catalog call runs with
		/// null schemas, and a schema call runs inside forTheCatalog, with their counts added. For
		/// example, fromSchema "A", toSchema "B" and forTheCatalog "C" give one call (id, "C", "C",
		/// "A", "B"). A box filled only with forTheCatalog makes no call and returns 0.
		/// </summary>
		long UpdateDataSource(Guid id, string fromCatalog, string toCatalog, string fromSchema, string toSchema,
			string forTheCatalog)
		{
			if (this.visibleOnEditGroupBox.Visible)
			{
				if (string.IsNullOrEmpty(fromCatalog) && string.IsNullOrEmpty(toCatalog) && string.IsNullOrEmpty(toSchema)
				&& string.IsNullOrEmpty(fromSchema) && string.IsNullOrEmpty(forTheCatalog))
				{
					return 0;
				}

				long changedElementsCount = 0;
				if (string.IsNullOrEmpty(fromCatalog) == false && string.IsNullOrEmpty(toCatalog) == false
					&& string.IsNullOrEmpty(fromSchema) == false && string.IsNullOrEmpty(toSchema) == false)
				{
					changedElementsCount = Controller.Manager.UpdateDataSource(id, fromCatalog, toCatalog, fromSchema, toSchema);
				}
				else
				{
					if (string.IsNullOrEmpty(fromCatalog) == false || string.IsNullOrEmpty(toCatalog) == false)
					{
						changedElementsCount = Controller.Manager.UpdateDataSource(id, fromCatalog, toCatalog, null, null);
					}
					if (string.IsNullOrEmpty(fromSchema) == false || string.IsNullOrEmpty(toSchema) == false)
					{
						changedElementsCount += Controller.Manager.UpdateDataSource(id, forTheCatalog, forTheCatalog, fromSchema, toSchema);
					}
				}

				return changedElementsCount;
			}
			return 0;
		}


		/// <summary>
		/// Allows the event handler to be run directly during loading, without event arguments.
		/// </summary>
		void DataSource_DataSourceTypeChanged()
		{
			DataSource_DataSourceTypeChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Syncs the combo, the type error text and the authentication controls with the element's
		/// type. It also changes the element's DataSourceAuthentication flag to fit the type.
		/// </summary>
		void DataSource_DataSourceTypeChanged(object sender, EventArgs e)
		{
			// True only when the combo has no selection yet, as on the first load right after
			// Items.Clear.
			bool originallyInvalid = ((DataSourceType)dataSourceTypeCombo.SelectedItem == null);

			dataSourceTypeCombo.SelectedItem = DataSource.DataSourceType;
			if (DataSource.DataSourceType.IsPresentOnTheServer)
			{
				SetError(dataSourceTypeCombo, string.Empty);
			}
			else
			{
				SetError(dataSourceTypeCombo, Localization.Format(Elteno.Dxp.Data.Properties.Resources.IsDataSourceTypeNotPresentOnServerExplanation, DataSource.DataSourceType.TypeName));
			}

			DataSourceType dataSourceType = DataSource.DataSourceType;
			authenticationMethodTextBox.Text = dataSourceType.AuthenticationMethod.DisplayName;
			if (dataSourceType.UsernamePasswordBehavior == DataSourceType.UsernamePasswordBehaviorType.Unsupported)
			{
				userNameTextBox.Enabled = passwordTextBox.Enabled = false;
			}
			else
			{
				userNameTextBox.Enabled = passwordTextBox.Enabled = true;
			}
			// A type that requires authentication forces the flag on, and an unsupported one
			// forces it off. For any other type, the flag is kept only on the first load. For
			// example, switching later from one such type to another resets the flag to false.
			switch (dataSourceType.UserAuthenticationBehavior)
			{
				case DataSourceType.UserAuthenticationBehaviorType.Required:
					DataSource.DataSourceAuthentication = true;
					break;
				case DataSourceType.UserAuthenticationBehaviorType.Unsupported:
					DataSource.DataSourceAuthentication = false;
					break;
				default:
					DataSource.DataSourceAuthentication = originallyInvalid && DataSource.DataSourceAuthentication;
					break;
			}
			userAuthCheckBox.Checked = DataSource.DataSourceAuthentication;

			bool membersEnabledByUserAuthCheckBox = DataSource.DataSourceAuthentication &&
				DataSource.DataSourceType.UserAuthenticationBehavior != DataSourceType.UserAuthenticationBehaviorType.Required;

			this.credentialsTimeoutUpDown.Enabled = membersEnabledByUserAuthCheckBox;
			this.credentialsTimeoutLabel.Enabled = membersEnabledByUserAuthCheckBox;

			// The checkbox is locked whenever the type fixes the flag, so the user can change it
			// only for the remaining behaviors.
			switch (dataSourceType.UserAuthenticationBehavior)
			{
				case DataSourceType.UserAuthenticationBehaviorType.Required:
				case DataSourceType.UserAuthenticationBehaviorType.Unsupported:
					userAuthCheckBox.Enabled = false;
					break;
				default:
					userAuthCheckBox.Enabled = true;
					break;
			}
		}


        /// <summary>
        /// Works like saveButton_Click but calls SaveAs; the redirect still uses the Id read before
        /// SaveAs runs.
        /// </summary>
        void saveAsButton_Click(object sender, EventArgs e)
		{
			long changedElementsCount;
			string fromCatalog = GetValOrNull(fromCatalogTextBox.Text),
				toCatalog = GetValOrNull(toCatalogTextBox.Text),
				fromSchema = GetValOrNull(fromSchemaTextBox.Text),
				toSchema = GetValOrNull(toSchemaTextBox.Text),
					forTheCatalog = GetValOrNull(forTheCatalogTextBox.Text);

			var id = DataSource.Id;
			if (SaveAs())
			{
				try
				{
					changedElementsCount = 0;

					Controller.Manager.GetService<ProgressService>().ExecuteWithProgress(
					 Resources.ProgressTitle_RedirectDependenElement,
					 Resources.ProgressDescription_RedirectDependenElement, () =>
					 {
						 changedElementsCount = UpdateDataSource(id, fromCatalog, toCatalog, fromSchema,
						 toSchema, forTheCatalog);
					 });

					if (changedElementsCount > 0)
					{
						MessageBoxUtilities.ShowLocalizedInformation(this, Resources.ElementsUpdatedCount,
						changedElementsCount);
					}
				}
				catch (Exception ex)
				{
					log4net.LogManager.GetLogger(typeof(DataSourcePanel)).Error("Failed to update data source with name: " + DataSource.Name + " and id: " + DataSource.Id.ToString(), ex);
					string errorMessage = Localization.Format(Resources.IsRedirectFaulire, DataSource.Name);
					ErrorDialog.ShowDialog(this.ParentForm, errorMessage, errorMessage, ex);
				}
			}
		}

		/// <summary>
		/// Typing into any redirect box marks the element dirty and enables Test redirect. Emptying
		/// a box undoes neither, so the button stays enabled until InitializeFromNodeCore resets
		/// it.
		/// </summary>
		private void fromCatalogTextBox_TextChanged(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(fromCatalogTextBox.Text) == false)
			{
				DataSource.SetDirty();
				testRedirect.Enabled = true;
			}
		}

		private void toCatalogTextBox_TextChanged(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(toCatalogTextBox.Text) == false)
			{
				DataSource.SetDirty();
				testRedirect.Enabled = true;
			}
		}

		private void fromSchemaTextBox_TextChanged(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(fromSchemaTextBox.Text) == false)
			{
				DataSource.SetDirty();
				testRedirect.Enabled = true;
			}
		}

		private void toSchemaTextBox_TextChanged(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(toSchemaTextBox.Text) == false)
			{
				DataSource.SetDirty();
				testRedirect.Enabled = true;
			}
		}

		private void forTheCatalogTextBox_TextChanged(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(forTheCatalogTextBox.Text) == false)
			{
				DataSource.SetDirty();
				testRedirect.Enabled = true;
			}
		}

		/// <summary>
		/// Previews the redirect without applying it. When every input is empty it shows a message
		/// and stops. Otherwise it lists the affected elements in a dialog, and failures are logged
		/// and shown in an error dialog.
		/// </summary>
		void testRedirect_Click(object sender, EventArgs e)
		{
			try
			{
				string fromCatalog = GetValOrNull(fromCatalogTextBox.Text),
					toCatalog = GetValOrNull(toCatalogTextBox.Text),
					fromSchema = GetValOrNull(fromSchemaTextBox.Text),
					toSchema = GetValOrNull(toSchemaTextBox.Text),
					forTheCatalog = GetValOrNull(forTheCatalogTextBox.Text);
				var id = DataSource.Id;

				if (string.IsNullOrEmpty(fromCatalog) && string.IsNullOrEmpty(toCatalog) && string.IsNullOrEmpty(toSchema)
				&& string.IsNullOrEmpty(fromSchema) && string.IsNullOrEmpty(forTheCatalog))
				{
					MessageBoxUtilities.ShowLocalizedInformation(this, Resources.NoChangedElements);
					return;
				}

				List<string> changedElements = new List<string>();
				Controller.Manager.GetService<ProgressService>().ExecuteWithProgress(
				 Resources.ProgressTitle_RedirectDependenElement,
				 Resources.ProgressDescription_TestingRedirectDependenElement, () =>
				 {
					 changedElements = TestRedirect(fromCatalog, toCatalog, fromSchema,
						 toSchema, id, forTheCatalog);
				 });

				string messageString = BuildString(changedElements);
				TestRedirectDialog.ShowDialog(this, messageString);

			}
			catch (Exception ex)
			{
				log4net.LogManager.GetLogger(typeof(DataSourcePanel)).Error("Failed to update data source with name: " + DataSource.Name + " and id: " + DataSource.Id.ToString(), ex);
				ErrorDialog.ShowDialog(this.ParentForm, Resources.IsExDataSourceError, Resources.IsExDataSourceError, ex);
			}
		}

		/// <summary>
		/// Follows the same branches as UpdateDataSource but does not check the group's visibility.
		/// The catalog call's list replaces the starting empty list, and the schema call's list is
		/// appended to it.
		/// </summary>
		List<string> TestRedirect(string fromCatalog, string toCatalog, string fromSchema, string toSchema, Guid id,
			string forTheCatalog)
		{

			List<string> changedElements = new List<string>();
			if (string.IsNullOrEmpty(fromCatalog) == false && string.IsNullOrEmpty(toCatalog) == false
				&& string.IsNullOrEmpty(fromSchema) == false && string.IsNullOrEmpty(toSchema) == false)
			{
				changedElements = Controller.Manager.TestUpdateDataSource(id, fromCatalog, toCatalog, fromSchema, toSchema);

			}
			else
			{
				if (string.IsNullOrEmpty(fromCatalog) == false || string.IsNullOrEmpty(toCatalog) == false)
				{
					changedElements = Controller.Manager.TestUpdateDataSource(id, fromCatalog, toCatalog, null, null);
				}
				if (string.IsNullOrEmpty(fromSchema) == false || string.IsNullOrEmpty(toSchema) == false)
				{
					changedElements.AddRange(Controller.Manager.TestUpdateDataSource(id, forTheCatalog, forTheCatalog, fromSchema, toSchema));
				}
			}
			return changedElements;
		}

		/// <summary>
		/// An empty list gives the NoChangedElements text. Otherwise it writes a header line and
		/// then numbered lines with no space after the colon; for example, ["A","B"] gives the
		/// header, "1:A" and "2:B", each ending in a newline.
		/// </summary>
		static string BuildString(List<string> changedElements)
		{
			if (changedElements.Count == 0)
			{
				return Resources.NoChangedElements;
			}

			StringBuilder sb = new StringBuilder();
			sb.AppendLine(Resources.TestRedirectElementChangedText);
			int index = 1;
			foreach (var changedElement in changedElements)
			{
				sb.Append(index).Append(":").AppendLine(changedElement);
				index++;
			}

			return sb.ToString();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// components is null when no container-owned component was created, so the null check
			// is needed before Dispose.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataSourcePanel));
            this.dataSourceTypeCombo = new System.Windows.Forms.ComboBox();
            this.actionsPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.saveButton = new System.Windows.Forms.Button();
            this.saveAsButton = new System.Windows.Forms.Button();
            this.urlTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.minUpDown = new System.Windows.Forms.NumericUpDown();
            this.maxUpDown = new System.Windows.Forms.NumericUpDown();
            this.userNameTextBox = new System.Windows.Forms.TextBox();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.userAuthCheckBox = new System.Windows.Forms.CheckBox();
            this.writeTempTablesCheckBox = new System.Windows.Forms.CheckBox();
            this.initTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.fetchSizeUpDown = new System.Windows.Forms.NumericUpDown();
            this.batchSizeUpDown = new System.Windows.Forms.NumericUpDown();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.sessionOpenCommandsTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.sessionOpenCommandsLabel = new System.Windows.Forms.Label();
            this.sessionCloseCommandsTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.sessionCloseCommandsLabel = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.authenticationMethodTextBox = new System.Windows.Forms.TextBox();
            this.authenticationMethodLabel = new System.Windows.Forms.Label();
            this.credentialsTimeoutUpDown = new System.Windows.Forms.NumericUpDown();
            this.credentialsTimeoutLabel = new System.Windows.Forms.Label();
            this.visibleOnEditGroupBox = new System.Windows.Forms.GroupBox();
            this.multilineTextbox1 = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.forTheCatalogTextBox = new System.Windows.Forms.TextBox();
            this.toSchemaTextBox = new System.Windows.Forms.TextBox();
            this.toCatalogTextBox = new System.Windows.Forms.TextBox();
            this.fromSchemaTextBox = new System.Windows.Forms.TextBox();
            this.fromCatalogTextBox = new System.Windows.Forms.TextBox();
            this.testRedirect = new System.Windows.Forms.Button();
            System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label2 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label3 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label4 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label5 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label6 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label7 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label8 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label9 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label10 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label11 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label12 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label13 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label15 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label16 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label18 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).BeginInit();
            this.actionsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.minUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fetchSizeUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.batchSizeUpDown)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.credentialsTimeoutUpDown)).BeginInit();
            this.visibleOnEditGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(label5, "label5");
            label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(label6, "label6");
            label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(label7, "label7");
            label7.Name = "label7";
            // 
            // label8
            // 
            resources.ApplyResources(label8, "label8");
            label8.Name = "label8";
            // 
            // label9
            // 
            resources.ApplyResources(label9, "label9");
            label9.Name = "label9";
            // 
            // label10
            // 
            resources.ApplyResources(label10, "label10");
            label10.Name = "label10";
            // 
            // label11
            // 
            resources.ApplyResources(label11, "label11");
            label11.Name = "label11";
            // 
            // label12
            // 
            resources.ApplyResources(label12, "label12");
            label12.Name = "label12";
            // 
            // label13
            // 
            resources.ApplyResources(label13, "label13");
            label13.Name = "label13";
            // 
            // label15
            // 
            resources.ApplyResources(label15, "label15");
            label15.Name = "label15";
            // 
            // label16
            // 
            resources.ApplyResources(label16, "label16");
            label16.Name = "label16";
            // 
            // label18
            // 
            resources.ApplyResources(label18, "label18");
            label18.Name = "label18";
            // 
            // dataSourceTypeCombo
            // 
            this.dataSourceTypeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.dataSourceTypeCombo, "dataSourceTypeCombo");
            this.dataSourceTypeCombo.Name = "dataSourceTypeCombo";
            // 
            // actionsPanel
            // 
            resources.ApplyResources(this.actionsPanel, "actionsPanel");
            this.actionsPanel.Controls.Add(this.saveButton);
            this.actionsPanel.Controls.Add(this.saveAsButton);
            this.actionsPanel.Name = "actionsPanel";
            // 
            // saveButton
            // 
            resources.ApplyResources(this.saveButton, "saveButton");
            this.saveButton.Name = "saveButton";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // saveAsButton
            // 
            resources.ApplyResources(this.saveAsButton, "saveAsButton");
            this.saveAsButton.Name = "saveAsButton";
            this.saveAsButton.UseVisualStyleBackColor = true;
            this.saveAsButton.Click += new System.EventHandler(this.saveAsButton_Click);
            // 
            // urlTextBox
            // 
            this.urlTextBox.AcceptsReturn = true;
            resources.ApplyResources(this.urlTextBox, "urlTextBox");
            this.generalErrorProvider.SetIconAlignment(this.urlTextBox, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("urlTextBox.IconAlignment"))));
            this.urlTextBox.Name = "urlTextBox";
            this.urlTextBox.TextChanged += new System.EventHandler(this.urlTextBox_TextChanged);
            // 
            // minUpDown
            // 
            resources.ApplyResources(this.minUpDown, "minUpDown");
            this.minUpDown.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.minUpDown.Name = "minUpDown";
            this.minUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // maxUpDown
            // 
            resources.ApplyResources(this.maxUpDown, "maxUpDown");
            this.maxUpDown.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.maxUpDown.Name = "maxUpDown";
            this.maxUpDown.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // userNameTextBox
            // 
            resources.ApplyResources(this.userNameTextBox, "userNameTextBox");
            this.userNameTextBox.Name = "userNameTextBox";
            // 
            // passwordTextBox
            // 
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // userAuthCheckBox
            // 
            resources.ApplyResources(this.userAuthCheckBox, "userAuthCheckBox");
            this.userAuthCheckBox.Checked = true;
            this.userAuthCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.userAuthCheckBox.Name = "userAuthCheckBox";
            this.userAuthCheckBox.UseVisualStyleBackColor = true;
            // 
            // writeTempTablesCheckBox
            // 
            resources.ApplyResources(this.writeTempTablesCheckBox, "writeTempTablesCheckBox");
            this.writeTempTablesCheckBox.Checked = true;
            this.writeTempTablesCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.writeTempTablesCheckBox.Name = "writeTempTablesCheckBox";
            this.writeTempTablesCheckBox.UseVisualStyleBackColor = true;
            // 
            // initTextBox
            // 
            this.initTextBox.AcceptsReturn = true;
            resources.ApplyResources(this.initTextBox, "initTextBox");
            this.initTextBox.Name = "initTextBox";
            // 
            // fetchSizeUpDown
            // 
            resources.ApplyResources(this.fetchSizeUpDown, "fetchSizeUpDown");
            this.fetchSizeUpDown.Maximum = new decimal(new int[] {
            1410065407,
            2,
            0,
            0});
            this.fetchSizeUpDown.Name = "fetchSizeUpDown";
            this.fetchSizeUpDown.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // batchSizeUpDown
            // 
            resources.ApplyResources(this.batchSizeUpDown, "batchSizeUpDown");
            this.batchSizeUpDown.Maximum = new decimal(new int[] {
            1410065407,
            2,
            0,
            0});
            this.batchSizeUpDown.Name = "batchSizeUpDown";
            this.batchSizeUpDown.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // nameTextBox
            // 
            resources.ApplyResources(this.nameTextBox, "nameTextBox");
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.TextChanged += new System.EventHandler(this.nameTextBox_TextChanged);
            // 
            // sessionOpenCommandsTextBox
            // 
            this.sessionOpenCommandsTextBox.AcceptsReturn = true;
            resources.ApplyResources(this.sessionOpenCommandsTextBox, "sessionOpenCommandsTextBox");
            this.sessionOpenCommandsTextBox.Name = "sessionOpenCommandsTextBox";
            // 
            // sessionOpenCommandsLabel
            // 
            resources.ApplyResources(this.sessionOpenCommandsLabel, "sessionOpenCommandsLabel");
            this.sessionOpenCommandsLabel.Name = "sessionOpenCommandsLabel";
            // 
            // sessionCloseCommandsTextBox
            // 
            this.sessionCloseCommandsTextBox.AcceptsReturn = true;
            resources.ApplyResources(this.sessionCloseCommandsTextBox, "sessionCloseCommandsTextBox");
            this.sessionCloseCommandsTextBox.Name = "sessionCloseCommandsTextBox";
            // 
            // sessionCloseCommandsLabel
            // 
            resources.ApplyResources(this.sessionCloseCommandsLabel, "sessionCloseCommandsLabel");
            this.sessionCloseCommandsLabel.Name = "sessionCloseCommandsLabel";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.authenticationMethodTextBox);
            this.panel1.Controls.Add(this.authenticationMethodLabel);
            this.panel1.Controls.Add(this.credentialsTimeoutUpDown);
            this.panel1.Controls.Add(this.credentialsTimeoutLabel);
            this.panel1.Controls.Add(this.urlTextBox);
            this.panel1.Controls.Add(this.sessionCloseCommandsLabel);
            this.panel1.Controls.Add(label1);
            this.panel1.Controls.Add(this.sessionCloseCommandsTextBox);
            this.panel1.Controls.Add(this.dataSourceTypeCombo);
            this.panel1.Controls.Add(this.sessionOpenCommandsLabel);
            this.panel1.Controls.Add(label2);
            this.panel1.Controls.Add(this.sessionOpenCommandsTextBox);
            this.panel1.Controls.Add(this.maxUpDown);
            this.panel1.Controls.Add(this.writeTempTablesCheckBox);
            this.panel1.Controls.Add(this.minUpDown);
            this.panel1.Controls.Add(label10);
            this.panel1.Controls.Add(this.nameTextBox);
            this.panel1.Controls.Add(this.batchSizeUpDown);
            this.panel1.Controls.Add(label7);
            this.panel1.Controls.Add(label9);
            this.panel1.Controls.Add(this.passwordTextBox);
            this.panel1.Controls.Add(label11);
            this.panel1.Controls.Add(this.userNameTextBox);
            this.panel1.Controls.Add(label6);
            this.panel1.Controls.Add(this.fetchSizeUpDown);
            this.panel1.Controls.Add(label5);
            this.panel1.Controls.Add(label4);
            this.panel1.Controls.Add(label3);
            this.panel1.Controls.Add(this.userAuthCheckBox);
            this.panel1.Controls.Add(this.initTextBox);
            this.panel1.Controls.Add(label8);
            this.panel1.Controls.Add(this.visibleOnEditGroupBox);
            this.panel1.Name = "panel1";
            // 
            // authenticationMethodTextBox
            // 
            resources.ApplyResources(this.authenticationMethodTextBox, "authenticationMethodTextBox");
            this.authenticationMethodTextBox.Name = "authenticationMethodTextBox";
            this.authenticationMethodTextBox.ReadOnly = true;
            this.authenticationMethodTextBox.TabStop = false;
            // 
            // authenticationMethodLabel
            // 
            resources.ApplyResources(this.authenticationMethodLabel, "authenticationMethodLabel");
            this.authenticationMethodLabel.Name = "authenticationMethodLabel";
            // 
            // credentialsTimeoutUpDown
            // 
            this.credentialsTimeoutUpDown.DecimalPlaces = 2;
            this.credentialsTimeoutUpDown.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            resources.ApplyResources(this.credentialsTimeoutUpDown, "credentialsTimeoutUpDown");
            this.credentialsTimeoutUpDown.Maximum = new decimal(new int[] {
            168,
            0,
            0,
            0});
            this.credentialsTimeoutUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.credentialsTimeoutUpDown.Name = "credentialsTimeoutUpDown";
            this.credentialsTimeoutUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // credentialsTimeoutLabel
            // 
            resources.ApplyResources(this.credentialsTimeoutLabel, "credentialsTimeoutLabel");
            this.credentialsTimeoutLabel.Name = "credentialsTimeoutLabel";
            // 
            // visibleOnEditGroupBox
            // 
            resources.ApplyResources(this.visibleOnEditGroupBox, "visibleOnEditGroupBox");
            this.visibleOnEditGroupBox.Controls.Add(this.multilineTextbox1);
            this.visibleOnEditGroupBox.Controls.Add(this.forTheCatalogTextBox);
            this.visibleOnEditGroupBox.Controls.Add(this.toSchemaTextBox);
            this.visibleOnEditGroupBox.Controls.Add(this.toCatalogTextBox);
            this.visibleOnEditGroupBox.Controls.Add(this.fromSchemaTextBox);
            this.visibleOnEditGroupBox.Controls.Add(this.fromCatalogTextBox);
            this.visibleOnEditGroupBox.Controls.Add(this.testRedirect);
            this.visibleOnEditGroupBox.Controls.Add(label18);
            this.visibleOnEditGroupBox.Controls.Add(label13);
            this.visibleOnEditGroupBox.Controls.Add(label16);
            this.visibleOnEditGroupBox.Controls.Add(label12);
            this.visibleOnEditGroupBox.Controls.Add(label15);
            this.visibleOnEditGroupBox.Name = "visibleOnEditGroupBox";
            this.visibleOnEditGroupBox.TabStop = false;
            // 
            // multilineTextbox1
            // 
            this.multilineTextbox1.AcceptsReturn = true;
            this.multilineTextbox1.BackColor = System.Drawing.SystemColors.Window;
            this.multilineTextbox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.multilineTextbox1, "multilineTextbox1");
            this.multilineTextbox1.Name = "multilineTextbox1";
            this.multilineTextbox1.ReadOnly = true;
            this.multilineTextbox1.TabStop = false;
            // 
            // forTheCatalogTextBox
            // 
            resources.ApplyResources(this.forTheCatalogTextBox, "forTheCatalogTextBox");
            this.forTheCatalogTextBox.Name = "forTheCatalogTextBox";
            this.forTheCatalogTextBox.TextChanged += new System.EventHandler(this.forTheCatalogTextBox_TextChanged);
            // 
            // toSchemaTextBox
            // 
            resources.ApplyResources(this.toSchemaTextBox, "toSchemaTextBox");
            this.toSchemaTextBox.Name = "toSchemaTextBox";
            this.toSchemaTextBox.TextChanged += new System.EventHandler(this.toSchemaTextBox_TextChanged);
            // 
            // toCatalogTextBox
            // 
            resources.ApplyResources(this.toCatalogTextBox, "toCatalogTextBox");
            this.toCatalogTextBox.Name = "toCatalogTextBox";
            this.toCatalogTextBox.TextChanged += new System.EventHandler(this.toCatalogTextBox_TextChanged);
            // 
            // fromSchemaTextBox
            // 
            resources.ApplyResources(this.fromSchemaTextBox, "fromSchemaTextBox");
            this.fromSchemaTextBox.Name = "fromSchemaTextBox";
            this.fromSchemaTextBox.TextChanged += new System.EventHandler(this.fromSchemaTextBox_TextChanged);
            // 
            // fromCatalogTextBox
            // 
            resources.ApplyResources(this.fromCatalogTextBox, "fromCatalogTextBox");
            this.fromCatalogTextBox.Name = "fromCatalogTextBox";
            this.fromCatalogTextBox.TextChanged += new System.EventHandler(this.fromCatalogTextBox_TextChanged);
            // 
            // testRedirect
            // 
            resources.ApplyResources(this.testRedirect, "testRedirect");
            this.testRedirect.Name = "button1";
            this.testRedirect.UseVisualStyleBackColor = true;
            this.testRedirect.Click += new System.EventHandler(this.testRedirect_Click);
            // 
            // DataSourcePanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.actionsPanel);
            this.Name = "DataSourcePanel";
            this.Controls.SetChildIndex(this.actionsPanel, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).EndInit();
            this.actionsPanel.ResumeLayout(false);
            this.actionsPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.minUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fetchSizeUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.batchSizeUpDown)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.credentialsTimeoutUpDown)).EndInit();
            this.visibleOnEditGroupBox.ResumeLayout(false);
            this.visibleOnEditGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        #endregion
        /// <summary>
        /// Has no access modifier, so it is private like the other fields.
        /// </summary>
        Elteno.Dxp.Forms.Application.MultilineTextbox urlTextBox;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox dataSourceTypeCombo;
        private System.Windows.Forms.FlowLayoutPanel actionsPanel;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.Button saveAsButton;
        private System.Windows.Forms.NumericUpDown minUpDown;
        private System.Windows.Forms.NumericUpDown maxUpDown;
        private System.Windows.Forms.TextBox userNameTextBox;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.CheckBox userAuthCheckBox;
        private System.Windows.Forms.CheckBox writeTempTablesCheckBox;
        private System.Windows.Forms.NumericUpDown fetchSizeUpDown;
        private System.Windows.Forms.NumericUpDown batchSizeUpDown;
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.Label sessionOpenCommandsLabel;
        private Elteno.Dxp.Forms.Application.MultilineTextbox initTextBox;
        private Elteno.Dxp.Forms.Application.MultilineTextbox sessionOpenCommandsTextBox;
        private Elteno.Dxp.Forms.Application.MultilineTextbox sessionCloseCommandsTextBox;
        private System.Windows.Forms.Label sessionCloseCommandsLabel;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// Shows the element's credentials timeout in hours with two decimal places. It is visible
        /// only when hasValidCredentialsTimeout is true.
        /// </summary>
        private System.Windows.Forms.NumericUpDown credentialsTimeoutUpDown;
        private System.Windows.Forms.Label credentialsTimeoutLabel;
		/// <summary>
		/// The redirect inputs are cleared on every InitializeFromNodeCore and read through
		/// GetValOrNull by Save, Save As and Test redirect.
		/// </summary>
		private System.Windows.Forms.TextBox fromSchemaTextBox;
		private System.Windows.Forms.TextBox toSchemaTextBox;
		private System.Windows.Forms.TextBox fromCatalogTextBox;
		private System.Windows.Forms.TextBox toCatalogTextBox;
		private System.Windows.Forms.TextBox forTheCatalogTextBox;
		/// <summary>
		/// A read-only, borderless text box placed inside the redirect group.
		/// </summary>
		private Elteno.Dxp.Forms.Application.MultilineTextbox multilineTextbox1;
		/// <summary>
		/// Its Visible value also serves as the gate in UpdateDataSource, so hiding the group turns
		/// redirects off.
		/// </summary>
		private System.Windows.Forms.GroupBox visibleOnEditGroupBox;
		/// <summary>
		/// Its designer Name is "button1". It is disabled on each load until text is typed into a
		/// redirect box.
		/// </summary>
		private System.Windows.Forms.Button testRedirect;
		/// <summary>
		/// Read-only and skipped by Tab. It is filled with the type's authentication method
		/// DisplayName whenever the type changes.
		/// </summary>
		private System.Windows.Forms.TextBox authenticationMethodTextBox;
		private System.Windows.Forms.Label authenticationMethodLabel;
	}
}
