using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	/// <summary>
	/// Output handler that writes the result of a data function into a data table of its own:
	/// the user names the table.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DataTableOutputHandlerControl : BaseOutputHandlerControl
	{
		private readonly Elteno.Dxp.Application.AnalysisApplication context;
		private readonly Label nameLabel = new Label();
		private readonly TextBox nameTextBox = new TextBox();

		/// <summary>
		/// Creates the control. The table name comes from an earlier table output of the
		/// parameter; otherwise, and always in a new document, from the output parameter.
		/// </summary>
		internal DataTableOutputHandlerControl(Elteno.Dxp.Application.AnalysisApplication context, OutputParameter outputResult, bool isNewDocument, DataFunctionOutput dataFunctionOutput, DataFunctionActionLogContext logContext)
			: base(DataFunctionOutputType.Table, outputResult, logContext)
		{
			this.context = context;
			nameLabel.Text = "Data table name:";
			nameLabel.Location = new Point(0, 0);
			nameLabel.AutoSize = true;
			nameTextBox.Location = new Point(0, 18);
			nameTextBox.Size = new Size(209, 20);
			nameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			MinimumSize = new Size(209, 60);
			Controls.AddRange(new Control[] { nameLabel, nameTextBox });

			var tableOutput = dataFunctionOutput as TableOutput;
			string name = null;
			if (!isNewDocument && tableOutput != null)
			{
				name = tableOutput.DataTableReference?.Name ?? tableOutput.SuggestedName;
			}

			nameTextBox.Text = string.IsNullOrEmpty(name) ? outputResult.DisplayName : name;
			nameTextBox.TextChanged += delegate { this.NotifyChange(); };
		}

		/// <summary>
		/// Returns false and writes nothing when no table name is given.
		/// </summary>
		internal override bool TryCreateOrReplaceDataFunctionOutputMapping(DataFunctionOutputCollection outputCollection)
		{
			string name = nameTextBox.Text.Trim();
			if (name.Length == 0)
			{
				return false;
			}

			outputCollection.SetTableOutput(OutputParameter, new TableOutputBuilder(name), this.LogContext);
			return true;
		}

		internal override void DisableUI()
		{
			nameLabel.Enabled = false;
			nameTextBox.Enabled = false;
		}
	}
}
