/*
 * Exposes one page to mod queries. Reading produces a bundle with the page's title, visibility,
 * position and id, and modifying makes the page the active one. The trigger covers exactly what
 * the bundle shows: the page's title and visibility, and the collection's items.
 */
#pragma warning disable
namespace Elteno.Dxp.Web.Mods
{
    using Elteno.Dxp.Application;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Json;

    internal class PageQueryContext : ModQueryContext
    {
        readonly Page page;
        readonly PageCollection pageCollection;

        public PageQueryContext(Page page, PageCollection pageCollection)
        {
            this.page = page;
            this.pageCollection = pageCollection;
        }

        public override Trigger GetTrigger()
        {
            // Fires when the title or visibility changes, or when pages are added, removed or
            // reordered (the page's index), because those are part of the bundle.
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(page, Page.PropertyNames.Title, Page.PropertyNames.Visible),
                Trigger.CreatePropertyTrigger(pageCollection, PageCollection.PropertyNames.Items));
        }

        public override void Modify(JsonBundle args)
        {
            // args is ignored; every modify call just activates this page.
            pageCollection.ActivePage = page;
        }

        public override JsonBundle Read()
        {
            return PageBundle(page, pageCollection);
        }

        /// <summary>
        /// Shared with PagesQueryContext so single-page reads and list reads produce identical
        /// bundles; index is whatever pageCollection.IndexOf returns for this page.
        /// </summary>
        internal static JsonBundle PageBundle(Page page, PageCollection pageCollection)
        {
            return new JsonBundle().Add("name", page.Title)
                                   .Add("visible", page.Visible)
                                   .Add("index", pageCollection.IndexOf(page))
                                   .Add("id", page.Id);
        }
    }
}
