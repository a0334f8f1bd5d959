/*
 * Exposes the whole page list to mod queries as an items array of per-page bundles built by
 * PageQueryContext.PageBundle. The trigger fires when the collection's items change or when any
 * page's title or visibility changes.
 */
#pragma warning disable
namespace Elteno.Dxp.Web.Mods
{
    using System.Linq;
    using Elteno.Dxp.Application;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Json;

    internal class PagesQueryContext : ModQueryContext
    {
        readonly PageCollection pageCollection;

        public PagesQueryContext(PageCollection pageCollection)
        {
            this.pageCollection = pageCollection;
        }

        public override Trigger GetTrigger()
        {
            // The sub-tree trigger watches every Page under the collection, so a title change on
            // any page refreshes the list without one trigger per page.
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(pageCollection, PageCollection.PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(pageCollection, typeof(Page), Page.PropertyNames.Title, Page.PropertyNames.Visible));
        }

        public override JsonBundle Read()
        {
            // Items follow the collection's enumeration order, and each index comes from the same
            // collection.
            return new JsonBundle().Add("items", pageCollection.Select(p => PageQueryContext.PageBundle(p, pageCollection)).ToArray());
        }
    }
}
