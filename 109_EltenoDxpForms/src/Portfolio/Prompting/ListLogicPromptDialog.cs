using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Application.Portfolio;
using Elteno.Dxp.Application.Portfolio.Model;
using Elteno.Dxp.Application.Portfolio.Prompting;
using Elteno.Dxp.Forms.Portfolio.Help;
using Elteno.Dxp.Forms.Portfolio.Properties;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Portfolio.Prompting
{
  /// <summary>
  /// Dialog class for collecting the information to create new list boolean logic (union and intersect).
  /// <para>DoNotUse</para>
  /// </summary>
  [DoNotUseOutsideAssembly]
  internal partial class ListLogicPromptDialog : Form
  {
    /// <summary>
    /// Help topic id of this dialog. Must match the topic of the dialog in the help file.
    /// </summary>
    private const int HelpTopicId = 301102;

    private ListLogicPromptContext context;
    
    /// <summary>
    /// One node per list; Dictionary.Add throws if the same list is added twice.
    /// </summary>
    private readonly Dictionary<PortfolioList, TreeNode> listToNodeMap = new Dictionary<PortfolioList, TreeNode>();

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="promptContext"></param>
    public ListLogicPromptDialog(ListLogicPromptContext promptContext) : this()
    {
      context = promptContext;
      // The tree must exist before Initialize, which finds nodes through listToNodeMap.
      InitializeTreeView(promptContext.Portfolio);
      Initialize();
    }

    /// <summary>Constructor for the designer. DO NOT USE!</summary>
    public ListLogicPromptDialog()
    {
      InitializeComponent();

      // because of a bug in the designer image properties were lost
      andRadioButton.Image = Resources.AND;
      orRadioButton.Image = Resources.OR;
      onlyRadioButton.Image = Resources.ONLY;
    }

    /// <summary>
    /// Gets or sets bool property indicating whether to suppress consistency
    /// check of selected only lists (i.e. if list selection event is being ignored).
    /// </summary>
    private bool suppressSelectedOnlyListEvent;

    protected ListLogic Model { get { return context.Model; } }

    /// <summary>
    /// Walks the whole tree on every read.
    /// </summary>
    protected int SelectedListCount { get { return GetSelectedLists().Count; } }

    protected ListLogicOperation SelectedListLogicOperation
    {
      get
      {
        if (andRadioButton.Checked) { return ListLogicOperation.And; }
        if (orRadioButton.Checked) { return ListLogicOperation.Or; }
        // Only is the fallback whenever neither And nor Or is checked.
        return ListLogicOperation.Only;
      }
      set
      {
        // Values other than these three leave the radio buttons unchanged.
        switch (value)
        {
          case ListLogicOperation.And: andRadioButton.Checked = true; break;
          case ListLogicOperation.Or: orRadioButton.Checked = true; break;
          case ListLogicOperation.Only: onlyRadioButton.Checked = true; break;
        }
      }
    }

    /// <summary>
    /// Applies the specified <paramref name="action"/> to each node in <paramref name="nodes"/> and its sub-nodes,
    /// recursively.
    /// </summary>
    /// <param name="nodes"> TreeNodeCollection to retrieve nodes from</param>
    /// <param name="action">The action to be applied to each node.</param>
    protected static void ForEachNode(TreeNodeCollection nodes, Action<TreeNode> action)
    {
      foreach (TreeNode node in nodes)
      {
        action.Invoke(node);

        ForEachNode(node.Nodes, action);
      }
    }

    /// <summary>
    /// Reacts to changes in the selected lists.
    /// </summary>
    /// <param name="lists">The currently selected lists.</param>
    protected void AdaptToSelectedListsChange(IEnumerable<PortfolioList> lists)
    {
      SynchronizeOnlyListWithSelection(lists);
    }

    /// <summary>
    /// Retrieves a tree node, if any, for <paramref name="list"/>.
    /// <param name="list">List for which the node is retrieved.</param>
    /// <returns>The node, if there is a node for the list; otherwise null.</returns>
    /// </summary>
    protected TreeNode GetNodeForList(PortfolioList list)
    {
      TreeNode node;
      listToNodeMap.TryGetValue(list, out node);
      return node;
    }

    /// <summary>
    /// Retrieves the currently selected item in the selected only list combo box.
    /// </summary>
    /// <returns>The selected item, null if no item is selected.</returns>
    protected PortfolioList GetSelectedOnlyList()
    {
      // Returns null when the box is empty or nothing is selected.
      if (onlyListComboBox.Items.Count == 0 || onlyListComboBox.SelectedIndex < 0) { return null; }
      return onlyListComboBox.Items[onlyListComboBox.SelectedIndex] as PortfolioList;
    }

    /// <summary>
    /// Marks all in <paramref name="portfolioLists"/>.
    /// </summary>
    /// <param name="portfolioLists">Items to mark.</param>
    protected void SelectPortfolioLists(IEnumerable<PortfolioList> portfolioLists)
    {
      foreach (PortfolioList list in portfolioLists)
      {
        TreeNode node = GetNodeForList(list);
        if (node != null)
        {
          node.Checked = true;
          // EnsureVisible expands the parents of each checked node; scrolling back to the first
          // root afterwards keeps the top of the tree in view.
          node.EnsureVisible();
        }
      }

      if (portfolioTreeViewControl.Nodes.Count > 0)
      {
        portfolioTreeViewControl.Nodes[0].EnsureVisible();
      }
    }

    /// <summary>
    /// Synchronizes the contents of the selected only list combo box with selection.
    /// </summary>
    /// <param name="selectedLists">Selected lists to display in combo box.</param>
    protected void SynchronizeOnlyListWithSelection(IEnumerable<PortfolioList> selectedLists)
    {
      // Captured before Clear so the previous choice can be restored if that list is still
      // checked; otherwise the first item is chosen.
      PortfolioList selectedOnlyList = GetSelectedOnlyList();
      // Repopulating fires SelectedIndexChanged, which would otherwise switch the operation to
      // Only.
      suppressSelectedOnlyListEvent = true;
      onlyListComboBox.BeginUpdate();
      try
      {
        onlyListComboBox.Items.Clear();
        foreach (PortfolioList list in selectedLists)
        {
          onlyListComboBox.Items.Add(list);
        }
        onlyListComboBox.SelectedItem = selectedOnlyList;
        if (GetSelectedOnlyList() == null && onlyListComboBox.Items.Count > 0)
        {
          onlyListComboBox.SelectedIndex = 0;
        }
      }
      finally
      {
        onlyListComboBox.EndUpdate();
        suppressSelectedOnlyListEvent = false;
      }

      // Disabled when no list is checked.
      onlyListComboBox.Enabled = onlyListComboBox.Items.Count > 0;
    }

    /// <summary>
    /// Synchronizes model with UI.
    /// </summary>
    protected void UpdateModelFromUi()
    {
      // Trimmed, as in UpdateButtonStates, so a whitespace-only name never enables OK.
      Model.ListName = listNameTextBox.Text.Trim();
      ListLogicOperation operation = SelectedListLogicOperation;
      Model.Operation = operation;
      // The only-list is kept only for the Only operation.
      Model.OnlyList = operation == ListLogicOperation.Only ? GetSelectedOnlyList() : null;
      Model.SelectedLists = GetSelectedLists();
    }

    /// <summary>
    /// Adds the node for the specified list to the tree.
    /// </summary>
    /// <param name="nodes">Nodes to add to.</param>
    /// <param name="list">List to show in tree.</param>
    private TreeNode AddListNode(TreeNodeCollection nodes, PortfolioList list)
    {
      TreeNode listNode = nodes.Add(list.Name);
      listNode.Tag = list;
      listToNodeMap.Add(list, listNode);
      foreach (PortfolioList childList in list.Lists)
      {
        AddListNode(listNode.Nodes, childList);
      }
      return listNode;
    }

    /// <summary>
    /// Retrieves a list of all lists for which a node is checked.
    /// </summary>
    /// <returns>Checked items in the combo box.</returns>
    private ICollection<PortfolioList> GetSelectedLists()
    {
      List<PortfolioList> selectedLists = new List<PortfolioList>();
      ForEachNode(
        portfolioTreeViewControl.Nodes,
        node =>
        {
          if (node.Checked)
          {
            // Every node carries a PortfolioList, because the designer's placeholder node is
            // cleared in InitializeTreeView.
            PortfolioList list = (PortfolioList)node.Tag;
            selectedLists.Add(list);
          }
        });
      return selectedLists;
    }

    /// <summary>
    /// Shows the ui for the items currently in the model.
    /// </summary>
    private void Initialize()
    {
      listNameTextBox.Text = Model.ListName;
      SelectedListLogicOperation = Model.Operation;
      // Checking nodes raises AfterCheck, which also checks their children and refreshes the combo
      // box; the next line then refills it from all checked lists.
      SelectPortfolioLists(Model.SelectedLists);
      SynchronizeOnlyListWithSelection(GetSelectedLists());
      if (Model.OnlyList != null)
      {
        // Not suppressed: if this changes the selection, the handler switches the operation to
        // Only.
        onlyListComboBox.SelectedItem = Model.OnlyList;
      }
      UpdateButtonStates();
    }

    /// <summary>
    /// Adds nodes for lists and sub-lists in the portfolio.
    /// </summary>
    /// <param name="portfolio">The portfolio containing the lists.</param>
    private void InitializeTreeView(PortfolioRoot portfolio)
    {
      TreeNodeCollection nodes = portfolioTreeViewControl.Nodes;
      // Removes the placeholder node added by the designer.
      nodes.Clear();
      foreach (PortfolioList list in portfolio.Lists)
      {
        AddListNode(nodes, list);
      }
    }

    #region Event Handlers

    private void HelpButton_Click(object sender, EventArgs e)
    {
      ShowDialogHelp();
    }

    private void ListLogicPromptDialog_HelpRequested(object sender, HelpEventArgs hlpevent)
    {
      ShowDialogHelp();
    }

    private void ListNameTextBox_TextChanged(object sender, EventArgs e)
    {
      UpdateButtonStates();
    }

    private void OkButton_Click(object sender, EventArgs e)
    {
      UpdateModelFromUi();
    }

    private void OnlyListComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      // A user choosing a list in the box implies the Only operation.
      if (!suppressSelectedOnlyListEvent)
      {
        SelectedListLogicOperation = ListLogicOperation.Only;
      }
    }

    /// <summary>
    /// Changes the checked status for all child nodes to follow the checked state for their parent node.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PortfolioTreeViewControl_AfterCheck(object sender, TreeViewEventArgs e)
    {
      // Unhooked during the cascade so that each child's change does not re-enter this handler;
      // the combo box and buttons are then refreshed once.
      portfolioTreeViewControl.AfterCheck -= PortfolioTreeViewControl_AfterCheck;
      CheckChildNodes(e.Node);
      portfolioTreeViewControl.AfterCheck += PortfolioTreeViewControl_AfterCheck;
      AdaptToSelectedListsChange(GetSelectedLists());
      UpdateButtonStates();
    }

    /// <summary>
    /// Changes the checked status for all child nodes and sub-child nodes to follow the checked state for their parent node.
    /// </summary>
    /// <param name="parent">Parent node where it's chek state should be applied to its childs.</param>
    private void CheckChildNodes(TreeNode parent)
    {
      foreach (TreeNode childNode in parent.Nodes)
      {
        childNode.Checked = parent.Checked;
        CheckChildNodes(childNode);
      }
    }

    /// <summary>
    /// Shows the help for our dialog
    /// </summary>
    private void ShowDialogHelp()
    {
      HelpUtilities.ShowHelp(this, context, HelpTopicId);
    }

    /// <summary>
    /// Update button states.
    /// </summary>
    private void UpdateButtonStates()
    {
      bool enableOk = listNameTextBox.Text.Trim().Length > 0;
      if (enableOk)
      {
        // At least two checked lists, counting children checked by the cascade.
        enableOk = (SelectedListCount >= 2);
      }

      okButton.Enabled = enableOk;
    }
    #endregion
  }
}
