/*
 * Builds a property dialog for the visual shown in a miniature visualization control, titled with
 * the visual content's type display name and title. Graphical tables get their pages from
 * GraphicalTableWebViewController. Any other content asks the ViewRegistry for an
 * IPropertyDialogPopulator, and null is returned when none is registered, so callers must handle a
 * missing dialog.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals
{
    [SuppressMessage(
        "Microsoft.Design",
        "CA1053:StaticHolderTypesShouldNotHaveConstructors",
        Justification = "This class defines static methods but is supposed to remain extensible",
        Scope = "type",
        Target = "Elteno.Dxp.Forms.Visuals.HtmlTextAreaControlPropertyDialogFactory")]
    internal class HtmlTextAreaControlPropertyDialogFactory
    {
        /// <summary>
        /// Returns the dialog with pages added, or null when no page source exists for the content.
        /// </summary>
        public static PropertyDialog Create(MiniatureVisualizationControl control)
        {
            var visual = control.Visual.TypeId;
            var visualContent = control.Visual.InternalContent;
            PropertyDialog pages = new PropertyDialog();
            // Format arguments are the type display name first, then the content title.
            pages.Title = Localization.Format(Resources.NestedPropertyPageTitleFormat, visualContent.TypeId.DisplayName, visualContent.Title);

            // Graphical tables are matched on the visual's type id and handled before the registry
            // lookup.
            if (visual == VisualTypeIdentifiers.GraphicalTable)
            {
                GraphicalTableWebViewController.PopulatePropertyDialog(pages, (GraphicalTable)visualContent);
                return pages;
            }

            //let this method be extendable by returning null instead of throwng exceptions
            var populator = control.Context.GetService <ViewRegistry>().CreateView<IPropertyDialogPopulator>(visualContent);

            // A null populator means no view is registered for this content; the dialog built
            // above is then dropped.
            if (populator != null)
            {
                populator.AddPagesTo(pages);
                return pages;
            }

            //fail silently.
            return null;
        }
    }
}
