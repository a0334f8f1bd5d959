/*
 * Looks up column names by table name, either all columns or only categorical ones.
 */
namespace Elteno.Dxp.Application.Portfolio.Prompting
{
    using System.Collections.Generic;

    using Elteno.Dxp.Data;

    interface ITableInformationProvider
    {
        IEnumerable<string> GetColumnNamesFromTable(string tableName);

        IEnumerable<string> GetCategoricalColumnNamesFromTable(string tableName);
    }
}
