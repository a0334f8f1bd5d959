/*
 * Turns a mod's query into the query context that the query names; the query is an array of JSON
 * steps, each with an operation and args. The public Resolve dispatches on the first step.
 * mainTable and document descend into private Resolve overloads for documents, tables and columns,
 * each consuming one step and passing the rest on through NextQueryPart. A table or column with no
 * steps left resolves to that object's own context, while the document and mod levels need at
 * least one step. The data-view factory is disposed with the resolver.
 */
#pragma warning disable
namespace Elteno.Dxp.Web.Mods
{
    using Elteno.Dxp.Internal;
    using System;
    using System.Linq;
    using Elteno.Dxp.Application;
    using Elteno.Dxp.Application.Mods;
    using Elteno.Dxp.Application.Visuals.Components;
    using Elteno.Dxp.Application.Visuals.Styles;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Json;

    internal class QueryResolver : IDisposable
    {
        /// <summary>
        /// Not readonly because Dispose clears it, so a second Dispose call doesn't dispose the
        /// factory again.
        /// </summary>
        private DataViewQueryContextFactory dataViewQueryContextFactory;
        private readonly PropertyQueryContextFactory propertyQueryContextFactory;
        /// <summary>
        /// Passed to every data-view context this resolver creates.
        /// </summary>
        private readonly bool webViewIsStatic;

        public QueryResolver(
            ApplicationThread applicationThread,
            Func<Box> getBox,
            bool webViewIsStatic,
            ImageFactoryManager tooltipImageFactoryManager)
        {
            dataViewQueryContextFactory = new DataViewQueryContextFactory(applicationThread, getBox, tooltipImageFactoryManager);
            propertyQueryContextFactory = new PropertyQueryContextFactory();
            this.webViewIsStatic = webViewIsStatic;
        }

        /// <summary>
        /// Example: steps [document, table "T", column "C"] resolve the mod's document, then table
        /// T by id or name, then column C, ending in a ColumnQueryContext.
        /// </summary>
        public ModQueryContext Resolve(ModVisualization mod, JsonBundle[] query)
        {
            if (query.Length == 0)
            {
                throw ExceptionHelper.InvalidOperation("No query.");
            }
            var operation = Operation(query);
            var args = Args(query);
            switch (operation)
            {
                case "mainTable":
                    // Flagged true so the TableQueryContext for the main table is marked as such,
                    // while tables reached through the document pass false.
                    return Resolve(mod.Data.DataTableReference, NextQueryPart(query), mod, true);
                case "document":
                    return Resolve(mod.Context.GetAncestor<Document>(), NextQueryPart(query), mod);
                case "property":
                    // property, axis and dataView use only the first step; any further steps are
                    // ignored.
                    return new ModPropertyQueryContext(mod, args);
                case "axis":
                    return ModAxisQueryContext.Create(mod, args);
                case "dataView":
                    // Receives the whole first step bundle rather than only the args string.
                    return dataViewQueryContextFactory.CreateDataViewContext(mod, query[0], webViewIsStatic);
                default:
                    throw ExceptionHelper.InvalidOperation("Unknown operation '" + operation + ".");
            }
        }

        public void Dispose()
        {
            dataViewQueryContextFactory?.Dispose();
            dataViewQueryContextFactory = null;
        }

        private ModQueryContext Resolve(Document document, JsonBundle[] query, ModVisualization mod)
        {
            if (query.Length == 0)
            {
                throw ExceptionHelper.InvalidOperation("No query.");
            }
            var operation = Operation(query);
            var args = Args(query);
            switch (operation)
            {
                case "property":
                    return PropertyQueryContextFactory.CreatePropertyQueryContext(document, args);
                case "properties":
                    return PropertiesQueryContext.Create(document);
                case "pages":
                    return new PagesQueryContext(document.Pages);
                case "activePage":
                    return new PageQueryContext(document.ActivePageReference, document.Pages);
                case "page":
                    // A non-empty args is required for every page lookup, including lookup by
                    // index.
                    if (string.IsNullOrEmpty(args))
                    {
                        throw ExceptionHelper.InvalidOperation("Page '{0}' does not exist.".Printf(args));
                    }
                    // With isIndex true, the "index" field (default 0) selects the page; an
                    // out-of-range index is turned into an InvalidOperation naming that index.
                    if (query[0].GetBool("isIndex", false))
                    {
                        int index = query[0].GetInt("index", 0);

                        try
                        {
                            return new PageQueryContext(document.Pages[index], document.Pages);
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            throw ExceptionHelper.InvalidOperation("Page at index '{0}' does not exist.".Printf(index));
                        }
                    }
                    else
                    {

                        Guid guid;
                        // If args parses as a guid that matches a page id, that page wins;
                        // otherwise, including when the guid matches nothing, args is compared
                        // ordinally with titles and the first match is used.
                        if (query[0].TryGetGuid("args", out guid))
                        {
                            var itemWithId = document.Pages.FirstOrDefault(p => guid.Equals(p.Id));

                            if (itemWithId != null)
                            {
                                return new PageQueryContext(itemWithId, document.Pages);
                            }
                        }
                        var item = document.Pages.FirstOrDefault(p => p.Title != null && args.Equals(p.Title, StringComparison.Ordinal));
                        if (item == null)
                        {
                            throw ExceptionHelper.InvalidOperation("Page '{0}' does not exist.".Printf(args));
                        }
                        return new PageQueryContext(item, document.Pages);
                    }

                case "table":
                    {
                        Guid tableId;
                        // Same id-then-name order as pages: a guid that matches no table falls
                        // back to looking args up as a table name.
                        if (query[0].TryGetGuid("args", out tableId))
                        {
                            var dataTableWithId = document.Data.Tables.FirstOrDefault(dataTable => tableId.Equals(dataTable.Id));

                            if (dataTableWithId != null)
                            {
                                return Resolve(dataTableWithId, NextQueryPart(query), mod, false);
                            }
                        }

                        DataTable dataTable;
                        if (document.Data.Tables.TryGetValue(args, out dataTable))
                        {
                            return Resolve(dataTable, NextQueryPart(query), mod, false);
                        }
                        throw ExceptionHelper.InvalidOperation("The table named '{0}' does not exist in the data table collection.".Printf(args));
                    }
                case "tables":
                    // pages, activePage, tables and properties ignore any further steps.
                    return new TablesQueryContext(document.Data.Tables);
                default:
                    throw ExceptionHelper.InvalidOperation("Unknown operation '" + operation + ".");
            }
        }

        private ModQueryContext Resolve(DataTable dataTable, JsonBundle[] query, ModVisualization parent, bool isMainTable)
        {
            if (query.Length == 0)
            {
                // No remaining steps means the query targets the table itself.
                return new TableQueryContext(dataTable, parent, isMainTable);
            }
            var operation = Operation(query);
            var args = Args(query);
            switch (operation)
            {
                case "column":
                    // An unknown column name breaks out of the switch and reaches the
                    // no-such-column error below.
                    if (dataTable.Columns.TryGetValue(args, out var column))
                    {
                        return Resolve(column, NextQueryPart(query));
                    }
                    break;
                case "columns":
                    return new ColumnsQueryContext(dataTable.Columns);
                case "property":
                    return propertyQueryContextFactory.CreatePropertyQueryContext(dataTable, args);
                case "properties":
                    return PropertiesQueryContext.Create(dataTable);
                default:
                    throw ExceptionHelper.InvalidOperation("Unknown operation '" + operation + ".");
            }
            throw ExceptionHelper.InvalidOperation("No column named '{0}' in table '{1}'.", args, dataTable.Name);
        }

        private ModQueryContext Resolve(DataColumn dataColumn, JsonBundle[] query)
        {
            if (query.Length == 0)
            {
                // No remaining steps means the query targets the column itself.
                return new ColumnQueryContext(dataColumn);
            }
            var operation = Operation(query);
            var args = Args(query);
            switch (operation)
            {
                case "property":
                    return propertyQueryContextFactory.CreatePropertyQueryContext(dataColumn, args);
                case "properties":
                    return PropertiesQueryContext.Create(dataColumn);
                default:
                    throw ExceptionHelper.InvalidOperation("Unknown operation '" + operation + ".");
            }
        }

        /// <summary>
        /// Operation and Args read only the first step; callers strip consumed steps with
        /// NextQueryPart before recursing.
        /// </summary>
        private static string Operation(JsonBundle[] query)
        {
            return query[0].GetString("operation");
        }

        private static string Args(JsonBundle[] query)
        {
            return query[0].GetString("args");
        }

        private static JsonBundle[] NextQueryPart(JsonBundle[] query)
        {
            // Returns a new array without the first step, e.g. three steps leave two; the input
            // array is left unchanged.
            return query.Skip(1).ToArray();
        }
    }
}
