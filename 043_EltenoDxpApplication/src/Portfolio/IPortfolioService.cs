namespace Elteno.Dxp.Application.Portfolio
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Elteno.Dxp.Application.Portfolio.Functions;
    using Elteno.Dxp.Application.Portfolio.Model;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.Library;

    using log4net;
    using Elteno.Dxp.Framework.License;

    interface IPortfolioService
    {
        /// <summary>
        /// Raised when AutoMarkingEnabled changes.
        /// </summary>
        event EventHandler AutoMarkingEnabledChanged;

        bool AutoMarkingEnabled { get; set; }

        /// <summary>
        /// Service to report errors to the user.
        /// </summary>
        /// <value>The error reporter.</value>
        IErrorReporter ErrorReporter { get; }

        /// <summary>
        /// Get the selected column from column selector (i.e. not necessarily contained by the active table).
        /// </summary>
        IDataColumn SelectedColumn { get; set; }

        /// <summary>
        /// Creates a column that shows each row's role in the selected portfolio lists.
        /// </summary>
        void CreatePortfolioRoleColumn(IEnumerable<PortfolioList> selectedPortfolioLists);

        /// <summary>
        /// Gets the <see cref="T:ColumnAndMarking"/> object that should be used by the user for the 
        /// make a list from marked action. The current selection in the "Make a list from marked from" column selector is used as data source.
        /// 
        /// The returned <see cref="T:ColumnAndMarking"/> object does not have any <see cref="T:CategoryKey"/> object set, meaning that the default category should be used 
        /// if the marking is categorized.
        /// </summary>
        ColumnAndMarking GetColumnAndMarking();

        /// <summary>
        /// Gets or creates the active table in current document.
        /// </summary>
        IDataTable GetActiveTable();

        /// <summary>
        /// The document the portfolio works against.
        /// </summary>
        Document GetDocument();

        /// <summary>
        /// Groups the marked elements described by listFromMarked. Each key maps to the names in
        /// its group.
        /// </summary>
        IDictionary<string, List<string>> GetGroupedMarkedElements(ListFromMarked listFromMarked);

        /// <summary>
        /// Get a list of the elements in the marked column that are marked in a particular marking.
        /// </summary>
        IPortfolioElementProvider GetMarkedElementProvider(ColumnAndMarking columnAndMarking);

        /// <summary>
        /// Gives access to the controller that this service works with.
        /// </summary>
        PortfolioController GetPortfolioController();

        /// <summary>
        /// Tells whether the given licensed function may be used.
        /// </summary>
        bool IsLicensedFunctionEnabled(ILicensedFeature licensedFunction);

        /// <summary>
        /// Mark the rows in the current analysis that represent the currently selected element nodes in the portfolio tree.
        /// </summary>
        void MarkItemsInDataset(IEnumerable<PortfolioElement> selectedElements);

        /// <summary>
        /// Prompt the user for the properties of the specified node.
        /// </summary>
        /// <param name="node">The node to modify the properties on.</param>
        /// <returns>The prompt result.</returns>
        PromptResult PromptForItemProperties(PortfolioNode node, PortfolioNode originalNode);

        /// <summary>
        /// listFromMarked holds the user's choices, which the caller should read together with the
        /// returned result.
        /// </summary>
        PromptResult PromptForListFromMarked(out ListFromMarked listFromMarked);

        PromptResult PromptForListUsingListLogic(Prompting.ListLogic listLogicModel);

        /// <summary>
        /// The wording of the confirmation depends on the type of node being deleted.
        /// </summary>
        PromptResult PromptUserConfirmationForDeleteElements(PortfolioNodeType nodeType);

        /// <summary>
        /// Asks the user to confirm before elements are added directly under the root.
        /// </summary>
        PromptResult PromptUserConfirmationForAddingElementsToRoot();

        PromptResult PromptUserConfirmationForImportingElementsToRoot();

        /// <summary>
        /// Reloads the portfolio, which replaces the state held in memory.
        /// </summary>
        void ReloadPortfolio();

        /// <summary>
        /// When releaseLock is true, the file lock is also released after saving.
        /// </summary>
        void SavePortfolioSafely(bool releaseLock);

        /// <summary>
        /// Runs the operation while progress is shown under the given title and description.
        /// </summary>
        void ExecuteWithProgress(string title, string description, ProgressOperation operation);
    }
}
