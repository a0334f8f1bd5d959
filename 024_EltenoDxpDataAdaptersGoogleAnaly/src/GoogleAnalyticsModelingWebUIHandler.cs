/*
 * Serves the modeling web UI of the Google Analytics adapter: it builds the page script and
 * stylesheet from embedded resources, answers the page's callbacks, and converts between an
 * AdapterDataModeling and a flat string dictionary of table settings. Callbacks look up accounts,
 * properties, views, columns and segments through a GoogleAnalyticsAdapterConnection opened from
 * the data source link, and errors reach the page as an error object rather than an exception.
 * BuildParametersCore turns each modeled view into one JSON entry keyed "0", "1", and so on.
 * BuildCore reads those entries back in key order, adds one table per entry to a new schema over
 * the connection, and attaches a view modeling, with a date range prompt when one is requested.
 * TableConfiguration carries one table's settings and handles their JSON form in both directions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using Google.Apis.Analytics.v3;
using Newtonsoft.Json;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.GoogleCommon;
using Elteno.Dxp.Data.Adapters.GoogleAnalytics.Properties;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.GoogleAnalytics
{
    /// <summary>
    /// A web UI handler that supplies a web UI for common tasks.
    /// </summary>
    internal class GoogleAnalyticsModelingWebUIHandler : WebUIHandler<AdapterDataModeling>
    {
        /// <summary>
        /// Link used to open a GoogleAnalyticsAdapterConnection for every metadata lookup and every
        /// table added in BuildCore; it is set once in the constructor.
        /// </summary>
        private readonly IDataSourceLinkExecutionContext dataSourceLink;

        public GoogleAnalyticsModelingWebUIHandler(IDataSourceLinkExecutionContext dataSourceLink)
        {
            this.dataSourceLink = dataSourceLink;
        }

        /// <inheritdoc/>
        protected override string GetScriptCore(CancellationToken cancellationToken)
        {
            // Loads the adapter's own script from the assembly, localized through the adapter's
            // resource manager.
            var script = WebResourceReader.GetLocalizedScript(typeof(GoogleAnalyticsModelingWebUIHandler).Assembly,
                "Elteno.Dxp.Data.Adapters.GoogleAnalytics.Resources.WebView.js",
                Resources.ResourceManager,
                "Data.Adapters.GoogleAnalytics\\Web\\*.js");

            // Opens an immediately invoked strict-mode function, so the common script, the adapter
            // script and the images all run in one shared scope.
            var sb = new System.Text.StringBuilder("(function(){\r\n\"use strict\";");
            sb.Append(WebResourceReader.GetCommonScript());
            sb.Append(script);

            // Appends each listed embedded SVG file, under its short key, through AppendSvgImages
            // with the name Images.
            WebResourceReader.AppendSvgImages(sb, "Images", new Dictionary<string, string>
            {
                { "close", "Elteno.Dxp.Data.Adapters.GoogleAnalytics.Web.Images.close.svg" },
                { "collapse", "Elteno.Dxp.Data.Adapters.GoogleAnalytics.Web.Images.collapse.svg" },
                { "edit", "Elteno.Dxp.Data.Adapters.GoogleAnalytics.Web.Images.edit.svg" },
                { "emptyState", "Elteno.Dxp.Data.Adapters.GoogleAnalytics.Web.Images.emptyState.svg" },
                { "expand", "Elteno.Dxp.Data.Adapters.GoogleAnalytics.Web.Images.expand.svg" },
                { "listItemCollapsed", "Elteno.Dxp.Data.Adapters.GoogleAnalytics.Web.Images.listItemCollapsed.svg" },
                { "listItemExpanded", "Elteno.Dxp.Data.Adapters.GoogleAnalytics.Web.Images.listItemExpanded.svg" },
                { "question", "Elteno.Dxp.Data.Adapters.GoogleAnalytics.Web.Images.question.svg" },
                { "remove", "Elteno.Dxp.Data.Adapters.GoogleAnalytics.Web.Images.remove.svg" },
                { "settings", "Elteno.Dxp.Data.Adapters.GoogleAnalytics.Web.Images.settings.svg" }
            }, typeof(GoogleAnalyticsModelingWebUIHandler).Assembly);

            // Must be appended last: it closes the function opened at the start and makes
            // Adapters.modelingWebUi the value of the whole script.
            sb.AppendLine("return Adapters.modelingWebUi;})();");

            return sb.ToString();
        }

        /// <inheritdoc/>
        protected override string GetStyleSheetCore(CancellationToken cancellationToken)
        {
            // Reads the adapter's stylesheet from the assembly's embedded resources.
            var style = WebResourceReader.GetResource(typeof(GoogleAnalyticsModelingWebUIHandler).Assembly,
                "Elteno.Dxp.Data.Adapters.GoogleAnalytics.Resources.WebView.css",
                "Data.Adapters.GoogleAnalytics\\Web\\*.css");

            // The common stylesheet comes first, so under normal CSS cascade order the adapter
            // rules that follow override it where they match equally.
            return WebResourceReader.GetCommonStyleSheet() + style;
        }

        /// <inheritdoc/>
        protected override object ExecuteCallbackCore(IReadOnlyDictionary<string, string> parameters, CancellationToken cancellationToken)
        {
            // Every callback names its operation in the method parameter, and nothing can be
            // dispatched without it.
            if (!parameters.TryGetValue("method", out var methodName))
            {
                return CreateError("Could not execute callback: method parameter is missing.");
            }

            // Only DataAdapterMethodException is caught. GetMetadata throws it for connection
            // errors, so those reach the page as an error object.
            try
            {
                switch (methodName)
                {
                    case "GetAccounts":
                        // Account lookup is the top level of the hierarchy and takes no
                        // restrictions.
                        return this.GetMetadata(GoogleAnalyticsAdapterConnection.MetadataType.Account, null, cancellationToken);

                    case "GetProperties":
                        if (!parameters.TryGetValue("accountId", out var accountId))
                        {
                            return CreateError("Could not execute GetProperties: required parameters missing.");
                        }

                        // Restrictions are positional and grow by one level at each step: the
                        // account alone here, then account and property for views, then account,
                        // property and view for columns.
                        return this.GetMetadata(GoogleAnalyticsAdapterConnection.MetadataType.Property, new[] { accountId }, cancellationToken);

                    case "GetViews":
                        if (!parameters.TryGetValue("accountId", out var accountId2) || !parameters.TryGetValue("propertyId", out var propertyId2))
                        {
                            return CreateError("Could not execute GetViews: required parameters missing.");
                        }

                        return this.GetMetadata(GoogleAnalyticsAdapterConnection.MetadataType.View, new[] { accountId2, propertyId2 }, cancellationToken);

                    // Fetches every property and every view in two lookups, with no restrictions.
                    case "PreloadAllViews":
                        var properties = this.GetMetadata(GoogleAnalyticsAdapterConnection.MetadataType.Property, null, cancellationToken);

                        var views = this.GetMetadata(GoogleAnalyticsAdapterConnection.MetadataType.View, null, cancellationToken);

                        // Each metadata item is cast to IGrouping<string, object>, and each group
                        // becomes one dictionary entry mapping its key to its items. The list
                        // holds the property map first and the view map second. A repeated key
                        // would make ToDictionary throw.
                        return new List<object>
                        {
                            properties.ToDictionary(x => ((IGrouping<string, object>) x).Key, x => ((IGrouping<string, object>) x).ToList()),
                            views.ToDictionary(x => ((IGrouping<string, object>) x).Key, x => ((IGrouping<string, object>) x).ToList())
                        };

                    case "GetColumns":
                        if (!parameters.TryGetValue("accountId", out var accountId4) || !parameters.TryGetValue("propertyId", out var propertyId4) || !parameters.TryGetValue("viewId", out var viewId4))
                        {
                            return CreateError("Could not execute GetColumns: required parameters missing.");
                        }

                        return this.GetMetadata(GoogleAnalyticsAdapterConnection.MetadataType.Column, new[] { accountId4, propertyId4, viewId4 }, cancellationToken);

                    case "GetSegments":
                        return this.GetMetadata(GoogleAnalyticsAdapterConnection.MetadataType.Segment, null, cancellationToken);

                    case "ParseDate":
                        if (!parameters.TryGetValue("date", out var dateString))
                        {
                            return CreateError("Could not execute ParseDate: required parameters missing.");
                        }
                        // Parses the text with the current culture and, on success, returns the
                        // same date in two forms: an invariant yyyy-MM-dd string and the current
                        // culture's short date pattern "d".
                        if (DateTime.TryParse(dateString, CultureInfo.CurrentCulture, DateTimeStyles.None, out var date))
                        {
                            var iso = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                            var defaultCulture = date.ToString("d", CultureInfo.CurrentCulture);
                            return new { iso, defaultCulture };
                        }
                        else
                        {
                            // Unparseable input gives an error object rather than an exception.
                            return CreateError("Failed to parse date.");
                        }
                }
                // A method name that matches no case falls through the switch and returns null.
                return null;
            }
            catch (DataAdapterMethodException ex)
            {
                // Converts the adapter error into the same error shape used by the parameter
                // checks, with a short message and a detailed text.
                return CreateError(ex.Error.GetShortDisplayMessage(), ex.Error.GetDetailedError());
            }
        }

        /// <inheritdoc />
        protected override IReadOnlyDictionary<string, string> BuildParametersCore(AdapterDataModeling dataModeling, CancellationToken cancellationToken)
        {
            // Numbers the table configurations in view order and keys each JSON string by its
            // invariant index, so three tables give "0", "1" and "2", the keys BuildCore reads
            // back. GetTableConfigurations skips views whose table is not in the schema, so the
            // indexes stay contiguous.
            return GetTableConfigurations(dataModeling)
                .Select((tableConfig, i) => new {tableConfig, i})
                .ToDictionary(x => x.i.ToString(CultureInfo.InvariantCulture), x => x.tableConfig.ToJson());
        }

        /// <inheritdoc />
        protected override AdapterDataModeling BuildCore(IReadOnlyDictionary<string, string> parameters, CancellationToken cancellationToken)
        {
            // Both builders start empty and are filled once per table entry; they are frozen only
            // after the loop ends.
            MutableDataSchema mutableSchema = new MutableDataSchema();
            MutableAdapterDataModeling mutableDataModeling = new MutableAdapterDataModeling();

            // Create schema of the data
            // ReSharper disable once LoopCanBeConvertedToQuery
            for (int i = 0; parameters.TryGetValue(i.ToString(CultureInfo.InvariantCulture), out string q); i++)
            {
                // The loop reads keys "0", "1" and so on, and stops at the first missing index.
                // With keys "0", "1" and "3", the entry under "3" is never read. FromJson throws
                // if an entry lacks a required setting.
                var tableConfig = TableConfiguration.FromJson(q);

                // Adds this table, built from the configuration's ids, column names and renames,
                // segment and date range, to the shared mutable schema over a connection. Wait
                // blocks until the async call finishes, so the table is in the schema before the
                // next entry is read or the schema is frozen.
                dataSourceLink.ExecuteWithConnection<GoogleAnalyticsAdapterConnection>(cancellationToken, connection =>
                    connection.AddTableToSchemaAsync(
                        mutableSchema,
                        tableConfig.AccountId, tableConfig.PropertyId, tableConfig.ViewId,
                        tableConfig.Name, tableConfig.DisplayName,
                        tableConfig.ColumnNames, tableConfig.ColumnRenames,
                        tableConfig.SegmentId, tableConfig.SegmentName, tableConfig.SegmentDefinition,
                        tableConfig.DateRangeKind,
                        tableConfig.DateRangeStart, tableConfig.DateRangeEnd,
                        cancellationToken).Wait(cancellationToken)
                );


                //Create the view modeling
                var adapterModeling = new MutableAdapterViewModeling
                {
                    Id = new Guid(tableConfig.ViewModelingId),
                    TableName = tableConfig.Name,
                    DisplayName = tableConfig.DisplayName
                };

                // Only a prompted range gets a prompt; the other ranges keep the dates stored in the
                // table configuration.
                if (tableConfig.DateRangeKind == DateRangeKind.Prompt)
                {
                    // Defines one date-valued prompt of range type named "Date range". It is bound
                    // to this table by its name and tagged with the parameter type
                    // GoogleAnalytics.Parameter.
                    var dynPrompt = new MutablePromptDefinition
                    {
                        DisplayName = "Date range",
                        Name = "Date range",
                        ValueType = DataValueType.Date,
                        TableName = tableConfig.Name,
                        ParameterType = "GoogleAnalytics.Parameter",
                        OrderPriority = 0
                    };
                    dynPrompt.PromptTypes.Add(PromptType.Range);

                    adapterModeling.PromptDefinitions.Add(dynPrompt);
                }

                // Views are added in entry order. Each view's Id comes from parsing ViewModelingId
                // with new Guid, which throws FormatException for a string that is not a GUID.
                mutableDataModeling.Views.Add(adapterModeling);
            }

            // Freezes the schema and wraps it for the modeling. An empty parameter set yields a
            // modeling with no views and an empty schema.
            mutableDataModeling.AdapterDataSchema = new AdapterDataSchema(mutableSchema.AsImmutable());

            return mutableDataModeling.AsImmutable();
        }

        /// <summary>
        /// Builds the { error: { message, details } } object returned to the page; details stays
        /// null when not given.
        /// </summary>
        private static object CreateError(
            [Localizable(false)] string message,
            string details = null)
        {
            return new { error = new { message, details } };
        }

        /// <summary>
        /// Reverses BuildCore: for each view whose table exists in the schema, it reads the column
        /// names, per-column renames and the table's Ga* attributes back into a TableConfiguration.
        /// As an iterator, it does this work only when enumerated.
        /// </summary>
        private static IEnumerable<TableConfiguration> GetTableConfigurations(
            AdapterDataModeling dataModeling)
        {
            foreach (var adapterDataModeling in dataModeling.Views)
            {
                if (dataModeling.AdapterDataSchema.DataSchema.Tables.TryGet(adapterDataModeling.TableName,
                    out var originalSchema))
                {
                    // The schema's column order sets the order of both the names and the renames,
                    // so the two lists stay index-aligned.
                    var columns = originalSchema.Columns.Select(c => c.Name).ToList();
                    // Read renames from columns
                    Func<DataColumnSchema, string> getRename = col =>
                    {
                        if (col.Attributes.TryGetValue("GaColumnRename", out var rename))
                        {
                            return rename;
                        }

                        return null;
                    };

                    // One entry per column, null where the column has no GaColumnRename attribute,
                    // so this list is as long as the column list.
                    var renames = originalSchema.Columns.Select(getRename).ToList();

                    // The range kind and both dates are read whatever the kind is, and both dates
                    // are parsed with the invariant culture.
                    var rangeKind =
                        (DateRangeKind) Enum.Parse(typeof(DateRangeKind),
                            originalSchema.Attributes["GaDateRangeKind"]);
                    var startDate = DateTime.Parse(originalSchema.Attributes["GaDateRangeStart"],
                        CultureInfo.InvariantCulture);
                    var endDate = DateTime.Parse(originalSchema.Attributes["GaDateRangeEnd"],
                        CultureInfo.InvariantCulture);

                    // The view modeling Id travels as a string, so the next BuildCore reuses it
                    // instead of creating a new one.
                    yield return new TableConfiguration(adapterDataModeling.Id.ToString(), adapterDataModeling.TableName,
                        adapterDataModeling.DisplayName,
                        originalSchema.Attributes["GaAccountId"], originalSchema.Attributes["GaWebPropertyId"],
                        originalSchema.Attributes["GaViewId"],
                        columns, renames, originalSchema.Attributes["GaSegmentId"],
                        originalSchema.Attributes["GaSegmentName"], originalSchema.Attributes["GaSegmentDefinition"],
                        rangeKind, startDate, endDate);
                }
            }
        }

        /// <summary>
        /// Runs one metadata query on a connection from the link; the lambda copies out the result
        /// list and any error. A non-null error is rethrown as DataAdapterMethodException, which
        /// ExecuteCallbackCore turns into an error object. A null restrictions array is passed
        /// through as it is.
        /// </summary>
        private List<object> GetMetadata(GoogleAnalyticsAdapterConnection.MetadataType type, string[] restrictions, CancellationToken cancellationToken)
        {
            List<object> result = null;
            DataAdapterMethodError error = null;
            this.dataSourceLink.ExecuteWithConnection<GoogleAnalyticsAdapterConnection>(cancellationToken, connection => { error = connection.GetMetadata(type, restrictions, cancellationToken, out result); });

            if (error != null)
            {
                throw new DataAdapterMethodException(error);
            }

            // When there is no error, the list is returned as the connection produced it.
            return result;
        }

        /// <summary>
        /// A data view configuration.
        /// </summary>
        private class TableConfiguration
        {
            private readonly string viewModelingId;
            private readonly string name;
            private readonly string displayName;
            private readonly string accountId;
            private readonly string propertyId;
            private readonly string viewId;
            private readonly IReadOnlyList<string> columnNames;
            private readonly IReadOnlyList<string> columnRenames;

            private readonly string segmentId;
            private readonly string segmentName;
            private readonly string segmentDefinition;
            private readonly DateRangeKind dateRangeKind;
            private readonly DateTime dateRangeStart;
            private readonly DateTime dateRangeEnd;

            /// <summary>
            /// Stores every value as given without checks; FromJson is where the required settings
            /// are enforced.
            /// </summary>
            public TableConfiguration(string viewModelingId, string name, string displayName, string accountId, string propertyId, string viewId, IReadOnlyList<string> columnNames, IReadOnlyList<string> columnRenames, string segmentId, string segmentName, string segmentDefinition, DateRangeKind dateRangeKind, DateTime dateRangeStart, DateTime dateRangeEnd)
            {
                this.viewModelingId = viewModelingId;
                this.name = name;
                this.displayName = displayName;
                this.accountId = accountId;
                this.propertyId = propertyId;
                this.viewId = viewId;
                this.columnNames = columnNames;
                this.columnRenames = columnRenames;
                this.segmentId = segmentId;
                this.segmentName = segmentName;
                this.segmentDefinition = segmentDefinition;
                this.dateRangeKind = dateRangeKind;
                this.dateRangeStart = dateRangeStart;
                this.dateRangeEnd = dateRangeEnd;
            }

            /// <summary>
            /// String form of the view modeling GUID, which BuildCore parses with new Guid.
            /// </summary>
            public string ViewModelingId => this.viewModelingId;

            /// <summary>Gets the table name.</summary>
            public string Name => this.name;

            /// <summary>Gets the display name.</summary>
            public string DisplayName => this.displayName;

            /// <summary>Gets the account id.</summary>
            public string AccountId => this.accountId;

            /// <summary>Gets the property id.</summary>
            public string PropertyId => this.propertyId;

            public string ViewId => this.viewId;
            /// <summary>
            /// When built by GetTableConfigurations, ColumnRenames has one entry per column name,
            /// with null where a column has no rename.
            /// </summary>
            public IReadOnlyList<string> ColumnNames => this.columnNames;
            public IReadOnlyList<string> ColumnRenames => this.columnRenames;

            public string SegmentId => this.segmentId;

            public string SegmentName => this.segmentName;

            public string SegmentDefinition => this.segmentDefinition;
            /// <summary>
            /// DateRangeStart and DateRangeEnd hold DateTime.MinValue wherever the range kind does
            /// not use them.
            /// </summary>
            public DateRangeKind DateRangeKind => this.dateRangeKind;
            public DateTime DateRangeStart => this.dateRangeStart;
            public DateTime DateRangeEnd => this.dateRangeEnd;

            /// <summary>
            /// Parses the flat string map sent by the page or written by ToJson. All eleven keys
            /// checked below are required, and if any one is missing a DataAdapterMethodException
            /// is thrown.
            /// </summary>
            public static TableConfiguration FromJson(string json)
            {
                var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                if (!(dict.TryGetValue("tableName", out var tableName) &&
                      dict.TryGetValue("tableDisplayName", out var tableDisplayName) &&
                      dict.TryGetValue("accountId", out var accountId) &&
                      dict.TryGetValue("propertyId", out var propertyId) &&
                      dict.TryGetValue("viewId", out var viewId) &&
                      dict.TryGetValue("selectedColumns", out var selectedColumns) &&
                      dict.TryGetValue("columnRenames", out var columnRenames) &&
                      dict.TryGetValue("segmentId", out var segmentId) &&
                      dict.TryGetValue("segmentName", out var segmentName) &&
                      dict.TryGetValue("segmentDefinition", out var segmentDefinition) &&
                      dict.TryGetValue("dateRangeKind", out var dateRangeKindString)))
                {
                    throw new DataAdapterMethodException(
                        DataAdapterMethodError.CreateKnownRuntimeError(
                            "Required model parameters are missing."));
                }

                // viewModelingId is optional: a table new from the page gets a fresh GUID, while a
                // table saved earlier keeps its Id through the round trip.
                if (!dict.TryGetValue("viewModelingId", out var viewModelingId))
                {
                    viewModelingId = Guid.NewGuid().ToString();
                }

                // selectedColumns and columnRenames are JSON arrays encoded as strings inside the
                // outer map, matching the nested SerializeObject calls in ToJson.
                var columnNamesList = JsonConvert.DeserializeObject<List<string>>(selectedColumns);
                var columnRenamesList = JsonConvert.DeserializeObject<List<string>>(columnRenames);
                // Enum.Parse with this overload is case-sensitive and throws ArgumentException for
                // an unknown name.
                var dateRangeKind =
                    (DateRangeKind) Enum.Parse(typeof(DateRangeKind), dateRangeKindString);
                DateTime dateRangeStart;
                DateTime dateRangeEnd;
                // Only the dates a kind uses are read: FixedInterval reads dateRangeStart and
                // dateRangeEnd, FixedStartDate reads only the start, and any other kind reads
                // neither. A missing date key therefore throws KeyNotFoundException only for kinds
                // that need that date.
                switch (dateRangeKind)
                {
                    case DateRangeKind.FixedInterval:
                        dateRangeStart = DateTime.Parse(dict["dateRangeStart"], CultureInfo.InvariantCulture);
                        dateRangeEnd = DateTime.Parse(dict["dateRangeEnd"], CultureInfo.InvariantCulture);
                        break;
                    case DateRangeKind.FixedStartDate:
                        dateRangeStart = DateTime.Parse(dict["dateRangeStart"], CultureInfo.InvariantCulture);
                        // An open end is stored as DateTime.MinValue.
                        dateRangeEnd = DateTime.MinValue;
                        break;
                    default:
                        dateRangeStart = DateTime.MinValue;
                        dateRangeEnd = DateTime.MinValue;
                        break;
                }

                return new TableConfiguration(viewModelingId,
                    tableName,
                    tableDisplayName, 
                    accountId, propertyId, viewId,
                    columnNamesList, columnRenamesList, 
                    segmentId, segmentName, segmentDefinition,
                    dateRangeKind, dateRangeStart, dateRangeEnd);
            }

            /// <summary>
            /// Writes the same keys FromJson reads and always includes both dates. An unused date
            /// is written as 0001-01-01, the yyyy-MM-dd form of DateTime.MinValue, which FromJson
            /// ignores for kinds that do not use it.
            /// </summary>
            public string ToJson()
            {
                return
                    JsonConvert.SerializeObject(new
                    {
                        viewModelingId = viewModelingId,
                        tableName = name,
                        tableDisplayName = displayName,
                        accountId = accountId,
                        propertyId = propertyId,
                        viewId = viewId,
                        selectedColumns = JsonConvert.SerializeObject(columnNames),
                        columnRenames = JsonConvert.SerializeObject(ColumnRenames),
                        segmentId = segmentId,
                        segmentName = segmentName,
                        segmentDefinition = segmentDefinition,
                        dateRangeKind = DateRangeKind.ToString(),
                        dateRangeStart = dateRangeStart.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                        dateRangeEnd = dateRangeEnd.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                    });
            }
        }
    }
}
