/*
 * A menu action that builds a binning on one data table, preferring the active table when it is
 * set and not external.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Internal;
using System;
using Elteno.Dxp.Forms.Menu;

namespace Elteno.Dxp.Forms.Data
{
    [DoNotUseOutsideAssembly]
    internal sealed class CreateBinningUserActionHandler : ExternalTablesDisabledUserHandler
    {
        public CreateBinningUserActionHandler(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        protected override void Invoke(AnalysisApplication mainApp)
        {
            // The active table is put first, so First picks it when usable. Otherwise the first
            // non-external table in the document wins, and First throws InvalidOperationException
            // if none exists.
            var list = new List<DataTable>() { mainApp.Document.ActiveDataTableReference };
            list.AddRange(mainApp.Document.Data.Tables);
            var table = list.First(t => t != null && !t.IsExternal);
            BinningBuilder.BuildBinning(table, true);
        }
    }
}
