/*
 * Builds the notification view for a failed data function: the constructor computes, once, the
 * extra detail text and at most one button, and GetAdditionalDetails and GetButtons just return
 * them. For an inlined script, it searches the whole document for nodes whose expressions contain
 * the script text, lists their locations, and offers an Edit button for the first visual found, or
 * else for the first column. For a trust-related error it offers a Manage Trust button that
 * selects either the named expression function or the data function itself.
 */
using Elteno.Dxp.Shared;
namespace Elteno.Dxp.Forms.Application
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;

    using Elteno.Dxp.Application;
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Forms.Data.DataProperties;
    using Elteno.Dxp.Forms.Visuals;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.ScriptTrust;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Web;
    using Elteno.Dxp.Web.Notifications;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.Columns;
    using Elteno.Dxp.Data.DataFunctions;
    using Elteno.Dxp.Data.DataFunctions.Executors;
    using Elteno.Dxp.Data.Expressions;

    [DoNotUseOutsideAssembly]
    internal sealed class DataFunctionExecutionErrorMessageView : INotificationMessageView
    {
        /// <summary>
        /// Stays an empty string unless an inlined script was found in at least one node, since
        /// only that path appends text.
        /// </summary>
        private readonly string additionalDetails;
        /// <summary>
        /// Left null when no branch in the constructor assigns it, in which case GetButtons yields
        /// nothing.
        /// </summary>
        private readonly NotificationButton button;

        public DataFunctionExecutionErrorMessageView (DataFunctionExecutionError dataFunctionExecutionError, NotificationViewContext notificationViewContext)
        {
            AnalysisApplication analysisApplication = notificationViewContext.AnalysisApplication;
            Document document = analysisApplication.Document;
            StringBuilder detailsSb = new StringBuilder();
            DataFunctionDefinition dataFunction = dataFunctionExecutionError.DataFunctionDefinition;
            // The branches are exclusive, so an inlined-script error gets no trust button even if
            // it is also trust-related.
            if (dataFunction.IsInlinedDaldatroScript)
            {
                string script = dataFunction.Settings["script"];
                Visual visualForWhichErrorOccurred = null;
                PropertyContext propertyContextForVisualForWhichErrorOccurred = null;
                DataColumn columnForWhichErrorOccurred = null;
                // Matching is by text containment, so every node whose expression includes this
                // script is listed, for example two visuals sharing the same expression.
                List<DocumentNode> nodesContainingScript = GetNodesContainingScript(document, script);
                if (nodesContainingScript.Count > 0)
                {
                    detailsSb.AppendLine();
                    detailsSb.AppendLine(Properties.Resources.DataFunctionExecutionErrorControl_InlinedDaldatroScriptOccursIn);
                    foreach (DocumentNode node in nodesContainingScript)
                    {
                        detailsSb.Append("  ");
                        detailsSb.AppendLine(Document.GetLocationDescription(node));
                        // Only the first node that yields a visual is used, and its
                        // property-context target is taken from that same node so the dialog opens
                        // on the matching part of the visual.
                        if (visualForWhichErrorOccurred == null)
                        {
                            visualForWhichErrorOccurred = node.Context.GetAncestor<Visual>();
                            propertyContextForVisualForWhichErrorOccurred = new PropertyContext(GetVisualizationPropertiesTarget(node), null);
                        }
                        // The column is looked up independently of the visual, so it may come from
                        // a different node in the list.
                        if (columnForWhichErrorOccurred == null)
                        {
                            columnForWhichErrorOccurred = node.Context.GetAncestor<DataColumn>();
                        }
                    }
                }

                // A visual takes precedence over a column; with neither, the button stays null.
                if (visualForWhichErrorOccurred != null)
                {
                    // The lambda captures the locals, so the click later acts on the visual and
                    // context chosen here.
                    this.button = new NotificationButton(
                        Properties.Resources.NotificationButtonEdit,
                        Properties.Resources.DataFunctionExecutionErrorControl_EditVisualizationPropertiesButtonText,
                        () => OpenVisualizationPropertiesDialog(visualForWhichErrorOccurred, propertyContextForVisualForWhichErrorOccurred));

                }
                else if (columnForWhichErrorOccurred != null)
                {
                    this.button = new NotificationButton(
                        Properties.Resources.NotificationButtonEdit,
                        Properties.Resources.DataFunctionExecutionErrorControl_EditColumnPropertiesButtonText,
                        () => OpenColumnPropertiesDialog(columnForWhichErrorOccurred));
                }
            }
            else if (dataFunctionExecutionError.IsTrustRelatedError)
            {
                // Falls back to selecting the data function when the error names no expression
                // function or the name is not in the document's expression functions.
                if (dataFunctionExecutionError.ExpressionFunctionName != null &&
                    document.Data.ExpressionFunctions.TryGetValue(dataFunctionExecutionError.ExpressionFunctionName, out DataFunctionExpressionFunction expressionFunction))
                {
                    this.button = new NotificationButton(
                        WebControlResources.NotificationButtonManageTrust,
                        WebControlResources.NotificationButtonManageTrust,
                        () => OpenScriptTrustDialog(analysisApplication, expressionFunction));
                }
                else
                {
                    this.button = new NotificationButton(
                        WebControlResources.NotificationButtonManageTrust,
                        WebControlResources.NotificationButtonManageTrust,
                        () => OpenScriptTrustDialog(analysisApplication, dataFunction));
                }
            }

            // Computed once here; later changes to the document do not alter the text.
            this.additionalDetails = detailsSb.ToString();
        }

        public string GetAdditionalDetails ()
        {
            return this.additionalDetails;
        }

        public IEnumerable<NotificationButton> GetButtons ()
        {
            // Yields zero or one button.
            if (this.button != null)
            {
                yield return this.button;
            }
        }

        private static List<DocumentNode> GetNodesContainingScript(Document document, string script)
        {
            List<DocumentNode> result = new List<DocumentNode>();
            // Visits every node under the document; the first matching type test decides, and
            // later branches are not tried for that node.
            document.ForEachNodeInSubTree<DocumentNode>(node =>
            {
                if (node is PreprocessorNode preprocessorNode && preprocessorNode.PreProcessedExpression.ContainsOrdinal(script))
                {
                    // Preprocessor nodes whose input contains any of these three placeholders are
                    // left out even when their processed text contains the script.
                    if (!preprocessorNode.InputExpression.ContainsOrdinal("${AutoTitle}") &&
                        !preprocessorNode.InputExpression.ContainsOrdinal("${Axis.") &&
                        !preprocessorNode.InputExpression.ContainsOrdinal("${InnerAxis."))
                    {
                        result.Add(node);
                    }
                }
                else if (node is ErrorBars errorBars)
                {
                    // Error bars keep indexed lower and upper expressions; a match in any entry of
                    // either adds the node once.
                    if (errorBars.IndexedLowerExpression.Entries.Any(kvp => kvp.Value.ContainsOrdinal(script)) ||
                        errorBars.IndexedUpperExpression.Entries.Any(kvp => kvp.Value.ContainsOrdinal(script)))
                    {
                        result.Add(node);
                    }
                }
                else if (node is ManagedExpression managedExpression)
                {
                    string processedExpression = managedExpression.PreProcessedExpression;
                    // A null preprocessed expression is skipped rather than searched.
                    if (processedExpression is object && processedExpression.ContainsOrdinal(script))
                    {
                        result.Add(node);
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// Climbs the owner chain recursively until it reaches an axis, error bars, visualization
        /// data, filter rule collection or fitting model collection. For example, a node inside an
        /// axis returns that axis. If an owner is not a Node, the `as` cast yields null and the
        /// result is null.
        /// </summary>
        private static DocumentNode GetVisualizationPropertiesTarget(Node node)
        {
            if (node == null)
            {
                return null;
            }

            if (node is Axis axis)
            {
                return axis;
            }
            
            if (node is ErrorBars errorBars)
            {
                return errorBars;
            }

            if (node is VisualizationData visualizationData)
            {
                return visualizationData;
            }
            
            if (node is FilterRuleCollection filterRuleCollection)
            {
                return filterRuleCollection;
            }

            if (node is Elteno.Dxp.Application.Visuals.FittingModels.FittingModelCollection fittingModelCollection)
            {
                return fittingModelCollection;
            }

            return GetVisualizationPropertiesTarget(((IDocumentNodeOwner)node.NodeInternals).Owner as Node);
        }

        /// <summary>
        /// The data manager and table are taken from the column's ancestors; the using block
        /// disposes the modal dialog once it closes.
        /// </summary>
        private static void OpenColumnPropertiesDialog(DataColumn dataColumn)
        {
            DataManager dataManager = dataColumn.Context.GetAncestor<DataManager>();
            DataTable dataTable = dataColumn.Context.GetAncestor<DataTable>();
            MainForm activeWindow = MainForm.Current;
            using (DataPropertiesDialog dialog = new DataPropertiesDialog(dataManager, dataTable, dataColumn))
            {
                dialog.ShowDialog(activeWindow);
            }
        }

        private static void OpenScriptTrustDialog(AnalysisApplication analysisApplication, IApprovedScriptTrustIdentity functionToSelect)
        {
            ManageTrustDialog.Show(analysisApplication, functionToSelect, null);
        }

        /// <summary>
        /// The page and visual are made active first, inside the document's invisible transaction,
        /// and only then are the properties shown, so they open on the visual the user sees.
        /// </summary>
        private static void OpenVisualizationPropertiesDialog(Visual visual, PropertyContext propertyContext)
        {
            Document document = visual.Context.GetAncestor<Document>();
            Page page = visual.Context.GetAncestor<Page>();
            document.Transactions.ExecuteInvisibleTransaction(() =>
            {
                document.ActivePageReference = page;
                page.ActiveVisualReference = visual;
            });
            propertyContext.ShowProperties(visual.InternalContent);
        }
    }
}
