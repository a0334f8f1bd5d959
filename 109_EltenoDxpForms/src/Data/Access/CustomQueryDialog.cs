/*
 * Edits one custom query table in a modal form: its display name, query text, an ordered list of
 * result columns and a list of named parameters. Each grid row keeps its mutable column or
 * parameter schema in its Tag. UpdateButtonState, which most handlers end with, refreshes which
 * buttons are enabled and then rebuilds customQuerySchema from the grids and text boxes through
 * UpdateCustomSchema, so ResultingQuery follows the edits. Verify validates the query against the
 * data source on a background task and hands the outcome back to the UI thread through Invoke,
 * where the result columns may be replaced by the columns the source reports. Parameter rows with
 * a null Tag are the fixed users-and-groups rows added by the check box, and they are left out of
 * the schema.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Scintilla;
using Elteno.Dxp.Forms.SharedComponents.Properties;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Application.Scripting;

namespace Elteno.Dxp.Forms.Data.Access
{
	/// <summary>
	/// The edited schema leaves the dialog only through ResultingQuery.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class CustomQueryDialog : Form
	{
		/// <summary>
		/// Passed to ValidateCustomQuery so a running validation sees cancellation when the dialog
		/// is disposed.
		/// </summary>
		private readonly System.Threading.CancellationTokenSource tokenSource = new System.Threading.CancellationTokenSource();
		/// <summary>
		/// Names already taken by other tables; UpdateCustomSchema makes the display name unique
		/// against them.
		/// </summary>
		private readonly ISet<string> alreadyUsedNames;
		private readonly VirtualJoinViewsModel model;

		/// <summary>
		/// Supplies preview and validation support, the query language for syntax highlighting, and
		/// the type mapping handed to the parameter editor.
		/// </summary>
		private readonly ConsolidatedAdapterCapabilities capabilities;
		private readonly bool supportsPreview;
		private readonly bool supportsValidate;

		/// <summary>
		/// Immutable schema, replaced on each rebuild; sub-dialogs also take existing names from
		/// it, and verification takes its parameters from it.
		/// </summary>
		private DataTableSchema customQuerySchema;
		/// <summary>
		/// Error from the last failed validation, shown by the Details link; cleared when a new
		/// verification starts.
		/// </summary>
		private DataAdapterError currentError;
		/// <summary>
		/// Set by VerifyQuery while it runs, so text changes made by the result handling do not
		/// hide the validation icon.
		/// </summary>
		private bool isVerifying;

		private IContainer components = null;
		private Button ButtonCancel;
		private Button ButtonOk;
		private DxpHelpProvider helpProvider;
		private Button ButtonHelp;
		private Label QueryNameLabel;
		private TextBox QueryNameTextBox;
		private Label QueryLabel;
		private ScintillaTextBox QueryScintillaTextBox;
		private System.Windows.Forms.TabControl TabControl;
		private TabPage ResultColumnsTabPage;
		private TabPage ParametersTabPage;
		private Label ParametersLabel;
		private Button DeleteParameterButton;
		private DataGridView ParametersDataGridView;
		private Button DeleteResultColumnButton;
		private Button MoveResultColumnDownButton;
		private Button MoveResultColumnsUpButton;
		private DataGridView ResultColumnsDataGridView;
		private Label ResultColumnsLabel;
		private DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		private DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn2;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
		private Button ButtonEditResult;
		private Button ButtonNewResult;
		private PictureBox ValidatePictureBox;
		private DataGridViewTextBoxColumn ResultColumnsColumnNameColumn;
		private DataGridViewTextBoxColumn DataTypeResultColumn;
		private Button EditParameterButton;
		private Button NewParameterButton;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
		private Button VerifyButton;
		private Label VerifyingLabel;
		private BusyAnimation VerifyingBusyAnimation;
		private Label ErrorLabel;
		private LinkLabel DetailsLinkLabel;
		private Button PreviewButton;
		private CheckBox UsersAndGroupsCheckBox;
		private Label parametersOnDemandInfoLabel;
		private DataGridViewTextBoxColumn NameColumn;
		private DataGridViewTextBoxColumn DataTypeColumn;
		private DataGridViewTextBoxColumn ExternalTypeColumn;
		private DataGridViewTextBoxColumn ValueTypeColumn;
		private Panel contentPanel;
		private TableLayoutPanel tableLayoutPanel;
		private Panel infoPanel;
		private PropertyInfoControl propertyInfoControl;

		public CustomQueryDialog(DataTableSchema tableSchema, ISet<string> alreadyUsedNames, VirtualJoinViewsModel model, ConsolidatedAdapterCapabilities capabilities) : this()
		{
			// Verification status controls stay hidden until a verification runs.
			VerifyingBusyAnimation.Visible = false;
			VerifyingLabel.Visible = false;
			ErrorLabel.Visible = false;
			DetailsLinkLabel.Visible = false;
			
			this.model = model;
			this.capabilities = capabilities;
			customQuerySchema = tableSchema;
			this.alreadyUsedNames = alreadyUsedNames;

			// Users outside the custom query author group see an information message; for other
			// users the info control is hidden and its layout row collapsed to zero height.
			if (!ScriptTrustService.IsMemberOfCustomQueryAuthorGroup())
			{
				var modulesService = this.model.ExecutionContext.GetService<ModulesService>();
				var info = this.model.ExecutionContext.GetService<ScriptService>().GetIntendedClient(ScriptLanguage.IronPython202, modulesService);
				// The message depends on whether the script service reports Forms as the intended
				// client for IronPython scripts.
				var message = info == Elteno.Dxp.Framework.ModuleHandling.IntendedClient.Forms ? Properties.Resources.CustomQueryDialog_CustomQueriesNotInWebOnCloud : Properties.Resources.CustomQueryDialog_CustomQueriesNeedToBeTrustedInLibraryForWeb;
				propertyInfoControl.InformationMessage = message;
			}
			else
			{
				propertyInfoControl.Visible = false;
				tableLayoutPanel.RowStyles[1].Height = 0;
			}

			// A null query becomes empty text, so UpdateButtonState treats it as blank and
			// disables OK.
			QueryScintillaTextBox.Text = tableSchema.CustomQuery ?? string.Empty;
			QueryNameTextBox.Text = tableSchema.DisplayName;
			QueryNameTextBox.SelectionStart = 0;
			QueryScintillaTextBox.ShowLineNumbers = true;

			// Each column row gets a mutable copy in its Tag; UpdateCustomSchema reads these tags
			// in grid order, so row order is column order.
			foreach (DataColumnSchema column in tableSchema.Columns)
			{
				MutableDataColumnSchema mutableColumn = column.AsMutable();

				DataGridViewRow row = new DataGridViewRow();
				row.Tag = mutableColumn;
				var nameCell = new DataGridViewTextBoxCell();
				nameCell.Value = mutableColumn.Name;
				row.Cells.Add(nameCell);
				var typeCell = new DataGridViewTextBoxCell();
				typeCell.Value = mutableColumn.ValueType.TypeName;
				row.Cells.Add(typeCell);
				ResultColumnsDataGridView.Rows.Add(row);
			}

			// Parameters loaded here carry a non-null Tag, unlike the users-and-groups rows.
			foreach (DataTableNamedParameter dataTableParameter in tableSchema.NamedParameters)
			{
				AddParameterRow(dataTableParameter.AsMutable());
			}

			// When true, this raises CheckedChanged, which appends the three users-and-groups rows
			// and runs UpdateButtonState before the two support flags below are assigned; the
			// final UpdateButtonState call evaluates the buttons again with them set.
			UsersAndGroupsCheckBox.Checked = tableSchema.UseUsersAndGroups;
			
			// Preview is offered only when the adapter's SQL supports a TOP clause; validation
			// only when the adapter supports custom query validation.
			supportsPreview = capabilities.SqlQueryCapabilities.SupportsTopClause;
			supportsValidate = capabilities.SupportsCustomQueryValidation;

			// The custom lexer is set up from the adapter's native query language: keywords,
			// identifier delimiter pairs, string delimiter pairs, line comment tags and block
			// comment pairs.
			QueryScintillaTextBox.SyntaxHighlightLanguage = ScintillaTextBox.Language.Custom;

			var language = capabilities.NativeQueryLanguage;
			var keywords =               language.Keywords;
			var identifiers = new List<Tuple<char, char>>();

			foreach (TokenSpecification token in language.IdentifierTokens)
			{
				identifiers.Add(new Tuple<char, char>(token.StartCharacter, token.EndCharacter));
			}

			var strings = new List<Tuple<char, char>>();
			
			foreach (TokenSpecification token in language.StringLiteralTokens)
			{
				strings.Add(new Tuple<char, char>(token.StartCharacter, token.EndCharacter));
			}
			
			var comments = language.LineCommentTags;

			// Block comment tokens come as single start and end characters; the lexer takes string
			// pairs, so each character becomes a one-character string using invariant culture.
			var blockComments = new List<Tuple<string, string>>();
			foreach (TokenSpecification token in language.BlockCommentTokens)
			{
				blockComments.Add(Tuple.Create<string, string>(token.StartCharacter.ToString(System.Globalization.CultureInfo.InvariantCulture), token.EndCharacter.ToString(System.Globalization.CultureInfo.InvariantCulture)));
			}

			QueryScintillaTextBox.CustomLexer.Init(keywords, identifiers, strings, comments, blockComments);

			// Also runs the first rebuild of the schema, so ResultingQuery already carries the
			// custom query attributes and a display name made unique, even if nothing is edited.
			UpdateButtonState();
		} 

		/// <summary>
		/// Builds the controls; the public constructor chains through this. The settings below
		/// replace values set in InitializeComponent: vertical scroll bars, word wrap, 3D border,
		/// Tab leaves the editor instead of inserting, and system highlight colors.
		/// </summary>
		private CustomQueryDialog()
		{
			InitializeComponent();
			QueryScintillaTextBox.ScrollBars = ScrollBars.Vertical;
            
			QueryScintillaTextBox.EnableWordWrap();
			QueryScintillaTextBox.BorderStyle = BorderStyle.Fixed3D;
			QueryScintillaTextBox.AcceptsReturn = true;
			QueryScintillaTextBox.AcceptsTab = false;
			QueryScintillaTextBox.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			QueryScintillaTextBox.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
		}

		/// <summary>
		/// Holds the schema as of the last rebuild, whatever DialogResult the dialog closed with,
		/// so callers check the result themselves.
		/// </summary>
		public DataTableSchema ResultingQuery
		{
			get { return customQuerySchema; }
		}

		/// <summary>
		/// Cancels the token before disposing it, so a validation still running on a worker sees
		/// cancellation.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			if (tokenSource != null)
			{
				if (!tokenSource.IsCancellationRequested)
				{
					tokenSource.Cancel();
				}

				tokenSource.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Starts from a mutable copy of the current schema, so properties this dialog does not
		/// edit are carried over.
		/// </summary>
		private void UpdateCustomSchema()
		{
			MutableDataTableSchema mutable = customQuerySchema.AsMutable();
			UpdateCustomSchema(mutable);
		}

		/// <summary>
		/// Columns and parameters are cleared and refilled from the grids in displayed order;
		/// parameter rows without a Tag are skipped. A blank name keeps the previous display name;
		/// otherwise the trimmed name is made unique against alreadyUsedNames. The result is frozen
		/// back into an immutable schema.
		/// </summary>
		private void UpdateCustomSchema(MutableDataTableSchema mutable)
		{
			mutable.Columns.Clear();
			foreach (DataGridViewRow row in ResultColumnsDataGridView.Rows)
			{
				MutableDataColumnSchema mutableColumn = (MutableDataColumnSchema) row.Tag;
				mutable.Columns.Add(mutableColumn);
			}

			mutable.NamedParameters.Clear();
			foreach (DataGridViewRow row in ParametersDataGridView.Rows)
			{
				if (row.Tag != null)
				{
					MutableDataTableNamedParameter parameter = (MutableDataTableNamedParameter) row.Tag;
					mutable.NamedParameters.Add(parameter);
				}
			}

			if (!string.IsNullOrWhiteSpace(QueryNameTextBox.Text))
			{
				mutable.DisplayName = NameString.CreateUniqueName(QueryNameTextBox.Text.Trim(), alreadyUsedNames);
			}

			mutable.Attributes["CustomQuery"] = QueryScintillaTextBox.Text;
			// Approval is recomputed from the current text on every rebuild, so any edit to the
			// query text changes its input.
			mutable.Attributes["CustomQueryApproved"] = DefaultScriptTruster.ComputeApprovalFromScript(QueryScintillaTextBox.Text);
			mutable.Attributes["IsCustomQuery"] = "true";
			mutable.Attributes["UseUsersAndGroups"] = UsersAndGroupsCheckBox.Checked ? "true" : "false";
			customQuerySchema = mutable.AsImmutable();
		}

		/// <summary>
		/// The four cells follow the grid's column order (name, data type, external type, single or
		/// multiple values); EditParameterButtonClick later rewrites them by index 0 to 3. A null
		/// external type shows the default type name.
		/// </summary>
		private void AddParameterRow(MutableDataTableNamedParameter namedParameter)
		{
			DataGridViewRow row = new DataGridViewRow();
			row.Tag = namedParameter;
			var nameCell = new DataGridViewTextBoxCell();

			nameCell.Value = namedParameter.Name;
			row.Cells.Add(nameCell);
			var typeCell = new DataGridViewTextBoxCell();
			
			typeCell.Value = namedParameter.ValueType.TypeName;
			row.Cells.Add(typeCell);
			var externalTypeCell = new DataGridViewTextBoxCell();
			
			externalTypeCell.Value = namedParameter.ExternalType == null ? Properties.Resources.DefaultExternalTypeName : namedParameter.ExternalType.TypeName;
			row.Cells.Add(externalTypeCell);
			var multipleValuesCell = new DataGridViewTextBoxCell();
			
			multipleValuesCell.Value = namedParameter.AllowsMultipleValues ? Properties.Resources.ArrayParameter_CellValue : Properties.Resources.SingleValueParameter_CellValue;
			row.Cells.Add(multipleValuesCell);
			ParametersDataGridView.Rows.Add(row);
		}

		private void HelpButtonClick(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		private void QueryNameTextBoxTextChanged(object sender, EventArgs e)
		{
			UpdateButtonState();
		}

		/// <summary>
		/// OK needs a non-blank name and query; Verify also needs validation support; Preview also
		/// needs preview support and at least one result column. Ends with a schema rebuild, so
		/// every caller also refreshes ResultingQuery.
		/// </summary>
		private void UpdateButtonState()
		{
			bool isValid = !string.IsNullOrWhiteSpace(QueryNameTextBox.Text) && !string.IsNullOrWhiteSpace(QueryScintillaTextBox.Text);

			ButtonOk.Enabled = isValid;
			VerifyButton.Enabled = supportsValidate && isValid;
			PreviewButton.Enabled = supportsPreview && isValid && ResultColumnsDataGridView.Rows.Count > 0;

			int numberOfSelectedResultColumns = ResultColumnsDataGridView.SelectedRows.Count;
			MoveResultColumnsUpButton.Enabled = numberOfSelectedResultColumns > 0;
			MoveResultColumnDownButton.Enabled = numberOfSelectedResultColumns > 0;
			DeleteResultColumnButton.Enabled = numberOfSelectedResultColumns > 0;
			ButtonEditResult.Enabled = numberOfSelectedResultColumns == 1;

			// Move buttons stay enabled only if no selected row is already at an edge; with rows 0
			// and 2 selected in a three-row grid, both Up and Down are disabled.
			if (numberOfSelectedResultColumns > 0)
			{
				foreach (DataGridViewRow row in ResultColumnsDataGridView.SelectedRows)
				{
					int rowIndex = row.Index;
					if (rowIndex == 0)
					{
						//  Selected row is at the top
						MoveResultColumnsUpButton.Enabled = false;
					}

					if (rowIndex == ResultColumnsDataGridView.Rows.Count - 1)
					{
						//  Selected row is at the bottom
						MoveResultColumnDownButton.Enabled = false;
					}
				}
			}

			// Selecting any users-and-groups row disables Edit and Delete for parameters, so those
			// rows are removed only by unchecking the box.
			int numberOfSelectedParameters = ParametersDataGridView.SelectedRows.Count;
			bool implicitParameterIsSelected = false;
			foreach (DataGridViewRow row in ParametersDataGridView.SelectedRows)
			{
				if (row.Tag == null)
				{
					implicitParameterIsSelected = true;
					break;
				}
			}

			EditParameterButton.Enabled = !implicitParameterIsSelected && numberOfSelectedParameters == 1;
			DeleteParameterButton.Enabled = !implicitParameterIsSelected && numberOfSelectedParameters > 0;

			UpdateCustomSchema();
		}

		/// <summary>
		/// After confirmation, removes all selected result columns; the rebuild then drops them
		/// from the schema.
		/// </summary>
		private void DeleteResultColumnButtonClick(object sender, EventArgs e)
		{
			if (MessageBoxUtilities.ShowLocalized(this,
				Properties.Resources.CustomQueryDialog_DeleteResultColumnsTitle, 
				MessageBoxButtons.OKCancel, 
				MessageBoxDefaultButton.Button1, 
				MessageBoxIcon.Warning,
				Properties.Resources.CustomQueryDialog_DeleteResultColumnsMessage) == DialogResult.OK)
			{
				foreach (DataGridViewRow row in ResultColumnsDataGridView.SelectedRows)
				{
					ResultColumnsDataGridView.Rows.Remove(row);
				}

				UpdateButtonState();
			}
		}

		private void ResultColumnsDataGridViewSelectionChanged(object sender, EventArgs e)
		{
			UpdateButtonState();
		}

		/// <summary>
		/// A new column starts unnamed with String type. Its name is checked case-insensitively
		/// against the columns in customQuerySchema, which mirrors the grid as of the last rebuild.
		/// </summary>
		private void ButtonNewResultClick(object sender, EventArgs e)
		{
			MutableDataColumnSchema mutableColumn = new MutableDataColumnSchema(String.Empty, DataValueType.String);
			
			HashSet<string> alreadyUsedNamesSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (DataColumnSchema prevColumn in customQuerySchema.Columns)
			{
				alreadyUsedNamesSet.Add(prevColumn.Name);
			}
			
			using (EditResultColumnDialog dialog = new EditResultColumnDialog(mutableColumn, alreadyUsedNamesSet))
			{
				dialog.Text = Properties.Resources.NewResultColumnDialog_Title;
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					DataGridViewRow row = new DataGridViewRow();
					
					MutableDataColumnSchema column = dialog.ColumnSchema;
					row.Tag = column;
					
					var nameCell = new DataGridViewTextBoxCell();
					nameCell.Value = column.Name;
					row.Cells.Add(nameCell);
					var typeCell = new DataGridViewTextBoxCell();
					typeCell.Value = column.ValueType.TypeName;
					row.Cells.Add(typeCell);
					ResultColumnsDataGridView.Rows.Add(row);
					
					UpdateButtonState();
				}
			}
		}

		/// <summary>
		/// Works only with exactly one selected row whose Tag is a column schema.
		/// </summary>
		private void ButtonEditResultClick(object sender, EventArgs e)
		{
			if (ResultColumnsDataGridView.SelectedRows.Count != 1)
			{
				return;
			}
			
			DataGridViewRow row = ResultColumnsDataGridView.SelectedRows[0];
			MutableDataColumnSchema mutableColumn = row.Tag as MutableDataColumnSchema;
			if (mutableColumn == null)
			{
				return;
			}
			
			// The column's own name is left out so keeping it is not reported as a clash; this
			// exclusion uses ordinal comparison, while the set compares ignoring case.
			HashSet<string> alreadyUsedNamesSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (DataColumnSchema prevColumn in customQuerySchema.Columns)
			{
				if (mutableColumn.Name != prevColumn.Name)
				{
					alreadyUsedNamesSet.Add(prevColumn.Name);
				}
			}
			
			using (EditResultColumnDialog dialog = new EditResultColumnDialog(mutableColumn, alreadyUsedNamesSet))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					MutableDataColumnSchema column = dialog.ColumnSchema;
					// The dialog's ColumnSchema replaces the Tag, and both cells are refreshed
					// from it.
					row.Tag = column;
					row.Cells[0].Value = column.Name;
					row.Cells[1].Value = column.ValueType.TypeName;
					
					UpdateButtonState();
				}
			}
		}

		/// <summary>
		/// Rows are handled by ascending index so each one moves into the slot above before the
		/// next moves. With rows A B C D and C, D selected: C is removed and inserted at 1 giving A
		/// C B D, then D is removed and inserted at 2 giving A C D B. Index 0 is clamped, though
		/// the button is disabled then.
		/// </summary>
		private void MoveResultColumnsUpButtonClick(object sender, EventArgs e)
		{
			var selectedRows = ResultColumnsDataGridView.SelectedRows;
			var sorted = new List<KeyValuePair<int,DataGridViewRow>>();
			foreach (DataGridViewRow row in selectedRows)
			{
				sorted.Add(new KeyValuePair<int, DataGridViewRow>(row.Index, row));
			}
			
			sorted.Sort((x, y) => x.Key.CompareTo(y.Key));

			ResultColumnsDataGridView.SuspendLayout();
			
			foreach (KeyValuePair<int,DataGridViewRow> row in sorted)
			{
				var dataGridViewRow = row.Value;
				ResultColumnsDataGridView.Rows.Remove(dataGridViewRow);

				int newIndex = row.Key - 1;
				if (newIndex < 0)
				{
					newIndex = 0;
				}

				ResultColumnsDataGridView.Rows.Insert(newIndex, dataGridViewRow);
			}

			// Removing and inserting rows changes the selection, so the moved rows are selected
			// again afterwards.
			ResultColumnsDataGridView.ClearSelection();
			foreach (KeyValuePair<int,DataGridViewRow> row in sorted)
			{
				row.Value.Selected = true;
			}

			ResultColumnsDataGridView.ResumeLayout();
			UpdateButtonState();
		}

		/// <summary>
		/// Rows are handled by descending index so lower rows move first. With A B C D and B, C
		/// selected: C is removed, and its target 3 equals the new count 3, so it is appended,
		/// giving A B D C; then B is removed and inserted at 2, giving A D B C.
		/// </summary>
		private void MoveResultColumnDownButtonClick(object sender, EventArgs e)
		{
			var selectedRows = ResultColumnsDataGridView.SelectedRows;
			var sorted = new List<KeyValuePair<int,DataGridViewRow>>();
			foreach (DataGridViewRow row in selectedRows)
			{
				sorted.Add(new KeyValuePair<int, DataGridViewRow>(row.Index, row));
			}

			sorted.Sort((x, y) => y.Key.CompareTo(x.Key));

			ResultColumnsDataGridView.SuspendLayout();

			foreach (KeyValuePair<int,DataGridViewRow> row in sorted)
			{
				var dataGridViewRow = row.Value;
				ResultColumnsDataGridView.Rows.Remove(dataGridViewRow);

				int newIndex = row.Key + 1;
				if (newIndex >= ResultColumnsDataGridView.Rows.Count)
				{
					ResultColumnsDataGridView.Rows.Add(dataGridViewRow);
				}
				else
				{
					ResultColumnsDataGridView.Rows.Insert(newIndex, dataGridViewRow);
				}
			}

			ResultColumnsDataGridView.ClearSelection();
			foreach (KeyValuePair<int,DataGridViewRow> row in sorted)
			{
				row.Value.Selected = true;
			}

			ResultColumnsDataGridView.ResumeLayout();
			UpdateButtonState();
		}

		/// <summary>
		/// Runs on a worker task started by VerifyButtonClick and blocks on validation. Each named
		/// parameter of customQuerySchema gets a generated sample value; the users-and-groups rows
		/// are not in the schema, so they get none here. Parameter names must be distinct or
		/// Dictionary.Add throws.
		/// </summary>
		private void VerifyQuery(string queryName, string query, bool delay)
		{
			isVerifying = true;

			var namedParameters = new Dictionary<string, SqlParameterValue>();
			foreach (DataTableNamedParameter param in customQuerySchema.NamedParameters)
			{
				namedParameters.Add(param.Name, param.GenerateSampleValue());
			}

			// When delay is set, the worker waits five seconds before validating.
			if (delay)
			{
				System.Threading.Thread.Sleep(5000);
			}

			var sqlParameters = SqlQueryFactory.CreateParameterCollection(namedParameters);
			var prevInfoResult = model.DataSource.DataSourceLink.ValidateCustomQuery(model.ExecutionContext, model.TransientCredentials,
				tokenSource.Token,
				queryName,
				query,
				sqlParameters, UsersAndGroupsCheckBox.Checked);
			// Invoke runs the result handling on the UI thread and returns only when it finishes,
			// so isVerifying is reset only afterwards.
			Invoke(new MethodInvoker(() =>
			{
				if (!IsHandleCreated || IsDisposed)
				{
					//  Handle cannot have been created (e.g. the dialog was closed during the verification)
					return;
				}

				VerifyButton.Enabled = supportsValidate;
				VerifyingBusyAnimation.Visible = false;
				VerifyingLabel.Visible = false;
				ValidatePictureBox.Visible = true;

				// On failure the short message is shown, the Details link is placed 2 pixels right
				// of the label's width, and the method returns without updating buttons.
				if (!prevInfoResult.Successful)
				{
					ErrorLabel.Text = prevInfoResult.Error.GetShortDisplayMessage();
					currentError = prevInfoResult.Error;
					ErrorLabel.Visible = true;
					DetailsLinkLabel.Location = new System.Drawing.Point(ErrorLabel.Location.X + ErrorLabel.Width + 2, DetailsLinkLabel.Location.Y);
					DetailsLinkLabel.Visible = true;
					ValidatePictureBox.Image = Resources.Error_16x16;
					return;
				}

				// Returned columns are compared with the grid by position: count, name, display
				// name, caption, unique display name, value type and each attribute value. An
				// empty grid counts as unchanged, so it is filled without asking; if no columns
				// come back, the grid is kept.
				var columnsInfo = prevInfoResult.Content;
				if (columnsInfo != null && columnsInfo.Columns.Count > 0)
				{
					//detect if column names or any other information have changed in the result of the new query
					bool hasColumnsInfoChanged = false;
					if (ResultColumnsDataGridView.Rows.Count > 0)
					{
						if(ResultColumnsDataGridView.Rows.Count != columnsInfo.Columns.Count)
						{
							hasColumnsInfoChanged = true;
						}
						else
						{
							for (int i = 0; i < ResultColumnsDataGridView.Rows.Count; i++)
							{
								var prevCol =((MutableDataColumnSchema)ResultColumnsDataGridView.Rows[i].Tag).AsImmutable();
								var newCol = columnsInfo.Columns[i];
								if (!string.Equals(prevCol.Name, newCol.Name, StringComparison.Ordinal) ||
								    !string.Equals(prevCol.DisplayName, newCol.DisplayName, StringComparison.Ordinal) ||
								    !string.Equals(prevCol.Caption, newCol.Caption, StringComparison.Ordinal) ||
								    !string.Equals(prevCol.UniqueDisplayName, newCol.UniqueDisplayName, StringComparison.Ordinal) ||
								    !object.Equals(prevCol.ValueType, newCol.ValueType) ||
								    prevCol.Attributes.Count != newCol.Attributes.Count)
								{
									hasColumnsInfoChanged = true;
									break;
								}
								else
								{
									foreach (var pair in prevCol.Attributes)
									{
										string v;
										if (!newCol.Attributes.TryGetValue(pair.Key, out v) || v != pair.Value)
										{
											hasColumnsInfoChanged = true;
											break;
										}
									}
								}
							}
						}
					}

					// If the user declines the change, the old columns are kept and the query is
					// still marked valid.
					if (hasColumnsInfoChanged && MessageBoxUtilities.ShowLocalizedQuestionYesNo(this, Properties.Resources.CustomQueryDialog_ResultColumnsChangedQuestion) != DialogResult.Yes)
					{
						ValidatePictureBox.Image = Resources.Success_16x16; //valid
						UpdateButtonState();
						return;
					}

					//refresh the result columns section with the new info
					ResultColumnsDataGridView.Rows.Clear();
					foreach (DataColumnSchema column in columnsInfo.Columns)
					{
						DataGridViewRow row = new DataGridViewRow();
						MutableDataColumnSchema mutableColumn = column.AsMutable();
						row.Tag = mutableColumn;
						var nameCell = new DataGridViewTextBoxCell();
						nameCell.Value = mutableColumn.Name;
						row.Cells.Add(nameCell);
						var typeCell = new DataGridViewTextBoxCell();
						typeCell.Value = mutableColumn.ValueType.TypeName;
						row.Cells.Add(typeCell);
						ResultColumnsDataGridView.Rows.Add(row);
					}
					// The rebuild starts from the schema returned by validation instead of the
					// existing one, then applies the grids, name and attributes to it.
					UpdateCustomSchema(columnsInfo.AsMutable());
				}

				// Preview is enabled again here because VerifyButtonClick disabled it.
				PreviewButton.Enabled = supportsPreview && ResultColumnsDataGridView.Rows.Count > 0;
				ValidatePictureBox.Image = Resources.Success_16x16;
				UpdateButtonState();
			}));

			isVerifying = false;
		}

		private void EditParameterButtonClick(object sender, EventArgs e)
		{
			if (ParametersDataGridView.SelectedRows.Count != 1)
			{
				return;
			}

			DataGridViewRow row = ParametersDataGridView.SelectedRows[0];
			MutableDataTableNamedParameter parameter = row.Tag as MutableDataTableNamedParameter;
			if (parameter == null)
			{
				return;
			}

			// The parameter's own name is left out of the set so it can keep its name.
			HashSet<string> alreadyUsedNamesSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (DataTableNamedParameter prevParameter in customQuerySchema.NamedParameters)
			{
				if (parameter.Name != prevParameter.Name)
				{
					alreadyUsedNamesSet.Add(prevParameter.Name);
				}
			}

			DataTypeMapping dataTypeMapping = capabilities.DataTypeMapping;

			using (EditParameterDialog dialog = new EditParameterDialog(parameter, dataTypeMapping, alreadyUsedNamesSet))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					MutableDataTableNamedParameter modifiedParameter = dialog.Parameter;
					row.Tag = modifiedParameter;
					row.Cells[0].Value = modifiedParameter.Name;
					row.Cells[1].Value = modifiedParameter.ValueType.TypeName;
					row.Cells[2].Value = modifiedParameter.ExternalType == null ? Properties.Resources.DefaultExternalTypeName : modifiedParameter.ExternalType.TypeName;
					row.Cells[3].Value = modifiedParameter.AllowsMultipleValues ? Properties.Resources.ArrayParameter_CellValue : Properties.Resources.SingleValueParameter_CellValue;
					
					UpdateButtonState();
				}
			}
		}

		private void NewParameterButtonClick(object sender, EventArgs e)
		{
			HashSet<string> alreadyUsedNamesSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (DataTableNamedParameter prevParameter in customQuerySchema.NamedParameters)
			{
				alreadyUsedNamesSet.Add(prevParameter.Name);
			}

			MutableDataTableNamedParameter parameter = new MutableDataTableNamedParameter(String.Empty, DataValueType.String, null);
			DataTypeMapping dataTypeMapping = capabilities.DataTypeMapping;

			using (EditParameterDialog dialog = new EditParameterDialog(parameter, dataTypeMapping, alreadyUsedNamesSet))
			{
				dialog.Text = Properties.Resources.NewParameterDialog_Title;
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					// The users-and-groups rows are removed before the new row is added and put
					// back after it, so they stay at the bottom of the grid.
					if (UsersAndGroupsCheckBox.Checked)
					{
						RemoveUsersAndGroupsParameters();
					}

					AddParameterRow(dialog.Parameter);

					if (UsersAndGroupsCheckBox.Checked)
					{
						AppendUsersAndGroupsParameters();
					}
					
					UpdateButtonState();
				}
			}
		}

		private void ParametersDataGridViewSelectionChanged(object sender, EventArgs e)
		{
			UpdateButtonState();
		}

		/// <summary>
		/// Any edit hides the validation icon, since it no longer applies to the new text.
		/// </summary>
		private void QueryScintillaTextBoxTextChanged(object sender, EventArgs e)
		{
			if (!isVerifying)
			{
				ValidatePictureBox.Visible = false;
				UpdateButtonState();
			}
		}

		/// <summary>
		/// Delete is disabled while a users-and-groups row is selected, so only rows with a Tag are
		/// removed here.
		/// </summary>
		private void DeleteParameterButtonClick(object sender, EventArgs e)
		{
			if (MessageBoxUtilities.ShowLocalizedQuestionOkCancel(this, Properties.Resources.CustomQueryDialog_DeleteParameterQuestion) == DialogResult.OK)
			{
				foreach (DataGridViewRow row in ParametersDataGridView.SelectedRows)
				{
					ParametersDataGridView.Rows.Remove(row);
				}

				UpdateButtonState();
			}
		}

		private void VerifyButtonClick(object sender, EventArgs e)
		{
			//  always assume that the query changed so we determine if result columns changed (and can't preview any results),
			//  also prevent verification while the button and info labels are disabled
			PreviewButton.Enabled = false;
			VerifyButton.Enabled = false;
			VerifyingBusyAnimation.Visible = true;
			VerifyingLabel.Visible = true;
			ErrorLabel.Visible = false;
			DetailsLinkLabel.Visible = false;
			ValidatePictureBox.Visible = false;
			currentError = null;

			// Name and text are read on the UI thread before the task starts, so the worker
			// validates the query as it was at click time. The schema's Name is passed, not its
			// display name.
			string currentQueryName = customQuerySchema.Name;
			string currentQuery = QueryScintillaTextBox.Text;
			// Holding Shift while clicking sets the five-second delay in VerifyQuery.
			var ctrlPressed = ModifierKeys.HasFlag(Keys.Shift);
			System.Threading.Tasks.Task.Factory.StartNew(() => VerifyQuery(currentQueryName, currentQuery, ctrlPressed));
		}

		private void DetailsLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if (currentError == null)
			{
				return;
			}

			using (DataAdapterErrorDialog dialog = new DataAdapterErrorDialog(currentError, true))
			{
				dialog.ShowDialog(this);
			}
		}

		/// <summary>
		/// The preview uses customQuerySchema, the schema as of the last rebuild.
		/// </summary>
		private void PreviewButtonClick(object sender, EventArgs e)
		{
			using (PreviewDialog dialog = new PreviewDialog(model.GetPreviewCalculator(customQuerySchema, true), model.ExecutionContext.ServiceProvider))
			{
				dialog.ShowDialog(this);
			}
		}

		private void UsersAndGroupsCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (UsersAndGroupsCheckBox.Checked)
			{
				//enable special parameters for custom queries
				AppendUsersAndGroupsParameters();
			}
			else
			{
				//remove special parameters for custom queries
				RemoveUsersAndGroupsParameters();
			}

			UpdateButtonState();
		}

		/// <summary>
		/// Adds three rows with no Tag, typed String, default external type and single value.
		/// UpdateCustomSchema skips them, and the setting is stored as the UseUsersAndGroups
		/// attribute instead.
		/// </summary>
		private void AppendUsersAndGroupsParameters()
		{
			Action<string> addParameterRow = (s) =>
			{
				DataGridViewRow row = new DataGridViewRow();

				row.Cells.Add(new DataGridViewTextBoxCell {Value = s});
				row.Cells.Add(new DataGridViewTextBoxCell {Value = DataValueType.String.TypeName});
				row.Cells.Add(new DataGridViewTextBoxCell {Value = Properties.Resources.DefaultExternalTypeName});
				row.Cells.Add(new DataGridViewTextBoxCell {Value = Properties.Resources.SingleValueParameter_CellValue});

				ParametersDataGridView.Rows.Add(row);
			};
			addParameterRow("current_user");
			addParameterRow("current_groups");
			addParameterRow("current_user_domain");
			//no need to re-update button state, method is always called by another method that updates button state
		}

		/// <summary>
		/// The rows are copied into a list first, because rows cannot be removed from the
		/// collection while enumerating it.
		/// </summary>
		private void RemoveUsersAndGroupsParameters()
		{
			foreach (var checkedRow in ParametersDataGridView.Rows.Cast<DataGridViewRow>().Where(checkedRow => checkedRow.Tag == null).ToList())
			{
				ParametersDataGridView.Rows.Remove(checkedRow);
			}
			//no need to re-update button state, method is always called by another method that updates button state
		}

		/// <summary>
		/// Creates the controls, applies localized resources and help settings, and wires the event
		/// handlers. Both grids are read-only with full-row selection and no user adding or
		/// deleting of rows. The private constructor then overrides several editor settings made
		/// here.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(CustomQueryDialog));
			DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
			ButtonCancel = new Button();
			ButtonOk = new Button();
			ButtonHelp = new Button();
			QueryNameLabel = new Label();
			QueryNameTextBox = new TextBox();
			QueryLabel = new Label();
			TabControl = new System.Windows.Forms.TabControl();
			ResultColumnsTabPage = new TabPage();
			ButtonEditResult = new Button();
			ButtonNewResult = new Button();
			DeleteResultColumnButton = new Button();
			MoveResultColumnDownButton = new Button();
			MoveResultColumnsUpButton = new Button();
			ResultColumnsDataGridView = new DataGridView();
			ResultColumnsColumnNameColumn = new DataGridViewTextBoxColumn();
			DataTypeResultColumn = new DataGridViewTextBoxColumn();
			ResultColumnsLabel = new Label();
			ParametersTabPage = new TabPage();
			parametersOnDemandInfoLabel = new Label();
			UsersAndGroupsCheckBox = new CheckBox();
			EditParameterButton = new Button();
			NewParameterButton = new Button();
			DeleteParameterButton = new Button();
			ParametersDataGridView = new DataGridView();
			NameColumn = new DataGridViewTextBoxColumn();
			DataTypeColumn = new DataGridViewTextBoxColumn();
			ExternalTypeColumn = new DataGridViewTextBoxColumn();
			ValueTypeColumn = new DataGridViewTextBoxColumn();
			ParametersLabel = new Label();
			ValidatePictureBox = new PictureBox();
			ErrorLabel = new Label();
			VerifyButton = new Button();
			VerifyingLabel = new Label();
			DetailsLinkLabel = new LinkLabel();
			PreviewButton = new Button();
			dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
			dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
			dataGridViewTextBoxColumn3 = new DataGridViewTextBoxColumn();
			dataGridViewTextBoxColumn4 = new DataGridViewTextBoxColumn();
			dataGridViewTextBoxColumn5 = new DataGridViewTextBoxColumn();
			VerifyingBusyAnimation = new BusyAnimation();
			QueryScintillaTextBox = new ScintillaTextBox();
			dataGridViewCheckBoxColumn1 = new DataGridViewCheckBoxColumn();
			dataGridViewCheckBoxColumn2 = new DataGridViewCheckBoxColumn();
			helpProvider = new DxpHelpProvider();
			contentPanel = new Panel();
			tableLayoutPanel = new TableLayoutPanel();
			infoPanel = new Panel();
			propertyInfoControl = new PropertyInfoControl();
			TabControl.SuspendLayout();
			ResultColumnsTabPage.SuspendLayout();
			((ISupportInitialize)ResultColumnsDataGridView).BeginInit();
			ParametersTabPage.SuspendLayout();
			((ISupportInitialize)ParametersDataGridView).BeginInit();
			((ISupportInitialize)ValidatePictureBox).BeginInit();
			contentPanel.SuspendLayout();
			tableLayoutPanel.SuspendLayout();
			infoPanel.SuspendLayout();
			SuspendLayout();

			// ButtonCancel
			resources.ApplyResources(ButtonCancel, "ButtonCancel");
			ButtonCancel.DialogResult = DialogResult.Cancel;
			ButtonCancel.Name = "ButtonCancel";
			helpProvider.SetShowHelp(ButtonCancel, (bool)resources.GetObject("ButtonCancel.ShowHelp"));
			ButtonCancel.UseVisualStyleBackColor = true;

			// ButtonOk
			resources.ApplyResources(ButtonOk, "ButtonOk");
			ButtonOk.DialogResult = DialogResult.OK;
			ButtonOk.Name = "ButtonOk";
			helpProvider.SetShowHelp(ButtonOk, (bool)resources.GetObject("ButtonOk.ShowHelp"));
			ButtonOk.UseVisualStyleBackColor = true;

			// ButtonHelp
			resources.ApplyResources(ButtonHelp, "ButtonHelp");
			ButtonHelp.Name = "ButtonHelp";
			helpProvider.SetShowHelp(ButtonHelp, (bool)resources.GetObject("ButtonHelp.ShowHelp"));
			ButtonHelp.UseVisualStyleBackColor = true;
			ButtonHelp.Click += new EventHandler(HelpButtonClick);

			// QueryNameLabel
			resources.ApplyResources(QueryNameLabel, "QueryNameLabel");
			QueryNameLabel.Name = "QueryNameLabel";
			helpProvider.SetShowHelp(QueryNameLabel, (bool)resources.GetObject("QueryNameLabel.ShowHelp"));

			// QueryNameTextBox
			resources.ApplyResources(QueryNameTextBox, "QueryNameTextBox");
			QueryNameTextBox.Name = "QueryNameTextBox";
			helpProvider.SetShowHelp(QueryNameTextBox, (bool)resources.GetObject("QueryNameTextBox.ShowHelp"));
			QueryNameTextBox.TextChanged += new EventHandler(QueryNameTextBoxTextChanged);

			// QueryLabel
			resources.ApplyResources(QueryLabel, "QueryLabel");
			QueryLabel.Name = "QueryLabel";
			helpProvider.SetShowHelp(QueryLabel, (bool)resources.GetObject("QueryLabel.ShowHelp"));

			// TabControl
			resources.ApplyResources(TabControl, "TabControl");
			TabControl.Controls.Add(ResultColumnsTabPage);
			TabControl.Controls.Add(ParametersTabPage);
			TabControl.Name = "TabControl";
			TabControl.SelectedIndex = 0;
			helpProvider.SetShowHelp(TabControl, (bool)resources.GetObject("TabControl.ShowHelp"));

			// ResultColumnsTabPage
			ResultColumnsTabPage.Controls.Add(ButtonEditResult);
			ResultColumnsTabPage.Controls.Add(ButtonNewResult);
			ResultColumnsTabPage.Controls.Add(DeleteResultColumnButton);
			ResultColumnsTabPage.Controls.Add(MoveResultColumnDownButton);
			ResultColumnsTabPage.Controls.Add(MoveResultColumnsUpButton);
			ResultColumnsTabPage.Controls.Add(ResultColumnsDataGridView);
			ResultColumnsTabPage.Controls.Add(ResultColumnsLabel);
			resources.ApplyResources(ResultColumnsTabPage, "ResultColumnsTabPage");
			ResultColumnsTabPage.Name = "ResultColumnsTabPage";
			helpProvider.SetShowHelp(ResultColumnsTabPage, (bool)resources.GetObject("ResultColumnsTabPage.ShowHelp"));
			ResultColumnsTabPage.UseVisualStyleBackColor = true;

			// ButtonEditResult
			resources.ApplyResources(ButtonEditResult, "ButtonEditResult");
			ButtonEditResult.Name = "ButtonEditResult";
			helpProvider.SetShowHelp(ButtonEditResult, (bool)resources.GetObject("ButtonEditResult.ShowHelp"));
			ButtonEditResult.UseVisualStyleBackColor = true;
			ButtonEditResult.Click += new EventHandler(ButtonEditResultClick);

			// ButtonNewResult
			resources.ApplyResources(ButtonNewResult, "ButtonNewResult");
			ButtonNewResult.Name = "ButtonNewResult";
			helpProvider.SetShowHelp(ButtonNewResult, (bool)resources.GetObject("ButtonNewResult.ShowHelp"));
			ButtonNewResult.UseVisualStyleBackColor = true;
			ButtonNewResult.Click += new EventHandler(ButtonNewResultClick);

			// DeleteResultColumnButton
			resources.ApplyResources(DeleteResultColumnButton, "DeleteResultColumnButton");
			DeleteResultColumnButton.Name = "DeleteResultColumnButton";
			helpProvider.SetShowHelp(DeleteResultColumnButton, (bool)resources.GetObject("DeleteResultColumnButton.ShowHelp"));
			DeleteResultColumnButton.UseVisualStyleBackColor = true;
			DeleteResultColumnButton.Click += new EventHandler(DeleteResultColumnButtonClick);

			// MoveResultColumnDownButton
			resources.ApplyResources(MoveResultColumnDownButton, "MoveResultColumnDownButton");
			MoveResultColumnDownButton.Name = "MoveResultColumnDownButton";
			helpProvider.SetShowHelp(MoveResultColumnDownButton, (bool)resources.GetObject("MoveResultColumnDownButton.ShowHelp"));
			MoveResultColumnDownButton.UseVisualStyleBackColor = true;
			MoveResultColumnDownButton.Click += new EventHandler(MoveResultColumnDownButtonClick);

			// MoveResultColumnsUpButton
			resources.ApplyResources(MoveResultColumnsUpButton, "MoveResultColumnsUpButton");
			MoveResultColumnsUpButton.Name = "MoveResultColumnsUpButton";
			helpProvider.SetShowHelp(MoveResultColumnsUpButton, (bool)resources.GetObject("MoveResultColumnsUpButton.ShowHelp"));
			MoveResultColumnsUpButton.UseVisualStyleBackColor = true;
			MoveResultColumnsUpButton.Click += new EventHandler(MoveResultColumnsUpButtonClick);

			// ResultColumnsDataGridView
			ResultColumnsDataGridView.AllowUserToAddRows = false;
			ResultColumnsDataGridView.AllowUserToDeleteRows = false;
			ResultColumnsDataGridView.AllowUserToResizeRows = false;
			resources.ApplyResources(ResultColumnsDataGridView, "ResultColumnsDataGridView");
			ResultColumnsDataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			ResultColumnsDataGridView.BorderStyle = BorderStyle.Fixed3D;
			ResultColumnsDataGridView.CellBorderStyle = DataGridViewCellBorderStyle.None;
			ResultColumnsDataGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
			dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle1.Padding = new Padding(0, 2, 0, 2);
			dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
			ResultColumnsDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			ResultColumnsDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			ResultColumnsDataGridView.Columns.AddRange(new DataGridViewColumn[] { ResultColumnsColumnNameColumn, DataTypeResultColumn });
			ResultColumnsDataGridView.EditMode = DataGridViewEditMode.EditProgrammatically;
			ResultColumnsDataGridView.Name = "ResultColumnsDataGridView";
			ResultColumnsDataGridView.ReadOnly = true;
			ResultColumnsDataGridView.RowHeadersVisible = false;
			ResultColumnsDataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			helpProvider.SetShowHelp(ResultColumnsDataGridView, (bool)resources.GetObject("ResultColumnsDataGridView.ShowHelp"));
			ResultColumnsDataGridView.StandardTab = true;
			ResultColumnsDataGridView.SelectionChanged += new EventHandler(ResultColumnsDataGridViewSelectionChanged);

			// ResultColumnsColumnNameColumn
			ResultColumnsColumnNameColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			ResultColumnsColumnNameColumn.FillWeight = 80F;
			resources.ApplyResources(ResultColumnsColumnNameColumn, "ResultColumnsColumnNameColumn");
			ResultColumnsColumnNameColumn.Name = "ResultColumnsColumnNameColumn";
			ResultColumnsColumnNameColumn.ReadOnly = true;

			// DataTypeResultColumn
			DataTypeResultColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			DataTypeResultColumn.FillWeight = 20F;
			resources.ApplyResources(DataTypeResultColumn, "DataTypeResultColumn");
			DataTypeResultColumn.Name = "DataTypeResultColumn";
			DataTypeResultColumn.ReadOnly = true;

			// ResultColumnsLabel
			resources.ApplyResources(ResultColumnsLabel, "ResultColumnsLabel");
			ResultColumnsLabel.Name = "ResultColumnsLabel";
			helpProvider.SetShowHelp(ResultColumnsLabel, (bool)resources.GetObject("ResultColumnsLabel.ShowHelp"));

			// ParametersTabPage
			ParametersTabPage.Controls.Add(parametersOnDemandInfoLabel);
			ParametersTabPage.Controls.Add(UsersAndGroupsCheckBox);
			ParametersTabPage.Controls.Add(EditParameterButton);
			ParametersTabPage.Controls.Add(NewParameterButton);
			ParametersTabPage.Controls.Add(DeleteParameterButton);
			ParametersTabPage.Controls.Add(ParametersDataGridView);
			ParametersTabPage.Controls.Add(ParametersLabel);
			resources.ApplyResources(ParametersTabPage, "ParametersTabPage");
			ParametersTabPage.Name = "ParametersTabPage";
			helpProvider.SetShowHelp(ParametersTabPage, (bool)resources.GetObject("ParametersTabPage.ShowHelp"));
			ParametersTabPage.UseVisualStyleBackColor = true;

			// parametersOnDemandInfoLabel
			resources.ApplyResources(parametersOnDemandInfoLabel, "parametersOnDemandInfoLabel");
			parametersOnDemandInfoLabel.Name = "parametersOnDemandInfoLabel";
			helpProvider.SetShowHelp(parametersOnDemandInfoLabel, (bool)resources.GetObject("parametersOnDemandInfoLabel.ShowHelp"));

			// UsersAndGroupsCheckBox
			resources.ApplyResources(UsersAndGroupsCheckBox, "UsersAndGroupsCheckBox");
			UsersAndGroupsCheckBox.Name = "UsersAndGroupsCheckBox";
			helpProvider.SetShowHelp(UsersAndGroupsCheckBox, (bool)resources.GetObject("UsersAndGroupsCheckBox.ShowHelp"));
			UsersAndGroupsCheckBox.UseVisualStyleBackColor = true;
			UsersAndGroupsCheckBox.CheckedChanged += new EventHandler(UsersAndGroupsCheckBoxCheckedChanged);

			// EditParameterButton
			resources.ApplyResources(EditParameterButton, "EditParameterButton");
			EditParameterButton.Name = "EditParameterButton";
			helpProvider.SetShowHelp(EditParameterButton, (bool)resources.GetObject("EditParameterButton.ShowHelp"));
			EditParameterButton.UseVisualStyleBackColor = true;
			EditParameterButton.Click += new EventHandler(EditParameterButtonClick);

			// NewParameterButton
			resources.ApplyResources(NewParameterButton, "NewParameterButton");
			NewParameterButton.Name = "NewParameterButton";
			helpProvider.SetShowHelp(NewParameterButton, (bool)resources.GetObject("NewParameterButton.ShowHelp"));
			NewParameterButton.UseVisualStyleBackColor = true;
			NewParameterButton.Click += new EventHandler(NewParameterButtonClick);

			// DeleteParameterButton
			resources.ApplyResources(DeleteParameterButton, "DeleteParameterButton");
			DeleteParameterButton.Name = "DeleteParameterButton";
			helpProvider.SetShowHelp(DeleteParameterButton, (bool)resources.GetObject("DeleteParameterButton.ShowHelp"));
			DeleteParameterButton.UseVisualStyleBackColor = true;
			DeleteParameterButton.Click += new EventHandler(DeleteParameterButtonClick);

			// ParametersDataGridView
			ParametersDataGridView.AllowUserToAddRows = false;
			ParametersDataGridView.AllowUserToDeleteRows = false;
			ParametersDataGridView.AllowUserToResizeRows = false;
			resources.ApplyResources(ParametersDataGridView, "ParametersDataGridView");
			ParametersDataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			ParametersDataGridView.BorderStyle = BorderStyle.Fixed3D;
			ParametersDataGridView.CellBorderStyle = DataGridViewCellBorderStyle.None;
			ParametersDataGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
			dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle2.Padding = new Padding(0, 2, 0, 2);
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = DataGridViewTriState.True;
			ParametersDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
			ParametersDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			ParametersDataGridView.Columns.AddRange(new DataGridViewColumn[] { NameColumn, DataTypeColumn, ExternalTypeColumn, ValueTypeColumn });
			ParametersDataGridView.EditMode = DataGridViewEditMode.EditProgrammatically;
			ParametersDataGridView.Name = "ParametersDataGridView";
			ParametersDataGridView.ReadOnly = true;
			ParametersDataGridView.RowHeadersVisible = false;
			ParametersDataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			helpProvider.SetShowHelp(ParametersDataGridView, (bool)resources.GetObject("ParametersDataGridView.ShowHelp"));
			ParametersDataGridView.StandardTab = true;
			ParametersDataGridView.SelectionChanged += new EventHandler(ParametersDataGridViewSelectionChanged);

			// NameColumn
			NameColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			NameColumn.FillWeight = 60F;
			resources.ApplyResources(NameColumn, "NameColumn");
			NameColumn.Name = "NameColumn";
			NameColumn.ReadOnly = true;

			// DataTypeColumn
			DataTypeColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			DataTypeColumn.FillWeight = 20F;
			resources.ApplyResources(DataTypeColumn, "DataTypeColumn");
			DataTypeColumn.Name = "DataTypeColumn";
			DataTypeColumn.ReadOnly = true;
			DataTypeColumn.Resizable = DataGridViewTriState.True;
			DataTypeColumn.SortMode = DataGridViewColumnSortMode.NotSortable;

			// ExternalTypeColumn
			ExternalTypeColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			ExternalTypeColumn.FillWeight = 25F;
			resources.ApplyResources(ExternalTypeColumn, "ExternalTypeColumn");
			ExternalTypeColumn.Name = "ExternalTypeColumn";
			ExternalTypeColumn.ReadOnly = true;
			ExternalTypeColumn.SortMode = DataGridViewColumnSortMode.NotSortable;

			// ValueTypeColumn
			ValueTypeColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			ValueTypeColumn.FillWeight = 20F;
			resources.ApplyResources(ValueTypeColumn, "ValueTypeColumn");
			ValueTypeColumn.Name = "ValueTypeColumn";
			ValueTypeColumn.ReadOnly = true;
			ValueTypeColumn.Resizable = DataGridViewTriState.True;
			ValueTypeColumn.SortMode = DataGridViewColumnSortMode.NotSortable;

			// ParametersLabel
			resources.ApplyResources(ParametersLabel, "ParametersLabel");
			ParametersLabel.Name = "ParametersLabel";
			helpProvider.SetShowHelp(ParametersLabel, (bool)resources.GetObject("ParametersLabel.ShowHelp"));

			// ValidatePictureBox
			resources.ApplyResources(ValidatePictureBox, "ValidatePictureBox");
			ValidatePictureBox.Name = "ValidatePictureBox";
			helpProvider.SetShowHelp(ValidatePictureBox, (bool)resources.GetObject("ValidatePictureBox.ShowHelp"));
			ValidatePictureBox.TabStop = false;

			// ErrorLabel
			resources.ApplyResources(ErrorLabel, "ErrorLabel");
			ErrorLabel.AutoEllipsis = true;
			ErrorLabel.Name = "ErrorLabel";
			helpProvider.SetShowHelp(ErrorLabel, (bool)resources.GetObject("ErrorLabel.ShowHelp"));

			// VerifyButton
			resources.ApplyResources(VerifyButton, "VerifyButton");
			VerifyButton.Name = "VerifyButton";
			helpProvider.SetShowHelp(VerifyButton, (bool)resources.GetObject("VerifyButton.ShowHelp"));
			VerifyButton.UseVisualStyleBackColor = true;
			VerifyButton.Click += new EventHandler(VerifyButtonClick);

			// VerifyingLabel
			resources.ApplyResources(VerifyingLabel, "VerifyingLabel");
			VerifyingLabel.Name = "VerifyingLabel";
			helpProvider.SetShowHelp(VerifyingLabel, (bool)resources.GetObject("VerifyingLabel.ShowHelp"));

			// DetailsLinkLabel
			resources.ApplyResources(DetailsLinkLabel, "DetailsLinkLabel");
			DetailsLinkLabel.Name = "DetailsLinkLabel";
			helpProvider.SetShowHelp(DetailsLinkLabel, (bool)resources.GetObject("DetailsLinkLabel.ShowHelp"));
			DetailsLinkLabel.TabStop = true;
			DetailsLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(DetailsLinkLabelLinkClicked);

			// PreviewButton
			resources.ApplyResources(PreviewButton, "PreviewButton");
			PreviewButton.Name = "PreviewButton";
			helpProvider.SetShowHelp(PreviewButton, (bool)resources.GetObject("PreviewButton.ShowHelp"));
			PreviewButton.UseVisualStyleBackColor = true;
			PreviewButton.Click += new EventHandler(PreviewButtonClick);

			// dataGridViewTextBoxColumn1
			dataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
			dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			dataGridViewTextBoxColumn1.ReadOnly = true;

			// dataGridViewTextBoxColumn2
			resources.ApplyResources(dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
			dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
			dataGridViewTextBoxColumn2.ReadOnly = true;

			// dataGridViewTextBoxColumn3
			dataGridViewTextBoxColumn3.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(dataGridViewTextBoxColumn3, "dataGridViewTextBoxColumn3");
			dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
			dataGridViewTextBoxColumn3.ReadOnly = true;

			// dataGridViewTextBoxColumn4
			resources.ApplyResources(dataGridViewTextBoxColumn4, "dataGridViewTextBoxColumn4");
			dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
			dataGridViewTextBoxColumn4.ReadOnly = true;
			dataGridViewTextBoxColumn4.Resizable = DataGridViewTriState.True;
			dataGridViewTextBoxColumn4.SortMode = DataGridViewColumnSortMode.NotSortable;

			// dataGridViewTextBoxColumn5
			resources.ApplyResources(dataGridViewTextBoxColumn5, "dataGridViewTextBoxColumn5");
			dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
			dataGridViewTextBoxColumn5.ReadOnly = true;
			dataGridViewTextBoxColumn5.Resizable = DataGridViewTriState.True;
			dataGridViewTextBoxColumn5.SortMode = DataGridViewColumnSortMode.NotSortable;

			// VerifyingBusyAnimation
			resources.ApplyResources(VerifyingBusyAnimation, "VerifyingBusyAnimation");
			VerifyingBusyAnimation.ForeColor = System.Drawing.Color.FromArgb(153, 153, 153);
			VerifyingBusyAnimation.Name = "VerifyingBusyAnimation";
			helpProvider.SetShowHelp(VerifyingBusyAnimation, (bool)resources.GetObject("VerifyingBusyAnimation.ShowHelp"));

			// QueryScintillaTextBox
			QueryScintillaTextBox.AcceptsReturn = true;
			QueryScintillaTextBox.AcceptsTab = true;
			resources.ApplyResources(QueryScintillaTextBox, "QueryScintillaTextBox");
			QueryScintillaTextBox.BackColor = System.Drawing.SystemColors.Window;
			QueryScintillaTextBox.BorderStyle = BorderStyle.None;
			QueryScintillaTextBox.CurrentPos = 0;
			QueryScintillaTextBox.HideSelection = false;
			QueryScintillaTextBox.Name = "QueryScintillaTextBox";
			QueryScintillaTextBox.ScrollBars = ScrollBars.None;
			QueryScintillaTextBox.SelectionBackColor = System.Drawing.Color.Empty;
			QueryScintillaTextBox.SelectionForeColor = System.Drawing.Color.Empty;
			QueryScintillaTextBox.SelectionLength = 0;
			QueryScintillaTextBox.SelectionStart = 0;
			QueryScintillaTextBox.ShowFoldMargin = false;
			helpProvider.SetShowHelp(QueryScintillaTextBox, (bool)resources.GetObject("QueryScintillaTextBox.ShowHelp"));
			QueryScintillaTextBox.ShowLineNumbers = false;
			QueryScintillaTextBox.ShowMarkerMargin = false;
			QueryScintillaTextBox.SyntaxHighlightLanguage = ScintillaTextBox.Language.None;
			QueryScintillaTextBox.WordWrap = false;
			QueryScintillaTextBox.TextChanged += new EventHandler(QueryScintillaTextBoxTextChanged);

			// dataGridViewCheckBoxColumn1
			resources.ApplyResources(dataGridViewCheckBoxColumn1, "dataGridViewCheckBoxColumn1");
			dataGridViewCheckBoxColumn1.Name = "dataGridViewCheckBoxColumn1";

			// dataGridViewCheckBoxColumn2
			resources.ApplyResources(dataGridViewCheckBoxColumn2, "dataGridViewCheckBoxColumn2");
			dataGridViewCheckBoxColumn2.Name = "dataGridViewCheckBoxColumn2";

			// helpProvider
			resources.ApplyResources(helpProvider, "helpProvider");

			// contentPanel
			resources.ApplyResources(contentPanel, "contentPanel");
			contentPanel.Controls.Add(QueryNameLabel);
			contentPanel.Controls.Add(QueryNameTextBox);
			contentPanel.Controls.Add(DetailsLinkLabel);
			contentPanel.Controls.Add(QueryLabel);
			contentPanel.Controls.Add(ErrorLabel);
			contentPanel.Controls.Add(QueryScintillaTextBox);
			contentPanel.Controls.Add(VerifyingBusyAnimation);
			contentPanel.Controls.Add(TabControl);
			contentPanel.Controls.Add(VerifyingLabel);
			contentPanel.Controls.Add(ValidatePictureBox);
			contentPanel.Controls.Add(VerifyButton);
			contentPanel.Name = "contentPanel";

			// tableLayoutPanel
			resources.ApplyResources(tableLayoutPanel, "tableLayoutPanel");
			tableLayoutPanel.Controls.Add(contentPanel, 0, 0);
			tableLayoutPanel.Controls.Add(infoPanel, 0, 1);
			tableLayoutPanel.Name = "tableLayoutPanel";

			// infoPanel
			resources.ApplyResources(infoPanel, "infoPanel");
			infoPanel.Controls.Add(propertyInfoControl);
			infoPanel.Name = "infoPanel";

			// propertyInfoControl
			resources.ApplyResources(propertyInfoControl, "propertyInfoControl");
			propertyInfoControl.InformationMessage = "";
			propertyInfoControl.Name = "propertyInfoControl";

			// CustomQueryDialog
			AcceptButton = ButtonOk;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = ButtonCancel;
			Controls.Add(tableLayoutPanel);
			Controls.Add(PreviewButton);
			Controls.Add(ButtonHelp);
			Controls.Add(ButtonOk);
			Controls.Add(ButtonCancel);
			helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			MinimizeBox = false;
			Name = "CustomQueryDialog";
			helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			TabControl.ResumeLayout(false);
			ResultColumnsTabPage.ResumeLayout(false);
			ResultColumnsTabPage.PerformLayout();
			((ISupportInitialize)ResultColumnsDataGridView).EndInit();
			ParametersTabPage.ResumeLayout(false);
			ParametersTabPage.PerformLayout();
			((ISupportInitialize)ParametersDataGridView).EndInit();
			((ISupportInitialize)ValidatePictureBox).EndInit();
			contentPanel.ResumeLayout(false);
			contentPanel.PerformLayout();
			tableLayoutPanel.ResumeLayout(false);
			infoPanel.ResumeLayout(false);
			infoPanel.PerformLayout();
			ResumeLayout(false);
		}
	}
}
