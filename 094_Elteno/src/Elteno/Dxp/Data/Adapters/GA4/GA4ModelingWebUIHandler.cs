/*
 * Serves the web modeling UI for GA4 tables and converts between its string parameters and an
 * AdapterDataModeling. The UI gets one script and one stylesheet built from embedded resources. It
 * calls back through ExecuteCallbackCore, which fetches metadata over a GA4AdapterConnection
 * borrowed from the data source link. BuildParametersCore turns each modeled view into a JSON
 * string keyed "0", "1" and so on. BuildCore reads those keys back in order, has the connection
 * add each table to one shared schema, and builds a view per table. TableConfiguration is the JSON
 * form of one table and is used in both directions.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

using Properties = Elteno.Dxp.Data.Adapters.GA4.Properties;

namespace Elteno.Dxp.Data.Adapters.GA4
{
    internal class GA4ModelingWebUIHandler : WebUIHandler<AdapterDataModeling>
    {
        /// <summary>
        /// Source of the GA4AdapterConnection used for metadata callbacks and schema building;
        /// every use goes through ExecuteWithConnection.
        /// </summary>
        readonly IDataSourceLinkExecutionContext dataSourceLink;

        public GA4ModelingWebUIHandler(IDataSourceLinkExecutionContext dataSourceLink)
        {
            this.dataSourceLink = dataSourceLink;
        }

        /// <summary>
        /// Wraps the common script, the localized adapter script and the SVG images in one
        /// strict-mode function expression. Its names stay local to that function, and the appended
        /// scripts must define Adapters.modelingWebUi for the final return to yield it.
        /// </summary>
        protected override string GetScriptCore(CancellationToken cancellationToken)
        {
            var js = WebResourceReader.GetLocalizedScript(typeof(GA4ModelingWebUIHandler).Assembly, @"Elteno.Dxp.Data.Adapters.GA4.Resources.WebView.js", Properties.Resources.ResourceManager, @"Data.Adapters.GA4\Web\*.js");

            var builder = new StringBuilder(@"(function(){
""use strict"";");
            builder.Append(WebResourceReader.GetCommonScript());
            builder.Append(js);
            WebResourceReader.AppendSvgImages(builder, @"Images", new Dictionary<string, string>
            {
                { "close", "Elteno.Dxp.Data.Adapters.GA4.Web.Images.close.svg" },
                { "collapse", "Elteno.Dxp.Data.Adapters.GA4.Web.Images.collapse.svg" },
                { "edit", "Elteno.Dxp.Data.Adapters.GA4.Web.Images.edit.svg" },
                { "emptyState", "Elteno.Dxp.Data.Adapters.GA4.Web.Images.emptyState.svg" },
                { "expand", "Elteno.Dxp.Data.Adapters.GA4.Web.Images.expand.svg" },
                { "listItemCollapsed", "Elteno.Dxp.Data.Adapters.GA4.Web.Images.listItemCollapsed.svg" },
                { "listItemExpanded", "Elteno.Dxp.Data.Adapters.GA4.Web.Images.listItemExpanded.svg" },
                { "question", "Elteno.Dxp.Data.Adapters.GA4.Web.Images.question.svg" },
                { "remove", "Elteno.Dxp.Data.Adapters.GA4.Web.Images.remove.svg" },
                { "settings", "Elteno.Dxp.Data.Adapters.GA4.Web.Images.settings.svg" },
            }, typeof(GA4ModelingWebUIHandler).Assembly);
            // Closes the function expression opened by the builder's initial text and invokes it,
            // so the whole script evaluates to the modeling UI object.
            builder.AppendLine(@"return Adapters.modelingWebUi;})();");

            return builder.ToString();
        }

        /// <summary>
        /// The common stylesheet comes first, so by the CSS cascade the adapter rules that follow
        /// win over common rules of equal specificity.
        /// </summary>
        protected override string GetStyleSheetCore(CancellationToken cancellationToken)
        {
            var css = WebResourceReader.GetResource(typeof(GA4ModelingWebUIHandler).Assembly, @"Elteno.Dxp.Data.Adapters.GA4.Resources.WebView.css", @"Data.Adapters.GA4\Web\*.css");
            return WebResourceReader.GetCommonStyleSheet() + css;
        }

        /// <summary>
        /// Dispatches a UI callback by its method parameter and returns metadata lists, a parsed
        /// date, or an error object from CreateError. A missing method or a missing argument gives
        /// an error object, not an exception, and an unknown method gives null. A
        /// DataAdapterMethodException raised through GetMetadata becomes an error object too; other
        /// exceptions are not caught here.
        /// </summary>
        protected override object ExecuteCallbackCore(IReadOnlyDictionary<string, string> parameters, CancellationToken cancellationToken)
        {
            if (!parameters.TryGetValue("method", out var method))
            {
                return CreateError("Could not execute callback: method parameter is missing.");
            }

            try
            {
                switch (method)
                {
                    case "GetCompatibility":
                        // All four arguments are required, and the short-circuiting || returns the
                        // error at the first missing one. Restrictions are passed in the order
                        // account, property, metrics, dimensions.
                        return !parameters.TryGetValue("accountId", out var accId)
                            || !parameters.TryGetValue("propertyId", out var propertyId)
                            || !parameters.TryGetValue("selectedMetrics", out var selectedMetrics)
                            || !parameters.TryGetValue("selectedDimensions", out var selectedDimensions)
                                ? CreateError("Could not execute GetCompatibility: required parameters missing.")
                                : GetMetadata(GA4AdapterConnection.MetadataType.Compatibility, new[] { accId, propertyId, selectedMetrics, selectedDimensions }, cancellationToken);
                    case "GetAccounts":
                        // Accounts, views to preload and segments take no restrictions, so null is
                        // passed.
                        return GetMetadata(GA4AdapterConnection.MetadataType.Account, null, cancellationToken);
                    case "GetProperties":
                        return !parameters.TryGetValue("accountId", out var accountId)
                            ? CreateError("Could not execute GetProperties: required parameters missing.")
                            : GetMetadata(GA4AdapterConnection.MetadataType.Property, new[] { accountId }, cancellationToken);
                    case "PreloadAllViews":
                        return GetMetadata(GA4AdapterConnection.MetadataType.PreviewAllViews, null, cancellationToken);
                    case "GetColumns":
                        return !parameters.TryGetValue("accountId", out var columnsAccountId)
                            || !parameters.TryGetValue("propertyId", out var columnsPropertyId)
                                ? CreateError("Could not execute GetColumns: required parameters missing.")
                                : GetMetadata(GA4AdapterConnection.MetadataType.Column, new[] { columnsAccountId, columnsPropertyId }, cancellationToken);
                    case "GetSegments":
                        return GetMetadata(GA4AdapterConnection.MetadataType.Segment, null, cancellationToken);
                    case "ParseDate":
                        if (!parameters.TryGetValue("date", out var dateString))
                        {
                            return CreateError("Could not execute ParseDate: required parameters missing.");
                        }

                        // The input is read in the current culture and returned in two forms:
                        // yyyy-MM-dd, which does not depend on culture, and the culture's short
                        // pattern "d". For example, under en-US a month/day/year input comes back
                        // year-first in date and month/day/year in displayDate.
                        if (DateTime.TryParse(dateString, CultureInfo.CurrentCulture, DateTimeStyles.None, out var date))
                        {
                            return new
                            {
                                date = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                                displayDate = date.ToString("d", CultureInfo.CurrentCulture),
                            };
                        }
                        else
                        {
                            return CreateError("Failed to parse date.");
                        }

                    default:
                        return null;
                }
            }
            catch (DataAdapterMethodException dx)
            {
                // Gives connection-reported errors the same shape the UI gets for missing
                // parameters.
                return CreateError(dx.Error.GetShortDisplayMessage(), dx.Error.GetDetailedError());
            }
        }

        /// <summary>
        /// Keys come from the position among the views that were kept, so they run 0, 1, 2 without
        /// gaps even when a view is skipped. BuildCore relies on this because it stops at the first
        /// missing index.
        /// </summary>
        protected override IReadOnlyDictionary<string, string> BuildParametersCore(AdapterDataModeling dataModeling, CancellationToken cancellationToken)
        {
            return GetTableConfigurations(dataModeling)
                .Select((tableConfig, i) => new { tableConfig, i })
                .ToDictionary(x => x.i.ToString(CultureInfo.InvariantCulture), x => x.tableConfig.ToJson());
        }

        /// <summary>
        /// Reads parameters keyed 0, 1, 2 and so on until the first missing index; keys after a gap
        /// are never read. Every table goes into one MutableDataSchema, which is frozen and
        /// attached only after the loop. Views are added in index order.
        /// </summary>
        protected override AdapterDataModeling BuildCore(IReadOnlyDictionary<string, string> parameters, CancellationToken cancellationToken)
        {
            var mutableSchema = new MutableDataSchema();

            var mutableModel = new MutableAdapterDataModeling();
            for (int i = 0; ; ++i)
            {
                if (!parameters.TryGetValue(i.ToString(CultureInfo.InvariantCulture), out var modelJson))
                {
                    break;
                }

                var tableConfig = TableConfiguration.FromJson(modelJson);

                // Blocks on the schema task. Wait with the token throws OperationCanceledException
                // if cancellation is requested, and a faulted task surfaces as an
                // AggregateException.
                dataSourceLink.ExecuteWithConnection<GA4AdapterConnection>(cancellationToken, connection =>
                {
                    connection
                        .AddTableToSchemaAsync(mutableSchema, tableConfig.AccountId, tableConfig.PropertyId, tableConfig.Name, tableConfig.DisplayName, tableConfig.ColumnNames, tableConfig.ColumnRenames, tableConfig.SegmentId, tableConfig.SegmentName, tableConfig.SegmentDefinition, tableConfig.DateRangeKind, tableConfig.DateRangeStart, tableConfig.DateRangeEnd, cancellationToken)
                        .Wait(cancellationToken);
                });

                // The Id comes from ViewModelingId, so an existing view keeps its Id across a
                // round trip. new Guid throws FormatException if the text is not a GUID.
                var mutableView = new MutableAdapterViewModeling
                {
                    Id = new Guid(tableConfig.ViewModelingId),
                    TableName = tableConfig.Name,
                    DisplayName = tableConfig.DisplayName,
                };

                // Add a date range prompt for prompted dates.
                if (tableConfig.DateRangeKind == DateRangeKind.Prompt)
                {
                    // Only prompted ranges get a prompt: a date-valued range prompt bound to this
                    // table with order priority 0.
                    var mutablePrompt = new MutablePromptDefinition
                    {
                        DisplayName = "Date range",
                        Name = "Date range",
                        ValueType = DataValueType.Date,
                        TableName = tableConfig.Name,
                        ParameterType = "GA4.Parameter",
                        OrderPriority = 0,
                    };

                    mutablePrompt.PromptTypes.Add(PromptType.Range);
                    mutableView.PromptDefinitions.Add(mutablePrompt);
                }

                mutableModel.Views.Add(mutableView);
            }

            // The schema is frozen and attached before the model itself is made immutable.
            mutableModel.AdapterDataSchema = new AdapterDataSchema(mutableSchema.AsImmutable());

            return mutableModel.AsImmutable();
        }

        /// <summary>
        /// Builds the shape { error: { message, details } } that the UI receives. details stays
        /// null unless given, and Localizable(false) marks the message as not for translation.
        /// </summary>
        static object CreateError([Localizable(false)] string message, string details = null)
        {
            return new { error = new { message, details } };
        }

        /// <summary>
        /// Reads back the settings that BuildCore stored as table and column attributes, and skips
        /// views whose table is absent from the schema. Names and renames come from the same column
        /// sequence, so they line up by position, with null where a column has no ColumnRename
        /// attribute.
        /// </summary>
        private static IEnumerable<TableConfiguration> GetTableConfigurations(AdapterDataModeling dataModeling)
        {
            foreach (var view in dataModeling.Views)
            {
                if (dataModeling.AdapterDataSchema.DataSchema.Tables.TryGet(view.TableName, out var table))
                {
                    var columnNames = table.Columns.Select(c => c.Name).ToList();
                    var columnRenames = table.Columns.Select(col =>
                    {
                        return col.Attributes.TryGetValue("ColumnRename", out var rename) ? rename : null;
                    }).ToList();

                    // The kind is stored as the member name, so a text such as Last7Days maps back
                    // to its member; Enum.Parse here is case-sensitive.
                    var dateRangeKind = (DateRangeKind)Enum.Parse(typeof(DateRangeKind), table.Attributes["DateRangeKind"]);
                    var dateRangeStart = DateTime.Parse(table.Attributes["DateRangeStart"], CultureInfo.InvariantCulture);
                    var dateRangeEnd = DateTime.Parse(table.Attributes["DateRangeEnd"], CultureInfo.InvariantCulture);

                    yield return new TableConfiguration(
                        view.Id.ToString(),
                        view.TableName,
                        view.DisplayName,
                        table.Attributes["AccountId"],
                        table.Attributes["PropertyId"],
                        columnNames,
                        columnRenames,
                        table.Attributes["SegmentId"],
                        table.Attributes["SegmentName"],
                        table.Attributes["SegmentDefinition"],
                        dateRangeKind,
                        dateRangeStart,
                        dateRangeEnd);
                }
            }
        }

        /// <summary>
        /// Carries the result and error out of the lambda through captured locals. A non-null error
        /// is thrown as DataAdapterMethodException, which ExecuteCallbackCore turns into an error
        /// object.
        /// </summary>
        private List<object> GetMetadata(GA4AdapterConnection.MetadataType type, string[] restrictions, CancellationToken cancellationToken)
        {
            var result = default(List<object>);
            var error = default(DataAdapterMethodError);
            dataSourceLink.ExecuteWithConnection<GA4AdapterConnection>(cancellationToken, connection =>
            {
                error = connection.GetMetadata(type, restrictions, cancellationToken, out result);
            });

            if (error != null)
            {
                throw new DataAdapterMethodException(error);
            }

            return result;
        }

        /// <summary>
        /// Holds one table's settings, fixed at construction. GetTableConfigurations builds
        /// ColumnNames and ColumnRenames to match by position.
        /// </summary>
        private class TableConfiguration
        {
            public TableConfiguration(string viewModelingId, string name, string displayName, string accountId, string propertyId, IReadOnlyList<string> columnNames, IReadOnlyList<string> columnRenames, string segmentId, string segmentName, string segmentDefinition, DateRangeKind dateRangeKind, DateTime dateRangeStart, DateTime dateRangeEnd)
            {
                ViewModelingId = viewModelingId;
                Name = name;
                DisplayName = displayName;
                AccountId = accountId;
                PropertyId = propertyId;
                ColumnNames = columnNames;
                ColumnRenames = columnRenames;
                SegmentId = segmentId;
                SegmentName = segmentName;
                SegmentDefinition = segmentDefinition;
                DateRangeKind = dateRangeKind;
                DateRangeStart = dateRangeStart;
                DateRangeEnd = dateRangeEnd;
            }

            public string ViewModelingId { get; }
            public string Name { get; }
            public string DisplayName { get; }
            public string AccountId { get; }
            public string PropertyId { get; }
            public IReadOnlyList<string> ColumnNames { get; }
            public IReadOnlyList<string> ColumnRenames { get; }
            public string SegmentId { get; }
            public string SegmentName { get; }
            public string SegmentDefinition { get; }
            public DateRangeKind DateRangeKind { get; }
            public DateTime DateRangeStart { get; }
            public DateTime DateRangeEnd { get; }

            /// <summary>
            /// Every JSON value must be a string, because the text is read as Dictionary&lt;string,
            /// string&gt;, so the lists arrive as JSON text nested inside strings. Ten keys are
            /// required, and any missing one throws DataAdapterMethodException.
            /// </summary>
            public static TableConfiguration FromJson(string json)
            {
                var dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(json);

                if (!dict.TryGetValue("tableName", out var tableName)
                    || !dict.TryGetValue("tableDisplayName", out var tableDisplayName)
                    || !dict.TryGetValue("accountId", out var accountId)
                    || !dict.TryGetValue("propertyId", out var propertyId)
                    || !dict.TryGetValue("selectedColumns", out var selectedColumnsJson)
                    || !dict.TryGetValue("columnRenames", out var columnRenames)
                    || !dict.TryGetValue("segmentId", out var segmentId)
                    || !dict.TryGetValue("segmentName", out var segmentName)
                    || !dict.TryGetValue("segmentDefinition", out var segmentDefinition)
                    || !dict.TryGetValue("dateRangeKind", out var dateRangeKindString))
                {
                    throw new DataAdapterMethodException(DataAdapterMethodError.CreateKnownRuntimeError("Required model parameters are missing."));
                }

                // When no viewModelingId is sent, a fresh GUID is used and becomes the view's Id
                // in BuildCore.
                if (!dict.TryGetValue("viewModelingId", out var viewModelingId))
                {
                    viewModelingId = Guid.NewGuid().ToString();
                }

                var selectedColumns = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(selectedColumnsJson);
                var columnRenamesList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(columnRenames);
                var kind = (DateRangeKind)Enum.Parse(typeof(DateRangeKind), dateRangeKindString);
                DateTime start;
                DateTime end;
                // FixedInterval reads both dates, and FixedStartDate reads only the start and
                // leaves the end at DateTime.MinValue. Every other kind keeps both at
                // DateTime.MinValue. A missing required date key throws KeyNotFoundException from
                // the dictionary indexer.
                switch (kind)
                {
                    case DateRangeKind.FixedInterval:
                        start = DateTime.Parse(dict["dateRangeStart"], CultureInfo.InvariantCulture);
                        end = DateTime.Parse(dict["dateRangeEnd"], CultureInfo.InvariantCulture);
                        break;
                    case DateRangeKind.FixedStartDate:
                        start = DateTime.Parse(dict["dateRangeStart"], CultureInfo.InvariantCulture);
                        end = DateTime.MinValue;
                        break;
                    default:
                        start = DateTime.MinValue;
                        end = DateTime.MinValue;
                        break;
                }

                return new TableConfiguration(viewModelingId, tableName, tableDisplayName, accountId, propertyId, selectedColumns, columnRenamesList, segmentId, segmentName, segmentDefinition, kind, start, end);
            }

            /// <summary>
            /// Writes the shape that FromJson reads, with the column lists serialized a second time
            /// into strings; for example, columns a and b become the string ["a","b"]. Both dates
            /// are always written as yyyy-MM-dd, even DateTime.MinValue, and FromJson ignores them
            /// for kinds that are not fixed.
            /// </summary>
            public string ToJson()
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    viewModelingId = ViewModelingId,
                    tableName = Name,
                    tableDisplayName = DisplayName,
                    accountId = AccountId,
                    propertyId = PropertyId,
                    selectedColumns = Newtonsoft.Json.JsonConvert.SerializeObject(ColumnNames),
                    columnRenames = Newtonsoft.Json.JsonConvert.SerializeObject(ColumnRenames),
                    segmentId = SegmentId,
                    segmentName = SegmentName,
                    segmentDefinition = SegmentDefinition,
                    dateRangeKind = DateRangeKind.ToString(),
                    dateRangeStart = DateRangeStart.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    dateRangeEnd = DateRangeEnd.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                });
            }
        }
    }
}
