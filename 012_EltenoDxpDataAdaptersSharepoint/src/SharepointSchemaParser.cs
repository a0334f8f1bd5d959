/*
 * Turns a SharePoint list description from Microsoft Graph into a TreeSchema. ParseListSchema
 * builds a fixed skeleton of root, value list, value item and fields, then adds one node per
 * column. For most columns it asks GetDataValueType for the type, which relies on GetColumnInfo to
 * reduce the column's type facet to a short type string. A lookup column that points at another
 * list triggers a Graph request through SharepointAdapterConnection, and its result is read right
 * after the call. The token must therefore already carry valid Graph tokens, and siteId must name
 * the site that holds the target list.
 */
using log4net;

using Newtonsoft.Json;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.TreeData;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree.Adapter.Json.NET;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Elteno.Dxp.Data.Adapters.Sharepoint
{
    /// <summary>
    /// Parses schema for sharepoint lists. Assumes the AdapterToken already has valid Microsoft graph tokens available.
    /// </summary>
    internal class SharepointSchemaParser
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(SharepointSchemaParser));
        /// <summary>
        /// Column names that GetDataValueType reports as metadata. Contains on this array uses
        /// exact, case-sensitive comparison, so "id" would not match "ID".
        /// </summary>
        private static readonly string[] MetaDataColumns =
        {
            "ComplianceAssetId",
            "Modified",
            "Created",
            "Author",
            "Editor",
            "_UIVersionString",
            "ItemChildCount",
            "FolderChildCount",
            "_ComplianceFlags",
            "_ComplianceTag",
            "_ComplianceTagWrittenTime",
            "_ComplianceTagUserId",
            "AppAuthor",
            "AppEditor",
            "ID",
        };

        /// <summary>
        /// Base of the lookup request: siteId and the target list id are appended to form
        /// sites/{siteId}/lists/{listId}?expand=columns.
        /// </summary>
        private const string SitesEndpointUrl = "https://graph.microsoft.com/v1.0/sites/";
        public SharepointSchemaParser(IDataAdapterExecutionContext executionContext)
        {
            this.ExecutionContext = executionContext;
        }

        private IDataAdapterExecutionContext ExecutionContext { get; }

        /// <summary>
        /// Reads name, displayName and id from listDataNode and returns the built schema. The
        /// "value" list node and every checkbox-choice list are registered as tables. All other
        /// kept columns become value nodes under "fields".
        /// </summary>
        public TreeSchema ParseListSchema(IDataTreeNode listDataNode, AdapterToken token, string siteId)
        {
            Logger.Debug("Parsing SharePoint List schema.");
            string name = listDataNode["name"].CastToString();
            string displayName = listDataNode["displayName"].CastToString();
            string id = listDataNode["id"].CastToString();

            StructureNode rootNode = new StructureNode
            {
                Name = name,
                DisplayName = displayName
            };
            StructureNode valueNode = new StructureNode
            {
                Name = "value",
                DisplayName = displayName
            };
            // The root, then a "value" array whose items hold a "fields" object, mirrors a Graph
            // list-items payload where each entry carries its column values in fields.
            StructureNode fieldsNode = new StructureNode
            {
                Name = "fields",
                DisplayName = "fields",
            };
            valueNode.AddChild(fieldsNode);
            ListNode fieldsList = new ListNode
            {
                Name = "value",
                DisplayName = displayName
            };
            // The item template is valueNode, so "fields" is reached through each list entry
            // rather than directly from the root.
            fieldsList.SetItemsNode(valueNode);
            rootNode.AddChild(fieldsList);


            var schemaBuilder = new TreeSchemaBuilder
            {
                Name = displayName,
                Identifier = id,
                Root = rootNode,
            };
            schemaBuilder.Tables.Add(fieldsList);

            // If columns is missing or is not a JsonListNode, the loop runs over an empty list and
            // the schema holds only the skeleton.
            var columns = listDataNode["columns"] as JsonListNode;

            foreach (var column in columns?.Children() ?? new List<IDataTreeNode>())
            {
                // Choice columns are typed as strings here and never go through GetDataValueType.
                IDataTreeNode choice = column["choice"];
                if (choice != null)
                {
                    // When displayAs is missing, the comparison is made against null and the
                    // column falls to the single-value branch.
                    bool isCheckboxChoice = (string)column["choice"]["displayAs"]?.CastToString() == "checkBoxes";
                    string displayname = column["displayName"].CastToString();
                    if (isCheckboxChoice)
                    {
                        // Checkbox choices can hold several values per item, so they are modeled
                        // as a nested list of strings whose items are named "value", and
                        // registered as a table of their own.
                        var list = new ListNode
                        {
                            Name = column["name"].CastToString(),
                            DisplayName = displayname
                        };
                        var choices = new ValueNode
                        {
                            Name = "value",
                            DisplayName = displayname,
                            Type = DataValueType.String,
                        };
                        list.SetItemsNode(choices);
                        fieldsNode.AddChild(list);
                        schemaBuilder.Tables.Add(list);
                    }
                    else
                    {
                        var node = new ValueNode
                        {
                            Name = column["name"].CastToString(),
                            DisplayName = displayname,
                            Type = DataValueType.String,
                        };
                        fieldsNode.AddChild(node);
                    }
                }
                else if (column["personOrGroup"]?["allowMultipleSelection"].CastToBool() != true)
                {
                    var (columnType, isReadable, excludeByDefault, supportsDataOnDemandFilter) = GetDataValueType(column, token, siteId);

                    // A column whose type string is not recognized is logged at debug level and
                    // left out of the schema.
                    if (isReadable)
                    {
                        var columnName = column["name"].CastToString();
                        if (string.Equals("ID", columnName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Capitalization of the ID column can be changed.
                            columnName = "id";
                        }

                        var node = new ValueNode
                        {
                            Name = columnName,
                            DisplayName = column["displayName"].CastToString(),
                            Type = columnType,
                            ExcludeByDefault = excludeByDefault,
                            SupportsDataOnDemandFilter = supportsDataOnDemandFilter,
                        };
                        fieldsNode.AddChild(node);
                    }
                    else
                    {
                        Logger.DebugFormat(CultureInfo.InvariantCulture, "Column with name: {0} has an unsupported data type", column["name"]);
                    }
                }
            }

            return schemaBuilder.Build();
        }

        /// <summary>
        /// Matches the column's name against MetaDataColumns.
        /// </summary>
        private static bool CheckIfMetaDataColumn(IDataTreeNode column)
        {
            return MetaDataColumns.Contains(column["name"].CastToString());
        }

        /// <summary>
        /// Maps GetColumnInfo's type string to a DataValueType. "long" and "double" both become
        /// Double. Any string not listed, including null, gives a null type with isReadable false.
        /// The third element reports membership in MetaDataColumns, and the fourth passes through
        /// GetColumnInfo's flag.
        /// </summary>
        private (DataValueType type, bool isReadable, bool isMetadataColumn, bool excludeByDefault) GetDataValueType(IDataTreeNode column, AdapterToken token = null, string siteId = null)
        {
            // token and siteId are used only if a lookup column has to be resolved.
            var (columnInfo, excludeByDefault) = GetColumnInfo(column, token, siteId);
            var isMetaDataColumn = CheckIfMetaDataColumn(column);
            if (columnInfo == "boolean")
            {
                return (DataValueType.Bool, true, isMetaDataColumn, excludeByDefault);
            }
            else if (columnInfo == "long")
            {
                return (DataValueType.Double, true, isMetaDataColumn, excludeByDefault);
            }
            else if (columnInfo == "double")
            {
                return (DataValueType.Double, true, isMetaDataColumn, excludeByDefault);
            }
            else if (columnInfo == "currency")
            {
                return (DataValueType.Decimal, true, isMetaDataColumn, excludeByDefault);
            }
            else if (columnInfo == "dateOnly")
            {
                return (DataValueType.Date, true, isMetaDataColumn, excludeByDefault);
            }
            else if (columnInfo == "dateTime")
            {
                return (DataValueType.DateTime, true, isMetaDataColumn, excludeByDefault);
            }
            else if (columnInfo == "int")
            {
                return (DataValueType.Int, true, isMetaDataColumn, excludeByDefault);
            }
            else if (columnInfo == "string")
            {
                return (DataValueType.String, true, isMetaDataColumn, excludeByDefault);
            }
            else
            {
                return (null, false, isMetaDataColumn, excludeByDefault);
            }
        }

        /// <summary>
        /// Returns a type string and an exclude-by-default flag. The first matching facet in the
        /// else-if chain sets a provisional type, so a column with several facets takes the
        /// earliest one. The dateTime, calculated and number steps below then refine it.
        /// excludeByDefault starts true and is cleared for person, lookup and unrecognized columns.
        /// </summary>
        private (string, bool) GetColumnInfo(IDataTreeNode column, AdapterToken token, string siteId)
        {
            string type;
            bool excludeByDefault = true;
            if (column["boolean"] != null)
            {
                type = "boolean";
            }
            else if (column["currency"] != null)
            {
                type = "currency";
            }
            else if (column["number"] != null)
            {
                type = "number";
            }
            else if (column["dateTime"] != null)
            {
                type = "dateTime";
            }
            else if (column["personOrGroup"] != null)
            {
                type = "string";
                excludeByDefault = false;
            }
            else if (column["text"] != null)
            {
                type = "string";
            }
            else if (column["lookup"] != null)
            {
                // A multi-valued lookup returns early with no type, which GetDataValueType reports
                // as unreadable.
                if (column["lookup"]["allowMultipleValues"].CastToBool() == true)
                {
                    // we can't handle this - lookup1, lookup2, lookup3 etc will be easier.
                    return (null, false);
                }

                var columnName = column["lookup"]["columnName"].CastToString();
                var listId = column["lookup"]["listId"].CastToString();

                // "string" is kept if the target list has no id, is not found, or lacks the
                // referenced column.
                type = "string";
                if (!string.IsNullOrWhiteSpace(listId))
                {
                    string requestUrl = SitesEndpointUrl + siteId + "/lists/" + listId + "?expand=columns";
                    IDataTreeNode lookUpColumn = null;

                    // The success callback only captures the matching column and returns null. The
                    // error callback decides which failures become ListNotFoundError.
                    DataAdapterMethodError error = SharepointAdapterConnection.ExecuteGraphRequest(
                        requestUrl,
                        token,
                        this.ExecutionContext,
                        response =>
                        {
                            IDataTreeNode body = new Internals.TreeData.DataTree.Adapter.Json.NET.JsonNode(response.Body);
                            IDataTreeNode columns = body["columns"];
                            // Takes the first column in the target list whose name equals the
                            // lookup's columnName, or leaves lookUpColumn null when none matches.
                            lookUpColumn = columns.FirstOrDefault(c => c["name"].CastToString() == columnName);
                            return null;
                        },
                        (response, graphError) =>
                        {
                            // Only a 404 becomes ListNotFoundError, so a missing target list keeps
                            // the string fallback instead of failing the parse.
                            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                            {
                                return new ListNotFoundError();
                            }

                            return null;
                        },
                        CancellationToken.None);

                    // Any other returned error aborts the whole schema parse by throwing
                    // DataAdapterMethodException.
                    if (error != null && error is not ListNotFoundError)
                    {
                        throw new DataAdapterMethodException(error);
                    }

                    if (lookUpColumn != null)
                    {
                        // Recurses on the target column and keeps only its type. If that column is
                        // itself a lookup, this issues another request. The flag set after this
                        // block stays false whatever the target's flag is.
                        type = GetColumnInfo(lookUpColumn, token, siteId).Item1;
                    }
                }

                excludeByDefault = false;
            }
            else if (string.Equals("ID", column["name"].CastToString(), StringComparison.OrdinalIgnoreCase))
            {
                // these are always present, regardless what the graph says.
                type = "string";
            }
            else
            {
                // bail
                type = null;
                excludeByDefault = false;
            }

            // Overrides the facet type with the dateTime format string. GetDataValueType
            // recognizes "dateOnly" and "dateTime"; any other format ends up unreadable.
            if (column["dateTime"] != null)
            {
                type = column["dateTime"]["format"].CastToString();
            }

            // For a calculated column, outputType overrides whatever the chain set, even when the
            // chain ended with null.
            if (column["calculated"] != null)
            {
                var calc = column["calculated"]["outputType"].CastToString();
                if (calc == "dateTime")
                {
                    type = column["calculated"]["format"].CastToString();
                }
                else if (calc == "text")
                {
                    type = "string";
                }
                else
                {
                    type = calc;
                }
            }

            // Worked example: a number column with decimalPlaces "none" becomes "long" and then
            // Double. Any other decimalPlaces value, or a calculated number column with no number
            // facet, becomes "double".
            if (type == "number")
            {
                if (column["number"]?["decimalPlaces"]?.CastToString() == "none")
                {
                    type = "long";
                }
                else
                {
                    type = "double";
                }
            }

            return (type, excludeByDefault);
        }

        /// <summary>
        /// Error with an empty message and no details. GetColumnInfo checks for this type to treat
        /// a missing lookup list differently from other request failures.
        /// </summary>
        private class ListNotFoundError : DataAdapterMethodError
        {
            protected override string GetShortDisplayMessageCore()
            {
                return string.Empty;
            }

            protected override void AddErrorDetailsCore(IList<LocalizedKeyValuePair> errorDetails)
            {
            }

            protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
            {
            }
        }
    }
}
