/*
 * An immutable set of hierarchy limit trees keyed by string, which becomes a SQL where expression
 * and round-trips through XML. Each entry is written as a Nodes element holding the metadata tree,
 * the key and the data tree. Loading rebuilds the metadata tree first, indexes its nodes by Value
 * and resolves each data node's Metadata text against that index. AsMutable and
 * MutableLimitModel.AsImmutable convert between this and the editable form.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;



namespace Elteno.Dxp.Data.Access.Modeling.Olap
{
    [Immutable]
    internal sealed class LimitModel : XmlSerializableObject, IWhereExpressionItem
    {
        #region XML constants
        private const string ViewHierarchyXmlName = "ViewHierarchyNode";
        private const string KeyXmlElement = "Key";
        private const string DataNodeXmlElement = "DataNode";
        private const string IsSelectedXmlName = "IsSelected";
        private const string LimitModelXmlName = "LimitModel";
        private const string NodesXmlName = "Nodes";

        private const string ChildrenXmlElement = "Children";
        private const string ChildXmlElement = "Child";

        private const string IsMoreChildrenSelectedName = "IsMoreChildrenSelected";

        private const string MetadataXmlName = "Metadata";
        private const string MetadataNodeXmlName = "MetadataNode";
        private const string ValueXmlName = "Value";
        private const string TextXmlName = "Text";

        private const string TypeXmlName = "type";
        private const string DataValueXmlName = "value";
        #endregion

        internal LimitModel()
        {
            this.Nodes = new ImmutableDictionary<string, DataHierarchyNode>();
        }

        internal LimitModel(IDictionary<string, DataHierarchyNode> nodes)
        {
            this.Nodes = new ImmutableDictionary<string, DataHierarchyNode>(nodes);
        }

        internal LimitModel(XmlElement element)
        {
            this.Nodes = new ImmutableDictionary<string, DataHierarchyNode>(LoadFilterModel(element));
        }

        public ImmutableDictionary<string, DataHierarchyNode> Nodes { get; private set; }

        /// <summary>
        /// Copies only the dictionary: the node objects are the same instances, so changing a node
        /// through the mutable model also changes it here.
        /// </summary>
        public MutableLimitModel AsMutable()
        {
            var result = new MutableLimitModel();
            foreach (var node in this.Nodes)
            {
                result.Nodes[node.Key] = node.Value;
            }

            return result;
        }

        /// <summary>
        /// The factory combines all top-level trees into one AND expression.
        /// </summary>
        public SqlExpression CreateWhereExpression(WhereExpressionFactory factory)
        {
            return factory.CreateAndExpression(this.Nodes.Values);
        }

        protected override void WriteToXmlCore(XmlWriter writer)
        {
            // Layout per entry is Nodes holding the MetadataNode tree, Key and ViewHierarchyNode
            // with DataNode and Children; LoadFilterModel reads the same names, so both must
            // change together.
            writer.WriteStartElement(LimitModelXmlName);
                foreach (var item in this.Nodes)
                {
                    writer.WriteStartElement(NodesXmlName);

                    WriteMetadataTree(item.Value.MetadataNode, writer);
                    writer.WriteElementStringEncoded(KeyXmlElement, item.Key);
                    writer.WriteStartElement(ViewHierarchyXmlName);
                    WriteDataTree(item.Value, writer);
                    writer.WriteEndElement(); // end ViewHierarchyNode
                    writer.WriteEndElement(); // end Nodes
                }

            writer.WriteEndElement();
        }

        private static Dictionary<string, DataHierarchyNode> LoadFilterModel(XmlElement element)
        {
            var dataNodes = new Dictionary<string, DataHierarchyNode>();
            foreach (XmlElement nodeElement in element.SelectElements("LimitModel/Nodes"))
            {
                // Nodes elements with no inner XML are skipped rather than failing.
                if (string.IsNullOrEmpty(nodeElement.InnerXml))
                {
                    continue;
                }

                var currentNodes = new Dictionary<string, HierarchyNode>();
                // Indexes every metadata node by its Value; Dictionary.Add throws if two nodes
                // share a Value.
                HierarchyNodeTraverser.Traverse(HierarchyNode.CreateRoot(LoadMetadataTree(nodeElement)), n => currentNodes.Add(n.Value, n));

                var key = nodeElement.ReadElementString(KeyXmlElement, string.Empty);

                var hierarchyNode = LoadDataTree(nodeElement.SelectSingleNode(ViewHierarchyXmlName), currentNodes);
                // The top node is always marked as having more children, overriding the value
                // LoadDataTree derived from the metadata.
                hierarchyNode.HasMoreChildren = true;

                dataNodes.Add(key, hierarchyNode);
            }

            return dataNodes;
        }

        /// <summary>
        /// Writes the node's values, then a Children element with one Child per child, recursing
        /// depth first; LoadDataTree reads the same structure back.
        /// </summary>
        private static void WriteDataTree(DataHierarchyNode dataNode, XmlWriter writer)
        {
            writer.WriteStartElement(DataNodeXmlElement);
            WriteDataValue(dataNode, writer);
            writer.WriteEndElement();

            writer.WriteStartElement(ChildrenXmlElement);

            foreach (DataHierarchyNode node in dataNode.Children)
            {
                writer.WriteStartElement(ChildXmlElement);
                WriteDataTree(node, writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        private static DataHierarchyNode LoadDataTree(XmlNode rootNode, Dictionary<string, HierarchyNode> metadata)
        {
            DataHierarchyNode result = LoadDataValue(rootNode.SelectSingleNode(DataNodeXmlElement), metadata);
            // Text is not stored in the XML; it is rebuilt from the value, or left empty when the
            // value is null.
            result.Text = result.DataValue.Value != null ? result.DataValue.Value.ToString() : string.Empty;
            // HasMoreChildren is derived from whether the metadata node has children.
            result.HasMoreChildren = result.MetadataNode.Children.Count > 0;

            foreach (XmlElement childNode in rootNode.SelectElements("Children/Child").ToList<XmlElement>())
            {
                DataHierarchyNode child = LoadDataTree(childNode, metadata);
                result.Children.Add(child);
            }

            if (result.Children.Count > 0)
            {
                // A node with loaded children is marked as limited.
                result.IsLimited = true;
            }

            return result;
        }

        private static void WriteDataValue(DataHierarchyNode dataNode, XmlWriter writer)
        {
            Robustness.ValidateArgumentNotNull("dataNode", dataNode.DataValue);

            // bool.ToString writes True or False, which bool.Parse in LoadDataValue reads back.
            writer.WriteElementString(IsMoreChildrenSelectedName, dataNode.IsMoreChildrenSelected.ToString());
            writer.WriteElementString(IsSelectedXmlName, dataNode.IsSelected.ToString());
            writer.WriteElementStringEncoded(MetadataXmlName, dataNode.MetadataNode.Value);

            DataValueType type = dataNode.DataValue.Key;
            object value = dataNode.DataValue.Value;
            writer.WriteStartElement(ValueXmlName);
            // A null type writes an empty type name, and a null value or type writes an empty
            // value; on loading, an empty type name leaves both type and value null.
            writer.WriteElementString(TypeXmlName, type == null ? string.Empty : type.TypeName);
            writer.WriteElementStringEncoded(
                DataValueXmlName,
                value == null || type == null
                    ? string.Empty
                    : type.Accept(new InvariantPromptValueFormatter(dataNode.DataValue.Value)));
            writer.WriteEndElement();
        }

        private static DataHierarchyNode LoadDataValue(XmlNode node, Dictionary<string, HierarchyNode> metadataTree)
        {
            Robustness.ValidateArgumentNotNull("node", node);

            var typeName = node.ReadElementString("Value/type", string.Empty);

            object value = null;
            DataValueType type = null;
            if (!string.IsNullOrEmpty(typeName))
            {
                // The value is parsed only when a type name is present; type.Accept with the
                // parser yields the typed object.
                type = DataValueType.FromTypeName(typeName);

                var valueString = node.ReadElementString("Value/value", string.Empty);
                var parser = new InvariantPromptValueParser(valueString);
                value = type.Accept(parser);
            }

            // Flags default to true because bool.TrueString is the fallback text; text that is not
            // a boolean makes bool.Parse throw a FormatException.
            var isMoreChildrenSelected = bool.Parse(node.ReadElementString(IsMoreChildrenSelectedName, bool.TrueString));
            var isSelected = bool.Parse(node.ReadElementString(IsSelectedXmlName, bool.TrueString));

            // Get correct node for tree
            var metadataColumn = node.ReadElementString(MetadataXmlName, string.Empty);
            // The Metadata text must match a Value in the metadata tree written in the same Nodes
            // element; otherwise loading stops with a SerializationException.
            if (!metadataTree.ContainsKey(metadataColumn))
            {
                throw new SerializationException("Could not find the metadata column name '" + metadataColumn + "' in the metadata tree.");
            }

            var metadataNode = metadataTree[metadataColumn];

            var dataValue = new KeyValuePair<DataValueType, object>(type, value);

            return new DataHierarchyNode { IsMoreChildrenSelected = isMoreChildrenSelected, IsSelected = isSelected, DataValue = dataValue, MetadataNode = metadataNode };
        }

        /// <summary>
        /// Writes Value, Text and a Children element, then recurses; the last two WriteEndElement
        /// calls close Children and MetadataNode.
        /// </summary>
        private static void WriteMetadataTree(HierarchyNode metadataNode, XmlWriter writer)
        {
            writer.WriteStartElement(MetadataNodeXmlName);
            writer.WriteElementStringEncoded(ValueXmlName, metadataNode.Value);
            writer.WriteElementStringEncoded(TextXmlName, metadataNode.Text);

            writer.WriteStartElement(ChildrenXmlElement);
            foreach (HierarchyNode child in metadataNode.Children)
            {
                writer.WriteStartElement(ChildXmlElement);
                WriteMetadataTree(child, writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        private static MutableHierarchyNode LoadMetadataTree(XmlNode rootNode)
        {
            // First throws InvalidOperationException when the element has no MetadataNode child.
            XmlElement metadataNodeXml = new List<XmlElement>(rootNode.SelectElements(MetadataNodeXmlName)).First();
            var str = metadataNodeXml.ReadElementString(ValueXmlName, null);
            // Text falls back to Value when it is missing.
            var text = metadataNodeXml.ReadElementString(TextXmlName, str);
            if (str == null)
            {
                throw new SerializationException("The Value of the MetadataNode was null.");
            }

            var metadataTree = new MutableHierarchyNode { Value = str, Text = text };
            foreach (XmlElement childNode in metadataNodeXml.SelectElements("Children/Child").ToList<XmlElement>())
            {
                MutableHierarchyNode child = LoadMetadataTree(childNode);
                metadataTree.Children.Add(child);
            }

            return metadataTree;
        }

    }
}
