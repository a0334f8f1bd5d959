/*
 * Builds a dialog that shows where a column's data comes from, grouped by files, database servers
 * and other sources. The constructor stores one ColumnOrigin. When the dialog script is built,
 * GetFlowBundle walks that origin with Visitor. Visitor hands source lookups to DataVisitor, and
 * both write into the same three dictionaries that Visitor owns. Origin kinds that have no source
 * only set flags on Visitor. The grouped result is sent to the client as "oldFlow", with an
 * optional "niceFlow" grid list, inside a single showDialog call, and the only client request
 * acted on is "Close".
 */
using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Web.Actions
{
    /// <summary>
    /// Dialog web view over a DataManager that presents the information flow of the one column
    /// origin passed at construction.
    /// </summary>
    class InformationFlowWebView : DialogWebView<DataManager>
    {
        /// <summary>
        /// Root of the origin tree that is walked each time the initialization script is built.
        /// </summary>
        private readonly ColumnOrigin columnOrigin;

        public InformationFlowWebView(DataManager dataManager, ColumnOrigin columnOrigin) : base(dataManager)
        {
            this.columnOrigin = columnOrigin;
        }

        /// <summary>
        /// Builds one JSON snapshot and appends a single script call that opens the client dialog
        /// with it.
        /// </summary>
        protected override void GetInitializationScriptCore(System.Text.StringBuilder scriptBuilder, DataManager snapshotNode)
        {
            var snapshot = new Json.JsonBundle();

            // The grouped flow is always computed and is always present in the snapshot, whether
            // or not the grid part below succeeds.
            var flowJson = GetFlowBundle(columnOrigin);

            // The view id goes to the client with the data, so its later requests, such as
            // "Close", reach this view.
            snapshot["webViewId"] = Id;
            snapshot["oldFlow"] = flowJson;

            // Optional could throw NotImplementedException
            try
            {
                // If building the diff grid throws NotImplementedException, "niceFlow" is left out
                // of the snapshot and the dialog still opens with "oldFlow" alone.
                var gridSettings = InformationFlowDiff.Create(SourceColumnOriginSetBuilder.CreateSets(columnOrigin, out var invalidPropertyColumns, out var usedMethods));
                var diffData = gridSettings.CreateGridSettings().Select(c => { return c.ToBundle(); });
                // ToList forces the lazy Select to run here, inside the try. A deferred sequence
                // would only be enumerated later during serialization, where a
                // NotImplementedException would no longer be caught.
                snapshot["niceFlow"] = diffData.ToList();
            }
            catch (System.NotImplementedException) { }

            // The serialized snapshot fills the {0} placeholder, so the client receives it as the
            // argument of showDialog.
            scriptBuilder.Append("Elteno.Actions.InformationFlow.showDialog({0});".Printf(snapshot.ToJson()));
        }

        /// <summary>
        /// Intentionally empty, so the dialog content is fixed at the moment it was opened and does
        /// not follow later data changes.
        /// </summary>
        protected override void OnUpdateRequired(bool isStreaming)
        {            
        }

        /// <summary>
        /// Only the "Close" method is acted on, and its args are ignored. Any other method name is
        /// silently dropped.
        /// </summary>
        protected override void InvokeModifyImpl(string method, string args)
        {
            if (method == "Close")
                OnDialogClosed();
        }

        /// <summary>
        /// Produces the bundle shape files[{path, columns}], databaseServers[{name,
        /// databases[{name, tables[{name, columns}]}]}] and others[{name, columns}], plus flag
        /// fields and the argument-less method names. Entries appear in the order the visitor's
        /// dictionaries enumerate them.
        /// </summary>
        private static Json.JsonBundle GetFlowBundle(ColumnOrigin columnOrigin)
        {
            var visitor = new Visitor();
            columnOrigin.Accept(visitor);

            var bundle = new Json.JsonBundle();

            // Files
            var filesGrouping = new List<Json.JsonBundle>();
            bundle["files"] = filesGrouping;

            foreach (var kvp in visitor.Files)
            {
                var fileData = new Json.JsonBundle();
                filesGrouping.Add(fileData);

                fileData["path"] = kvp.Key;
                // The value is the set of column labels that Visitor gathered for this file key.
                fileData["columns"] = kvp.Value;
            }

            var databaseServersGrouping = new List<Json.JsonBundle>();
            bundle["databaseServers"] = databaseServersGrouping;

            foreach (var serverKvp in visitor.DatabaseServers)
            {
                var serverData = new Json.JsonBundle();
                databaseServersGrouping.Add(serverData);

                serverData["name"] = serverKvp.Key;
                var databasesGrouping = new List<Json.JsonBundle>();
                serverData["databases"] = databasesGrouping;

                foreach (var databaseKvp in serverKvp.Value)
                {
                    var databaseData = new Json.JsonBundle();
                    databasesGrouping.Add(databaseData);

                    databaseData["name"] = databaseKvp.Key;
                    var tablesGrouping = new List<Json.JsonBundle>();
                    databaseData["tables"] = tablesGrouping;

                    foreach (var tableKvp in databaseKvp.Value)
                    {
                        var tableData = new Json.JsonBundle();
                        tablesGrouping.Add(tableData);

                        tableData["name"] = tableKvp.Key;
                        // "columns" holds the labels for one table or custom query under this
                        // server and database.
                        tableData["columns"] = tableKvp.Value;
                    }
                }
            }

            var othersGrouping = new List<Json.JsonBundle>();
            bundle["others"] = othersGrouping;

            foreach (var kvp in visitor.Other)
            {
                var fileData = new Json.JsonBundle();
                othersGrouping.Add(fileData);

                fileData["name"] = kvp.Key;
                fileData["columns"] = kvp.Value;
            }

            // These flags record origin kinds that carry no source to group under, so the client
            // can only show that they occurred.
            bundle["hasIndirect"] = visitor.HasIndirect;
            bundle["hasInvalid"] = visitor.HasInvalid;
            bundle["hasIndexSet"] = visitor.HasIndexSet;
            bundle["hasValidConstant"] = visitor.HasValidConstant;
            bundle["hasInvalidConstant"] = visitor.HasInvalidConstant;
            bundle["hasSubsets"] = visitor.HasSubsets;
            bundle["hasColumnNames"] = visitor.HasColumnNames;
            // Method names are stored as a set, so a method used by several columns is listed
            // once.
            bundle["argumentLessMethods"] = visitor.ArgumentLessMethods;
            bundle["hasSelection"] = visitor.HasSelection;

            return bundle;
        }

        /// <summary>
        /// Collects the column origin tree into grouping dictionaries and flags. Every Visit
        /// returns null, and results are read afterwards from the properties.
        /// </summary>
        class Visitor : ColumnOriginVisitor<object>
        {
            public Dictionary<string, HashSet<string>> Files
            {
                get { return files; }
            }

            public Dictionary<string, Dictionary<string, Dictionary<string, HashSet<string>>>> DatabaseServers
            {
                get { return databaseServers; }
            }

            public Dictionary<string, HashSet<string>> Other
            {
                get { return other; }
            }

            public bool HasIndirect
            {
                get { return hasIndirect; }
            }

            public bool HasInvalid
            {
                get { return hasInvalid; }
            }

            public bool HasIndexSet
            {
                get { return hasIndexSet; }
            }

            public bool HasValidConstant
            {
                get { return hasValidConstant; }
            }

            public bool HasInvalidConstant
            {
                get { return hasInvalidConstant; }
            }

            public bool HasSelection
            {
                get { return hasSelection; }
            }

            public bool HasColumnNames
            {
                get { return hasColumnNames; }
            }

            public bool HasSubsets
            {
                get { return hasSubsets; }
            }

            public HashSet<string> ArgumentLessMethods
            {
                get { return argumentLessMethods; }
            }

            #region Visitors

            /// <summary>
            /// The label is the column name, with the external id in parentheses when one exists.
            /// For example, column "Sales" with id "x1" becomes "Sales(x1)". DataVisitor returns
            /// the set for this column's source, creating nested entries as needed.
            /// </summary>
            public override object Visit(ColumnOrigin.SourceColumnOrigin origin)
            {
                // A new DataVisitor is made per visit, but it writes into this visitor's
                // dictionaries, so columns from the same source merge into one set.
                var dataVisitor = new DataVisitor(files, databaseServers, other);

                var colname = origin.ColumnName;
                if (origin.TryGetExternalId(out string externalId))
                    colname += "(" + externalId + ")";

                origin.SourceOrigin.Accept(dataVisitor).Add(colname);
                return null;
            }

            public override object Visit(ColumnOrigin.DataFunctionPropertyOutputColumnOrigin origin)
            {
                var dataVisitor = new DataVisitor(files, databaseServers, other);

                // A data function property output has no column name here, so a fixed label stands
                // for it in the data function's entry.
                origin.DataFunctionOrigin.Accept(dataVisitor).Add("Data function property output");
                return null;
            }

            public override object Visit(ColumnOrigin.ExpressionFunctionOrigin origin)
            {
                var dataVisitor = new DataVisitor(files, databaseServers, other);

                // Uses the same grouping as a data function output, with its own fixed label.
                origin.DataFunctionOrigin.Accept(dataVisitor).Add("Expression function");
                return null;
            }

            /// <summary>
            /// Recurses with this same visitor, so inner origins add to the shared dictionaries and
            /// flags. A nested combined origin is flattened the same way.
            /// </summary>
            public override object Visit(ColumnOrigin.CombinedColumnOrigin origin)
            {
                foreach (var innerOrigin in origin.Origins)
                    innerOrigin.Accept(this);
                return null;
            }

            public override object Visit(ColumnOrigin.IndirectColumnOrigin origin)
            {
                hasIndirect = true;
                return null;
            }

            public override object Visit(ColumnOrigin.InvalidColumnOrigin origin)
            {
                hasInvalid = true;
                return null;
            }

            public override object Visit(ColumnOrigin.IndexSetOrigin origin)
            {
                hasIndexSet = true;
                return null;
            }

            /// <summary>
            /// Any constant type T sets the same single flag, and the value itself is not recorded.
            /// </summary>
            public override object Visit<T>(ColumnOrigin.ValidConstantOrigin<T> origin)
            {
                hasValidConstant = true;
                return null;
            }

            public override object Visit(ColumnOrigin.InvalidConstantOrigin origin)
            {
                hasInvalidConstant = true;
                return null;
            }

            public override object Visit(ColumnOrigin.ColumnNamesOrigin origin)
            {
                hasColumnNames = true;
                return null;
            }

            /// <summary>
            /// Unlike the other leaf kinds, these are recorded by name rather than by a flag.
            /// </summary>
            public override object Visit(ColumnOrigin.ArgumentLessMethodOrigin origin)
            {
                argumentLessMethods.Add(origin.MethodName);
                return null;
            }

            public override object Visit(ColumnOrigin.SelectionOrigin origin)
            {
                hasSelection = true;
                return null;
            }

            public override object Visit(ColumnOrigin.SubsetsOrigin origin)
            {
                hasSubsets = true;
                return null;
            }

            /// <summary>
            /// Low-level expression origins add nothing to the result.
            /// </summary>
            public override object Visit(ColumnOrigin.LowLevelExpressionOrigin origin)
            {                
                return null;
            }

            /// <summary>
            /// Creates the section the first time it is needed, so sections with no entries never
            /// appear in "others".
            /// </summary>
            public override object Visit(ColumnOrigin.DocumentPropertyOrigin origin)
            {
                if (!other.TryGetValue("Document Property", out var set))
                {
                    set = new HashSet<string>();
                    other["Document Property"] = set;
                }

                set.Add(origin.Name);
                return null;
            }

            /// <summary>
            /// The entry reads "Name(TableName)", so same-named properties on different tables stay
            /// distinct.
            /// </summary>
            public override object Visit(ColumnOrigin.DataTablePropertyOrigin origin)
            {
                if (!other.TryGetValue("Data Table Property", out var set))
                {
                    set = new HashSet<string>();
                    other["Data Table Property"] = set;
                }

                set.Add(origin.Name + "(" + origin.TableName + ")");
                return null;
            }

            public override object Visit(ColumnOrigin.ColumnPropertyOrigin origin)
            {
                if (!other.TryGetValue("Column Property", out var set))
                {
                    set = new HashSet<string>();
                    other["Column Property"] = set;
                }

                // Formatted as "Name(Column)", using the column's string form.
                set.Add(origin.Name + "(" + origin.Column + ")");
                return null;
            }

            public override object Visit(ColumnOrigin.ColumnPropertyUnknownColumnOrigin origin)
            {
                if (!other.TryGetValue("Unknown Column Property", out var set))
                {
                    set = new HashSet<string>();
                    other["Unknown Column Property"] = set;
                }

                // The literal "#UnknownColumn#" stands in place of the column name. All
                // unknown-column properties with the same Name therefore share one entry.
                set.Add(origin.Name + "(" + "#UnknownColumn#" + ")");
                return null;
            }

            /// <summary>
            /// Properties listed as possibly used go into their own "Possibly …" sections, apart
            /// from the definite property sections above. Table and column entries are written as
            /// value then key, for example "Orders.Rate" for key "Rate" and value "Orders".
            /// </summary>
            public override object Visit(ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin origin)
            {
                foreach (var identifier in origin.DocumentProperties)
                {
                    AddToOther("Possibly Document Property", identifier);
                }

                foreach (var kvp in origin.TableProperties)
                {
                    foreach (var identifier in kvp.Value)
                        AddToOther("Possibly Table Property", identifier + "." + kvp.Key);
                }

                foreach (var kvp in origin.ColumnProperties)
                {
                    foreach (var identifier in kvp.Value)
                        AddToOther("Possibly Column Property", identifier + "." + kvp.Key);
                }

                return null;
            }

            #endregion

            /// <summary>
            /// These collections are created once per Visitor and handed by reference to each
            /// DataVisitor, which is what lets both visitors fill the same structure.
            /// </summary>
            private readonly Dictionary<string, HashSet<string>> files = new Dictionary<string, HashSet<string>>();
            /// <summary>
            /// Nesting is server key, then database name, then table or query label, then the set
            /// of column labels.
            /// </summary>
            private readonly Dictionary<string, Dictionary<string, Dictionary<string, HashSet<string>>>> databaseServers = new Dictionary<string, Dictionary<string, Dictionary<string, HashSet<string>>>>();
            private readonly Dictionary<string, HashSet<string>> other = new Dictionary<string, HashSet<string>>();
            private readonly HashSet<string> argumentLessMethods = new HashSet<string>();

            private bool hasIndirect;
            private bool hasInvalid;
            private bool hasIndexSet;
            private bool hasValidConstant;
            private bool hasInvalidConstant;
            private bool hasSelection;
            private bool hasColumnNames;
            private bool hasSubsets;

            /// <summary>
            /// Same get-or-create step as in the property visits, keyed by section header.
            /// </summary>
            void AddToOther(string header, string value)
            {
                if (!other.TryGetValue(header, out var set))
                {
                    set = new HashSet<string>();
                    other[header] = set;
                }

                set.Add(value);
            }
        }

        /// <summary>
        /// For a data origin, returns the label set into which the caller adds its column label. It
        /// creates the file, server, database, table or other entry on first use.
        /// </summary>
        class DataVisitor : DataOriginVisitor<HashSet<string>>
        {
            private readonly Dictionary<string, HashSet<string>> files;
            private readonly Dictionary<string, Dictionary<string, Dictionary<string, HashSet<string>>>> databaseServers;
            private readonly Dictionary<string, HashSet<string>> other;

            /// <summary>
            /// Keeps the caller's dictionaries rather than copies, so entries created here are
            /// visible through Visitor's properties.
            /// </summary>
            public DataVisitor(Dictionary<string, HashSet<string>> files, Dictionary<string, Dictionary<string, Dictionary<string, HashSet<string>>>> databaseServers, Dictionary<string, HashSet<string>> other)
            {
                this.files = files;
                this.databaseServers = databaseServers;
                this.other = other;
            }

            /// <summary>
            /// Returns the existing value for the key, or stores and returns a new empty one.
            /// Repeated sources therefore always resolve to the same set.
            /// </summary>
            static T GetOrCreateCollection<T>(Dictionary<string, T> dict, string key) where T: new()
            {
                if (!dict.TryGetValue(key, out var collection))
                {
                    collection = new T();
                    dict[key] = collection;
                }

                return collection;
            }

            static void GetConnectorCommon(DataOrigin.ConnectorOrigin origin, out string server, out string database)
            {
                // The server key combines connector type, credentials origin and, when present,
                // the "Server" attribute. For example, display name "Pg", type id "pg",
                // credentials X and server "db1" give "{Pg (pg) | CredentialsOrigin:X}: db1".
                server = "{" + origin.TypeIdDisplayName + " (" + origin.TypeId + ") | CredentialsOrigin:" + origin.CredentialsOrigin.ToString() + "}";
                if (TryGetAttribute("Server", out var serverAttribute))
                    server = server + ": " + serverAttribute;
                // A connector without a "Database" attribute groups under the empty-string
                // database name, not null. Null cannot be a Dictionary key.
                if (!TryGetAttribute("Database", out database))
                    database = string.Empty;

                // Scans the attributes in order and returns the first exact, case-sensitive key
                // match. Later attributes with the same key are ignored.
                bool TryGetAttribute(string key, out string value)
                {
                    foreach (KeyValuePair<string, string> attribute in origin.Attributes)
                    {
                        if (attribute.Key.Equals(key))
                        {
                            value = attribute.Value;
                            return true;
                        }
                    }
                    value = null;
                    return false;
                }
            }

            #region Visitors
            public override HashSet<string> Visit(DataOrigin.ConnectorTableOrigin origin)
            {
                GetConnectorCommon(origin, out var server, out var database);
                var table = origin.TableDisplayName + " (" + origin.Table + ")";

                // Walks or creates server, then database, then table, and returns the table's
                // column set. The table label carries both the display name and the raw table
                // name.
                return GetOrCreateCollection(GetOrCreateCollection(GetOrCreateCollection(databaseServers, server), database), table);
            }

            public override HashSet<string> Visit(DataOrigin.ConnectorCustomQueryOrigin origin)
            {
                GetConnectorCommon(origin, out var server, out var database);
                var query = origin.DisplayName + " (" + origin.CustomQuery + ")";

                // Custom queries sit at the table level, labeled by display name plus the query
                // text. Two queries that differ only in text get separate entries.
                return GetOrCreateCollection(GetOrCreateCollection(GetOrCreateCollection(databaseServers, server), database), query);
            }

            public override HashSet<string> Visit(DataOrigin.DataFunctionOrigin origin)
            {
                // Non-connector sources group under "others", with a type prefix so different
                // kinds with equal names do not collide.
                return GetOrCreateCollection(other, "Datafunction: " + origin.ScriptOrFunctionName);
            }

            public override HashSet<string> Visit(DataOrigin.CustomDataFunctionOrigin origin)
            {
                return GetOrCreateCollection(other, "Custom data function: " + origin.TypeIdentifier.Name);
            }

            public override HashSet<string> Visit(DataOrigin.EmptyTopOrigin origin)
            {
                // Uses a fixed key, so every empty-top source merges into one entry.
                return GetOrCreateCollection(other, "Empty top data table");
            }

            public override HashSet<string> Visit(DataOrigin.DatabaseDataSourceOrigin origin)
            {
                // The key contains both the connection string and the SQL statement. The same
                // connection with a different statement is a separate entry.
                return GetOrCreateCollection(other, "DatabaseDateSource: " + origin.ConnectionString + " " + origin.SqlStatement);
            }

            public override HashSet<string> Visit(DataOrigin.CustomCalculationOrigin origin)
            {
                return GetOrCreateCollection(other, "Custom calculation: " + origin.TypeIdentifier.Name);
            }

            public override HashSet<string> Visit(DataOrigin.CustomDataSourceOrigin origin)
            {
                return GetOrCreateCollection(other, "Custom data source: " + origin.FullTypeName);
            }

            public override HashSet<string> Visit(DataOrigin.CustomDataTransformationOrigin origin)
            {
                return GetOrCreateCollection(other, "Custom data transformation: " + origin.FullTypeName);
            }

            public override HashSet<string> Visit(DataOrigin.VirtualColumnProducerOrigin origin)
            {
                return GetOrCreateCollection(other, "Virtual column producer: " + origin.TypeIdentifierName);
            }

            public override HashSet<string> Visit(DataOrigin.InformationLinkOrigin origin)
            {
                // Keyed by the id's string form, so the same information link seen from several
                // columns merges.
                return GetOrCreateCollection(other, "InformationLink: " + origin.Id.ToString());
            }

            public override HashSet<string> Visit(DataOrigin.SbdfInLibraryOrigin origin)
            {
                return GetOrCreateCollection(other, "SbdfInLibrary: " + origin.Id.ToString());
            }

            public override HashSet<string> Visit(DataOrigin.UnknownIDataReaderOrigin origin)
            {
                return GetOrCreateCollection(other, "Unknown I data reader: " + origin.FullTypeName);
            }

            public override HashSet<string> Visit(DataOrigin.UnknownDataReaderOrigin origin)
            {
                return GetOrCreateCollection(other, "Unknown data reader: " + origin.FullTypeName);
            }

            public override HashSet<string> Visit(DataOrigin.PersistenceOrigin origin)
            {
                // Like the two fixed-label cases nearby, all sources of this kind share one entry.
                return GetOrCreateCollection(other, "Persisted data");
            }

            public override HashSet<string> Visit(DataOrigin.ApiDataRowReaderColumnOrigin origin)
            {
                return GetOrCreateCollection(other, "API DataRowReaderColumn");
            }

            public override HashSet<string> Visit(Dxp.Data.Import.FileDataOrigin.PathOrigin origin)
            {
                // The key includes the IsCustom flag, so the same path read with and without a
                // custom extension yields two file entries.
                return GetOrCreateCollection(files, origin.FilePath + " (IsCustom: " + ((Dxp.Data.Import.FileDataOrigin)origin).IsCustomExtension.ToString() + ")");
            }

            public override HashSet<string> Visit(Dxp.Data.Import.FileDataOrigin.ClipboardOrigin origin)
            {
                // The cast to the FileDataOrigin base reads FullTypeName and IsCustomExtension.
                // Clipboard, stream and upload origins have no path, so the type name identifies
                // them.
                return GetOrCreateCollection(files, "Clipboard file: " + ((Dxp.Data.Import.FileDataOrigin)origin).FullTypeName + " (IsCustom: " + ((Dxp.Data.Import.FileDataOrigin)origin).IsCustomExtension.ToString() + ")");
            }

            public override HashSet<string> Visit(Dxp.Data.Import.FileDataOrigin.StreamOrigin origin)
            {
                return GetOrCreateCollection(files, "Stream file: " + ((Dxp.Data.Import.FileDataOrigin)origin).FullTypeName + " (IsCustom: " + ((Dxp.Data.Import.FileDataOrigin)origin).IsCustomExtension.ToString() + ")");
            }

            public override HashSet<string> Visit(Dxp.Data.Import.FileDataOrigin.UploadedOrigin origin)
            {
                // Uploaded files follow the same labeling as clipboard and stream files, with
                // their own prefix.
                return GetOrCreateCollection(files, "Uploaded file: " + ((Dxp.Data.Import.FileDataOrigin)origin).FullTypeName + " (IsCustom: " + ((Dxp.Data.Import.FileDataOrigin)origin).IsCustomExtension.ToString() + ")");
            }
            #endregion
        }
    }
}
