/*
 * Exposes a CxxViewResult as a data source whose connection reads the view through a non-owning
 * CxxViewReader, so connecting never hands the view to a reader for disposal. The source is not
 * linkable. Asking it for a data overview node or a new data origin throws.
 */
namespace Elteno.Dxp.Data.Persistence
{
    using System;
    using Elteno.Dxp.Data.DataOverview;
    using Elteno.Dxp.Data.Import;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;

    [DoNotUseOutsideAssembly, NotPersisted]
    internal sealed class CxxViewResultDataSource : DataSource
    {
        private readonly CxxViewResult view;

        public CxxViewResultDataSource(CxxViewResult view)
        {
            this.view = view;
        }

        public override bool IsLinkable
        {
            get
            {
                return false;
            }
        }

        internal override DataSource Clone()
        {
            // The clone shares the same view and copies only the two prompting flags.
            return new CxxViewResultDataSource(this.view) { IsPromptingAllowed = this.IsPromptingAllowed, ReuseSettingsWithoutPrompting = this.ReuseSettingsWithoutPrompting };
        }

        internal override DataSourceNode GetDataOverviewDataSourceNode()
        {
            throw ExceptionHelper.InvalidOperation("This datasource is not intended for usage in a data table where this call would be necessary");
        }

        internal override DataOrigin CreateOrigin()
        {
            throw ExceptionHelper.InvalidOperation("Does not create new column origins so no new dataorigin needed or possible");
        }

        protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
        {
            // Each reader request builds a new non-owning reader over the view with no extra
            // disposable, and the lambda's argument is not used.
            return DataSourceConnection.CreateConnection2(this, (_) => CxxViewReader.CreateNonOwningReader(this.view, null), serviceProvider);
        }
    }
}
