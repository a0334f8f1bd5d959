/*
 * Builds a tree schema and tree data from JSON case-type definitions and case records.
 * ParseCaseSchema picks the first definition flagged isCase and makes it the root: a list whose
 * items are one structure. RecursivePopulateStructure then fills that structure from the
 * definition's attributes. Plain attributes become value nodes or fixed-layout structures through
 * FromAttributeType. Structured attributes look up their referenced definition by numeric id in
 * the same root list and recurse into it. Array attributes are wrapped in list nodes, and each
 * list is registered as a table on the one shared TreeSchemaBuilder; ParseCaseData separately
 * unwraps the per-record casedata strings into one JSON array.
 */
using System;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree.Adapter.Json.NET;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema;
using Newtonsoft.Json.Linq;
using log4net;

namespace Elteno.Dxp.Data.Adapters.LiveApps
{
    /// <summary>
    /// Parses Live Apps JSON into a tree schema and tree data.
    /// </summary>
    internal class LiveAppsParser
    {
        #region Fields
        /// <summary>
        /// These three names are matched exactly against an attribute's type string to choose a
        /// fixed child layout; any other type string becomes a single value node.
        /// </summary>
        private const string UserTypeName = "User";
        private const string GroupTypeName = "Group";
        private const string WebLinkTypeName = "WebLink";

        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveAppsParser));
        #endregion

        #region Schema
        /// <summary>
        /// Creates a <see cref="TreeSchema"/> from a JSON string.
        /// </summary>
        /// <param name="json">The JSON string to create the schema from.</param>
        /// <returns>A tree schema based on the input.</returns>
        public static TreeSchema ParseCaseSchema(string json)
        {
            Logger.Debug("Parsing case schema.");
            Logger.TraceFormat("Case schema JSON: {0}", json);

            var root = JsonListNode.Parse(json);
            // A definition with no isCase key yields null and is skipped, and First throws
            // InvalidOperationException if no definition is flagged.
            var caseType = root.First(ct => ct["isCase"]?.CastToBool() == true);

            var applicationId = caseType["applicationId"].CastToString();
            var name = caseType["name"].CastToString();
            var displayName = caseType["label"].CastToString();

            var structure = new StructureNode { Name = name, DisplayName = displayName };
            // Each item of this root list is one case row shaped by the structure, and the list is
            // also registered as the first table.
            var caseRow = new ListNode { Name = name, DisplayName = displayName };
            caseRow.SetItemsNode(structure);
            var schemaBuilder = new TreeSchemaBuilder
            {
                Name = displayName,
                Identifier = applicationId,
                Root = caseRow,
            };
            schemaBuilder.Tables.Add(caseRow);

            // The whole root list is passed down so that nested structured attributes can resolve
            // their referenced definitions by id.
            RecursivePopulateStructure(caseType, structure, schemaBuilder, root);

            return schemaBuilder.Build();
        }

        /// <summary>
        /// Creates a tree schema node from the given attribute type.
        /// </summary>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="displayName">The display name of the attribute.</param>
        /// <param name="type">The type of attribute.</param>
        /// <returns>A tree schema node based on the type of attribute.</returns>
        internal static TreeNode FromAttributeType(string name, string displayName, string type)
        {
            // A null type string matches no case and falls to the default, which maps it to
            // String.
            switch (type)
            {
                case UserTypeName:
                    return GenerateUserStructure(name, displayName);

                case GroupTypeName:
                    return GenerateGroupStructure(name, displayName);

                case WebLinkTypeName:
                    return GenerateWebLinkStructure(name, displayName);

                default:
                    return new ValueNode
                    {
                        Name = name,
                        DisplayName = displayName,
                        Type = AttributeTypeToDataValueType(type)
                    };
            }
        }

        private static void RecursivePopulateStructure(IDataTreeNode jsonContext, StructureNode parentNode, TreeSchemaBuilder schema, IDataTreeListNode caseTypes)
        {
            Logger.Debug("Populating a Live Apps schema structure.");

            var attributes = (IDataTreeListNode)jsonContext["attributes"];

            // Value attributes are built and added as one batch before any structured attribute,
            // so in the parent they come before structure children, whatever the JSON order.
            var values = attributes.Where(a => a["isStructuredType"]?.CastToBool() != true)
                            .Select(
                        p =>
                        {
                            var isArray = p["isArray"]?.CastToBool() == true;
                            var name = p["name"].CastToString();
                            var displayName = p["label"].CastToString();
                            var type = p["type"].CastToString();

                            TreeNode node = FromAttributeType(name, displayName, type);

                            return IncludeNodesForArrayType(node, isArray, schema);
                        }).ToList();

            parentNode.AddChildren(values);

            var structures = attributes.Where(a => a["isStructuredType"]?.CastToBool() == true)
                                       .Select(
                p =>
                {
                    // For a structured attribute the type field holds the numeric id of another
                    // definition in the root list, not a type name; a missing field becomes -1.
                    var type = p["type"]?.CastToInt() ?? -1;
                    var name = p["name"]?.CastToString();
                    var displayName = p["label"]?.CastToString();
                    var isArray = p["isArray"]?.CastToBool() == true;
                    return (type, name, displayName, isArray);
                }).ToList();

            foreach (var structure in structures)
            {
                // The search runs over the full definition list, so a nested type can be defined
                // anywhere in it.
                var caseType = caseTypes.FirstOrDefault(ct => ct["id"].CastToInt() == structure.type);

                var structureNode = new StructureNode
                {
                    Name = structure.name,
                    DisplayName = structure.displayName
                };

                // The structure is added before it is populated; the list wrapper or parent holds
                // the same object, so the children added by the recursion below still appear in
                // the schema.
                var node = IncludeNodesForArrayType(structureNode, structure.isArray, schema);

                parentNode.AddChild(node);

                RecursivePopulateStructure(caseType, structureNode, schema, caseTypes);
            }
        }

        /// <summary>
        /// The user layout is fixed at six string fields and does not read the JSON.
        /// </summary>
        private static StructureNode GenerateUserStructure(string name, string displayName)
        {
            var structure = new StructureNode { Name = name, DisplayName = displayName };

            structure.AddChildren(new[]
            {
                new ValueNode{ Name = "id", DisplayName = "ID", Type = DataValueType.String, },
                new ValueNode{ Name = "name", DisplayName = "Name", Type = DataValueType.String, },
                new ValueNode{ Name = "firstName", DisplayName = "First name", Type = DataValueType.String, },
                new ValueNode{ Name = "lastName", DisplayName = "Last name", Type = DataValueType.String, },
                new ValueNode{ Name = "email", DisplayName = "E-mail", Type = DataValueType.String, },
                new ValueNode{ Name = "type", DisplayName = "Type", Type = DataValueType.String, },
            });

            return structure;
        }

        private static StructureNode GenerateGroupStructure(string name, string displayName)
        {
            var structure = new StructureNode { Name = name, DisplayName = displayName };

            structure.AddChildren(new[]
            {
                new ValueNode{ Name = "id", DisplayName = "ID", Type = DataValueType.String, },
                new ValueNode{ Name = "name", DisplayName = "Name", Type = DataValueType.String, },
                new ValueNode{ Name = "type", DisplayName = "Type", Type = DataValueType.String, },
            });

            return structure;
        }

        private static StructureNode GenerateWebLinkStructure(string name, string displayName)
        {
            var structure = new StructureNode { Name = name, DisplayName = displayName };

            structure.AddChildren(new[]
            {
                new ValueNode{ Name = "address", DisplayName = "Address", Type = DataValueType.String, },
                new ValueNode{ Name = "linkText", DisplayName = "Link Text", Type = DataValueType.String, },
            });

            return structure;
        }
        #endregion

        #region Data

        /// <summary>
        /// Creates a <see cref="IDataTreeListNode"/> from a json string.
        /// </summary>
        /// <param name="json">The json string.</param>
        /// <returns>A list node from the json string.</returns>
        public static IDataTreeListNode ParseCaseData(string json)
        {
            Logger.Debug("Parsing case data.");

            var result = JArray.Parse(json);
            // Each record's casedata field is itself a JSON string, so the strings are joined
            // inside brackets to form one array; for example, casedata values {"a":1} and {"a":2}
            // give [{"a":1},\r\n{"a":2}], and an empty input array gives [].
            var unwrappedCaseData = $"[{string.Join(",\r\n", result.Select(c => (string)c["casedata"]))}]";

            Logger.TraceFormat("Unwrapped case data: {0}", unwrappedCaseData);

            return JsonListNode.Parse(unwrappedCaseData);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Converts a Live Apps type to a <see cref="DataValueType"/>. Note that the mapping is not one to one.
        /// </summary>
        /// <param name="liveAppsTypeName">The Live Apps type name form the name attribute in the source json.</param>
        /// <returns>A data value type that conforms to the type name.</returns>
        internal static DataValueType AttributeTypeToDataValueType(string liveAppsTypeName)
        {
            // Names are compared exactly; any name other than these four maps to String, so
            // several source types share one value type.
            switch (liveAppsTypeName)
            {
                case "Text":
                    return DataValueType.String;
                case "Number":
                    return DataValueType.Double;
                case "Date":
                    return DataValueType.Date;
                case "Time":
                    return DataValueType.Time;
                default:
                    return DataValueType.String;
            }
        }

        /// <summary>
        /// Non-array nodes come back unchanged and add no table. Array nodes become a list of the
        /// same name, and every such list is added to the schema's tables, so each array at any
        /// depth is its own table. For example, an array Text attribute "tags" becomes list "tags",
        /// whose items are structure "tags", which holds a String value node "_value".
        /// </summary>
        private static TreeNode IncludeNodesForArrayType(TreeNode node, bool isArray, TreeSchemaBuilder schema)
        {
            var returnNode = node;

            // Need to add an additional layer for the value node, and make the returned list node.
            if (isArray)
            {
                var listNode = new ListNode
                {
                    Name = node.Name,
                    DisplayName = node.DisplayName,
                };

                if(node is ValueNode valueNode)
                {
                    // The content node should always be named "_value" since it has no parent structure node.
                    var valueStructureNode = new StructureNode
                    {
                        Name = valueNode.Name,
                        DisplayName = valueNode.DisplayName,
                    };

                    // The node passed in is renamed in place; only the wrapping structure keeps
                    // the attribute's name.
                    valueNode.Name = "_value";
                    valueStructureNode.AddChild(valueNode);
                    node = valueStructureNode;
                }

                listNode.SetItemsNode(node);

                schema.Tables.Add(listNode);
                returnNode = listNode;
            }

            return returnNode;
        }
        #endregion
    }
}
