/*
 * Shows a user-directory group's preferences as a two-level tree of categories and subcategories,
 * with a property grid that edits the selected subcategory. Setting Group reads the preferences
 * through PreferenceManager, builds a category-to-subcategory dictionary of PreferenceWrapper
 * objects, and then builds the tree from that dictionary. Selecting a subcategory node puts its
 * wrapper into the grid. PreferenceManager must be set before a non-null Group. ReadOnly must also
 * be set before Group, because its value is copied into the wrappers when the dictionary is built.
 * The selected tree path can be saved and restored as a list of indexes, and ResetValues undoes
 * pending edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Framework.UserDirectory;
using Elteno.Dxp.Framework.Preferences.Administration;
using Elteno.Dxp.Internal;
using JetBrains.Annotations;

namespace Elteno.Dxp.Forms.Application.Administration
{
    [DoNotUseOutsideAssembly]
    internal partial class PreferencesControl : UserControl
    {
        [NotNull]
private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(PreferencesControl));
        /// <summary>
        /// Read only when the structure is built, so changing it does not affect wrappers that
        /// already exist until Group is set again.
        /// </summary>
        bool readOnly = false;

        ///<summary>
        /// Set to true to turn on Read-Only mode.
        ///</summary>
        public bool ReadOnly
        {
            get
            {
                return this.readOnly;
            }

            set
            {
                this.readOnly = value;
            }
        }

        Elteno.Dxp.Framework.UserDirectory.Group group;
        [CanBeNull]
public Elteno.Dxp.Framework.UserDirectory.Group Group
        {
            get { return group; }
            set
            {
                // The field takes the new value even when reading its preferences fails below.
                group = value;

                if (value == null)
                {
                    this.groupNameLabel.Text = string.Empty;
                    // Clearing nodes does not raise AfterSelect, so the grid is emptied here.
                    this.propertyGrid.SelectedObject = null;
                    this.preferencesTreeView.Nodes.Clear();
                    this.ClearStructure();
                }
                else
                {
                    // The grid is emptied before the load so that it never keeps showing a wrapper
                    // from the previous group.
                    this.propertyGrid.SelectedObject = null;
                    this.groupNameLabel.Text = value.CompositeName;

                    IList<PreferenceBase> preferences;
                    try
                    {
                        // A null PreferenceManager makes this call throw, so the manager has to be
                        // assigned before any non-null group.
                        preferences = PreferenceManager.GetPreferences(group);
                    }
                    catch (PreferenceAdministrationException e)
                    {
                        // Only this exception type is handled here. The tree and structure are
                        // emptied, so Preferences then returns an empty list. Other exceptions
                        // propagate to the caller.
                        log.Debug("Could not read preferences.", e);

                        this.ClearStructure();
                        this.preferencesTreeView.Nodes.Clear();

                        ErrorDialog.ShowDialog(Properties.Resources.UnableToReadPreferencesTitle,
                             e.Message, e);
                        return;
                    }

                    // The structure must exist before PopulateTreeView, which reads only from
                    // currentStructure.
                    this.BuildStructure(preferences);
                    this.PopulateTreeView();
                }
            }
        }

        /// <summary>
        /// Maps category to subcategory to wrapper. It stays null until Group is first set;
        /// afterwards it is always an instance, possibly empty.
        /// </summary>
        Dictionary<string, Dictionary<string, PreferenceWrapper>> currentStructure;

        PreferenceAdministrationManager preferenceManager;

        /// <summary>
        /// Gets the preferences.
        /// </summary>
        [NotNull]
public IList<PreferenceBase> Preferences
        {
            // Builds a new list on each call by walking every category and subcategory. The
            // elements are the same preference objects that the grid edits, so they carry any
            // unsaved changes.
            get
            {
                List<PreferenceBase> preferences = new List<PreferenceBase>();
                if (currentStructure != null)
                {
                    foreach (string category in currentStructure.Keys)
                    {
                        foreach (PreferenceWrapper preferenceWrapper in currentStructure[category].Values)
                        {
                            preferences.Add(preferenceWrapper.Preference);
                        }
                    }
                }
                return preferences;
            }
        }

        ///<summary>
        ///Gets or sets the preference manager used to read and write properties.
        ///</summary>
        [CanBeNull]
public PreferenceAdministrationManager PreferenceManager
        {
            set
            {
                this.preferenceManager = value;
            }
            get
            {
                return this.preferenceManager;
            }
        }


        ///<summary>
        /// Creates a new instance of the <see cref="PreferencesControl"/> class.
        ///</summary>
        public PreferencesControl()
        {
            this.InitializeComponent();

            // Sorting orders the nodes by text whatever the dictionary order is, so the indexes
            // used by the location methods refer to this sorted order.
            preferencesTreeView.Sorted = true;
        }

        ///<summary>
        /// Creates a new instance of the <see cref="PreferencesControl"/> class.
        ///</summary>
        ///<param name="preferenceManager">The manager used to read and write preferences.</param>
        public PreferencesControl([NotNull] PreferenceAdministrationManager preferenceManager) : this()
        {
            this.preferenceManager = preferenceManager;
        }

        private void ClearStructure()
        {
            this.currentStructure = new Dictionary<string, Dictionary<string, PreferenceWrapper>>();
        }

        private void BuildStructure(IList<PreferenceBase> preferences)
        {
            // Starting from an empty dictionary keeps preferences from an earlier group out of the
            // result.
            ClearStructure();

            foreach (PreferenceBase preference in preferences)
            {
                Dictionary<string, PreferenceWrapper> subCategories;

                if (!currentStructure.TryGetValue(preference.Category, out subCategories))
                {
                    subCategories = new Dictionary<string, PreferenceWrapper>();
                    currentStructure[preference.Category] = subCategories;
                }

                // A later preference with the same category and subcategory replaces the earlier
                // wrapper, so each pair gives exactly one tree node.
                subCategories[preference.SubCategory] = new PreferenceWrapper(preference,readOnly);
            }
        }

        private void PopulateTreeView()
        {
            // The tree is rebuilt from scratch, so the lookups below always find either no match
            // or a node added during this pass.
            this.preferencesTreeView.Nodes.Clear();

            foreach (string category in currentStructure.Keys)
            {
                TreeNode categoryNode = GetCategoryNode(category);

                foreach (string subCategory in currentStructure[category].Keys)
                {
                    TreeNode subCategoryNode = GetSubCategoryNode(categoryNode, subCategory);
                    // Only subcategory nodes get a Tag. Category nodes stay untagged, which is why
                    // selecting one empties the grid.
                    subCategoryNode.Tag = currentStructure[category][subCategory];
                }
            }
        }

        private static TreeNode GetSubCategoryNode(TreeNode categoryNode, string subCategory)
        {
            TreeNode subCategoryNode = null;
            // Find matches on the node Name, not its Text, which is why new nodes get Name set to
            // the same string. False limits the search to direct children.
            TreeNode[] matches = categoryNode.Nodes.Find(subCategory, false);

            // With one match the existing node is reused; with none a new child is created and
            // returned.
            if (matches.Length == 1)
            {
                subCategoryNode = matches[0];
            }
            else if (matches.Length == 0)
            {
                subCategoryNode = new TreeNode(subCategory);
                subCategoryNode.Name = subCategory;
                categoryNode.Nodes.Add(subCategoryNode);
            }
            return subCategoryNode;
        }

        private TreeNode GetCategoryNode(string category)
        {
            TreeNode categoryNode = null;
            // Searches only the top-level nodes, using the same Name-based matching as
            // GetSubCategoryNode.
            TreeNode[] matches = this.preferencesTreeView.Nodes.Find(category, false);

            if (matches.Length == 1)
            {
                categoryNode = matches[0];
            }
            else if (matches.Length == 0)
            {
                categoryNode = new TreeNode(category);
                categoryNode.Name = category;
                this.preferencesTreeView.Nodes.Add(categoryNode);
            }
            return categoryNode;
        }

        void preferencesTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Category nodes have no Tag, so for them the cast gives null and the grid is cleared.
            PreferenceWrapper preferenceWrapper = e.Node.Tag as PreferenceWrapper;
            if (preferenceWrapper != null)
            {
                this.propertyGrid.SelectedObject = preferenceWrapper;
            }
            else
            {
                this.propertyGrid.SelectedObject = null;
            }
        }

        /// <summary>
        /// Gets the current selected prefernce location in the tree.
        /// </summary>
        /// <returns>A list of selected indexes from top node to selected node.</returns>
        [NotNull]
internal List<int> GetPreferenceLocation()
        {
            List<int> location = new List<int>();

            if (preferencesTreeView.SelectedNode == null)
            {
                return location;
            }

            // Collects each node's index within its parent while walking up to the root, then
            // reverses the list. For example, the second subcategory under the third category
            // collects [1, 2], which becomes [2, 1].
            TreeNode treeNode = preferencesTreeView.SelectedNode;

            do
            {
                location.Add(treeNode.Index);
                treeNode = treeNode.Parent;
            }
            while (treeNode != null);

            location.Reverse();

            return location;
        }

        /// <summary>
        /// Selects a preference location.
        /// </summary>
        /// <param name="location">A list of indexes to top node to selected node.</param>
        internal void SetPreferenceLocation([NotNull] List<int> location)
        {
            // An empty list leaves the current selection unchanged.
            if (location.Count <= 0)
            {
                return;
            }

            TreeNodeCollection currentTreeNodeCollection = preferencesTreeView.Nodes;

            // The first index is checked against the top-level nodes; an out-of-range value aborts
            // before any node is expanded.
            int index = location[0];
            if (index < 0 || index >= currentTreeNodeCollection.Count)
            {
                return;
            }

            TreeNode currentTreeNode = currentTreeNodeCollection[index];
            currentTreeNode.Expand();

            // Each deeper index is reached by stepping from FirstNode through NextNode. For [2,
            // 1], the third top-level node is expanded and then one step gives its second child.
            // If the path runs out of nodes the method returns without selecting anything, but
            // nodes already expanded stay expanded. A negative deeper index skips the stepping
            // loop and picks the first child.
            for (int preferenceIndex = 1; preferenceIndex < location.Count; preferenceIndex++)
            {
                index = location[preferenceIndex];
                TreeNode node = currentTreeNode.FirstNode;
                if (node == null)
                {
                    return;
                }

                for (int j = 0; j < index; j++)
                {
                    node = node.NextNode;
                    if (node == null)
                    {
                        return;
                    }
                }

                currentTreeNode = node;
                currentTreeNode.Expand();
            }

            // Setting SelectedNode raises AfterSelect, which shows the node's wrapper in the grid.
            preferencesTreeView.SelectedNode = currentTreeNode;
        }

        /// <summary>
        /// Resets all property group values and the property grid selection.
        /// </summary>
        internal void ResetValues()
        {
            // Undoes the changes on every preference in the current structure, not just the one in
            // the grid.
            foreach (PreferenceBase preference in Preferences)
            {
                preference.UndoChanges();
            }

            // Clearing first makes the assignment below a real change of selection, so the grid
            // rebuilds its rows with the undone values.
            this.propertyGrid.SelectedObject = null;
            if (this.preferencesTreeView.SelectedNode != null)
            {
                PreferenceWrapper preferenceWrapper = this.preferencesTreeView.SelectedNode.Tag as PreferenceWrapper;
                if (preferenceWrapper != null)
                {
                    // As in AfterSelect, the wrapper is shown so the readOnly setting is applied.
                    this.propertyGrid.SelectedObject = preferenceWrapper;

                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // Runs whether or not disposing is true, so the manager reference is dropped in both
            // cases.
            PreferenceManager = null;
            base.Dispose(disposing);
        }
    }
}
