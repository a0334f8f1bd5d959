using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net.Mime;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// ValueRenderer preferences edit dialog.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class DefaultRendererEditDialog : Form
	{
		#region Private variables.

		private Wrapper factoryAndModel;

		private ValueRendererPreferenceCollection preferenceCollection;
		private int preferenceCollectionEditIndex;

		/// <summary>
		/// True if the dialog will be edit or add
		/// </summary>
		private bool editMode;

		#endregion Private variables.

		#region Public constructor.

		/// <summary>
		/// Creates a new instance of the <see cref="DefaultRendererEditDialog"/> class.
		/// </summary>
		public DefaultRendererEditDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Creates a new instance of the <see cref="DefaultRendererEditDialog"/> class.
		/// </summary>
		public DefaultRendererEditDialog(int index, ValueRendererPreferenceCollection preferenceCollection)
			: this()
		{
			// A negative index means add mode, and no existing preference is read.
			ValueRendererPreference initialPreference = index >= 0 ? preferenceCollection[index] : null;
			editMode = initialPreference != null;
			this.preferenceCollection = preferenceCollection;
			this.preferenceCollectionEditIndex = index;

			// Build the list of factories and models.
			defaultRendererComboBox.BeginUpdate();

			try
			{
				ValueRendererRegistry registry = AnalysisServices.GetService<ValueRendererRegistry>();
				int itemToSelect = 0;
				foreach (ValueRendererFactory factory in registry.Factories)
				{
					// Wrap the factory - we will create a model object only as needed.
					Wrapper wrapper = new Wrapper(factory);

					// Is it the renderer currently configured for the content type?
					if (editMode && factory.TypeId == initialPreference.TypeIdentifier)
					{
						// Count before the Add is the index this wrapper is about to get.
						itemToSelect = defaultRendererComboBox.Items.Count;
						// Reuse the stored settings so editing keeps them instead of starting from
						// fresh defaults.
						wrapper.Model = initialPreference.Settings;
					}

					// Add to list.
					defaultRendererComboBox.Items.Add(wrapper);
				}

				// Schedule an item to be selected.
				if (defaultRendererComboBox.Items.Count > 0 && itemToSelect == -1)
				{
					itemToSelect = 0;
				}

				if (itemToSelect != -1)
				{
					// Setting the index raises SelectedIndexChanged, which fills factoryAndModel
					// before Load and Preference read it.
					defaultRendererComboBox.SelectedIndex = itemToSelect;
				}
				else
				{
					okButton.Enabled = false;
				}
			}
			finally
			{
				defaultRendererComboBox.EndUpdate();
			}

			// Apply dialog title and content type.
			if (editMode)
			{
				Text = Resources.DefaultRendererDialogTitleEdit;
				contentTypeTextBox.Text = initialPreference.ContentType;
			}
			else
			{
				Text = Resources.DefaultRendererDialogTitleAdd;
			}
		}

		#endregion Public constructor.

		#region Properties.

		/// <summary>
		/// Gets the selected preferences.
		/// </summary>
		public ValueRendererPreference Preference
		{
			get
			{
				// The content type is taken as typed, together with the renderer currently
				// selected in the list.
				return new ValueRendererPreference(
					contentTypeTextBox.Text,
					factoryAndModel.TypeId,
					factoryAndModel.Model);
			}
		}

		#endregion Properties.

		#region Private methods.

		/// <summary>
		/// Updates the Settings and OK buttons based on user input.
		/// </summary>
		private void UpdateButtonStates()
		{
			IPromptUserService promptService = AnalysisServices.GetService<IPromptUserService>();
			// Reading Model creates default settings on demand; Settings is only enabled when the
			// prompt service can show this settings type.
			settingsButton.Enabled = promptService.CanPrompt(factoryAndModel.Model.GetType());
			// OK is enabled as soon as there is any text; full validation waits for the click.
			okButton.Enabled = !String.IsNullOrEmpty(contentTypeTextBox.Text);
		}

		/// <summary>
		/// Validate content type.
		/// </summary>
		private void ValidateContentType()
		{
			// Assume OK per default.
			this.errorProvider.SetError(contentTypeTextBox, String.Empty);

			// Empty text gets no error here; the OK handler rejects it with its own empty check.
			if (String.IsNullOrEmpty(contentTypeTextBox.Text))
			{
				return;
			}

			// Make sure the content type is valid and handleable by us
			try
			{
				// Constructed only so that malformed input throws; the instance is discarded.
				new ContentType(contentTypeTextBox.Text);
				// Make sure it's normalized using our rules that ContentType doesn't follow. Otherwise collections
				// will misbehave since the key for them is the ContentType as entered and there is no normalization
				// done by ContentType.
				foreach (Char testChar in contentTypeTextBox.Text.ToCharArray())
				{
					// For example "text/plain; charset=utf-8" parses but holds a space, so it is
					// rejected and keys stay comparable as typed.
					if (Char.IsWhiteSpace(testChar))
					{
						throw new FormatException();
					}
				}
			}
			catch (Exception ex) when (ex is IndexOutOfRangeException || ex is FormatException)
			{
				// Add error on control.
				this.errorProvider.SetError(contentTypeTextBox, Resources.DefaultRendererInvalidContentTypeError);
				return;
			}


			// progress futher if we have a collection to validate against
			if (preferenceCollection != null)
			{
				// Make sure content type is not already contained in the collection
				for (int index = 0; index < preferenceCollection.Count; index++)
				{
					// Skip the entry being edited so keeping its content type unchanged is not a
					// duplicate.
					if (editMode && index == preferenceCollectionEditIndex)
					{
						// Edit mode, ignore self during validation.
						continue;
					}
					// This is an ordinal, case-sensitive comparison, so "Text/Plain" and
					// "text/plain" count as different entries.
					if (contentTypeTextBox.Text == preferenceCollection[index].ContentType)
					{
						// add error on control
						this.errorProvider.SetError(contentTypeTextBox, Resources.DefaultRendererDuplicateContentType);
						return;
					}
				}
			}
		}
        #endregion Private methods.

        #region Event handlers.

        private void DefaultRendererEditDialog_Load(object sender, EventArgs e)
        {
            UpdateButtonStates();
        }

        private void defaultRendererComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            factoryAndModel = (Wrapper)defaultRendererComboBox.SelectedItem;
            UpdateButtonStates();
        }

        /// <summary>
        /// The Cancel button has CausesValidation off, and e.Cancel is never set, so focus can
        /// leave and Cancel can close with invalid text.
        /// </summary>
        private void contentTypeTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // must call validate operation here due to WinForms limitation
            ValidateContentType();
        }

        private void settingsButton_Click(object sender, EventArgs e)
        {
            IPromptUserService promptService = AnalysisServices.GetService<IPromptUserService>();

            // Clone the active model and call prompt service.
            // If Cancel, the original settings object remains.
            // If OK, we set the new model.
            ValueRendererSettings clonedModel = factoryAndModel.Model.Duplicate();
            // The prompt edits a duplicate, so a cancelled prompt leaves the current settings
            // untouched.
            if (promptService.Prompt(clonedModel, clonedModel.GetType()) == PromptResult.Ok)
            {
                factoryAndModel.Model = clonedModel;
            }
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(
                this,
                helpProvider.HelpNamespace,
                helpProvider.GetHelpNavigator(this),
                helpProvider.GetHelpKeyword(this));
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Clear the OK button's own DialogResult first, so the dialog only closes when
            // validation below passes.
            DialogResult = DialogResult.None;

            ValidateContentType();
            // The error provider's text holds the validation result; an empty string means the
            // content type passed every check.
            if (!String.IsNullOrEmpty(contentTypeTextBox.Text) && this.errorProvider.GetError(contentTypeTextBox).Length == 0)
            {
                DialogResult = DialogResult.OK;
            }
        }

        private void contentTypeTextBox_TextChanged(object sender, EventArgs e)
        {
            // Error has to be reset on a text change or it will be stale when we close the dialog
            // with an invalid string
            this.errorProvider.SetError(contentTypeTextBox, String.Empty);
            UpdateButtonStates();
        }

        #endregion Event handlers.

        #region Private structs.

        /// <summary>
        /// Pairs a factory with its settings, which are created only when first needed, so
        /// renderers never opened create no settings.
        /// </summary>
        private class Wrapper
		{
			private ValueRendererFactory factory;
			private ValueRendererSettings model;

			/// <summary>
			/// Creates a new instance of the <see cref="Wrapper"/> class.
			/// </summary>
			public Wrapper(ValueRendererFactory factory)
			{
				this.factory = factory;
				model = null;
			}

			/// <summary>
			/// Gets the item name in the dialog list.
			/// </summary>
			public string DisplayName
			{
				// The combo box shows this text through its DisplayMember.
				get { return factory.TypeId.DisplayName; }
			}

			/// <summary>
			/// Gets or sets the visualization settings object.
			/// </summary>
			public ValueRendererSettings Model
			{
				get
				{
					if (model == null)
					{
						model = factory.CreateRendererSettings();
					}
					return model;
				}
				set { model = value; }
			}

			/// <summary>
			/// Gets the factory type id.
			/// </summary>
			public TypeIdentifier TypeId
			{
				get { return factory.TypeId; }
			}
		}

		#endregion Private structs.
	}
}
