/*
 * Edits the context's ListFromMarked model. On construction it copies the model's list name into
 * the name box and fills the group-by combo box, preselecting the model's group-by column. While
 * the user changes the group-by column, the list name follows the column's name, or a default name
 * when none is chosen, until the user has typed a name of their own. OK writes the chosen column
 * name and the list name back to the model. The Help button and the F1 help request both open this
 * dialog's help topic through HelpUtilities.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Portfolio;
using Elteno.Dxp.Application.Portfolio.Model;
using Elteno.Dxp.Application.Portfolio.Prompting;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Portfolio.Help;
using Elteno.Dxp.Forms.Portfolio.Properties;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Portfolio.Prompting
{
  /// <summary>
  /// Dialog class for collecting the information to create a new list from markings.
  /// <para>DoNotUse</para>
  /// </summary>
  [DoNotUseOutsideAssembly]
  internal partial class ListFromMarkedPromptDialog : Form
  {
    /// <summary>
    /// Help topic id of this dialog. Must match the topic of the dialog in the help file.
    /// </summary>
    private const int HelpTopicId = 301101;

    /// <summary>
    /// context
    /// </summary>
    private readonly ListFromMarkedPromptContext context;

    /// <summary>
    /// Initialize
    /// </summary>
    private bool initializing;

    /// <summary>
    /// Set when the name box loses focus holding non-empty text that differs from its text on
    /// entry; while true, group-by changes no longer overwrite the name.
    /// </summary>
    private bool hasUserData;

    /// <summary>
    /// Snapshot of the name box text taken when the box gains focus, compared against the text when
    /// it loses focus.
    /// </summary>
    private String currentListName;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="promptContext"></param>
    public ListFromMarkedPromptDialog(ListFromMarkedPromptContext promptContext) : this()
    {
      // Must be assigned before Initialize, because Model reads context.Model.
      context = promptContext;
      Initialize();
    }

    /// <summary>Constructor for the designer. DO NOT USE!</summary>
    public ListFromMarkedPromptDialog()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Model
    /// </summary>
    private ListFromMarked Model { get { return context.Model; } }

    /// <summary>
    /// EnableButtons
    /// </summary>
    private void EnableButtons()
    {
      // Only emptiness is checked, so a name of only spaces still enables OK.
      var enableOk = listNameTextBox.Text.Length > 0;
      okButton.Enabled = enableOk;
    }

    /// <summary>
    /// GetSelectedGroupByColumnName
    /// </summary>
    /// <returns></returns>
    private string GetSelectedGroupByColumnName()
    {
      // Yields an empty string when the combo box has no column selected, which OK then stores as
      // the group-by column.
      string selectedGroupByColumnName = string.Empty;
      var columnName = groupByComboBox.SelectedColumn;
      if (columnName != null)
      {
        selectedGroupByColumnName = columnName.Properties.Name;
      }
      return selectedGroupByColumnName;
    }

    private void HelpButton_Click(object sender, EventArgs e)
    {
      ShowDialogHelp();
    }

    /// <summary>
    /// Initialize
    /// </summary>
    private void Initialize()
    {
      // Blocks GroupByComboBox_SelectedColumnChanged while the combo box is filled, so the model's
      // list name is not replaced by a column name.
      initializing = true;
      listNameTextBox.Text = Model.ListName;
      currentListName = String.Empty;
      listNameTextBox.SelectAll();
      ActiveControl = listNameTextBox;
      PopulateGroupByComboBox(Model.GroupByColumn);
      initializing = false;
      EnableButtons();
    }

    private void ListFromMarkedPromptDialog_HelpRequested(object sender, HelpEventArgs hlpevent)
    {
      ShowDialogHelp();
    }

    private void ListNameTextBox_TextChanged(object sender, EventArgs e)
    {
      EnableButtons();
    }

    private void ListNameTextBox_Enter(object sender, EventArgs e)
    {
      SetUserdata(true);
    }

    private void ListNameTextBox_Leave(object sender, EventArgs e)
    {
      SetUserdata(false);
    }

    /// <summary>
    /// Example: entry with "Sales", then leaving with "Q1" sets hasUserData; leaving with "Sales"
    /// or an empty box clears it, and entering always clears it.
    /// </summary>
    private void SetUserdata(bool enter)
    {
      if (enter)
      {
        currentListName = listNameTextBox.Text;
      }
      if (enter == false && !string.IsNullOrEmpty(listNameTextBox.Text))
      {
        if (currentListName != listNameTextBox.Text)
        {
          hasUserData = true;
          return;
        }
      }

      hasUserData = false;
    }

    /// <summary>
    /// OkButton_Click
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OkButton_Click(object sender, EventArgs e)
    {
      Model.GroupByColumn = GetSelectedGroupByColumnName();
      Model.ListName = listNameTextBox.Text;
    }

    /// <summary>
    /// PopulateGroupByComboBox
    /// </summary>
    /// <param name="selectedGroupByColumnName"></param>
    private void PopulateGroupByComboBox(string selectedGroupByColumnName)
    {
      ITableInformationProvider tableProvider = context.TableProvider;
      string dataTableName = Model.ColumnAndMarking.TableName;
      string idColumnName = Model.ColumnAndMarking.ColumnName;
      IDataColumn selectedColumn = null;
      // Held in a Set so the predicate can look up each column name.
      Set<string> categoricalColumnNames = new Set<string>(tableProvider.GetCategoricalColumnNamesFromTable(dataTableName));
      // Excludes the marking's id column and every non-categorical column. As a side effect it
      // captures the column whose name matches the preselected one, so selectedColumn stays null
      // unless the combo box runs this predicate after its DataTable is set.
      groupByComboBox.ColumnIncludePredicate = delegate(IDataColumn dataColumn)
      {
        string name = dataColumn.Properties.Name;
        bool include = true;
        if (idColumnName == name)
        {
          include = false;
        }
        if (!categoricalColumnNames.Contains(name))
        {
          include = false;
        }
        if (include && selectedGroupByColumnName == name)
        {
          selectedColumn = dataColumn;
        }
        return include;
      };

      groupByComboBox.DataTable = context.GetService<IPortfolioService>().GetActiveTable();
      groupByComboBox.SelectedColumn = selectedColumn;
    }

    /// <summary>
    /// Shows the help for our dialog
    /// </summary>
    private void ShowDialogHelp()
    {
      // The context is passed as the service provider that HelpUtilities uses to find the help
      // file and the error reporter.
      HelpUtilities.ShowHelp(this, context, HelpTopicId);
    }

    private void GroupByComboBox_SelectedColumnChanged(object sender, EventArgs e)
    {
      if (initializing == false)
      {
        var columnName = GetSelectedGroupByColumnName();
        // Choosing no column gives an empty name, so the DefaultNewListName resource is used
        // instead.
        if (string.IsNullOrEmpty(columnName))
        {
          columnName = Resources.DefaultNewListName;
        }
        if (hasUserData == false)
        {
          listNameTextBox.Text = columnName;
        }
      }
    }
  }
}
