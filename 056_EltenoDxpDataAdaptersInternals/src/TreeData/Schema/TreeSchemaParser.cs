using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Inference;

namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema
{
    /// <summary>
    /// An parser of sample text to schema.
    /// The capabilities and limitations are the same as the infer part.
    /// The sample data can be replaced by schema data as long as those structures are kept in the "schema text".
    /// </summary>
    internal class TreeSchemaParser
    {
        /// <summary>
        /// Parses arbitrary text to a tree schema.
        /// </summary>
        /// <param name="json">The text to parse.</param>
        /// <param name="schemaName">The name of the schema.</param>
        public static TreeSchema Parse(string json, string schemaName = "Schema")
        {
            // Every sample value is merged into one candidate tree before rendering, so the type
            // of each field reflects every occurrence of it.
            var fusionTypeNode = Infer(json, schemaName);
            var tables = new List<ListNode>();
            // Fuse fills the table list as a side effect, with nested tables added before the
            // tables that contain them.
            var root = fusionTypeNode.Fuse(tables);
            var treeSchemaBuilder = new TreeSchemaBuilder() { Name = schemaName, Identifier = schemaName, Root = root };
            treeSchemaBuilder.Tables.AddRange(tables);
            return treeSchemaBuilder.Build();
        }

        /// <summary>
        /// Infers a tree schema from arbitrary text.
        /// </summary>
        /// <param name="json">The text to infer from.</param>
        /// <param name="schemaName">The schema name.</param>
        public static FusionTypeNode Infer(string json, string schemaName = "Schema")
        {
            var token = JToken.Parse(json);
            var typeNode = new FusionTypeNode(schemaName);
            PopulateFusionType(typeNode, token, schemaName);
            return typeNode;
        }

        private static void PopulateFusionType(FusionTypeNode fusionNode, JToken token, string name)
        {
            switch (token)
            {
                // All elements of an array fill one shared items node, so objects in a list merge
                // their fields into a single union.
                case JArray list: // A JSON array element.
                    {
                        var listNode = fusionNode.ListNode ?? new ListCandidateNode(name);

                        foreach (var item in list.Children())
                        {
                            PopulateFusionType(listNode.ItemsNode, item, name);
                        }

                        // An empty array still needs an items node; a None-typed value gives a
                        // string column.
                        if (listNode.ItemsNode.IsEmpty)
                        {
                            listNode.ItemsNode.SetEmptyValueNode();
                        }

                        fusionNode.ListNode = listNode;
                        break;
                    }

                case JObject structure: // A JSON object.
                    {
                        var structureNode = fusionNode.StructureNode ?? new StructureCandidateNode(name);

                        foreach (var child in structure.Properties())
                        {
                            // The existing child is reused when the same property appears in
                            // several objects, so its candidates accumulate.
                            if (!structureNode.Children.TryGetValue(child.Name, out var childNode))
                            {
                                childNode = new FusionTypeNode(child.Name);
                            }

                            PopulateFusionType(childNode, child.Value, child.Name);

                            structureNode.Children[child.Name] = childNode;
                        }
                        fusionNode.StructureNode = structureNode;
                        break;
                    }

                // JSON null adds the Null type, which no branch in Render matches, so it falls
                // through to string.
                case JValue value:  // A JSON primitive.
                    {
                        var valueNode = fusionNode.ValueNode ?? new ValueCandidateNode(name);
                        valueNode.CandidateTypes.Add(value.Type);
                        fusionNode.ValueNode = valueNode;
                        break;
                    }
            }
        }
    }
}
