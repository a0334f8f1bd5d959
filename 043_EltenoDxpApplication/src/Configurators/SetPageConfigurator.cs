using System;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Configurators
{
    /// <summary>
    /// Sets the active page. Must be run with <see cref="ConfiguratorFilter.SetPage"/>
    /// </summary>
    /// <seealso cref="ActionConfiguratorBase.RunActionBy(Document,String)"/>
    internal class SetPageConfigurator : Configurator
    {
        private int? pageIndex;
        private string pageId;
        private string pageTitle;

        #region Arguments

        /// <summary>
        /// The active page will be set to the page with the specified index. The first page has index 0.
        /// Cannot be used at the same time as <see cref="PageId"/> and <see cref="PageTitle"/>.
        /// </summary>
        public int? PageIndex
        {
            get { return this.pageIndex; }
            set { this.pageIndex = value; }
        }

        /// <summary>
        /// The active page will be set to the page with the specified id.
        /// Cannot be used at the same time as <see cref="PageIndex"/> and <see cref="PageTitle"/>.
        /// </summary>
        public string PageId
        {
            get { return this.pageId; }
            set { this.pageId = value; }
        }

        /// <summary>
        /// The active page will be set to the page with the specified title.
        /// Cannot be used at the same time as <see cref="PageIndex"/> and <see cref="PageId"/>.
        /// </summary>
        public string PageTitle
        {
            get { return this.pageTitle; }
            set { this.pageTitle = value; }
        }

        #endregion

        /// <inheritdoc/>
        protected override ConfiguratorFilter Filter
        {
            get
            {
                return ConfiguratorFilter.SetPage;
            }
        }

        /// <inheritdoc/>
        protected override void ApplyCore(Document document, ConfigurationIssueCollection issues)
        {
            var pages = document.Pages;

            if (this.PageIndex != null)
            {
                // The lower bound is only enforced in ValidateSettings. For example, index 3 with
                // 3 pages is reported as an issue naming 3 and the count.
                if (this.PageIndex.Value < pages.Count)
                {
                    document.ActivePageReference = pages[this.PageIndex.Value];
                }
                else
                {
                    issues.Add(Resources.Configurator_FailedToSetActivePage, this.PageIndex.Value, pages.Count);
                }
            }
            else if (this.PageId != null)
            {
                var newPageGuid = new Guid(this.PageId);
                // Matches either the page Id or its document node id, so a script can use either
                // identifier.
                var foundPage = pages.Find(p => newPageGuid.Equals(p.Id) || newPageGuid.Equals(p.DocumentNodeId));
                if(foundPage != null)
                {
                    document.ActivePageReference = foundPage;
                }
                else
                {
                    issues.Add(Resources.Configurator_FailedToSetActivePage_NoPageWithId, this.PageId);
                }
            }
            else if (this.PageTitle != null)
            {
                // The title match ignores case; with duplicate titles, Find returns the first
                // match.
                var foundPage = pages.Find(p => this.PageTitle.Equals(p.Title, System.StringComparison.OrdinalIgnoreCase));
                if (foundPage != null)
                {
                    document.ActivePageReference = foundPage;
                }
                else
                {
                    issues.Add(Resources.Configurator_FailedToSetActivePage_NoPageWithTitle, this.PageTitle);
                }
            }
        }

        /// <inheritdoc/>
        internal override void ValidateSettings()
        {
            // Exactly one of the three page arguments must be set. Zero or more than one fails,
            // unlike SetMarking, where the table arguments may be left out.
            if ((this.PageIndex == null ? 0 : 1)
                + (this.PageId == null ? 0 : 1)
                + (this.PageTitle == null ? 0 : 1) != 1)
                throw new ConfiguratorSettingsException(this.GetType(), "The page must be specified using a single argument.");

            if (this.PageIndex != null && this.PageIndex < 0)
                throw new ConfiguratorSettingsException(this.GetType(), "The page index must be non-negative.");

            if (this.PageId != null)
            {
                try
                {
                    new Guid(this.PageId);
                }
                catch (FormatException)
                {
                    throw new ConfiguratorSettingsException(GetType(), "Invalid guid: " + this.PageId);
                }
                catch (OverflowException)
                {
                    throw new ConfiguratorSettingsException(GetType(), "Invalid guid: " + this.PageId);
                }
            }
        }
    }
}
