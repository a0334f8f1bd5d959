/*
 * Implements the information designer window: a navigator tree of cached model elements and data
 * source items on the left, and a tab control on the right that hosts one editor panel per open
 * item. Creating or opening an element goes through EditNode, which loads the element, builds a
 * matching panel, registers it with AddNodeView, wraps it in a tab page with AddInfoPanel and
 * shows it with ActivateInfoPanel. Two dictionaries map elements to panels and panels back to
 * elements, and PanelClosed and TreeNodeChanged events keep both directions in step. Server calls
 * run inside NotifyWork scopes that nest through a shared counter to drive the wait cursor.
 * Failures of type InformationModelException are sorted by FaultCode into an unauthorized error, a
 * connection-lost dialog or a recoverable-error dialog. A list of tabs ordered by most recent
 * selection decides which tab to show after one is removed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using System.ComponentModel;
using System.Drawing;

using log4net;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Dialogs;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;
using ValidationResult = Elteno.Dxp.Data.InformationModel.ValidationResult;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    /// <summary>
    /// Window that owns the information model cache for one designer session and routes every
    /// create, edit, validate, refresh, delete and search action to the cache, its manager or a
    /// dialog. Some creation entries are hidden when the information modeler license is not
    /// enabled.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DesignerForm : Form
    {
        /// <summary>
        /// Supplies ServiceProvider and runs information links; it is set to null in OnFormClosed,
        /// so members that read it cannot be used after the form has closed.
        /// </summary>
        private DesignerFormController controller;
        /// <summary>
        /// Cache created in the constructor from the manager; Cache returns it and Manager reads
        /// through it. Dispose disposes it and sets it to null.
        /// </summary>
        private InformationModelCache infoDesigner;
        /// <summary>
        /// The single validation results panel; Validate reuses it while it is open, and
        /// validationResultTab_PanelClosed clears it so the next validation builds a new one.
        /// </summary>
        private ValidationPanelControl validationResultTab;
        /// <summary>
        /// Fixed for the form's lifetime in the constructor, since it is readonly; it decides
        /// whether data source, column, join, filter, multiple-column and procedure creation
        /// entries are shown.
        /// </summary>
        private readonly bool hasInformationModelerLicense;

        /// <summary>
        /// Contains the open nodes (key = <see cref="CachedModelElement"/> / value = <see cref="DesignerPanelControl"/>).
        /// </summary>
        private Dictionary<CachedModelElement, DesignerPanelControl> openNodesViews = new Dictionary<CachedModelElement, DesignerPanelControl>();
        /// <summary>
        /// Contains the open nodes (key = <see cref="DesignerPanelControl"/> / value = <see cref="CachedModelElement"/>).
        /// </summary>
        private Dictionary<DesignerPanelControl, CachedModelElement> revOpenNodesViews = new Dictionary<DesignerPanelControl, CachedModelElement>();
        /// <summary>
        /// Tab pages ordered by most recent selection or addition, newest at index 0;
        /// tabs_ControlRemoved uses it to pick the tab to show after one is removed.
        /// </summary>
        private IList<Panel> tabsList = new List<Panel>();

        /// <summary>
        /// Number of open NotifyWork scopes; Progress sets the wait cursor on the change from 0 to
        /// 1 and restores the default cursor on the change back to 0.
        /// </summary>
        private int workCountingSemaphore = 0;
        /// <summary>
        /// Index of the tab under the last right click, or -1 when none is pending; the tab context
        /// menu handlers read it and reset it after acting.
        /// </summary>
        private int rightClickedTab = -1;

        /// <summary>
        /// Default constructor for the DesignerForm.
        /// </summary>
        public DesignerForm()
        {
            // Runs only InitializeComponent; the controller, cache, resource mapper and license
            // flag stay at their default values, so members that go through them are not usable on
            // an instance built this way.
            InitializeComponent();
        }

        /// <summary>
        /// Constructor for the DesignerForm.
        /// </summary>
        public DesignerForm(DesignerFormController controller, InternalInformationModelManager manager)
        {
            // Components are created first so that the license check below can hide the controls
            // and menu items they produce.
            InitializeComponent();
            // The controller must be non-null; an ArgumentNullException-style failure is raised by
            // the validation helper otherwise.
            Robustness.ValidateArgumentNotNull("controller", controller);

            // The cache wraps the manager, and the Manager property returns the manager through
            // this cache rather than through a field of its own.
            this.infoDesigner = new InformationModelCache(manager);

            this.Icon = Resources.Application;
            this.Text = Localization.Format(Resources.IsInformationDesignerName);

            this.controller = controller;
            // The license is queried once through the manager's LicenseManager service, so a
            // change in licensing while the form is open is not picked up.
            hasInformationModelerLicense = manager.GetService<LicenseManager>().IsEnabled(InformationModeler.Functions.InformationModelAdministrate);

            // Without the modeler license, creation of data sources, columns, multiple columns,
            // joins, filters and procedures is hidden from the start page and the new-element
            // drop-down; information links and folders stay available.
            if (!hasInformationModelerLicense)
            {
                this.newDataSource.Visible = false;
                this.dataSourceMenuItem.Visible = false;
                this.columnMenuItem.Visible = false;
                this.newJoinLink.Visible = false;
                this.joinMenuItem.Visible = false;
                this.filterMenuItem.Visible = false;
                this.multipleColumnsMenuItem.Visible = false;
                this.procedureMenuItem.Visible = false;
                this.createElementPanel.Visible = false;

                // After hiding menu items, the separators in the new-element strip are tidied by
                // the shared utility so they do not appear around entries that are no longer
                // visible.
                ContextMenuUtilities.CleanupSeparators(this.newToolStrip);
            }

            // Add tab to start tab page if any and set start tab to select
            tabsList.Add(this.tabs.SelectedTab);

            // Set contextmenu on tabs
            this.tabs.ContextMenuStrip = this.tabContextMenu;
            // Subscribed here rather than among the designer wiring; the handler is removed again
            // in both Dispose and OnFormClosed.
            this.tabs.MouseDown += new MouseEventHandler(tabs_MouseDown);

            // Set image list on the TabControl
            this.resourceMapper = new ResourceMapperService();
            // The TabControl shares the resource mapper's image list, so tab pages can pick images
            // by ImageKey and tabContextMenu_Opening can look up the same images for its
            // navigation items.
            this.tabs.ImageList = resourceMapper.Images;

            // The navigator is initialized last, after the cache, the resource mapper and the
            // license flag are set, because it is handed this form and can read them.
            this.navPanel.Initialize(this);
        }

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The base class is disposed first, then the form's own event handler, component
            // container, cache and resource mapper.
            base.Dispose(disposing);

            if (disposing)
            {
                this.tabs.MouseDown -= new MouseEventHandler(tabs_MouseDown);

                if (components != null)
                    components.Dispose();

                // Each owned object is disposed and its field set to null, so a second Dispose
                // call skips it.
                if (infoDesigner != null)
                {
                    infoDesigner.Dispose();
                    infoDesigner = null;
                }
                if (resourceMapper != null)
                {
                    resourceMapper.Dispose();
                    resourceMapper = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets the <see cref="InternalInformationModelManager"/> instance owned by this instance.
        /// </summary>
        public InternalInformationModelManager Manager
        {
            get
            {
                // Reads through Cache, so this returns the manager given to the cache in the
                // constructor.
                return this.Cache.Manager;
            }
        }

        /// <summary>
        /// Gets the associated service provider.
        /// </summary>
        public IServiceProvider ServiceProvider
        {
            get
            {
                // Delegates to the controller, which is null after the form has closed.
                return this.controller.ServiceProvider;
            }
        }

        /// <summary>
        /// Gets a list of elements currently selected in the navigator tree.
        /// </summary>
        [DoNotUseOutsideAssembly]
        public IList<CachedItem> SelectedNodes
        {
            get
            {
                // Reads straight from the navigator; the list reflects the navigator's current
                // selection at the time of the call.
                return navPanel.SelectedNodes;
            }
        }

        /// <summary>
        /// Occurs when the selected nodes are changed.
        /// </summary>
        public event EventHandler SelectedNodesChanged;

        #region Column Utility methods

        /// <summary/>
        public bool IsAtLeastOneColumnSelected(Predicate<CachedDataSourceColumn> isAcceptableColumn)
        {
            // Returns true at the first acceptable column found, looking at directly selected
            // columns and at the child columns of selected tables and table aliases. Example:
            // selection [table T with columns a and b, column c] with a predicate accepting only
            // c: a and b are rejected, then c returns true. If loading any table's children fails,
            // a message is shown and false is returned at once, without checking the remaining
            // selection.
            foreach (CachedItem node in this.SelectedNodes)
            {
                // Items that are not data source items, such as model elements and folders, are
                // skipped.
                CachedDataSourceItem cachedItem = node as CachedDataSourceItem;
                if (cachedItem != null)
                {
                    if (cachedItem.ItemType == DataSourceItemType.DataSourceColumn)
                    {
                        if (isAcceptableColumn((CachedDataSourceColumn)cachedItem))
                        {
                            return true;
                        }

                        // A column has no children, so the table and alias checks are skipped for
                        // it.
                        continue;
                    }

                    if (cachedItem.ItemType == DataSourceItemType.DataSourceTable)
                    {
                        try
                        {
                            // Reading Children can fail with an InformationModelException, which
                            // is why the enumeration is wrapped in a try.
                            foreach (CachedDataSourceColumn childColumn in ((CachedDataSourceTable)cachedItem).Children)
                            {
                                if (isAcceptableColumn(childColumn))
                                {
                                    return true;
                                }
                            }
                        }
                        catch (InformationModelException ex)
                        {
                            // An offline client gets the connection-lost dialog; any other fault
                            // gets the recoverable-error dialog with details about the table.
                            if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                            {
                                ShowConnectionLostMessage(ex);
                            }
                            else
                            {
                                ShowRecoverableExceptionMessage(ex, cachedItem, true,
                                    Resources.IsFailedToGetChildren);
                            }
                            // A failure ends the whole check with false, even if later selected
                            // nodes might hold an acceptable column.
                            return false;
                        }
                    }

                    if (cachedItem.ItemType == DataSourceItemType.DataSourceTableAlias)
                    {
                        try
                        {
                            // Same handling as the table case, applied to the columns of a table
                            // alias.
                            foreach (CachedDataSourceColumn childColumn in ((CachedDataSourceTableAlias)cachedItem).Children)
                            {
                                if (isAcceptableColumn(childColumn))
                                {
                                    return true;
                                }
                            }
                        }
                        catch (InformationModelException ex)
                        {
                            if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                            {
                                ShowConnectionLostMessage(ex);
                            }
                            else
                            {
                                ShowRecoverableExceptionMessage(ex, cachedItem, true,
                                    Resources.IsFailedToGetChildren);
                            }
                            return false;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary/>
        public IEnumerable<CachedDataSourceColumn> GetSelectedColumns(Predicate<CachedDataSourceColumn> isAcceptableColumn)
        {
            // The list keeps the order in which columns are found; the set, which compares by
            // reference, stops a column from being added twice. Example: selecting column a and
            // then its table T with columns a and b yields [a, b] when both pass the predicate.
            List<CachedDataSourceColumn> columns = new List<CachedDataSourceColumn>();
            // Reference equality is used, so two distinct cached objects for the same column would
            // both be kept.
            Set<CachedDataSourceColumn> columnsSet = new Set<CachedDataSourceColumn>(ReferenceEqualityComparer<CachedDataSourceColumn>.Default);

            foreach (CachedItem node in this.SelectedNodes)
            {
                CachedDataSourceItem cachedItem = node as CachedDataSourceItem;
                if (cachedItem != null)
                {
                    if (cachedItem.ItemType == DataSourceItemType.DataSourceColumn)
                    {
                        CachedDataSourceColumn col = (CachedDataSourceColumn)cachedItem;

                        // The set check comes first, so the predicate is not called again for a
                        // column already taken.
                        if (!columnsSet.Contains(col) && isAcceptableColumn(col))
                        {
                            columns.Add(col);
                            columnsSet.Add(col);
                        }
                        continue;
                    }

                    if (cachedItem.ItemType == DataSourceItemType.DataSourceTable)
                    {
                        try
                        {
                            foreach (CachedDataSourceColumn childColumn in ((CachedDataSourceTable)cachedItem).Children)
                            {
                                if (!columnsSet.Contains(childColumn) && isAcceptableColumn(childColumn))
                                {
                                    columns.Add(childColumn);
                                    columnsSet.Add(childColumn);
                                }
                            }
                        }
                        catch (InformationModelException ex)
                        {
                            if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                            {
                                ShowConnectionLostMessage(ex);
                            }
                            else
                            {
                                ShowRecoverableExceptionMessage(ex, cachedItem, true,
                                    Resources.IsFailedToGetChildren);
                            }
                        }
                        // After a table's children fail to load, a message is shown and the loop
                        // moves on to the next selected node, unlike IsAtLeastOneColumnSelected,
                        // which stops.
                        continue;
                    }

                    if (cachedItem.ItemType == DataSourceItemType.DataSourceTableAlias)
                    {
                        try
                        {
                            // Alias children are gathered with the same de-duplication as table
                            // children; a load failure shows a message and processing continues
                            // with the next node.
                            foreach (CachedDataSourceColumn childColumn in ((CachedDataSourceTableAlias)cachedItem).Children)
                            {
                                if (!columnsSet.Contains(childColumn) && isAcceptableColumn(childColumn))
                                {
                                    columns.Add(childColumn);
                                    columnsSet.Add(childColumn);
                                }
                            }
                        }
                        catch (InformationModelException ex)
                        {
                            if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                            {
                                ShowConnectionLostMessage(ex);
                            }
                            else
                            {
                                ShowRecoverableExceptionMessage(ex, cachedItem, true,
                                    Resources.IsFailedToGetChildren);
                            }
                        }
                    }
                }
            }

            // The result can be empty when nothing acceptable is selected or every child load
            // failed.
            return columns;
        }

        #endregion

        #region Edit Utility methods

        /// <summary>
        /// Checks if the passed node type is currently being edited by the controller
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public bool IsEditing(CachedItem node)
        {
            // Only model elements can have an entry in openNodesViews, so any other cached item
            // reports false.
            CachedModelElement modelElement = node as CachedModelElement;

            if (modelElement == null)
            {
                return false;
            }

            // True while a panel registered through AddNodeView for this element is open; a panel
            // opened without an element, such as the multiple-columns panel, is not counted.
            return openNodesViews.ContainsKey(modelElement);
        }

        #endregion

        /// <summary/>
        public ResourceMapperService ResourceMapper
        {
            get { return resourceMapper; }
        }

        /// <summary>
        /// Returns true if the specified node can have its properties edited by the user.
        /// </summary>
        /// <param name="node">The node to edit.</param>
        /// <returns>True if editing is possible, false otherwise.</returns>
        public static bool IsNodeEditable(CachedItem node)
        {
            // Same test as IsNodeDeletable: every cached model element qualifies and every other
            // cached item does not.
            return (node is CachedModelElement);
        }

        /// <summary>
        /// Returns true if the specified node can be deleted by the user.
        /// </summary>
        /// <param name="node">The node to edit.</param>
        /// <returns>True if editing is possible, false otherwise.</returns>
        public static bool IsNodeDeletable(CachedItem node)
        {
            return (node is CachedModelElement);
        }

        /// <summary>
        /// Submits work to be done by the UI.
        /// </summary>
        /// <param name="workArea">Who wants to lock the user in?</param>
        /// <returns>Handle that will release the user once disposed.</returns>
        public static IDisposable NotifyWork(DesignerForm workArea)
        {
            // A null form yields null; a C# using statement on a null resource skips Dispose, so
            // callers can still wrap their work in using.
            if (workArea == null)
                return null;

            return workArea.NotifyWork();
        }

        /// <summary/>
        public static void ShowRecoverableExceptionMessage(Exception ex, CachedItem node, bool appendDetails,
            string message, params object[] args)
        {
            // Uses the designer name as the dialog caption.
            ShowRecoverableExceptionMessage(Resources.IsInformationDesignerName, ex, node, appendDetails, message, args);
        }

        /// <summary/>
        public static void ShowRecoverableExceptionMessage(string caption, Exception ex, CachedItem node, bool appendDetails,
            string message, params object[] args)
        {
            // The message is formatted with its arguments before logging, so the log shows the
            // same text the user sees.
            string formattedMessage = Localization.Format(message, args);
            string logMessage = "A recoverable error with the following heading text occurred in information designer: \"" + formattedMessage + "\". " +
                       "Execution will continue after informing the user.";

            // Information model exceptions are logged with their FaultCode; other exceptions are
            // logged with the exception; a null exception is logged as text only.
            InformationModelException informationModelException = ex as InformationModelException;
            if (informationModelException != null)
                LogManager.GetLogger(typeof(DesignerForm)).Warn(logMessage + " FaultCode was \"" + informationModelException.FaultCode.ToString() + "\".", informationModelException);
            else if (ex != null)
                LogManager.GetLogger(typeof(DesignerForm)).Warn(logMessage, ex);
            else
                LogManager.GetLogger(typeof(DesignerForm)).Warn(logMessage);

            // These checks come after logging, so the warning is written even when ex or message
            // is null and the call then fails here.
            Robustness.ValidateArgumentNotNull("ex", ex);
            Robustness.ValidateArgumentNotNull("message", message);

            // An empty or null caption falls back to the designer name.
            if (string.IsNullOrEmpty(caption))
            {
                caption = Resources.IsInformationDesignerName;
            }

            if (appendDetails)
            {
                // The newline is added only when the raw message is non-empty, so the details do
                // not start with a blank line.
                if (message.Length > 0)
                {
                    formattedMessage += Environment.NewLine;
                }

                // The resource mapper builds the details text from the exception and, when given,
                // the cached item involved.
                formattedMessage += ResourceMapperService.GetErrorDetails(ex, node);
            }

            // Shown with Warning severity, the level used for recoverable errors throughout this
            // form.
            ErrorDialog.ShowDialog(caption, formattedMessage, ex, ErrorDialogPromptModel.Severity.Warning);
        }

        /// <summary/>
        public static void ShowValidationErrorMessage(string message, InformationModelException ex)
        {
            // The details text is built by the exception itself from its validation results; ex
            // must not be null.
            ErrorDialogBase.ShowErrorDialog(Resources.IsInformationDesignerName, message, ex.BuildValidationMessage());
        }

        /// <summary/>
        public static void ShowConnectionLostMessage(Exception ex)
        {
            // Uses a fixed caption and message; the exception is passed along for the dialog's
            // details.
            ErrorDialog.ShowDialog(Resources.IsInformationDesignerName, Resources.IsConnectionLost, ex, ErrorDialogPromptModel.Severity.Warning);
        }

        /// <summary/>
        public IDisposable NotifyWork()
        {
            // Each Progress increments the work counter when built and decrements it when
            // disposed, so every call must be paired with exactly one Dispose.
            return new Progress(this);
        }

        /// <summary>
        /// Tells the control to make the info panel visible.
        /// </summary>
        public void ActivateInfoPanel(DesignerPanelControl panel)
        {
            // Finds the tab page that hosts the panel and brings it to front; a panel not hosted
            // in a DesignerTabPageControl is rejected with an ArgumentException.
            Robustness.ValidateArgumentNotNull("panel", panel);

            DesignerTabPageControl containerTabPage = DesignerTabPageControl.GetParentTabPage(panel);
            if (containerTabPage == null)
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.InvariantCulture,
                                  "The panel must be on a {0} to do this.",
                                  typeof(DesignerTabPageControl).ToString()), "panel");
            }

            // The private overload also checks that the page belongs to this form's tab control.
            ActivateInfoPanel(containerTabPage);
        }

        /// <summary>
        /// Tells the view to show the start page tab.
        /// </summary>
        public void ActivateStartPage()
        {
            // Selecting the start tab also fires tabs_Selected, which moves it to the front of
            // tabsList and updates the help keyword.
            tabs.SelectedTab = startTab;
        }

        /// <summary>
        /// Creates a element of the specified type.
        /// </summary>
        /// <param name="nodeType">The type of element to create.</param>
        public void CreateElement(ElementType nodeType)
        {
            // Creates the element with no parent folder.
            CreateElement(nodeType, null);
        }

        /// <summary/>
        private string CreateUniqueElementName(ElementType elementType, CachedFolderElement parent)
        {
            // The type's display name is the suggested base name.
            return CreateUniqueElementName(ResourceMapperService.GetDisplayName(elementType), elementType, parent);
        }

        /// <summary/>
        private string CreateUniqueElementName(string suggestedName, ElementType elementType, CachedFolderElement parent)
        {
            // Builds the set of names already taken, then asks NameString.CreateUniqueName for a
            // name derived from suggestedName that is not in that set. Taken names come from open
            // panels of the same type, which covers new elements not yet in any folder, and from
            // every child of the parent regardless of type. An empty string is returned if the
            // parent's children cannot be loaded, and callers treat that as a signal to abort.
            string newName = String.Empty;

            using (this.NotifyWork())
            {
                Set<string> takenNames = new Set<string>();

                // Values can be null for panels registered without an element, such as the
                // multiple-columns panel, hence the null check.
                foreach (CachedModelElement node in revOpenNodesViews.Values)
                {
                    if (node != null && node.ElementType == elementType)
                    {
                        takenNames.Add(node.Name);
                    }
                }

                if (parent != null)
                {
                    try
                    {
                        // Reading Children can fail, so the loop is inside a try; names of all
                        // child kinds are counted as taken.
                        foreach (CachedItem child in parent.Children)
                        {
                            takenNames.Add(child.Name);
                        }
                    }
                    catch (InformationModelException ex)
                    {
                        if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                        {
                            ShowConnectionLostMessage(ex);
                        }
                        else
                        {
                            ShowRecoverableExceptionMessage(ex, (CachedItem)parent, true, Resources.IsFailedToGetChildren);
                        }
                        // Returns the empty string; every caller checks for it and gives up
                        // without creating anything.
                        return newName;
                    }
                }

                newName = NameString.CreateUniqueName(suggestedName, takenNames);
            }

            return newName;
        }

        /// <summary/>
        public CachedModelElement CreateElement(ElementType nodeType, CachedFolderElement parent)
        {
            // Wraps name generation and panel creation in one work scope, so the wait cursor stays
            // on for the whole operation.
            Robustness.ValidateArgumentNotNull("nodeType", nodeType);

            CachedModelElement newElement = null;

            using (this.NotifyWork())
            {
                string newName = CreateUniqueElementName(nodeType, parent);

                // An empty name means the parent's children could not be read and a message has
                // already been shown, so nothing is created.
                if (string.IsNullOrEmpty(newName))
                {
                    return null;
                }

                // Every type except Folder builds an unsaved cached element and opens it in a
                // panel; Folder is handled by a dialog and gets no panel.
                switch (nodeType)
                {
                    case ElementType.DataSource:
                        newElement = new CachedDataSource(this.Cache, newName, parent);
                        break;
                    case ElementType.Folder:
                        // Folders get no edit panel. The dialog creates the folder itself, in the
                        // model's root when no folder is given, and its result is returned
                        // directly, which can be null if the dialog made nothing.
                        Elteno.Dxp.Forms.Application.Library.NewFolderDialog folderDialog = new Elteno.Dxp.Forms.Application.Library.NewFolderDialog(this.Cache, parent ?? this.Cache.Root);
                        folderDialog.ShowDialog(this);
                        // The elements tab is selected whether or not the dialog created a folder.
                        navPanel.SelectElementsTab();
                        return folderDialog.ResultingFolderElement;
                    case ElementType.Column:
                        newElement = new CachedColumnElement(this.Cache, newName, parent);
                        break;
                    case ElementType.Filter:
                        newElement = new CachedFilterElement(this.Cache, newName, parent);
                        break;
                    case ElementType.Join:
                        newElement = new CachedJoinElement(this.Cache, newName, parent);
                        break;
                    case ElementType.Procedure:
                        newElement = new CachedProcedureElement(this.Cache, newName, parent);
                        break;
                    case ElementType.InformationLink:
                        newElement = new CachedInformationLinkElement(this.Cache, newName, parent);
                        break;
                    default:
                        // Any other element type is rejected with a NotSupported exception from
                        // the helper.
                        throw ExceptionHelper.NotSupported("{0} is not a supported elementtype", nodeType);
                }

                // Opens the new element's editor tab and switches the navigator tab to match its
                // type.
                CreatePanel(newElement);
            }

            return newElement;
        }

        /// <summary/>
        public CachedColumnElement CreateColumnElement(IEnumerable<CachedDataSourceColumn> initialColumns, CachedFolderElement parent)
        {
            // Like CreateElement, but the new column is seeded with the given source columns; no
            // work scope is opened at this level, though name generation and EditNode open their
            // own.
            string newName = this.CreateUniqueElementName(ElementType.Column, parent);

            if (string.IsNullOrEmpty(newName))
            {
                return null;
            }

            CachedColumnElement newElement = new CachedColumnElement(this.Cache, newName, initialColumns, parent);

            CreatePanel(newElement);

            return newElement;
        }

        /// <summary/>
        public CachedFilterElement CreateFilterElement(IEnumerable<CachedDataSourceColumn> initialColumns, CachedFolderElement parent)
        {
            // Builds an unsaved filter seeded with the given columns and opens it; returns null if
            // no unique name could be made.
            string newName = this.CreateUniqueElementName(ElementType.Filter, parent);

            if (string.IsNullOrEmpty(newName))
            {
                return null;
            }

            CachedFilterElement newElement = new CachedFilterElement(this.Cache, newName, initialColumns, parent);

            CreatePanel(newElement);

            return newElement;
        }

        /// <summary/>
        public CachedJoinElement CreateJoinElement(IEnumerable<CachedDataSourceColumn> initialColumns, CachedFolderElement parent)
        {
            // Builds an unsaved join from the given columns and opens it; returns null if no
            // unique name could be made.
            string newName = CreateUniqueElementName(ElementType.Join, parent);

            if (string.IsNullOrEmpty(newName))
            {
                return null;
            }

            CachedJoinElement newElement = new CachedJoinElement(this.Cache, newName, initialColumns, parent);

            CreatePanel(newElement);

            return newElement;
        }

        /// <summary/>
        public CachedInformationLinkElement CreateInformationLink(IEnumerable<CachedModelElement> initialElements, IEnumerable<CachedJoinElement> initialJoins, CachedFolderElement parent)
        {
            // Seeds the new information link with the given elements and joins before opening it;
            // returns null when the parent's children could not be read.
            string newName = this.CreateUniqueElementName(ElementType.InformationLink, parent);

            if (string.IsNullOrEmpty(newName))
            {
                return null;
            }

            CachedInformationLinkElement newElement = new CachedInformationLinkElement(this.Cache, newName, initialElements, initialJoins, parent);

            CreatePanel(newElement);

            return newElement;
        }

        /// <summary/>
        public CachedProcedureElement CreateProcedureElement(CachedDataSourceProcedure initialProcedure, CachedFolderElement parent)
        {
            // The suggested name is the source procedure's own name rather than the type's display
            // name.
            string newName = CreateUniqueElementName(initialProcedure.Name, ElementType.Procedure, parent);

            if (string.IsNullOrEmpty(newName))
            {
                return null;
            }

            CachedProcedureElement newElement = null;

            try
            {
                // Building the element from a source procedure can fail with an
                // InformationModelException, so construction is guarded and a failure returns null
                // after a message.
                newElement = new CachedProcedureElement(this.Cache, newName, initialProcedure, parent);
            }
            catch (InformationModelException ex)
            {
                if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                {
                    ShowConnectionLostMessage(ex);
                }
                else
                {
                    ShowRecoverableExceptionMessage(ex, initialProcedure, true,
                        Resources.IsProcedureLoadFailure, initialProcedure.Name);
                }
                return null;
            }

            CreatePanel(newElement);

            return newElement;
        }

        /// <summary/>
        private void CreatePanel(CachedModelElement newElement)
        {
            // EditNode opens a new tab or selects an existing one; afterwards, column, filter,
            // procedure and join elements switch the navigator to its data sources tab, while
            // every other type switches it to its elements tab.
            this.EditNode(newElement);

            if (newElement.ElementType == ElementType.Column ||
                newElement.ElementType == ElementType.Filter ||
                newElement.ElementType == ElementType.Procedure ||
                newElement.ElementType == ElementType.Join)
            {
                navPanel.SelectDataSourcesTab();
            }
            else
            {
                navPanel.SelectElementsTab();
            }
        }

        /// <summary/>
        private void EditElementProperties(CachedModelElement editElement, bool hasModifyRights)
        {
            // The element's parent is cast to a folder element; the dialog is modal and owned by
            // this form, and hasModifyRights is passed through to it.
            Elteno.Dxp.Forms.Application.Library.EditElementPropertiesDialog dialog =
                new Elteno.Dxp.Forms.Application.Library.EditElementPropertiesDialog((CachedFolderElement)editElement.Parent, editElement, hasModifyRights);
            dialog.Text = Resources.EditPropertiesTitle;

            dialog.ShowDialog(this);
        }

        /// <summary>
        /// Creates new panel for creating new MultipleColumnElements.
        /// According to the passed columns.
        /// </summary>
        /// <param name="childColumns">Selected columns.</param>
        public void CreateMultipleColumnElements(IEnumerable<CachedDataSourceColumn> childColumns)
        {
            // The panel is registered with no element, so the form still hears its PanelClosed
            // event and OnFormClosing can close it, but it never counts as editing any element.
            using (this.NotifyWork())
            {
                var panel = new MultipleColumnsPanelControl(this, childColumns);
                this.AddNodeView(panel); // To get events for close panel.
                // The tab page is added before activation because ActivateInfoPanel requires the
                // panel to already sit on a page in this form's tab control.
                this.AddInfoPanel(panel);
                this.navPanel.SelectDataSourcesTab();
                this.ActivateInfoPanel(panel);
            }
        }

        /// <summary>
        /// Shows a new edit tab for the specified element, or selects the tab if one already exists.
        /// </summary>
        /// <param name="node">The element node to edit.</param>
        public void EditNode(CachedModelElement node)
        {
            // Loads the element first; if loading fails, a message matched to the fault code is
            // shown and no tab is opened. Otherwise the existing panel is reused when one is
            // registered for the node, or a new panel of the node's type is built, registered and
            // added. Folders open the properties dialog instead of a tab.
            Robustness.ValidateArgumentNotNull("node", node);

            using (this.NotifyWork())
            {
                try
                {
                    node.LoadIfNecessary();
                }
                catch (InformationModelException ex)
                {
                    if (ex.FaultCode == InformationModelExceptionFaultCode.Unauthorized)
                    {
                        MessageBoxUtilities.ShowLocalizedError(this, Resources.IsExUnauthorizedError);
                    }
                    else if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                    {
                        ShowConnectionLostMessage(ex);
                    }
                    else
                    {
                        ShowRecoverableExceptionMessage(ex, node, true, Resources.IsFailedToLoadElement);
                    }
                    return;
                }

                DesignerPanelControl panel = null;
                NodeDesignerPanelControlBase nodePanel = null;

                // The lookup uses openNodesViews, so each element has at most one editor tab at a
                // time.
                if (!openNodesViews.TryGetValue(node, out panel))
                {
                    switch (node.ElementType)
                    {
                        case ElementType.Column:
                            nodePanel = new ColumnPanelControl(this, (CachedColumnElement)node);
                            break;
                        case ElementType.Filter:
                            nodePanel = new FilterPanelControl(this, (CachedFilterElement)node);
                            break;
                        case ElementType.Join:
                            nodePanel = new JoinPanelControl(this, (CachedJoinElement)node);
                            break;
                        case ElementType.Folder:
                            // There is no info panel for this type, in this control at least.
                            // The new edit-tab dialog has replaced it.
                                EditElementProperties((CachedFolderElement)node, true);
                            // Returns without registering or activating anything, since no panel
                            // was created.
                            return;
                        case ElementType.Procedure:
                            nodePanel = new ProcedurePanelControl(this, (CachedProcedureElement)node);
                            break;
                        case ElementType.InformationLink:
                            nodePanel = new InformationLinkPanelControl(this, (CachedInformationLinkElement)node);
                            break;
                        case ElementType.DataSource:
                            nodePanel = new DataSourcePanel(this, (CachedDataSource)node);
                            break;
                        default:
                            // Any element type without a panel is rejected with
                            // NotSupportedException.
                            throw new NotSupportedException(
                                    string.Format(CultureInfo.InvariantCulture, "Editing of {0} is not supported.",
                                                  node.ElementType));
                    }

                    this.AddNodeView(node, nodePanel);
                    // Lets the form remap the panel when the element it edits is replaced, through
                    // ElemPanel_TreeNodeChanged.
                    nodePanel.TreeNodeChanged += new EventHandler<CachedItemChangedEventArgs>(ElemPanel_TreeNodeChanged);
                    this.AddInfoPanel(nodePanel);
                }
                else
                {
                    // An existing panel that is not a node panel leaves nodePanel null, so nothing
                    // is activated.
                    nodePanel = panel as NodeDesignerPanelControlBase;
                }

                if (nodePanel != null)
                {
                    this.ActivateInfoPanel(nodePanel);
                }
            }
        }

        /// <summary>
        /// Validate all the selected elements.
        /// </summary>
        public void Validate(IList<CachedModelElement> elements)
        {
            // Sends the element ids to the server for validation, then sorts the results: ids that
            // no longer exist are removed from the cache and listed, unauthorized ids are listed,
            // and remaining results go to the validation panel. The elements must have distinct
            // ids, because Dictionary.Add throws on a repeated key.
            using (this.NotifyWork())
            {
                Dictionary<Guid, CachedModelElement> elementIds = new Dictionary<Guid, CachedModelElement>();
                foreach (CachedModelElement element in elements)
                {
                    elementIds.Add(element.Id, element);
                }

                List<ValidationResult> validation;

                try
                {
                    // The results are copied into a List so that RemoveAll can later strip the
                    // removed and unauthorized entries.
                    validation = new List<ValidationResult>(this.Manager.ValidateElements(elementIds.Keys));
                }
                catch (InformationModelException ex)
                {
                    if (ex.FaultCode == InformationModelExceptionFaultCode.Unauthorized)
                    {
                        MessageBoxUtilities.ShowLocalizedError(this, Resources.IsExUnauthorizedError);
                    }
                    else if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                    {
                        ShowConnectionLostMessage(ex);
                    }
                    else
                    {
                        ShowRecoverableExceptionMessage(ex, null, true, Resources.IsFailedToValidate);
                    }
                    return;
                }

                StringBuilder removedNodesSb = null;
                StringBuilder authorizationSb = null;
                
                foreach (ValidationResult res in validation)
                {
                    // A result with this fault code means the element is gone on the server; it is
                    // dropped from the cache, and its path, or a placeholder when the cache does
                    // not know it, is listed.
                    if (res.FaultCode == "InvalidElementID")
                    {
                        if (removedNodesSb == null)
                        {
                            removedNodesSb = new StringBuilder(Resources.IsRemovedElements);
                            removedNodesSb.AppendLine();
                        }

                        CachedModelElement node = null;
                        if (this.Cache.TryGetElement(res.ElementId, out node))
                        {
                            removedNodesSb.AppendLine(node.Path);
                            this.Cache.Remove(node);
                        }
                        else
                        {
                            removedNodesSb.AppendLine(Resources.IsUnknownNode);
                        }
                    }
                    else if (res.FaultCode == "NotAuthorized")
                    {
                        CachedModelElement node = null;
                        if (elementIds.TryGetValue(res.ElementId, out node))
                        {
                            if (authorizationSb == null)
                            {
                                authorizationSb = new StringBuilder(Resources.IsUnauthorizedValidation);
                                authorizationSb.AppendLine();
                            }

                            authorizationSb.AppendLine(node.Path);
                        }
                    }
                }

                // Only results describing problems in elements that were actually validated remain
                // after this.
                validation.RemoveAll(
                    delegate(ValidationResult vr)
                    {
                        return vr.FaultCode == "NotAuthorized" || vr.FaultCode == "InvalidElementID";
                });

                // With no remaining results, a single element gets one message: removal, missing
                // rights or a done note with its name; several elements get a success message, or
                // a partly-successful message that lists removed and unauthorized paths. Example:
                // validating 3 elements where 1 is gone and none have problems shows the
                // partly-successful text followed by that element's path.
                if (validation.Count == 0)
                {
                    if (elements.Count == 1)
                    {
                        // Show only unauthorized or info panel if there is just one element to validate
                        if (removedNodesSb != null)
                        {
                            MessageBoxUtilities.ShowLocalizedInformation(this, removedNodesSb.ToString());
                        }
                        else if (authorizationSb != null)
                        {
                            MessageBoxUtilities.ShowLocalizedInformation(this, authorizationSb.ToString());
                        }
                        else
                        {
                            CachedModelElement node = elements[0];

                            if (node.ElementType == ElementType.Folder)
                            {
                                MessageBoxUtilities.ShowLocalized(this, Resources.ValidateIMDisplayName, MessageBoxIcon.None, Resources.ValidateIMFolderDone, node.Name);
                            }
                            else
                            {
                                MessageBoxUtilities.ShowLocalized(this, Resources.ValidateIMDisplayName, MessageBoxIcon.None, Resources.ValidateIMElementDone, node.Name, ResourceMapperService.GetDisplayName(node.ElementType, true));
                            }
                        }
                    }
                    else
                    {
                        if (authorizationSb == null && removedNodesSb == null)
                        {
                            MessageBoxUtilities.ShowLocalizedInformation(this, Resources.IsValidateElementsSuccessful);
                        }
                        else
                        {
                            StringBuilder sb = new StringBuilder(Resources.IsPartlySuccessfulValidation);
                            if (removedNodesSb != null)
                            {
                                sb.AppendLine(removedNodesSb.ToString());
                            }
                            if (authorizationSb != null)
                            {
                                sb.AppendLine(authorizationSb.ToString());
                            }
                            MessageBoxUtilities.ShowLocalizedInformation(this, sb.ToString());
                        }
                    }
                }
                else
                {
                    // Problems were found; removed or unauthorized elements are reported first in
                    // a message, then the results panel is shown.
                    if (authorizationSb != null || removedNodesSb != null)
                    {
                        StringBuilder sb = new StringBuilder(Resources.IsPartlyUnsuccessfulValidation);
                        if (removedNodesSb != null)
                        {
                            sb.AppendLine(removedNodesSb.ToString());
                        }
                        if (authorizationSb != null)
                        {
                            sb.AppendLine(authorizationSb.ToString());
                        }
                        MessageBoxUtilities.ShowLocalizedInformation(this, sb.ToString());
                    }

                    // The first validation builds the panel and listens for its closing; later
                    // validations reload the open panel with Initiate.
                    if (validationResultTab == null)
                    {
                        validationResultTab = new ValidationPanelControl(this, validation);
                        validationResultTab.PanelClosed += new EventHandler(validationResultTab_PanelClosed);
                        AddInfoPanel(validationResultTab);
                    }
                    else
                    {
                        validationResultTab.Initiate(validation);
                    }

                    ActivateInfoPanel(validationResultTab);
                }
            }
        }

        /// <summary/>
        void validationResultTab_PanelClosed(object sender, EventArgs e)
        {
            // Reuses the general close handler; the validation panel is never added to the maps,
            // so that call leaves them unchanged. The handler is then detached and the field
            // cleared so the next validation builds a fresh panel.
            ElemPanel_PanelClosed(sender, e);
            validationResultTab.PanelClosed -= new EventHandler(validationResultTab_PanelClosed);
            validationResultTab = null;
        }

        /// <summary>
        /// Finds the panel currently displaying the specified element.
        /// </summary>
        /// <param name="node">The element node.</param>
        /// <param name="panel">The resulting panel.</param>
        /// <returns>True if the specified node is being edited currently, otherwise false.</returns>
        public bool TryGetPanel(CachedModelElement node, out DesignerPanelControl panel)
        {
            // Only panels registered with an element are found; the multiple-columns and
            // validation panels are not.
            return this.openNodesViews.TryGetValue(node, out panel);
        }

        /// <summary>
        /// Refresh the specified cached items.
        /// </summary>
        /// <param name="items">The elements to refresh.</param>
        public void Refresh(IEnumerable<CachedItem> items)
        {
            // Each item is refreshed on its own, so a failure on one shows a message with the
            // item's name and the loop continues with the rest.
            using (this.NotifyWork())
            {
                foreach (CachedItem node in items)
                {
                    try
                    {
                        node.Refresh();
                    }
                    catch (InformationModelException ex)
                    {
                        if (ex.FaultCode == InformationModelExceptionFaultCode.Unauthorized)
                        {
                            MessageBoxUtilities.ShowLocalizedError(this, Resources.IsExUnauthorizedError);
                        }
                        else if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                        {
                            ShowConnectionLostMessage(ex);
                        }
                        else
                        {
                            ShowRecoverableExceptionMessage(this.Text, ex, node, true,
                                Resources.IsRefreshNodeFailure, node.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refresh all cached items from the server.
        /// </summary>
        public void RefreshAll()
        {
            // Refreshes the whole cache in one call; any failure is reported once, with no item
            // named.
            using (this.NotifyWork())
            {
                try
                {
                    this.infoDesigner.RefreshAll();
                }
                catch (InformationModelException ex)
                {
                    if (ex.FaultCode == InformationModelExceptionFaultCode.Unauthorized)
                    {
                        MessageBoxUtilities.ShowLocalizedError(this, Resources.IsExUnauthorizedError);
                    }
                    else if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                    {
                        ShowConnectionLostMessage(ex);
                    }
                    else
                    {
                        ShowRecoverableExceptionMessage(this.Text, ex, null, true, Resources.IsRefreshAllFailure);
                    }
                }
            }
        }

        /// <summary/>
        public InformationModelCache Cache
        {
            get
            {
                return this.infoDesigner;
            }
        }

        /// <summary/>
        public bool HasInformationModelerLicense
        {
            get { return hasInformationModelerLicense; }
        }

        /// <summary/>
        public void ExecuteInformationLink(CachedInformationLinkElement informationLink)
        {
            // Runs the link through the controller inside a work scope.
            using (this.NotifyWork())
            {
                controller.ExecuteInformationLink(informationLink);
            }
        }

        /// <summary/>
        public void RunProcedure(CachedProcedureElement procedure)
        {
            // Pre procedures are run as a temporary, parentless information link that holds only
            // this procedure. Other procedures are executed on the server by id with no arguments,
            // followed by a confirmation. Cancellation is ignored without a message; information
            // model failures are reported.
            using (this.NotifyWork())
            {
                try
                {
                    if (procedure.ProcedureType == ProcedureType.Pre)
                    {
                        // Run the procedure as an information link with the default settings.
                        CachedInformationLinkElement link = new CachedInformationLinkElement(this.Cache, procedure.Name, (CachedFolderElement)null);

                        // ElementRemoved is passed as the callback the reference uses when the
                        // referenced element is removed.
                        link.Elements.Add(new MutableElementReference((CachedModelElement)procedure, link.ElementRemoved));
                        // Derives the link's named parameter definitions from the procedure just
                        // added, before execution.
                        link.UpdateNamedParameterDefinitions();

                        {
                            string description = procedure.Description;
                            // Description and properties are copied only when the procedure has
                            // non-empty values, so the link keeps its defaults otherwise.
                            if (description != null && description.Length > 0)
                                link.Description = description;
                        }

                        {
                            ReplaceableDictionary<string, string> properties = procedure.Properties;
                            if (properties != null && properties.Count > 0)
                                link.Properties.Replace(properties);
                        }

                        // Execute the link
                        this.ExecuteInformationLink(link);
                    }
                    else
                    {
                        Manager.ExecuteProcedure(procedure.Id, null);
                        MessageBoxUtilities.ShowLocalizedInformation(this, Resources.ProcedureExecuted);
                    }
                }
                catch (CanceledException)
                {
                }
                catch (InformationModelException ex)
                {
                    if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                    {
                        ShowConnectionLostMessage(ex);
                    }
                    else
                    {
                        ShowRecoverableExceptionMessage(ex, procedure, true, Resources.ProcedureFail);
                    }
                }
            }
        }

        /// <summary>
        /// Navigator tree control; it supplies SelectedNodes and is told which tab to show after
        /// creation actions.
        /// </summary>
        private NavigatorControl navPanel;

        /// <summary/>
        public void OpenFileFromLibrary(LibraryEntry entry)
        {
            // Offers to save the currently open document first; if that does not succeed, the
            // library file is not opened.
            Elteno.Dxp.Forms.Application.FileUserActions fileActions = new Elteno.Dxp.Forms.Application.FileUserActions(this.Manager);

            if (!fileActions.SaveFileIfDirty())
            {
                return;
            }

            try
            {
                string progressDescription = Resources.ProgressDescription_OpeningDocumentFromLibrary;
                // The progress text names the entry when it has a display name, and uses a generic
                // description otherwise.
                if (!string.IsNullOrEmpty(entry.DisplayName))
                    progressDescription = Localization.Format(Resources.ProgressDescription_OpeningNamedDocumentFromLibrary, entry.DisplayName);
                
                // Exceptions thrown in the delegate reach this method wrapped in
                // TargetInvocationException, which is why the inner exception is examined below.
                this.Manager.GetService<ProgressService>().ExecuteWithProgress(Resources.ProgressTitle_OpenLibrary,
                   progressDescription, delegate
                   {
                       this.Manager.GetService<Elteno.Dxp.Application.AnalysisApplication>().OpenFromLibraryCore(entry.Id, new Elteno.Dxp.Application.DocumentOpenSettings());
                   });
            }
            catch (CanceledException)
            {
                // Do nothing.
            }
           
            catch (System.Reflection.TargetInvocationException tae)
            {
                Exception ex = tae.InnerException;
                // File load failures, missing entries, other library errors and data, operation or
                // argument errors each get a dialog with the form's help settings; cancellation
                // inside the delegate is ignored.
                if (ex is System.IO.FileLoadException)
                {
                    string message = Elteno.Dxp.Framework.Utilities.FrameworkExceptionHelper.LibraryFailedLoad(entry.Title);
                    Framework.ErrorDialog.ShowDialog(Resources.LibraryTitle, message, ex, helpProvider.HelpNamespace, helpProvider.GetHelpKeyword(this));
                }
                else if (ex is CanceledException)
                {
                    // The user canceled the loading.
                }
                else if (ex is LibraryException)
                {
                    LibraryException exception = (LibraryException)ex;
                   
                    if (exception.FaultCode == LibraryExceptionFaultCode.EntryDoesNotExist)
                    {
                        Framework.ErrorDialog.ShowDialog(Resources.LibraryTitle, string.Format(CultureInfo.InvariantCulture, Resources.LibraryMissingItemMessage, entry.Title), exception.InnerException, 
                            helpProvider.HelpNamespace, helpProvider.GetHelpKeyword(this));
                    }
                    else
                    {
                        Framework.ErrorDialog.ShowDialog(Resources.LibraryTitle, exception.Message, exception.InnerException, 
                            helpProvider.HelpNamespace, helpProvider.GetHelpKeyword(this));
                    }
                }
                else if (ex is Elteno.Dxp.Data.Exceptions.DataException || ex is InvalidOperationException || ex is ArgumentException)
                {
                    Framework.ErrorDialog.ShowDialog(Resources.LibraryTitle, Elteno.Dxp.Framework.Utilities.FrameworkExceptionHelper.LibraryFailedLoad(entry.Title), ex, 
                        helpProvider.HelpNamespace, helpProvider.GetHelpKeyword(this));
                }
                else if (!LoadFileHelper.TryHandleFileOpenException(ex, entry.Path, null))
                {
                    // Rethrows the caught wrapper when LoadFileHelper cannot handle the inner
                    // exception.
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Exceptions not wrapped by the progress service are passed to the same file-open
                // helper and rethrown if it does not handle them.
                if (!LoadFileHelper.TryHandleFileOpenException(ex, entry.Path, null))
                {
                    throw;
                }
            }
        }

        /// <summary/>
        public bool CopyGuid(CachedModelElement elem)
        {
            // Copies the element's id as text to the clipboard; an element whose id is Guid.Empty
            // yields false without touching the clipboard, and otherwise the result of TrySetText
            // is returned.
            Robustness.ValidateArgumentNotNull("elem", elem);

            if (elem.Id == Guid.Empty)
                return false;

            return ClipboardHelper.TrySetText(Elteno.Dxp.Services.GuidConverter.Convert(elem.Id), true);
        }

        /// <summary/>
        public void SelectDataSourcesTab()
        {
            // Public access to the navigator tab switch.
            navPanel.SelectDataSourcesTab();
        }
                
        #region Methods

        /// <summary/>
        private void ActivateInfoPanel(DesignerTabPageControl containerTabPage)
        {
            // The page must already belong to this form's tab control; it is selected and its
            // content panel gets focus.
            Robustness.ValidateArgumentNotNull("containerTabPage", containerTabPage);

            if (!this.tabs.TabPages.Contains(containerTabPage))
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.InvariantCulture, "The panel must be on a {0} to do this.",
                                  typeof(DesignerTabPageControl).ToString()), "containerTabPage");
            }

            tabs.SelectedTab = containerTabPage;
            containerTabPage.ContentPanel.Focus();
        }   

        /// <summary/>
        private void AddNodeView(DesignerPanelControl panel)
        {
            // Registers a panel that edits no element by mapping it to null; Dictionary.Add throws
            // if the same panel is registered twice.
            Robustness.ValidateArgumentNotNull("panel", panel);
            this.revOpenNodesViews.Add(panel, null);
            panel.PanelClosed += new EventHandler(ElemPanel_PanelClosed);
        }

        

        /// <summary/>
        private void AddNodeView(CachedModelElement elem, DesignerPanelControl panel)
        {
            // Does nothing when the element already has a panel, so the first registration wins
            // and PanelClosed is attached only once per registered panel.
            Robustness.ValidateArgumentNotNull("elem", elem);
            Robustness.ValidateArgumentNotNull("panel", panel);

            if (!this.openNodesViews.ContainsKey(elem))
            {
                this.openNodesViews.Add(elem, panel);
                this.revOpenNodesViews.Add(panel, elem);

                panel.PanelClosed += new EventHandler(ElemPanel_PanelClosed);
            }
        }

        /// <summary/>
        private void RemoveNodeView(CachedModelElement elem)
        {
            // Removes both directions of the mapping for an element; the panel's PanelClosed
            // handler stays attached.
            Robustness.ValidateArgumentNotNull("elem", elem);

            DesignerPanelControl viewForNode = null;
            this.openNodesViews.TryGetValue(elem, out viewForNode);

            if (viewForNode != null)
            {
                this.openNodesViews.Remove(elem);
                this.revOpenNodesViews.Remove(viewForNode);
            }
        }

        /// <summary/>
        private void RemoveNodeView(DesignerPanelControl panel)
        {
            // Works for panels mapped to null as well: the reverse entry is always removed, the
            // forward entry only when an element was mapped.
            Robustness.ValidateArgumentNotNull("panel", panel);

            CachedModelElement nodeForView;
            this.revOpenNodesViews.TryGetValue(panel, out nodeForView);

            if (nodeForView != null)
            {
                this.openNodesViews.Remove(nodeForView);
            }

            this.revOpenNodesViews.Remove(panel);
        }

        /// <summary/>
        private void AddInfoPanel(DesignerPanelControl panel)
        {
            // Wraps the panel in a new tab page and adds it; tabs_ControlAdded then puts the page
            // at the front of tabsList. The page is not selected here, so callers follow up with
            // ActivateInfoPanel.
            Robustness.ValidateArgumentNotNull("panel", panel);

            using (this.NotifyWork())
            {
                DesignerTabPageControl containerTabPage = new DesignerTabPageControl();
                containerTabPage.ContentPanel = panel;

                this.tabs.TabPages.Add(containerTabPage);
            }

        }

        /// <summary/>
        private void RemoveTabPage(int index)
        {
            // The first control on the page is taken as the panel and asked to close; removing the
            // page and cleaning the maps are left to the panel's close handling and the
            // PanelClosed handlers.
            DesignerPanelControl panel = tabs.TabPages[index].Controls[0] as DesignerPanelControl;
            panel.Close();
        }

        /// <summary>
        /// Image and name provider shared with the tab control; disposed in Dispose.
        /// </summary>
        private ResourceMapperService resourceMapper;

        /// <summary/>
        public void Rename(CachedModelElement element, bool hasModifyRights)
        {
            // Renaming goes through the same properties dialog as folder editing.
            EditElementProperties(element, hasModifyRights);
        }

        /// <summary/>
        public static bool SaveSafely(Executor saveExecutor, CachedModelElement elementToSave, Control parentControl)
        {
            // Snapshots name and description, runs the save, and on an InformationModelException
            // restores both and reports by fault code, returning false; other exception types
            // propagate. Example: renaming "A" to "B" fails with ConflictingName, so the element
            // is set back to "A" and the message header names "A" while the conflict line names
            // "B".
            string oldName = elementToSave.Name;
            string oldDesc = elementToSave.Description;
            try
            {
                saveExecutor();
            }
            catch (InformationModelException exception)
            {
                // Kept before restoring so that messages can name the value the server rejected.
                string rejectedName = elementToSave.Name;

                // undo the rename the user did.
                elementToSave.SetName(oldName);
                elementToSave.Description = oldDesc;

                InformationModelExceptionFaultCode faultCode = exception.FaultCode;

                // Validation errors show the exception's validation details; an offline client
                // gets the connection-lost dialog; other faults get the recoverable-error dialog.
                if (faultCode == InformationModelExceptionFaultCode.ValidationError)
                {
                    string message = Localization.Format(Resources.IsSaveFailure, rejectedName);
                    ShowValidationErrorMessage(message, exception);
                }
                else if (faultCode == InformationModelExceptionFaultCode.ConflictingName)
                {
                    StringBuilder msg = new StringBuilder(Localization.Format(Resources.IsSaveFailure, elementToSave.Name));
                    msg.AppendLine();
                    msg.AppendLine();
                    msg.AppendLine(Localization.Format(Resources.IsExConflictingNameError, rejectedName));
                    MessageBoxUtilities.ShowLocalizedError(parentControl, msg.ToString());
                }
                else if (faultCode == InformationModelExceptionFaultCode.ClientOffline)
                {
                    ShowConnectionLostMessage(exception);
                }
                else
                {
                    ShowRecoverableExceptionMessage(exception, (CachedItem)elementToSave, true,
                        Resources.IsSaveFailure, rejectedName);
                }

                return false;
            }
            return true;
        }

        /// <summary/>
        public void CreateDefaultModel()
        {
            // Asks for a library folder, preselecting the last one used if it can still be found,
            // then for creation options; cancelling either dialog stops without changes. The
            // chosen folder is saved as the new preference before the model is built from the
            // selected data sources, tables and columns. The folder's cached node is refreshed
            // afterwards.
            CreateDefaultModelFolderPreference folderPreference = this.Manager.GetService<PreferenceManager>().GetPreference<CreateDefaultModelFolderPreference>();
            LibraryBrowserDialog libraryBrowser = new LibraryBrowserDialog();
            libraryBrowser.SetItemTypeFilter(LibraryItemType.Folder);

            try
            {
                // An empty stored id skips the lookup; library errors during the lookup are
                // ignored, and the dialog then opens without a preselection.
                if (folderPreference.FolderId != Guid.Empty &&
                    this.Manager.GetService<LibraryManager>().TryGetItem(folderPreference.FolderId, out LibraryItem acceptableItem))
                {
                    libraryBrowser.SelectedItem = acceptableItem;
                }
            }
            catch (Exception ex)
            {
                if (ex is LibraryException)
                {
                    //Every library exceptions is acceptable.
                }
                else
                {
                    throw;
                }
            }

            libraryBrowser.Title = Resources.IsDefaultModelDestinationFolderDialogTitle;
            libraryBrowser.HelpKeyword = "401027";
            if (libraryBrowser.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            LibraryItem saveFolder = libraryBrowser.SelectedItem;
            LibraryItemMetadataSettings settings;
            NameConflictStrategy conflictStrategy;

            using (DefaultModelCreationOptionsDialog optionsDialog = new DefaultModelCreationOptionsDialog())
            {
                if (optionsDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                else
                {
                    settings = optionsDialog.Settings;
                    conflictStrategy = optionsDialog.ConflictStrategy;
                }
            }

            // Stored before creation, so the folder is remembered even if creation later fails.
            folderPreference.FolderId = saveFolder.Id;
            folderPreference.Save();

            List<DataSourceInformationElement> datasources = new List<DataSourceInformationElement>();
            // Data source items are built into information model objects here on the UI thread,
            // before the progress operation starts.
            List<DataSourceItem> items = new List<DataSourceItem>(); //Mixed collection of DataSourceColumn and DataSourceTable.
            foreach (CachedItem node in this.SelectedNodes)
            {
                CachedDataSourceItem dataSourceItemNode = node as CachedDataSourceItem;
                if (dataSourceItemNode != null)
                {
                    items.Add(dataSourceItemNode.Build());
                }
                else if (node is CachedDataSource)
                {
                    datasources.Add((DataSourceInformationElement)((CachedDataSource)node).Build());
                }
            }

            try
            {
                Manager.GetService<ProgressService>().ExecuteWithProgress(Resources.IsCreateDefaultModelProgressTitle,
                    Resources.IsCreateDefaultModelProgressDescription, () =>
                    {
                        Manager.CreateDefaultModel(saveFolder, datasources, items, settings, conflictStrategy);
                    });
            }
            catch (System.Reflection.TargetInvocationException tide)
            {
                // Only information model errors from inside the progress delegate are handled; any
                // other inner exception is rethrown as the wrapper.
                if (!(tide.InnerException is InformationModelException ime))
                {
                    throw;
                }

                if (ime.FaultCode == InformationModelExceptionFaultCode.Unauthorized)
                {
                    MessageBoxUtilities.ShowLocalizedError(this, Resources.IsExUnauthorizedError);
                }
                else if (ime.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                {
                    ShowConnectionLostMessage(ime);
                    // Offline ends the method without the refresh below; every other outcome,
                    // including cancellation, still refreshes the target folder.
                    return;
                }
                else
                {
                    ShowRecoverableExceptionMessage(ime, null, true, Resources.IsCreateDefaultModelFailure);
                }
            }

            catch (CanceledException)
            {
                //Silently ignore canceled create default model.
            }

            List<CachedItem> nodes = new List<CachedItem>();
            // Looked up by the chosen folder's library id.
            nodes.Add(this.Cache.GetCachedElement<CachedModelElement>(saveFolder.Id));
            Refresh(nodes);
        }

        /// <summary>
        /// Changes the datatype on the specified columns.
        /// </summary>
        /// <param name="columns">The columns.</param>
        /// <param name="dataType">The new datatype.</param>
        public void ChangeDataType(IEnumerable<CachedColumnElement> columns, ColumnElementDataType dataType)
        {
            // Applies the data type to each column that differs from it, saving each right away.
            // If a save fails, that column is set back to its old type and the remaining columns
            // are skipped, while earlier columns keep the saved change. Example: for three columns
            // where the second save fails, the first is saved, the second reverted and the third
            // untouched.
            using (this.NotifyWork())
            {
                foreach (CachedColumnElement column in columns)
                {

                    ColumnElementDataType oldDataType = column.DataType;

                    if (oldDataType != dataType)
                    {
                        // Loads the column definition when a datatype is set without the complete definition.
                        column.LoadIfNecessary();

                        // Set only after LoadIfNecessary, so the full definition is present when
                        // the column is saved.
                        column.DataType = dataType;

                        if (!SaveSafely(delegate
                        {
                            column.Save(false);
                        }, column, this))
                        {                            
                            // and go back to the old datatype.
                            column.DataType = oldDataType;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary/>
        public void Delete(IEnumerable<CachedItem> suggestedItemsToDelete)
        {
            // Collects model elements and table aliases from the suggestion and ignores other item
            // kinds; finds dependents of both on the server; asks for confirmation per item,
            // listing its dependents; then removes the confirmed elements and aliases on the
            // server and from the cache. An exception not handled inside ends up in the outer
            // catch and shows a generic delete failure.
            try
            {
                List<CachedItem> potentiallyDelete = new List<CachedItem>();
                Dictionary<Guid, CachedDataSourceTableAlias> suggestedTableAliases = new Dictionary<Guid, CachedDataSourceTableAlias>();
                Dictionary<Guid, CachedModelElement> suggestedModelElements = new Dictionary<Guid, CachedModelElement>();

                foreach (CachedItem selected in suggestedItemsToDelete)
                {
                    CachedModelElement node = selected as CachedModelElement;
                    if (node != null)
                    {
                        potentiallyDelete.Add(node);
                        // Ids must be distinct; a repeated id makes Dictionary.Add throw, which
                        // the outer catch reports.
                        suggestedModelElements.Add(node.Id, node);
                    }
                    else
                    {
                        CachedDataSourceTableAlias tableAliasNode = selected as CachedDataSourceTableAlias;
                        if (tableAliasNode != null)
                        {
                            potentiallyDelete.Add(tableAliasNode);
                            suggestedTableAliases.Add(tableAliasNode.Id, tableAliasNode);
                        }
                    }
                }

                List<DataSourceTableAlias> suggestedTableAliasesInfoModel = new List<DataSourceTableAlias>();
                foreach (CachedDataSourceTableAlias tableAliasNode in suggestedTableAliases.Values)
                {
                    suggestedTableAliasesInfoModel.Add((DataSourceTableAlias)tableAliasNode.Build());
                }

                List<Guid> deletedNodes = new List<Guid>();
                List<CachedDataSourceTableAlias> deletedTableAliases = new List<CachedDataSourceTableAlias>();
                int i = 0;
                bool yesToAll = false;
                IDictionary<Guid, List<LibraryEntry>> dependentsOf;
                IDictionary<string, List<Guid>> dependentsOfAliases;

                try
                {
                    // Dependents of model elements, keyed by element id.
                    dependentsOf = this.Manager.GetDependentsOf(new List<Guid>(suggestedModelElements.Keys));
                }
                catch (InformationModelException ex)
                {
                    if (ex.FaultCode == InformationModelExceptionFaultCode.Unauthorized)
                    {
                        MessageBoxUtilities.ShowLocalizedError(this, Resources.IsExUnauthorizedError);
                    }
                    else if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                    {
                        ShowConnectionLostMessage(ex);
                    }
                    else
                    {
                        ShowRecoverableExceptionMessage(ex, null, true, Resources.IsDeleteNodeFailure);
                    }
                    return;
                }

                try
                {
                    // Dependents of table aliases, keyed by the alias path, as the lookup below
                    // uses Path.
                    dependentsOfAliases = this.Manager.GetDependentsOfAliases(suggestedTableAliasesInfoModel);
                }
                catch (InformationModelException ex)
                {
                    if (ex.FaultCode == InformationModelExceptionFaultCode.Unauthorized)
                    {
                        MessageBoxUtilities.ShowLocalizedError(this, Resources.IsExUnauthorizedError);
                    }
                    else if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                    {
                        ShowConnectionLostMessage(ex);
                    }
                    else
                    {
                        ShowRecoverableExceptionMessage(ex, null, true, Resources.IsDeleteNodeFailure);
                    }
                    return;
                }

                foreach (CachedItem itemToDelete in potentiallyDelete)
                {
                    // Set by both YesToAll and NoToAll, so either choice stops any further
                    // confirmation dialogs.
                    if (yesToAll)
                    {
                        break;
                    }

                    List<LibraryEntry> resultingDependents = null;
                    Dictionary<Guid, CachedItem> dependentsConfirmationDialog = new Dictionary<Guid, CachedItem>();
                    List<Guid> dependents = new List<Guid>(0);

                    // When the id has no entry in dependentsOf, the item is treated as a
                    // CachedDataSourceItem and its dependents are looked up by path in the alias
                    // results.
                    if (dependentsOf.TryGetValue(itemToDelete.Id, out resultingDependents))
                    {
                        foreach (CachedItem dependentElement in this.Cache.GetCachedItems(resultingDependents))
                        {
                            dependentsConfirmationDialog.Add(dependentElement.Id, dependentElement);
                        }
                    }
                    else
                    {
                        CachedDataSourceItem cachedDataSourceItem = (CachedDataSourceItem)itemToDelete;
                        if (dependentsOfAliases.TryGetValue(cachedDataSourceItem.Path, out dependents))
                        {
                            foreach (CachedItem dependentElement in this.Cache.GetCachedElements(dependents))
                            {
                                dependentsConfirmationDialog.Add(dependentElement.Id, dependentElement);
                            }
                        }
                    }

                    // The last argument tells the dialog whether more than one item is being
                    // deleted in this run.
                    using (DeleteItemsConfirmation confirmationDialog = new DeleteItemsConfirmation(itemToDelete.Name, dependentsConfirmationDialog.Values, potentiallyDelete.Count > 1))
                    {
                        confirmationDialog.ShowDialog(this);

                        switch (confirmationDialog.Result)
                        {
                            case ConfirmationResult.Yes:
                                // Model elements and table aliases go to separate lists because
                                // they are removed through different manager calls.
                                if (suggestedModelElements.TryGetValue(itemToDelete.Id, out CachedModelElement foundCachedModelElement))
                                {
                                    deletedNodes.Add(itemToDelete.Id);
                                }
                                else
                                {
                                    deletedTableAliases.Add(suggestedTableAliases[itemToDelete.Id]);
                                }
                                break;
                            case ConfirmationResult.YesToAll:
                                // Marks the current item and every later one. Example: with four
                                // items and YesToAll chosen on the second (i = 1), items 1, 2 and
                                // 3 are marked, along with item 0 if it was answered Yes.
                                for (int index = i; index < potentiallyDelete.Count; index++)
                                {
                                    if (suggestedModelElements.TryGetValue(potentiallyDelete[index].Id, out CachedModelElement cachedModelElement))
                                    {
                                        deletedNodes.Add(potentiallyDelete[index].Id);
                                    }
                                    else
                                    {
                                        deletedTableAliases.Add(suggestedTableAliases[potentiallyDelete[index].Id]);
                                    }
                                }
                                yesToAll = true;
                                break;
                            case ConfirmationResult.NoToAll:
                                yesToAll = true;
                                break;
                            case ConfirmationResult.No:
                            case ConfirmationResult.None:
                                break;
                            default:
                                throw ExceptionHelper.NotSupported("{0} is not a supported confirmation result.",
                                    confirmationDialog.Result);
                        }
                    }
                    // Tracks the position in potentiallyDelete for the YesToAll range.
                    i++;
                }

                // Elements are removed on the server first and then from the cache; if this step
                // fails, the method returns before any table aliases are removed.
                if (deletedNodes.Count > 0)
                {
                    try
                    {
                        this.Manager.RemoveElements(deletedNodes);
                        foreach (Guid id in deletedNodes)
                        {
                            this.infoDesigner.Remove(suggestedModelElements[id]);
                        }
                    }
                    catch (InformationModelException ex)
                    {
                        if (ex.FaultCode == InformationModelExceptionFaultCode.Unauthorized)
                        {
                            MessageBoxUtilities.ShowLocalizedError(this, Resources.IsExUnauthorizedError);
                        }
                        else if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                        {
                            ShowConnectionLostMessage(ex);
                        }
                        else
                        {
                            ShowRecoverableExceptionMessage(ex, null, true, Resources.IsDeleteNodeFailure);
                        }
                        return;
                    }
                }

                // Aliases are rebuilt as information model objects and removed in one call, then
                // dropped from the cache.
                if (deletedTableAliases.Count > 0)
                {
                    List<DataSourceTableAlias> deletedTableAliasesInfoModel = new List<DataSourceTableAlias>();
                    foreach (CachedDataSourceTableAlias deletedTableAlias in deletedTableAliases)
                    {
                        deletedTableAliasesInfoModel.Add((DataSourceTableAlias)deletedTableAlias.Build());
                    }
                    try
                    {
                        this.Manager.RemoveTableAliases(deletedTableAliasesInfoModel);
                        foreach (CachedDataSourceTableAlias tableAliasNode in deletedTableAliases)
                        {
                            this.infoDesigner.Remove(tableAliasNode);
                        }
                    }
                    catch (InformationModelException ex)
                    {
                        if (ex.FaultCode == InformationModelExceptionFaultCode.Unauthorized)
                        {
                            MessageBoxUtilities.ShowLocalizedError(this, Resources.IsExUnauthorizedError);
                        }
                        else if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                        {
                            ShowConnectionLostMessage(ex);
                        }
                        else
                        {
                            ShowRecoverableExceptionMessage(ex, null, true, Resources.IsDeleteNodeFailure);
                        }
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches any exception not handled above, such as an invalid cast or a duplicate
                // key, and shows the delete failure message.
                ShowRecoverableExceptionMessage(ex, null, true, Resources.IsDeleteNodeFailure);
            }
        }

        /// <summary/>
        public void FindAllReferences(CachedItem item)
        {
            // Gets the item's search expression, searches the library for information links,
            // procedures, joins, filters, columns, data sources, table aliases and packages that
            // match it, and shows the hits in a results tab. Package hits become cached file
            // items, added to the cache when not already there; other hits are resolved to cached
            // elements. An empty expression ends without any message.
            try
            {
                using (this.NotifyWork())
                {
                    string searchExpression = string.Empty;
                    try
                    {
                        // Reading the expression can fail; an invalid element type is reported as
                        // a missing library item by name.
                        searchExpression = item.SearchExpression;
                    }
                    catch (InformationModelException ex)
                    {
                        if (ex.FaultCode == InformationModelExceptionFaultCode.InvalidElementType)
                        {
                            ShowRecoverableExceptionMessage(ex, item, false, Resources.LibraryMissingItemMessage, item.Name);
                        }
                        else if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                        {
                            ShowConnectionLostMessage(ex);
                        }
                        else
                        {
                            ShowRecoverableExceptionMessage(ex, item, true, Resources.IsFindAllReferencesFailed);
                        }
                        return;
                    }

                    if (!string.IsNullOrEmpty(searchExpression))
                    {
                        SearchParameters searchParameters = new SearchParameters();
                        searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.InformationLink));
                        searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Procedure));
                        searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Join));
                        searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Filter));
                        searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Column));
                        searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataSource));
                        searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataSourceTableAlias));
                        searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Package));

                        searchParameters.SearchPattern = searchExpression;

                        List<LibraryEntry> searchResult = null;
                        try
                        {
                            // Only path and related item ids are requested for each hit.
                            searchResult = this.Manager.Search(searchParameters, LibraryEntry.Fields.Path | LibraryEntry.Fields.RelatedItemIds);
                        }
                        catch (InformationModelException ex)
                        {
                            if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                            {
                                ShowConnectionLostMessage(ex);
                            }
                            else
                            {
                                ShowRecoverableExceptionMessage(ex, item, true, Resources.IsFindAllReferencesFailed);
                            }
                            return;
                        }

                        List<LibraryEntry> dependentLibraryEntries = new List<LibraryEntry>();
                        List<CachedItem> resultingDependents = new List<CachedItem>();
                        foreach (LibraryEntry nextSearchResult in searchResult)
                        {
                            if (nextSearchResult.ItemType.Type == InternalLibraryItemType.KnownType.Package)
                            {
                                CachedDxpFile resultingFile = null;
                                // Package hits are looked up in the cache's file list first, so
                                // repeated searches reuse the same cached file object.
                                if (!this.Cache.TryGetFile(nextSearchResult.Id, out resultingFile))
                                {
                                    resultingFile = this.Cache.AddFile(new CachedDxpFile(nextSearchResult, this.infoDesigner));
                                }

                                resultingDependents.Add(resultingFile);
                            }
                            else
                            {
                                dependentLibraryEntries.Add(nextSearchResult);
                            }
                        }

                        foreach (CachedItem nextCachedElement in this.Cache.GetCachedElements(dependentLibraryEntries))
                        {
                            resultingDependents.Add(nextCachedElement);
                        }

                        // A results tab is added and shown when anything was found; otherwise an
                        // information message reports no results.
                        if (resultingDependents.Count > 0)
                        {
                            SearchResultsControl searchPanel = new SearchResultsControl(this, resultingDependents, item);
                            AddInfoPanel(searchPanel);
                            ActivateInfoPanel(searchPanel);
                        }
                        else
                        {
                                MessageBoxUtilities.ShowLocalized(this, Resources.FindResultsDisplayName, MessageBoxIcon.None, Resources.FindReferencesNoResult);
                        }
                    }
                }
            }
            catch (LibraryException ex)
            {
                if (ex.FaultCode == LibraryExceptionFaultCode.ClientIsOffline)
                {
                    ShowConnectionLostMessage(ex);
                }
                else
                {
                    ShowRecoverableExceptionMessage(ex, item, true, Resources.IsUnableToPerformSearch);
                }
            }
            catch (Exception ex)
            {
                ShowRecoverableExceptionMessage(ex, item, true, Resources.IsUnableToPerformSearch);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary/>
        void newDataSource_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Only left-button clicks create an element; other buttons are ignored.
            if (e.Button != MouseButtons.Left)
                return;

            CreateElement(ElementType.DataSource);
        }

        /// <summary/>
        void loadDataLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            CreateElement(ElementType.InformationLink);
        }

        /// <summary/>
        void newJoinLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            CreateElement(ElementType.Join);
        }
        /// <summary/>
        void newColumnLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            CreateElement(ElementType.Column);
        }

        /// <summary/>
        void createMultipleColumnsLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            // Opens the multiple-columns panel with no preselected columns.
            CreateMultipleColumnElements(new List<CachedDataSourceColumn>());
        }

        /// <summary/>
        void createFilterLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            CreateElement(ElementType.Filter);
        }

        /// <summary/>
        void createProcedureLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            
            CreateElement(ElementType.Procedure);
        }

        /// <summary/>
        void createFoldersLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            // No parent is passed, so the folder dialog starts at the model's root.
            CreateElement(ElementType.Folder);
        }

        /// <summary/>
        public void AddTableAlias(CachedDataSourceTable table)
        {
            // Proposes the table's name followed by the localized alias word; the dialog is owned
            // by the main application form. On OK the alias is created on the server, added to the
            // cache and attached to the table's parent. A ConflictingName fault is reported as an
            // invalid data source item with the table's path.
            using (RenameDialog dialog = new RenameDialog(table.Name + " " + Resources.Alias))
            {
                dialog.Text = Resources.CreateTableAliasTitle;
                if (dialog.ShowDialog(Elteno.Dxp.Forms.MainForm.Current) == DialogResult.OK)
                {
                    try
                    {
                        DataSourceTableAlias tableAlias = Manager.AddTableAlias(dialog.Value, (DataSourceTable)table.Build());

                        // Adds the obj for the Cached Manager and the tree.
                        CachedDataSourceTableAlias cachedTableAlias = Cache.AddItem(new CachedDataSourceTableAlias(Cache, tableAlias));
                        // Attaches the new cached alias to the table's parent so it shows up
                        // alongside the table.
                        table.Parent.AddTableAlias(cachedTableAlias);
                    }
                    catch (InformationModelException ex)
                    {
                        if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                        {
                            ShowConnectionLostMessage(ex);
                        }
                        else if (ex.FaultCode == InformationModelExceptionFaultCode.ConflictingName)
                        {
                            MessageBoxUtilities.ShowLocalizedError(this, Resources.IsExInvalidDataSourceItemError, table.Path);
                        }
                        else
                        {
                            ErrorDialog.ShowDialog(Resources.IsInformationDesignerName, Localization.Format(Resources.IsSaveTableAliasFailure, dialog.Value), ex, ErrorDialogPromptModel.Severity.Error);
                        }
                    }
                }
            }
        }

        #region Tab control events

        /// <summary/>
        void tabs_ControlAdded(object sender, ControlEventArgs e)
        {
            // A new page goes to the front of the recency list, as if just selected.
            tabsList.Insert(0, e.Control as Panel);
        }

        /// <summary/>
        void tabs_ControlRemoved(object sender, ControlEventArgs e)
        {
            // Removes the page from the recency list, then selects the most recently used
            // remaining page. Example: selections start, A, B give [B, A, start]; removing B
            // selects A.
            Panel tabPage = e.Control as Panel;
            if (tabsList.Contains(tabPage))
            {
                tabsList.Remove(tabPage);
            }

            if (tabsList.Count > 0)
            {
                tabs.SelectedTab = tabsList[0] as TabPage;
            }
        }

        /// <summary/>
        void tabs_Selected(object sender, TabControlEventArgs e)
        {
            // Moves the selected page to the front of the recency list, then updates the form's
            // help keyword for the panel it shows.
            Panel tabPage = e.TabPage;
            if (tabsList.Contains(tabPage))
            {
                tabsList.Remove(tabPage);
            }
            tabsList.Insert(0, tabPage);

            // Update help key
            this.helpProvider.SetHelpKeyword(this, GetCurrentTabHelpKeyWord());
        }

        #endregion Tab control events

        /// <summary/>
        private void helpButton_Click(object sender, EventArgs e)
        {
            // Opens help with the form's current namespace, navigator and keyword, which
            // tabs_Selected keeps in step with the active tab.
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }
        #endregion

        void tabs_MouseDown(object sender, MouseEventArgs e)
        {
            // For non-left buttons, finds the tab under the pointer by adding tab widths from the
            // first tab's rectangle until the right edge passes e.X, stopping at the last tab.
            // Example: first tab at X 2 with width 80, second width 100, e.X 150: right edge 82,
            // then tab 1 with edge 182, so tab 1. A right click records the index; a middle click
            // closes the tab unless it is index 0, the start tab.
            int currentTab = 0;

            // if it was not the left mouse button, then find the tab the mouse is over
            if (e.Button != MouseButtons.Left)
            {
                // Assumes at least one tab page exists; the start tab is added in
                // InitializeComponent.
                Rectangle firstTab = tabs.GetTabRect(0);
                int tabRight = firstTab.Width + firstTab.X;
                while (e.X > tabRight)
                {
                    if (currentTab + 1 >= tabs.TabCount)
                        break;
                    currentTab++;
                    tabRight += tabs.GetTabRect(currentTab).Width;
                }
            }

            // Right click of the mouse
            if (e.Button == MouseButtons.Right)
            {
                rightClickedTab = currentTab;
                // Close tab if middle mouse button is clicked. But do not close start tab.
            }
            else if (e.Button == MouseButtons.Middle && currentTab > 0)
            {
                RemoveTabPage(currentTab);
            }
        }

        /// <summary>
        /// Lets the user close a tab.
        /// </summary>
        void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Index 0, the start tab, and -1 (no pending right click) are both left alone; the
            // index is reset after closing.
            if (rightClickedTab > 0)
            {
                RemoveTabPage(rightClickedTab);
                rightClickedTab = -1;
            }
        }

        /// <summary/>
        void ElemPanel_PanelClosed(object sender, EventArgs e)
        {
            // Clears both directions of the mapping for the closing panel, whether or not it was
            // mapped to an element; its handler stays attached.
            DesignerPanelControl panel = sender as DesignerPanelControl;
            CachedModelElement elem = null;

            this.revOpenNodesViews.TryGetValue(panel, out elem);

            if (elem != null)
            {
                this.openNodesViews.Remove(elem);
            }

            this.revOpenNodesViews.Remove(panel);
        }

        /// <summary/>
        void ElemPanel_TreeNodeChanged(object sender, CachedItemChangedEventArgs e)
        {
            // Called when a panel's element object is replaced; the old element's mapping is
            // removed and the panel is re-registered under its new node. If the new node already
            // has a panel, AddNodeView leaves the maps unchanged.
            NodeDesignerPanelControlBase panel = (NodeDesignerPanelControlBase)sender;

            CachedModelElement oldElem = (CachedModelElement)e.OldValue;
            this.RemoveNodeView(oldElem);

            if (panel.Node != null)
            {
                this.AddNodeView(panel.Node, panel);
            }
        }

         /// <summary/>
        void closeButton_Click(object sender, EventArgs e)
        {
            // Form closing goes through OnFormClosing, which gives open panels a chance to refuse.
            Close();
        }

        /// <summary/>
        void tabContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Get the current mouse position and the tab control display rectangle
            Rectangle detectRect = tabs.DisplayRectangle;
            // The menu belongs to the whole tab control, so it is cancelled unless a tab header
            // was right-clicked; a cursor inside the display rectangle is over page content rather
            // than the headers.
            Point mousePos = Cursor.Position;
            Point formPos = tabs.PointToClient(mousePos);

            // Abort if no tab was right-clicked or the mouse cursor is over the tab content
            if (rightClickedTab < 0 || detectRect.Contains(formPos))
            {
                e.Cancel = true;
                return;
            }

            // close menu item is disabled for start tab lock
            if (rightClickedTab == 0)
            {
                // The start tab cannot be closed from the menu.
                this.closeToolStripMenuItem.Enabled = false;
            }
            else
            {
                this.closeToolStripMenuItem.Enabled = true;
            }

            // Locate is shown only for node panels on tabs other than the start tab, and only when
            // the node is not new; the short-circuit keeps a null panel from being dereferenced.
            NodeDesignerPanelControlBase panel = tabs.TabPages[rightClickedTab].Controls[0] as NodeDesignerPanelControlBase;
            this.locateMenuItem.Visible = (panel != null && !panel.Node.IsNew && rightClickedTab != 0);
            this.navigateToolStripSeparator.Visible = (panel != null && !panel.Node.IsNew && rightClickedTab != 0);

            // Clean context menu
            int navigateToolStripSeparatorIndex = this.tabContextMenu.Items.IndexOf(this.navigateToolStripSeparator);
            // Items after the navigation separator are rebuilt on each opening, so earlier
            // navigation entries are removed first.
            while (this.tabContextMenu.Items.Count > (navigateToolStripSeparatorIndex + 1))
            {
                this.tabContextMenu.Items.RemoveAt(navigateToolStripSeparatorIndex + 1);
            }

            // Add each tab as navigate item
            foreach (TabPage tab in this.tabs.TabPages)
            {
                // One entry per tab page, tagged with the page, checked for the selected page and
                // shown with the page's image.
                ToolStripMenuItem tabItem = (ToolStripMenuItem)this.tabContextMenu.Items.Add(tab.Text);
                tabItem.Tag = tab;
                if (tab == this.tabs.SelectedTab)
                {
                    tabItem.Checked = true;
                }
                Image img = this.tabs.ImageList.Images[tab.ImageKey];
                tabItem.Image = img;

                tabItem.Click += new EventHandler(navigateMenuItem_Click);
            }

        }

        /// <summary>
        /// Method handling when the menu item is clicked
        /// </summary>
        private void navigateMenuItem_Click(object sender, EventArgs e)
        {
            // Selecting the tagged page fires tabs_Selected, which updates the recency list and
            // the help keyword.
            TabPage tab = (TabPage)((ToolStripMenuItem)sender).Tag;
            this.tabs.SelectedTab = tab;
        }

        /// <summary>
        /// Closes all other tabs than the one selected.
        /// </summary>
        private void closeAllButThisToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Closes every tab except the start tab and the right-clicked one, going from the last
            // index down so lower indices stay valid if pages are removed during the loop;
            // rightClickedTab is not reset here.
            if (rightClickedTab >= 0)
            {
                for (int count = (tabs.TabPages.Count - 1); count > 0; count--)
                {
                    if (!count.Equals(rightClickedTab))
                    {
                        RemoveTabPage(count);
                    }
                }
            }
        }

        /// <summary/>
        protected override void OnFormClosing(System.Windows.Forms.FormClosingEventArgs e)
        {
            // Asks each registered panel to close, working from a copy because PanelClosed
            // handlers change the dictionary. A panel still undisposed after Close counts as a
            // refusal: closing the form is cancelled and the loop stops, while panels already
            // closed stay closed.
            base.OnFormClosing(e);

            List<DesignerPanelControl> register = new List<DesignerPanelControl>(this.revOpenNodesViews.Keys);
            foreach (DesignerPanelControl panel in register)
            {
                panel.Close();

                if (!panel.IsDisposed)
                {
                    e.Cancel = true;
                    break;
                }
            }
        }

        /// <summary/>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Detaches the mouse handler and drops references to the controller, the validation
            // panel and the shared image list.
            base.OnFormClosed(e);

            // Remove handlers
            this.tabs.MouseDown -= new MouseEventHandler(tabs_MouseDown);
            this.controller = null;
            this.validationResultTab = null;
            this.tabs.ImageList = null;
        }

        #region Help Method

        /// <summary/>
        private string GetCurrentTabHelpKeyWord()
        {
            // Starts from the form's general keyword and switches by the exact type of the
            // selected tab's panel, so the start tab and panel types not listed here keep the
            // general keyword.
            string helpKeyword = "401000";

            DesignerTabPageControl currentTab = this.tabs.SelectedTab as DesignerTabPageControl;
            if (currentTab != null)
            {
                Type panelType = currentTab.ContentPanel.GetType();

                if (panelType == typeof(InformationLinkPanelControl))
                {
                    helpKeyword = "401016";
                }
                else if (panelType == typeof(ColumnPanelControl))
                {
                    helpKeyword = "401017";
                }
                else if (panelType == typeof(MultipleColumnsPanelControl))
                {
                    helpKeyword = "401018";
                }
                else if (panelType == typeof(FilterPanelControl))
                {
                    helpKeyword = "401019";
                }
                else if (panelType == typeof(ProcedurePanelControl))
                {
                    helpKeyword = "401020";
                }
                else if (panelType == typeof(JoinPanelControl))
                {
                    helpKeyword = "401022";
                }
                else if (panelType == typeof(DataSourcePanel))
                {
                    helpKeyword = "401023";
                }
            }
            return helpKeyword;
        }

        #endregion Help Method

        /// <summary/>
        private void informationLinkToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            // Menu-created information links have no parent folder.
            CreateElement(ElementType.InformationLink);
        }

        /// <summary/>
        private void columnToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            CreateElement(ElementType.Column);
        }

        /// <summary/>
        private void multipleColumnsToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            CreateMultipleColumnElements(new List<CachedDataSourceColumn>());
        }
        
        /// <summary/>
        private void filterToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            CreateElement(ElementType.Filter);
        }

        /// <summary/>
        private void procedureToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            CreateElement(ElementType.Procedure);
        }

        /// <summary/>
        private void folderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Uses the first selected node as the parent only when it is a folder; otherwise the
            // folder dialog starts at the root.
            CachedFolderElement folder = null;
            if (this.SelectedNodes.Count > 0)
            {
                folder = this.SelectedNodes[0] as CachedFolderElement;
            }
            this.CreateElement(ElementType.Folder, folder);
        }

        /// <summary/>
        private void joinToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            CreateElement(ElementType.Join);
        }

        /// <summary/>
        private void dataSourceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CreateElement(ElementType.DataSource);
        }

        /// <summary/>
        private void navPanel_SelectedNodesChanged(object sender, EventArgs e)
        {
            // Forwards the navigator's selection change with this form as sender.
            if (SelectedNodesChanged != null)
            {
                SelectedNodesChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Method handling when the locate current item menu button is clicked
        /// </summary>
        private void locateMenuItem_Click(object sender, EventArgs e)
        {
            // Relies on the context menu showing this item only for node panels on tabs other than
            // the start tab; expands the navigator to the panel's node and clears the pending
            // index.
            NodeDesignerPanelControlBase panel = (NodeDesignerPanelControlBase)tabs.TabPages[rightClickedTab].Controls[0];
            this.navPanel.ExpandTo(panel.Node);
            rightClickedTab = -1;
        }

        #region InitializeComponent

        /// <summary>
        /// Owns components such as the tab context menu, which is created with this container;
        /// disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer formSplit;
        /// <summary>
        /// Hosts the start tab at index 0 and one DesignerTabPageControl per opened panel.
        /// </summary>
        private System.Windows.Forms.TabControl tabs;
        private System.Windows.Forms.FlowLayoutPanel actionsPanel;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.ToolStripContainer contentContainer;
        private System.Windows.Forms.TableLayoutPanel contextActionsPanel;
        /// <summary>
        /// Added first in InitializeComponent and treated as index 0, which the close handlers
        /// never remove.
        /// </summary>
        private System.Windows.Forms.TabPage startTab;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.FlowLayoutPanel startLayoutPanel;
        /// <summary>
        /// Starts a new information link; stays visible without the modeler license.
        /// </summary>
        private System.Windows.Forms.LinkLabel loadDataLink;
        private System.Windows.Forms.LinkLabel newDataSource;
        private System.Windows.Forms.LinkLabel newJoinLink;
        /// <summary>
        /// Groups the column, multiple-columns, filter and procedure links; hidden as a whole
        /// without the modeler license.
        /// </summary>
        private System.Windows.Forms.Panel createElementPanel;
        private System.Windows.Forms.LinkLabel newColumnLink;
        private System.Windows.Forms.LinkLabel createMultipleColumnsLink;
        private System.Windows.Forms.LinkLabel createFilterLink;
        private System.Windows.Forms.LinkLabel createProcedureLink;
        private System.Windows.Forms.Label createElementLabel;
        /// <summary>
        /// Holds the fixed close, close-others and locate items up to navigateToolStripSeparator;
        /// everything after that separator is rebuilt on each Opening.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip tabContextMenu;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeAllButThisToolStripMenuItem;
        /// <summary>
        /// Its keyword for the form is updated whenever a tab is selected, and helpButton_Click
        /// reads it.
        /// </summary>
        private DxpHelpProvider helpProvider;
        private System.Windows.Forms.ToolStripSeparator navigateToolStripSeparator;
        private System.Windows.Forms.Panel newToolStripContainerPanel;
        private System.Windows.Forms.Panel hideNewToolStripEndPanel;
        /// <summary>
        /// Hosts the new-element drop-down; its separators are tidied in the constructor when
        /// entries are hidden.
        /// </summary>
        private System.Windows.Forms.ToolStrip newToolStrip;
        private System.Windows.Forms.ToolStripDropDownButton newToolStripDropDownButton;
        private System.Windows.Forms.ToolStripMenuItem informationLinkMenuItem;
        private System.Windows.Forms.ToolStripMenuItem columnMenuItem;
        private System.Windows.Forms.ToolStripMenuItem multipleColumnsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem filterMenuItem;
        private System.Windows.Forms.ToolStripMenuItem procedureMenuItem;
        private System.Windows.Forms.ToolStripMenuItem folderMenuItem;
        private System.Windows.Forms.ToolStripMenuItem joinMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator20;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator21;
        private System.Windows.Forms.ToolStripMenuItem dataSourceMenuItem;
        /// <summary>
        /// Shown only in tabContextMenu_Opening for saved elements on tabs other than the start
        /// tab.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem locateMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DesignerForm));
            this.contentContainer = new System.Windows.Forms.ToolStripContainer();
            this.formSplit = new System.Windows.Forms.SplitContainer();
            this.navPanel = new Elteno.Dxp.Forms.Data.InformationDesigner.NavigatorControl();
            this.newToolStripContainerPanel = new System.Windows.Forms.Panel();
            this.hideNewToolStripEndPanel = new System.Windows.Forms.Panel();
            this.newToolStrip = new System.Windows.Forms.ToolStrip();
            this.newToolStripDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.folderMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator20 = new System.Windows.Forms.ToolStripSeparator();
            this.informationLinkMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.columnMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.multipleColumnsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.filterMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.procedureMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator21 = new System.Windows.Forms.ToolStripSeparator();
            this.joinMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dataSourceMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextActionsPanel = new System.Windows.Forms.TableLayoutPanel();
            this.helpButton = new System.Windows.Forms.Button();
            this.tabs = new System.Windows.Forms.TabControl();
            this.startTab = new System.Windows.Forms.TabPage();
            this.startLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.loadDataLink = new System.Windows.Forms.LinkLabel();
            this.createElementPanel = new System.Windows.Forms.Panel();
            this.newColumnLink = new System.Windows.Forms.LinkLabel();
            this.createElementLabel = new System.Windows.Forms.Label();
            this.createMultipleColumnsLink = new System.Windows.Forms.LinkLabel();
            this.createFilterLink = new System.Windows.Forms.LinkLabel();
            this.createProcedureLink = new System.Windows.Forms.LinkLabel();
            this.newJoinLink = new System.Windows.Forms.LinkLabel();
            this.newDataSource = new System.Windows.Forms.LinkLabel();
            this.actionsPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.closeButton = new System.Windows.Forms.Button();
            this.tabContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeAllButThisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.locateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.navigateToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
            this.contentContainer.ContentPanel.SuspendLayout();
            this.contentContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.formSplit)).BeginInit();
            this.formSplit.Panel1.SuspendLayout();
            this.formSplit.Panel2.SuspendLayout();
            this.formSplit.SuspendLayout();
            this.newToolStripContainerPanel.SuspendLayout();
            this.newToolStrip.SuspendLayout();
            this.contextActionsPanel.SuspendLayout();
            this.tabs.SuspendLayout();
            this.startTab.SuspendLayout();
            this.startLayoutPanel.SuspendLayout();
            this.createElementPanel.SuspendLayout();
            this.actionsPanel.SuspendLayout();
            this.tabContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentContainer.BottomToolStripPanel
            // 
            this.helpProvider.SetShowHelp(this.contentContainer.BottomToolStripPanel, ((bool)(resources.GetObject("contentContainer.BottomToolStripPanel.ShowHelp"))));
            this.contentContainer.BottomToolStripPanelVisible = false;
            // 
            // contentContainer.ContentPanel
            // 
            this.contentContainer.ContentPanel.BackColor = System.Drawing.SystemColors.Control;
            this.contentContainer.ContentPanel.Controls.Add(this.formSplit);
            resources.ApplyResources(this.contentContainer.ContentPanel, "contentContainer.ContentPanel");
            this.contentContainer.ContentPanel.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.helpProvider.SetShowHelp(this.contentContainer.ContentPanel, ((bool)(resources.GetObject("contentContainer.ContentPanel.ShowHelp"))));
            resources.ApplyResources(this.contentContainer, "contentContainer");
            // 
            // contentContainer.LeftToolStripPanel
            // 
            this.helpProvider.SetShowHelp(this.contentContainer.LeftToolStripPanel, ((bool)(resources.GetObject("contentContainer.LeftToolStripPanel.ShowHelp"))));
            this.contentContainer.LeftToolStripPanelVisible = false;
            this.contentContainer.Name = "contentContainer";
            // 
            // contentContainer.RightToolStripPanel
            // 
            this.helpProvider.SetShowHelp(this.contentContainer.RightToolStripPanel, ((bool)(resources.GetObject("contentContainer.RightToolStripPanel.ShowHelp"))));
            this.contentContainer.RightToolStripPanelVisible = false;
            this.helpProvider.SetShowHelp(this.contentContainer, ((bool)(resources.GetObject("contentContainer.ShowHelp"))));
            // 
            // contentContainer.TopToolStripPanel
            // 
            this.helpProvider.SetShowHelp(this.contentContainer.TopToolStripPanel, ((bool)(resources.GetObject("contentContainer.TopToolStripPanel.ShowHelp"))));
            this.contentContainer.TopToolStripPanelVisible = false;
            // 
            // formSplit
            // 
            this.formSplit.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.formSplit, "formSplit");
            this.formSplit.Name = "formSplit";
            // 
            // formSplit.Panel1
            // 
            this.formSplit.Panel1.Controls.Add(this.navPanel);
            this.formSplit.Panel1.Controls.Add(this.newToolStripContainerPanel);
            this.formSplit.Panel1.Controls.Add(this.contextActionsPanel);
            resources.ApplyResources(this.formSplit.Panel1, "formSplit.Panel1");
            this.helpProvider.SetShowHelp(this.formSplit.Panel1, ((bool)(resources.GetObject("formSplit.Panel1.ShowHelp"))));
            // 
            // formSplit.Panel2
            // 
            this.formSplit.Panel2.Controls.Add(this.tabs);
            this.formSplit.Panel2.Controls.Add(this.actionsPanel);
            resources.ApplyResources(this.formSplit.Panel2, "formSplit.Panel2");
            this.helpProvider.SetShowHelp(this.formSplit.Panel2, ((bool)(resources.GetObject("formSplit.Panel2.ShowHelp"))));
            this.helpProvider.SetShowHelp(this.formSplit, ((bool)(resources.GetObject("formSplit.ShowHelp"))));
            // 
            // navPanel
            // 
            this.navPanel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.navPanel, "navPanel");
            this.navPanel.Name = "navPanel";
            this.helpProvider.SetShowHelp(this.navPanel, ((bool)(resources.GetObject("navPanel.ShowHelp"))));
            this.navPanel.SelectedNodesChanged += new System.EventHandler(this.navPanel_SelectedNodesChanged);
            // 
            // newToolStripContainerPanel
            // 
            this.newToolStripContainerPanel.Controls.Add(this.hideNewToolStripEndPanel);
            this.newToolStripContainerPanel.Controls.Add(this.newToolStrip);
            resources.ApplyResources(this.newToolStripContainerPanel, "newToolStripContainerPanel");
            this.newToolStripContainerPanel.Name = "newToolStripContainerPanel";
            this.helpProvider.SetShowHelp(this.newToolStripContainerPanel, ((bool)(resources.GetObject("newToolStripContainerPanel.ShowHelp"))));
            // 
            // hideNewToolStripEndPanel
            // 
            resources.ApplyResources(this.hideNewToolStripEndPanel, "hideNewToolStripEndPanel");
            this.hideNewToolStripEndPanel.Name = "hideNewToolStripEndPanel";
            this.helpProvider.SetShowHelp(this.hideNewToolStripEndPanel, ((bool)(resources.GetObject("hideNewToolStripEndPanel.ShowHelp"))));
            // 
            // newToolStrip
            // 
            resources.ApplyResources(this.newToolStrip, "newToolStrip");
            this.newToolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.newToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.newToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripDropDownButton});
            this.newToolStrip.Name = "newToolStrip";
            this.helpProvider.SetShowHelp(this.newToolStrip, ((bool)(resources.GetObject("newToolStrip.ShowHelp"))));
            // 
            // newToolStripDropDownButton
            // 
            this.newToolStripDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.folderMenuItem,
            this.toolStripSeparator20,
            this.informationLinkMenuItem,
            this.columnMenuItem,
            this.multipleColumnsMenuItem,
            this.filterMenuItem,
            this.procedureMenuItem,
            this.toolStripSeparator21,
            this.joinMenuItem,
            this.dataSourceMenuItem});
            this.newToolStripDropDownButton.Image = Resources.AddTab;
            resources.ApplyResources(this.newToolStripDropDownButton, "newToolStripDropDownButton");
            this.newToolStripDropDownButton.Name = "newToolStripDropDownButton";
            // 
            // folderMenuItem
            // 
            this.folderMenuItem.Image = Resources.FolderElement;
            this.folderMenuItem.Name = "folderMenuItem";
            resources.ApplyResources(this.folderMenuItem, "folderMenuItem");
            this.folderMenuItem.Click += new System.EventHandler(this.folderToolStripMenuItem_Click);
            // 
            // toolStripSeparator20
            // 
            this.toolStripSeparator20.Name = "toolStripSeparator20";
            resources.ApplyResources(this.toolStripSeparator20, "toolStripSeparator20");
            // 
            // informationLinkMenuItem
            // 
            this.informationLinkMenuItem.Image = Resources.InformationLinkElement;
            this.informationLinkMenuItem.Name = "informationLinkMenuItem";
            resources.ApplyResources(this.informationLinkMenuItem, "informationLinkMenuItem");
            this.informationLinkMenuItem.Click += new System.EventHandler(this.informationLinkToolStripMenuItem2_Click);
            // 
            // columnMenuItem
            // 
            this.columnMenuItem.Image = Resources.ImportColumn;
            this.columnMenuItem.Name = "columnMenuItem";
            resources.ApplyResources(this.columnMenuItem, "columnMenuItem");
            this.columnMenuItem.Tag = "column";
            this.columnMenuItem.Click += new System.EventHandler(this.columnToolStripMenuItem2_Click);
            // 
            // multipleColumnsMenuItem
            // 
            this.multipleColumnsMenuItem.Image = Resources.ImportColumn;
            this.multipleColumnsMenuItem.Name = "multipleColumnsMenuItem";
            resources.ApplyResources(this.multipleColumnsMenuItem, "multipleColumnsMenuItem");
            this.multipleColumnsMenuItem.Click += new System.EventHandler(this.multipleColumnsToolStripMenuItem2_Click);
            // 
            // filterMenuItem
            // 
            this.filterMenuItem.Image = Resources.FilterElement;
            this.filterMenuItem.Name = "filterMenuItem";
            resources.ApplyResources(this.filterMenuItem, "filterMenuItem");
            this.filterMenuItem.Click += new System.EventHandler(this.filterToolStripMenuItem2_Click);
            // 
            // procedureMenuItem
            // 
            this.procedureMenuItem.Image = Resources.ProcedureElement;
            this.procedureMenuItem.Name = "procedureMenuItem";
            resources.ApplyResources(this.procedureMenuItem, "procedureMenuItem");
            this.procedureMenuItem.Click += new System.EventHandler(this.procedureToolStripMenuItem2_Click);
            // 
            // toolStripSeparator21
            // 
            this.toolStripSeparator21.Name = "toolStripSeparator21";
            resources.ApplyResources(this.toolStripSeparator21, "toolStripSeparator21");
            // 
            // joinMenuItem
            // 
            this.joinMenuItem.Image = Resources.JoinElement;
            this.joinMenuItem.Name = "joinMenuItem";
            resources.ApplyResources(this.joinMenuItem, "joinMenuItem");
            this.joinMenuItem.Click += new System.EventHandler(this.joinToolStripMenuItem1_Click);
            // 
            // dataSourceMenuItem
            // 
            this.dataSourceMenuItem.Image = Resources.DataSourcesSmall;
            this.dataSourceMenuItem.Name = "dataSourceMenuItem";
            resources.ApplyResources(this.dataSourceMenuItem, "dataSourceMenuItem");
            this.dataSourceMenuItem.Click += new System.EventHandler(this.dataSourceToolStripMenuItem_Click);
            // 
            // contextActionsPanel
            // 
            resources.ApplyResources(this.contextActionsPanel, "contextActionsPanel");
            this.contextActionsPanel.Controls.Add(this.helpButton, 0, 0);
            this.contextActionsPanel.Name = "contextActionsPanel";
            this.helpProvider.SetShowHelp(this.contextActionsPanel, ((bool)(resources.GetObject("contextActionsPanel.ShowHelp"))));
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // tabs
            // 
            this.tabs.Controls.Add(this.startTab);
            resources.ApplyResources(this.tabs, "tabs");
            this.tabs.Name = "tabs";
            this.tabs.SelectedIndex = 0;
            this.helpProvider.SetShowHelp(this.tabs, ((bool)(resources.GetObject("tabs.ShowHelp"))));
            this.tabs.Selected += new System.Windows.Forms.TabControlEventHandler(this.tabs_Selected);
            this.tabs.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.tabs_ControlAdded);
            this.tabs.ControlRemoved += new System.Windows.Forms.ControlEventHandler(this.tabs_ControlRemoved);
            // 
            // startTab
            // 
            this.startTab.Controls.Add(this.startLayoutPanel);
            resources.ApplyResources(this.startTab, "startTab");
            this.startTab.Name = "startTab";
            this.helpProvider.SetShowHelp(this.startTab, ((bool)(resources.GetObject("startTab.ShowHelp"))));
            this.startTab.UseVisualStyleBackColor = true;
            // 
            // startLayoutPanel
            // 
            resources.ApplyResources(this.startLayoutPanel, "startLayoutPanel");
            this.startLayoutPanel.BackColor = System.Drawing.Color.Transparent;
            this.startLayoutPanel.Controls.Add(this.loadDataLink);
            this.startLayoutPanel.Controls.Add(this.createElementPanel);
            this.startLayoutPanel.Controls.Add(this.newJoinLink);
            this.startLayoutPanel.Controls.Add(this.newDataSource);
            this.startLayoutPanel.Name = "startLayoutPanel";
            this.helpProvider.SetShowHelp(this.startLayoutPanel, ((bool)(resources.GetObject("startLayoutPanel.ShowHelp"))));
            // 
            // loadDataLink
            // 
            resources.ApplyResources(this.loadDataLink, "loadDataLink");
            this.loadDataLink.BackColor = System.Drawing.Color.Transparent;
            this.loadDataLink.Image = Resources.InformationLinkElement;
            this.loadDataLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(102)))));
            this.loadDataLink.Name = "loadDataLink";
            this.helpProvider.SetShowHelp(this.loadDataLink, ((bool)(resources.GetObject("loadDataLink.ShowHelp"))));
            this.loadDataLink.TabStop = true;
            this.loadDataLink.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(102)))));
            this.loadDataLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.loadDataLink_LinkClicked);
            // 
            // createElementPanel
            // 
            resources.ApplyResources(this.createElementPanel, "createElementPanel");
            this.createElementPanel.BackColor = System.Drawing.Color.Transparent;
            this.createElementPanel.Controls.Add(this.newColumnLink);
            this.createElementPanel.Controls.Add(this.createElementLabel);
            this.createElementPanel.Controls.Add(this.createMultipleColumnsLink);
            this.createElementPanel.Controls.Add(this.createFilterLink);
            this.createElementPanel.Controls.Add(this.createProcedureLink);
            this.createElementPanel.Name = "createElementPanel";
            this.helpProvider.SetShowHelp(this.createElementPanel, ((bool)(resources.GetObject("createElementPanel.ShowHelp"))));
            // 
            // newColumnLink
            // 
            resources.ApplyResources(this.newColumnLink, "newColumnLink");
            this.newColumnLink.Image = Resources.ImportColumn;
            this.newColumnLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(102)))));
            this.newColumnLink.Name = "newColumnLink";
            this.helpProvider.SetShowHelp(this.newColumnLink, ((bool)(resources.GetObject("newColumnLink.ShowHelp"))));
            this.newColumnLink.TabStop = true;
            this.newColumnLink.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(102)))));
            this.newColumnLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.newColumnLink_LinkClicked);
            // 
            // createElementLabel
            // 
            resources.ApplyResources(this.createElementLabel, "createElementLabel");
            this.createElementLabel.Name = "createElementLabel";
            this.helpProvider.SetShowHelp(this.createElementLabel, ((bool)(resources.GetObject("createElementLabel.ShowHelp"))));
            // 
            // createMultipleColumnsLink
            // 
            resources.ApplyResources(this.createMultipleColumnsLink, "createMultipleColumnsLink");
            this.createMultipleColumnsLink.Image = Resources.ImportColumn;
            this.createMultipleColumnsLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(102)))));
            this.createMultipleColumnsLink.Name = "createMultipleColumnsLink";
            this.helpProvider.SetShowHelp(this.createMultipleColumnsLink, ((bool)(resources.GetObject("createMultipleColumnsLink.ShowHelp"))));
            this.createMultipleColumnsLink.TabStop = true;
            this.createMultipleColumnsLink.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(102)))));
            this.createMultipleColumnsLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.createMultipleColumnsLink_LinkClicked);
            // 
            // createFilterLink
            // 
            resources.ApplyResources(this.createFilterLink, "createFilterLink");
            this.createFilterLink.Image = Resources.FilterElement;
            this.createFilterLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(102)))));
            this.createFilterLink.Name = "createFilterLink";
            this.helpProvider.SetShowHelp(this.createFilterLink, ((bool)(resources.GetObject("createFilterLink.ShowHelp"))));
            this.createFilterLink.TabStop = true;
            this.createFilterLink.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(102)))));
            this.createFilterLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.createFilterLink_LinkClicked);
            // 
            // createProcedureLink
            // 
            resources.ApplyResources(this.createProcedureLink, "createProcedureLink");
            this.createProcedureLink.Image = Resources.ProcedureElement;
            this.createProcedureLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(102)))));
            this.createProcedureLink.Name = "createProcedureLink";
            this.helpProvider.SetShowHelp(this.createProcedureLink, ((bool)(resources.GetObject("createProcedureLink.ShowHelp"))));
            this.createProcedureLink.TabStop = true;
            this.createProcedureLink.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(102)))));
            this.createProcedureLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.createProcedureLink_LinkClicked);
            // 
            // newJoinLink
            // 
            resources.ApplyResources(this.newJoinLink, "newJoinLink");
            this.newJoinLink.BackColor = System.Drawing.Color.Transparent;
            this.newJoinLink.Image = Resources.JoinElement;
            this.newJoinLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(102)))));
            this.newJoinLink.Name = "newJoinLink";
            this.helpProvider.SetShowHelp(this.newJoinLink, ((bool)(resources.GetObject("newJoinLink.ShowHelp"))));
            this.newJoinLink.TabStop = true;
            this.newJoinLink.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(102)))));
            this.newJoinLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.newJoinLink_LinkClicked);
            // 
            // newDataSource
            // 
            resources.ApplyResources(this.newDataSource, "newDataSource");
            this.newDataSource.BackColor = System.Drawing.Color.Transparent;
            this.newDataSource.Image = Resources.DataSourcesSmall;
            this.newDataSource.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(102)))));
            this.newDataSource.Name = "newDataSource";
            this.helpProvider.SetShowHelp(this.newDataSource, ((bool)(resources.GetObject("newDataSource.ShowHelp"))));
            this.newDataSource.TabStop = true;
            this.newDataSource.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(102)))));
            this.newDataSource.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.newDataSource_LinkClicked);
            // 
            // actionsPanel
            // 
            resources.ApplyResources(this.actionsPanel, "actionsPanel");
            this.actionsPanel.Controls.Add(this.closeButton);
            this.actionsPanel.Name = "actionsPanel";
            this.helpProvider.SetShowHelp(this.actionsPanel, ((bool)(resources.GetObject("actionsPanel.ShowHelp"))));
            // 
            // closeButton
            // 
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.Name = "closeButton";
            this.helpProvider.SetShowHelp(this.closeButton, ((bool)(resources.GetObject("closeButton.ShowHelp"))));
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // tabContextMenu
            // 
            this.tabContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.closeToolStripMenuItem,
            this.closeAllButThisToolStripMenuItem,
            this.toolStripSeparator1,
            this.locateMenuItem,
            this.navigateToolStripSeparator});
            this.tabContextMenu.Name = "generalContextMenu";
            this.helpProvider.SetShowHelp(this.tabContextMenu, ((bool)(resources.GetObject("tabContextMenu.ShowHelp"))));
            resources.ApplyResources(this.tabContextMenu, "tabContextMenu");
            this.tabContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.tabContextMenu_Opening);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            resources.ApplyResources(this.closeToolStripMenuItem, "closeToolStripMenuItem");
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // closeAllButThisToolStripMenuItem
            // 
            this.closeAllButThisToolStripMenuItem.Name = "closeAllButThisToolStripMenuItem";
            resources.ApplyResources(this.closeAllButThisToolStripMenuItem, "closeAllButThisToolStripMenuItem");
            this.closeAllButThisToolStripMenuItem.Click += new System.EventHandler(this.closeAllButThisToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // locateMenuItem
            // 
            this.locateMenuItem.Name = "locateMenuItem";
            resources.ApplyResources(this.locateMenuItem, "locateMenuItem");
            this.locateMenuItem.Click += new System.EventHandler(this.locateMenuItem_Click);
            // 
            // navigateToolStripSeparator
            // 
            this.navigateToolStripSeparator.Name = "navigateToolStripSeparator";
            resources.ApplyResources(this.navigateToolStripSeparator, "navigateToolStripSeparator");
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // DesignerForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.contentContainer);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "DesignerForm";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.contentContainer.ContentPanel.ResumeLayout(false);
            this.contentContainer.ResumeLayout(false);
            this.contentContainer.PerformLayout();
            this.formSplit.Panel1.ResumeLayout(false);
            this.formSplit.Panel2.ResumeLayout(false);
            this.formSplit.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.formSplit)).EndInit();
            this.formSplit.ResumeLayout(false);
            this.newToolStripContainerPanel.ResumeLayout(false);
            this.newToolStrip.ResumeLayout(false);
            this.newToolStrip.PerformLayout();
            this.contextActionsPanel.ResumeLayout(false);
            this.contextActionsPanel.PerformLayout();
            this.tabs.ResumeLayout(false);
            this.startTab.ResumeLayout(false);
            this.startLayoutPanel.ResumeLayout(false);
            this.startLayoutPanel.PerformLayout();
            this.createElementPanel.ResumeLayout(false);
            this.createElementPanel.PerformLayout();
            this.actionsPanel.ResumeLayout(false);
            this.actionsPanel.PerformLayout();
            this.tabContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #region Progress

        /// <summary>
        /// Disposable work scope: building one raises the form's work counter, disposing it lowers
        /// it, and the cursor follows the counter. Scopes nest, as when CreateElement opens one and
        /// EditNode opens another inside it.
        /// </summary>
        private class Progress : IDisposable
        {
            /// <summary>
            /// Despite its name, this field holds the form whose counter and cursor are changed.
            /// </summary>
            private DesignerForm controller;

            public Progress(DesignerForm controller)
            {
                Robustness.ValidateArgumentNotNull("controller", controller);

                this.controller = controller;
                // Counting starts in the constructor, so a scope is active from the moment
                // NotifyWork returns.
                NotifyBeginWork();
            }

            public void Dispose()
            {
                // Each instance must be disposed exactly once; an extra Dispose lowers the counter
                // again.
                NotifyEndWork();
            }

            /// <summary>
            /// To be called when the form starts an operation that takes some time to complete.
            /// The first time this method is called (or after having called <see cref="NotifyEndWork"/> as many times as
            /// the first time this methods was called), the mouse cursor is set to show a wait cursor until
            /// <see cref="NotifyEndWork"/> is called.
            /// </summary>
            private void NotifyBeginWork()
            {
                // Only the first scope sets the wait cursor. Example: CreateElement (0 to 1, wait
                // cursor), EditNode inside it (1 to 2), EditNode ends (back to 1), CreateElement
                // ends (0, default cursor).
                if (controller.workCountingSemaphore == 0)
                    controller.Cursor = Cursors.WaitCursor;
                controller.workCountingSemaphore++;
            }

            /// <summary>
            /// To be called <b>exactly</b> once for every time <see cref="NotifyBeginWork"/> is called!
            /// After having called these methods the same number of times the mouse cursor is reset back to the default.
            /// </summary>
            private void NotifyEndWork()
            {
                // The default cursor comes back only when the last open scope ends.
                controller.workCountingSemaphore--;
                if (controller.workCountingSemaphore == 0)
                    controller.Cursor = Cursors.Default;
            }
        }

        #endregion
    }
}
