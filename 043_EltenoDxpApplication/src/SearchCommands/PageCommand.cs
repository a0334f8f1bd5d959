using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.Search;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Application.SearchCommands
{
    /// <summary>
    /// Represents a command that changes the active page.
    /// </summary>
    internal class PageCommand : SearchableCommand
    {
        /// <summary>
        /// Page handle.
        /// </summary>
        private readonly DocumentNodeHandle<Page> pageHandle;

        /// <summary>
        /// Initializes a new instance of the <see cref="PageCommand"/> class.
        /// </summary>
        /// <param name="pageHandle">
        /// A page handle.
        /// </param>
        public PageCommand(DocumentNodeHandle<Page> pageHandle)
            : base(pageHandle.Node.Title)
        {
            this.pageHandle = pageHandle;
        }

        /// <summary>
        /// Gets the name of the category of the command.
        /// </summary>
        public override string Category
        {
            get { return SearchableCommandCategory.Pages; }
        }

        /// <summary>
        /// Invokes the command.
        /// </summary>
        /// <param name="serviceProvider">
        /// A service provider.
        /// </param>
        public override void Invoke(IServiceProvider serviceProvider)
        {
            // Uses LiveNode rather than Node, so the page is expected to still exist when the
            // command is invoked.
            Page page = this.pageHandle.LiveNode;
            var document = page.Context.GetAncestor<Document>();
            AnalysisApplication.LogAction(AnalysisAction.SetPage, true, page.Title, null, "SearchCommand");
            document.Pages.ActivePage = page;
        }

        /// <summary>
        /// Gets all page commands.
        /// </summary>
        /// <param name="document">
        /// The document.
        /// </param>
        /// <param name="useAllPages">
        /// Determines if utility-pages should be included.
        /// </param>
        /// <returns>
        /// A collection of page commands.
        /// </returns>
        public static IList<SearchableCommand> GetAllPageCommands(Document document, bool useAllPages = true)
        {
            var commands = new List<SearchableCommand>();

            if (document == null)
            {
                return commands;
            }

            // useAllPages true includes utility pages, false only visible ones.
            var pages = useAllPages ? document.Pages.AllPages : document.Pages.OnlyVisible;

            foreach (var page in pages)
            {
                // The page that is already active is left out, since switching to it would do
                // nothing.
                if (page.Id == document.ActivePageReference.Id)
                {
                    continue;
                }

                commands.Add(new PageCommand(new DocumentNodeHandle<Page>(page)));
            }

            return commands;
        }
    }
}
