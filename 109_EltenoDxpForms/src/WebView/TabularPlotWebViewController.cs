/*
 * Base for web-view table controllers. The constructor copies the system mouse-wheel and
 * double-click settings to the view and routes its RightClick event to HandleRightClick.
 * Subclasses supply the header menu through ResolveContextMenu and the bounds rule through
 * AreValidCellIndicies, which TryGetCell checks before it reads the layout.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.WebView
{
    /// <summary>
    /// Controls behaviors of TPWebView by exposing a small number of behaviors for subclasses to edit.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal abstract class TabularPlotWebViewController<TWebView, TModel> : VisualizationWebViewController<TWebView, TModel>
        where TWebView : TabularWebView<TModel>
        where TModel : TableBase
    {
        #region Init

        protected TabularPlotWebViewController(TWebView webView)
            : base(webView)
        {
            webView.MouseWheelScrollLines = SystemInformation.MouseWheelScrollLines;
            webView.DoubleClickTime = SystemInformation.DoubleClickTime;
            webView.RightClick += HandleRightClick;
        }
        #endregion

        /// <summary>
        /// Fired from the webview for a right-click.
        /// </summary>
        protected abstract void HandleRightClick(object sender, TabularWebView<TModel>.TableMouseClickEventArgs e);

        /// <summary>
        /// Creates a specific context menu for a cell.
        /// </summary>
        protected virtual ContextMenuStrip ResolveContextMenu(TableCell context)
        {
            return null;
        }

        protected void ShowContextMenu(Point screenLocation, TableCell context)
        {
            var baseContextMenu = ResolveContextMenu(context);
            ContextMenuStrip menu;
            // A menu from ResolveContextMenu gets a one-shot Closed handler that removes itself
            // first, so a reused menu does not collect handlers across openings.
            if (baseContextMenu != null)
            {
                menu = baseContextMenu;
                ToolStripDropDownClosedEventHandler closedHandler = null;
                closedHandler = delegate(object sender, ToolStripDropDownClosedEventArgs args)
                {
                    menu.Closed -= closedHandler;
                    ContextMenuStripClosed(sender, args);
                };
                menu.Closed += closedHandler;
            }
            else
            {
                menu = ContextMenuStrip;
            }
            // Records where the menu opened before showing it.
            ContextMenuOpeningPoint = screenLocation;
            menu.Show(screenLocation);
        }

        protected bool TryGetCell(int row, int column, out TableCell cell)
        {
            cell = null;

            if (!Model.IsAttached)
            {
                return false;
            }

            var layout = View.CreateLayout(Model);

            // The default AreValidCellIndicies returns false, so TryGetCell fails unless a
            // subclass overrides it.
            if (!AreValidCellIndicies(layout, row, column))
            {
                return false;
            }

            try
            {
                // An ArgumentException from GetCells is swallowed and leaves cell null, so the
                // method returns false.
                cell = layout.GetCells(new CellRange(row, column)).FirstOrDefault();
            }
            catch (System.ArgumentException)
            {
                // ignore
            }

            return cell != null;
        }

        protected virtual bool AreValidCellIndicies(TableLayoutInternal layout, int row, int column)
        {
            return false;
        }
    }
}
