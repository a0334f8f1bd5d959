/*
 * Lets the user type a value for one configuration parameter of a prompt model and, on OK, turns
 * that text into a parameter assignment that is parsed before the value is stored. Ok chooses a
 * quoted or a list format from the model's type and whether the text contains a comma, the
 * Create...ConfigurationBlock methods build the assignment text, and CreateConfigurationBlock
 * parses it. The value is read back through a new ConfigurationParameterCollection and written to
 * the model only if that read succeeds. Typing in the text box keeps IsValid in step with whether
 * the box is empty.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Configurators;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using InnerResources = Elteno.Dxp.Forms.SharedComponents.Properties.Resources;
using Resources = Elteno.Dxp.Forms.Properties.Resources;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Forms.Data.DataProperties
{
	/// <summary>
	/// Represents a control used to create a configuration parameter value.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class ConfigurationParameterValueControl : PromptControl
	{
		#region Fields

		/// <summary>
		/// Assignment text handed to ConfigurationBlock, for example "P = {\"a\",\"b\"};" for
		/// parameter P and list input "a, b".
		/// </summary>
		private const string ParameterAssignmentPattern = "{0} = {1};";
		private const string ListBlockBegin = "{";
		private const string ListBlockEnd = "}";
		private const string Quote = "\"";
		private const string ListItemSeperator = ",";
		private ConfigurationParameterValuePromptModel promptModel;
		#endregion

		#region Constructors & Destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ConfigurationParameterValueControl"/> class. 
		/// </summary>
		public ConfigurationParameterValueControl()
		{
			InitializeComponent();
			pictureBox1.Image = InnerResources.Warning_32x32;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConfigurationParameterValueControl"/> class. 
		/// </summary>
		/// <param name="promptModel"> The <see cref="ConfigurationParameterValuePromptModel"/> instance to represent. </param>
		public ConfigurationParameterValueControl(ConfigurationParameterValuePromptModel promptModel)
			: this()
		{
			this.promptModel = promptModel;
			this.TopicId = "401013";
			this.headerLabel.Text = Localization.Format(Resources.ParameterValueControl_Title, promptModel.ParameterName);
			this.Title = Resources.ParameterValueControl_DialogTitle;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Is called when the user clicks on the "OK" button.
		/// </summary>
		/// <returns>
		/// True if all changes are valid and the dialog should be closed, otherwise false.
		/// </returns>
		public override bool Ok()
		{
			// Leading and trailing spaces are trimmed, so text that only has spaces passes IsValid
			// but is parsed as an empty quoted value.
			var value = parameterValueTextBox.Text.Trim();

			ConfigurationBlock configurationBlock = null;
			// Non-list types and list input without a comma are both treated as a single quoted
			// item; only list types with a comma get the braced list format.
			if (!ConfigurationParameterCollection.IsSupportedListType(promptModel.Type))
			{
				configurationBlock = CreateQuotedFormatConfigurationBlock(value);
			}
			else if (!value.ContainsOrdinal(ListItemSeperator))
			{
				configurationBlock = CreateQuotedFormatConfigurationBlock(value);
			}
			else
			{
				configurationBlock = CreateListFormatConfigurationBlock(value);
			}

			//Verify the new configuration block value
			bool parseOk = false;
			if (configurationBlock != null)
			{
				var parameters = new ConfigurationParameterCollection();
				configurationBlock.AssignParameterValues(parameters);
				object newValue;
				// The first call checks that the parameter was assigned at all; the second
				// converts it to the model's type, and its result is what gets stored.
				if (parameters.TryGetParameterValue(promptModel.ParameterName, out newValue) && parameters.TryGetParameterValue(promptModel.ParameterName, promptModel.Type, out newValue))
				{
					promptModel.ParameterValue = newValue;
					parseOk = true;
				}
			}
			// A null block (the ArgumentException path) and a failed read or conversion both end
			// here, keeping the control open.
			if (!parseOk)
			{
				MessageBox.Show(Localization.Format("Unable to parse parameter value."), Title, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, MessageBoxUtilities.GetMessageBoxOptions(this));
				return false;
			}

			return true;
		}

		private static string QuoteListItems(string s)
		{
			// Items are split on the comma only, so commas inside an item also split it: "a, b"
			// gives "a" and " b", which are trimmed and quoted into "\"a\",\"b\"".
			var values = s.Split(ListItemSeperator[0]);
			for (var i = 0; i < values.Length; i++)
			{
				values[i] = QuoteItem(values[i].Trim());
			}
			return String.Join(ListItemSeperator, values);
		}

		private static string QuoteItem(string s)
		{
			return Quote + s + Quote; //Items are quoted using pair of " as specified in the parameter configuration syntax
		}

		private ConfigurationBlock CreateListFormatConfigurationBlock(string inputString)
		{
			var formattedString = inputString;
			// If any quote is already present, the text is passed on unchanged, leaving the
			// quoting to the user.
			if (!formattedString.ContainsOrdinal(Quote))
			{
				formattedString = QuoteListItems(formattedString);
			}
			// Braces are added around the whole text unless it both starts with "{" and ends with
			// "}".
			if(!formattedString.StartsWith(ListBlockBegin,StringComparison.OrdinalIgnoreCase) || !formattedString.EndsWith(ListBlockEnd,StringComparison.OrdinalIgnoreCase))
			{
				formattedString = ListBlockBegin + formattedString + ListBlockEnd;
			}
			return CreateConfigurationBlock(formattedString);
		}

		private ConfigurationBlock CreateQuotedFormatConfigurationBlock(string inputString)
		{
			var formattedString = inputString;
			// A value already wrapped in quotes is kept as it is; otherwise one pair is added, so
			// abc becomes "\"abc\"".
			if (!formattedString.StartsWith(Quote, StringComparison.OrdinalIgnoreCase) || !formattedString.EndsWith(Quote, StringComparison.OrdinalIgnoreCase))
			{
				formattedString = QuoteItem(formattedString);
			}
			return CreateConfigurationBlock(formattedString);
		}

		private ConfigurationBlock CreateConfigurationBlock(string inputString)
		{
			try
			{
				return new ConfigurationBlock(Localization.FormatInvariant(ParameterAssignmentPattern, promptModel.ParameterName, inputString)); 
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		private void ParameterValueTextBox_TextChanged(object sender, EventArgs e)
		{
			// Only emptiness is checked while typing; whether the value parses is decided later in
			// Ok.
			IsValid = ValidateParameterValue(parameterValueTextBox.Text);
		}

		private static bool ValidateParameterValue(string value)
		{
			return !String.IsNullOrEmpty(value);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();

			base.Dispose(disposing);
		}
		#endregion
	}
}
