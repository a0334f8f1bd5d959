/*
 * Two XML-backed representations sit side by side here. Immutable schema nodes (list, structure
 * and value) are read from and written to XML and turned into mutable TreeSchema graphs. Json.NET
 * tokens are wrapped as read-only IDataTreeNode objects that are navigated with DataTreePath token
 * lists turned into JPath strings. A tabular query preparer formats SQL through a formatter
 * visitor and converts its collected parameter values with registered type mappings. Every XML
 * reader here matches the element names its WriteToXml writer emits, so written schemas can be
 * read back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Properties;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree.Adapter.Json.NET;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree.Adapter.Json.NET.Helpers;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Immutable;
using Elteno.Dxp.Xml;
namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Immutable
{
	/// <summary>
	/// A list node whose element shape is the single ItemsNode child; nesting lists gives lists of
	/// lists.
	/// </summary>
	[ImmutableObject(true)]
	internal class ImmutableListNode : ImmutableTreeNode
	{
		public const string NodeTypeIdentifier = "ListNode";

		private const string ItemsNodeXmlLocalName = "ItemsNode";

		public ImmutableTreeNode ItemsNode { get; }

		public ImmutableListNode(string name, string displayName, ImmutableTreeNode itemsNode)
			: base(name, displayName)
		{
			ItemsNode = itemsNode;
		}

		public ImmutableListNode(XmlElement treeNodeXml)
			: base(treeNodeXml)
		{
			// The ItemsNode element must hold the item node as its first child; a text, whitespace
			// or comment first child becomes null through the 'as' cast and is passed to
			// CreateFromXml.
			XmlElement itemsNodeXml = treeNodeXml.SelectRequiredElement(ItemsNodeXmlLocalName).FirstChild as XmlElement;
			ItemsNode = CreateFromXml(itemsNodeXml);
		}

		public override string GetNodeTypeIdentifier()
		{
			return "ListNode";
		}

		/// <summary>
		/// Adds the new list to tables before recursing, so outer tables come before inner ones. A
		/// list whose items are themselves a list is not added; only the innermost list is. For
		/// example, List A of List B of a value yields tables = [B].
		/// </summary>
		public override TreeNode ToMutable(List<ListNode> tables)
		{
			ListNode listNode = new ListNode
			{
				Name = Name,
				DisplayName = DisplayName
			};
			if (!(ItemsNode is ImmutableListNode))
			{
				tables.Add(listNode);
			}
			TreeNode itemsNode = ItemsNode.ToMutable(tables);
			listNode.SetItemsNode(itemsNode);
			return listNode;
		}

		public override void WriteToXmlCore(XmlWriter writer)
		{
			// Wraps the item node in an ItemsNode element, the name the XML constructor looks up.
			writer.WriteStartElement("ItemsNode");
			ItemsNode.WriteToXml(writer);
			writer.WriteEndElement();
		}
	}
}
namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Immutable
{
	/// <summary>
	/// A record-like node holding an ordered, read-only set of named child nodes.
	/// </summary>
	[ImmutableObject(true)]
	internal class ImmutableStructureNode : ImmutableTreeNode
	{
		public const string NodeTypeIdentifier = "StructureNode";

		private const string ChildrenXmlLocalName = "Children";

		public IReadOnlyList<ImmutableTreeNode> Children { get; }

		public ImmutableStructureNode(string name, string displayName, IReadOnlyList<ImmutableTreeNode> children)
			: base(name, displayName)
		{
			Children = children;
		}

		public ImmutableStructureNode(XmlElement treeNodeXml)
			: base(treeNodeXml)
		{
			List<ImmutableTreeNode> list = new List<ImmutableTreeNode>();
			// Only element children are kept, so whitespace and comments inside Children are
			// skipped and child order is kept.
			foreach (object item in treeNodeXml.SelectRequiredElement(ChildrenXmlLocalName).ChildNodes)
			{
				if (item is XmlElement childXml)
				{
					list.Add(CreateFromXml(childXml));
				}
			}
			Children = list.AsReadOnly();
		}

		public override string GetNodeTypeIdentifier()
		{
			return "StructureNode";
		}

		/// <summary>
		/// The shared tables list is passed to every child in order, so tables are collected
		/// depth-first, left to right.
		/// </summary>
		public override TreeNode ToMutable(List<ListNode> tables)
		{
			StructureNode structureNode = new StructureNode
			{
				Name = Name,
				DisplayName = DisplayName
			};
			foreach (ImmutableTreeNode child in Children)
			{
				structureNode.AddChild(child.ToMutable(tables));
			}
			return structureNode;
		}

		public override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement("Children");
			foreach (ImmutableTreeNode child in Children)
			{
				child.WriteToXml(writer);
			}
			writer.WriteEndElement();
		}
	}
}
namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Immutable
{
	/// <summary>
	/// The base of the schema node hierarchy. GetNodeTypeIdentifier names the XML element, and
	/// CreateFromXml dispatches on that same name, so each subclass identifier must match a case in
	/// the switch.
	/// </summary>
	[ImmutableObject(true)]
	internal abstract class ImmutableTreeNode
	{
		private const string NameXmlLocalName = "Name";

		private const string DisplayNameXmlLocalName = "DisplayName";

		public string Name { get; }

		public string DisplayName { get; }

		protected ImmutableTreeNode(string name, string displayName)
		{
			Name = name;
			DisplayName = displayName;
		}

		protected ImmutableTreeNode(XmlElement treeNodeXml)
		{
			Name = treeNodeXml.SelectRequiredElement(NameXmlLocalName).InnerText;
			DisplayName = treeNodeXml.SelectRequiredElement(DisplayNameXmlLocalName)?.InnerText;
		}

		/// <summary>
		/// Builds the concrete subclass from the element's own name; any name other than ListNode,
		/// StructureNode or ValueNode throws InvalidOperationException.
		/// </summary>
		public static ImmutableTreeNode CreateFromXml(XmlElement treeNodeXml)
		{
			if (treeNodeXml == null)
			{
				Robustness.ValidateArgumentNotNull("treeNodeXml", treeNodeXml);
			}
			return treeNodeXml.Name switch
			{
				"ListNode" => new ImmutableListNode(treeNodeXml), 
				"StructureNode" => new ImmutableStructureNode(treeNodeXml), 
				"ValueNode" => new ImmutableValueNode(treeNodeXml), 
				_ => throw new InvalidOperationException("There is no ImmutableTreeNode sub-type named: " + treeNodeXml.Name + "."), 
			};
		}

		/// <summary>
		/// The template for every node: a wrapper element named by the type identifier, then Name
		/// and DisplayName, then the subclass content. The constructor taking XmlElement reads Name
		/// and DisplayName back from this layout.
		/// </summary>
		public void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement(GetNodeTypeIdentifier());
			writer.WriteElementString("Name", Name);
			writer.WriteElementString("DisplayName", DisplayName);
			WriteToXmlCore(writer);
			writer.WriteEndElement();
		}

		public abstract string GetNodeTypeIdentifier();

		public abstract TreeNode ToMutable(List<ListNode> tables);

		public abstract void WriteToXmlCore(XmlWriter writer);
	}
}
namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Immutable
{
	/// <summary>
	/// The root of a schema: a name, an identifier and one root node, convertible to a mutable
	/// TreeSchema along with its collected tables.
	/// </summary>
	[ImmutableObject(true)]
	internal class ImmutableTreeSchema
	{
		internal const string TreeSchemaXmlLocalName = "TreeSchema";

		private const string NameXmlLocalName = "Name";

		private const string IdentifierXmlLocalName = "Identifier";

		private const string RootXmlLocalName = "Root";

		public ImmutableTreeNode Root { get; }

		public string Name { get; }

		public string Identifier { get; }

		public ImmutableTreeSchema(string name, string identifier, ImmutableTreeNode root)
		{
			Name = name;
			Identifier = identifier;
			Root = root;
		}

		public ImmutableTreeSchema(XmlElement treeSchemaXml)
		{
			Name = treeSchemaXml.SelectRequiredElement(NameXmlLocalName).InnerText;
			// Identifier is optional in the XML; when absent, SelectSingleNode yields null and the
			// name is used. WriteToXml always writes it, so a schema read back keeps whichever
			// value it had.
			Identifier = treeSchemaXml.SelectSingleNode(IdentifierXmlLocalName)?.InnerText ?? Name;
			// Like ItemsNode, Root expects the node element as its first child.
			XmlElement treeNodeXml = treeSchemaXml.SelectRequiredElement(RootXmlLocalName).FirstChild as XmlElement;
			Root = ImmutableTreeNode.CreateFromXml(treeNodeXml);
		}

		public TreeSchema ToMutable()
		{
			// A fresh list is filled during the recursive conversion with every list node that
			// directly holds non-list items, and is handed to TreeSchema.
			List<ListNode> tables = new List<ListNode>();
			TreeNode root = Root.ToMutable(tables);
			return new TreeSchema(Name, Identifier, root, tables);
		}

		public void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement(TreeSchemaXmlLocalName);
			writer.WriteElementString(NameXmlLocalName, Name);
			writer.WriteElementString(IdentifierXmlLocalName, Identifier);
			writer.WriteStartElement(RootXmlLocalName);
			Root.WriteToXml(writer);
			writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
}
namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Immutable
{
	/// <summary>
	/// A leaf node carrying a data type plus two flags: excluded by default, and whether
	/// data-on-demand filtering is supported.
	/// </summary>
	[ImmutableObject(true)]
	internal class ImmutableValueNode : ImmutableTreeNode
	{
		public const string NodeTypeIdentifier = "ValueNode";

		private const string TypeXmlLocalName = "Type";

		private const string ExcludeByDefaultXmlLocalName = "ExcludeByDefault";

		private const string SupportsDataOnDemandXmlLocalName = "SupportsDataOnDemand";

		public DataValueType Type { get; }

		public bool ExcludeByDefault { get; }

		public bool SupportsDataOnDemandFilter { get; }

		public ImmutableValueNode(string name, string displayName, DataValueType type, bool excludeByDefault, bool supportsDataOnDemand)
			: base(name, displayName)
		{
			Type = type;
			ExcludeByDefault = excludeByDefault;
			SupportsDataOnDemandFilter = supportsDataOnDemand;
		}

		public ImmutableValueNode(XmlElement treeNodeXml)
			: base(treeNodeXml)
		{
			Type = DataValueType.FromTypeName(treeNodeXml.SelectRequiredElement(TypeXmlLocalName).InnerText);
			// The second argument passes "False" for ExcludeByDefault and "True" for
			// SupportsDataOnDemand as the text to parse when no value is read. bool.Parse accepts
			// the "True"/"False" text that WriteToXmlCore writes.
			ExcludeByDefault = bool.Parse(treeNodeXml.ReadElementString(ExcludeByDefaultXmlLocalName, bool.FalseString));
			// The property is SupportsDataOnDemandFilter but its XML element is
			// SupportsDataOnDemand; both this reader and the writer use the shorter name.
			SupportsDataOnDemandFilter = bool.Parse(treeNodeXml.ReadElementString("SupportsDataOnDemand", bool.TrueString));
		}

		public override string GetNodeTypeIdentifier()
		{
			return "ValueNode";
		}

		public override TreeNode ToMutable(List<ListNode> tables)
		{
			return new ValueNode
			{
				Name = Name,
				DisplayName = DisplayName,
				Type = Type,
				ExcludeByDefault = ExcludeByDefault,
				SupportsDataOnDemandFilter = SupportsDataOnDemandFilter
			};
		}

		public override void WriteToXmlCore(XmlWriter writer)
		{
			// Type is stored by its type name, which the XML constructor turns back with
			// DataValueType.FromTypeName.
			writer.WriteElementString("Type", Type.TypeName);
			writer.WriteElementString("ExcludeByDefault", ExcludeByDefault.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString("SupportsDataOnDemand", SupportsDataOnDemandFilter.ToString(CultureInfo.InvariantCulture));
		}
	}
}
namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree
{
	/// <summary>
	/// An ordered list of path tokens. The indexer setter writes straight into Tokens, and
	/// JsonPath's constructor taking a DataTreePath shares this list rather than copying it, so
	/// such a write is seen by both paths.
	/// </summary>
	public abstract class DataTreePath : IReadOnlyList<IDataTreePathToken>, IReadOnlyCollection<IDataTreePathToken>, IEnumerable<IDataTreePathToken>, IEnumerable
	{
		internal List<IDataTreePathToken> Tokens { get; set; }

		public int Count => Tokens.Count;

		public IDataTreePathToken this[int index]
		{
			get
			{
				return Tokens[index];
			}
			set
			{
				Tokens[index] = value;
			}
		}

		public IEnumerator<IDataTreePathToken> GetEnumerator()
		{
			return Tokens.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public abstract DataTreePath AppendToken(string token);

		public abstract DataTreePath AppendToken(IDataTreePathToken token);

		public abstract DataTreePath PrependToken(string token);

		public abstract DataTreePath PrependToken(IDataTreePathToken token);

		public abstract DataTreePath AppendPath(DataTreePath path);

		public abstract DataTreePath PrependPath(DataTreePath path);
	}
}
namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree.Adapter.Json.NET
{
	/// <summary>
	/// An array-backed node: Count and Children read the wrapped JArray directly.
	/// </summary>
	internal class JsonListNode : JsonNode, IDataTreeListNode, IDataTreeNode, IEnumerable<IDataTreeNode>, IEnumerable
	{
		private JArray Jarray { get; }

		public int Count => Jarray.Count;

		public JsonListNode(JArray jarray)
			: base(jarray)
		{
			Jarray = jarray;
		}

		public static new IDataTreeListNode Parse(string json)
		{
			return new JsonListNode(JArray.Parse(json));
		}

		/// <summary>
		/// Lazily wraps each element; nested arrays come back as JsonListNode and null tokens as
		/// null.
		/// </summary>
		public IEnumerable<IDataTreeNode> Children()
		{
			foreach (JToken child in Jarray.Children())
			{
				yield return JsonNodeFactory.ToGenericNode(child);
			}
		}
	}
}
namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree.Adapter.Json.NET
{
	/// <summary>
	/// Wraps one JToken as a read-only tree node. Navigation and reads go through JsonNodeFactory,
	/// and every mutating member throws NotSupportedException.
	/// </summary>
	internal class JsonNode : IDataTreeNode, IEnumerable<IDataTreeNode>, IEnumerable
	{
		private readonly JToken token;

		public IDataTreeNode Root { get; }

		public DataTreeNodeType Type { get; }

		public bool HasValues { get; }

		public IDataTreeNode NextNode { get; set; }

		public IDataTreeNode PreviousNode { get; set; }

		/// <summary>
		/// JProperty and JArray are treated as transparent, so the parent is the nearest enclosing
		/// object. For {"a":[1]}, the value 1 climbs from JArray to JProperty "a" and returns the
		/// JObject. A top-level token has a null Parent, so the result is null; the same holds for
		/// elements of a top-level array.
		/// </summary>
		public IDataTreeNode Parent
		{
			get
			{
				JToken JPropertyParent(JToken jtoken)
				{
					if (jtoken.Parent is JProperty || jtoken.Parent is JArray)
					{
						return JPropertyParent(jtoken.Parent);
					}
					return jtoken.Parent;
				}
				return JsonNodeFactory.ToGenericNode(JPropertyParent(token));
			}
		}

		public DataTreePath Path { get; }

		public IDataTreeNode this[int index]
		{
			get
			{
				return JsonNodeFactory.ToGenericNode(token[index]);
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		IDataTreeNode IDataTreeNode.this[string key]
		{
			get
			{
				return JsonNodeFactory.ToGenericNode(token[key]);
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public JsonNode(JToken token)
		{
			this.token = token;
		}

		public static IDataTreeNode Parse(string json)
		{
			return new JsonNode(JToken.Parse(json));
		}

		/// <summary>
		/// Disposing the StreamReader also closes the caller's stream.
		/// </summary>
		public static IDataTreeNode ReadFrom(Stream stream)
		{
			using StreamReader reader = new StreamReader(stream);
			using JsonReader jsonReader = new JsonTextReader(reader);
			return new JsonNode(JToken.ReadFrom(jsonReader));
		}

		IEnumerator<IDataTreeNode> IEnumerable<IDataTreeNode>.GetEnumerator()
		{
			return (from jtoken in token.AsEnumerable()
				select JsonNodeFactory.ToGenericNode(jtoken)).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return (from jtoken in token.AsEnumerable()
				select JsonNodeFactory.ToGenericNode(jtoken)).GetEnumerator();
		}

		/// <summary>
		/// Applies the relative path as a JPath query and wraps each match.
		/// </summary>
		public IEnumerable<IDataTreeNode> SelectChildren(DataTreePath relativePath)
		{
			return from jtoken in token.SelectTokens(new JsonPath(relativePath).ToJPathString())
				select JsonNodeFactory.ToGenericNode(jtoken);
		}

		public bool DeepEquals(IDataTreeNode t1, IDataTreeNode t2)
		{
			throw new NotSupportedException();
		}

		public void AddAfterSelf(object content)
		{
			throw new NotSupportedException();
		}

		public void AddBeforeSelf(object content)
		{
			throw new NotSupportedException();
		}

		public IEnumerable<IDataTreeNode> Ancestors()
		{
			throw new NotSupportedException();
		}

		public IEnumerable<IDataTreeNode> AncestorsAndSelf()
		{
			throw new NotSupportedException();
		}

		public IEnumerable<IDataTreeNode> AfterSelf()
		{
			throw new NotSupportedException();
		}

		public IEnumerable<IDataTreeNode> BeforeSelf()
		{
			throw new NotSupportedException();
		}

		public void Remove()
		{
			throw new NotSupportedException();
		}

		public void Replace(IDataTreeNode value)
		{
			throw new NotSupportedException();
		}

		public IDataTreeNode SelectNode(DataTreePath path)
		{
			return SelectNode(path, throwIfNoMatch: false);
		}

		/// <summary>
		/// Only leading ".." tokens move up, one Parent step each. The remaining tokens, with any
		/// ".." removed wherever it occurs, form the JPath. For example, ["..","..","name"] climbs
		/// two parents and then selects "['name']". With throwIfNoMatch false, a miss gives a null
		/// token and so a null node.
		/// </summary>
		public IDataTreeNode SelectNode(DataTreePath path, bool throwIfNoMatch)
		{
			IDataTreeNode iDataTreeNode = this;
			iDataTreeNode = path.TakeWhile((IDataTreePathToken t) => t.IsParentPointer).Aggregate(iDataTreeNode, (IDataTreeNode current, IDataTreePathToken _) => current.Parent);
			// The cast holds because Parent is built by JsonNodeFactory, which only returns
			// JsonNode or JsonListNode.
			JToken jToken = ((JsonNode)iDataTreeNode).token;
			JsonPath jsonPath = new JsonPath(path.Where((IDataTreePathToken t) => !t.IsParentPointer));
			return JsonNodeFactory.ToGenericNode(jToken.SelectToken(jsonPath.ToJPathString(), throwIfNoMatch));
		}

		public IEnumerable<IDataTreeNode> SelectNodes(DataTreePath path)
		{
			return SelectNodes(path, throwIfNoMatch: false);
		}

		public IEnumerable<IDataTreeNode> SelectNodes(DataTreePath path, bool throwIfNoMatch)
		{
			IDataTreeNode iDataTreeNode = this;
			iDataTreeNode = path.TakeWhile((IDataTreePathToken t) => t.IsParentPointer).Aggregate(iDataTreeNode, (IDataTreeNode current, IDataTreePathToken _) => current.Parent);
			JToken token = ((JsonNode)iDataTreeNode).token;
			// A scalar reached after the parent walk is returned alone, and the rest of the path
			// is ignored; for example, [".."] from inside a value that resolves to a JValue yields
			// just that value.
			if (token is JValue)
			{
				return new IDataTreeNode[] { JsonNodeFactory.ToGenericNode(token) };
			}
			JsonPath jsonPath = new JsonPath(path.Where((IDataTreePathToken t) => !t.IsParentPointer));
			return from jtoken in token.SelectTokens(jsonPath.ToJPathString(), throwIfNoMatch)
				select JsonNodeFactory.ToGenericNode(jtoken);
		}

		/// <summary>
		/// These use Json.NET's explicit JToken conversions to non-nullable types, so a returned
		/// value is never null; the nullable return type is only a widening.
		/// </summary>
		public int? CastToInt()
		{
			return (int)token;
		}

		public float? CastToFloat()
		{
			return (float)token;
		}

		public string CastToString()
		{
			return (string)token;
		}

		public bool? CastToBool()
		{
			return (bool)token;
		}

		public object Clone()
		{
			throw new NotSupportedException();
		}

		public override string ToString()
		{
			return token.ToString();
		}
	}
}
namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree.Adapter.Json.NET
{
	/// <summary>
	/// The Json.NET form of DataTreePath. Append and prepend methods build new paths from
	/// concatenated tokens and leave this one unchanged.
	/// </summary>
	internal class JsonPath : DataTreePath
	{
		public JsonPath()
		{
			base.Tokens = new List<IDataTreePathToken>();
		}

		public JsonPath(IEnumerable<IDataTreePathToken> tokens)
		{
			base.Tokens = tokens.ToList();
		}

		/// <summary>
		/// Each string becomes a JsonPathToken, which decides its own JPath spelling.
		/// </summary>
		public JsonPath(IEnumerable<string> tokens)
		{
			base.Tokens = tokens.Select((string t) => (IDataTreePathToken)new JsonPathToken(t)).ToList();
		}

		public JsonPath(DataTreePath genericPath)
		{
			base.Tokens = genericPath.Tokens;
		}

		/// <summary>
		/// Joins token renderings with dots; for example, ["$","items","0","name"] becomes
		/// "$.['items'].[0].['name']".
		/// </summary>
		public string ToJPathString()
		{
			return string.Join(".", Tokens.Select((IDataTreePathToken t) => t.ToString()));
		}

		public override string ToString()
		{
			return ToJPathString();
		}

		public override DataTreePath AppendToken(string token)
		{
			return new JsonPath(this.Concat(new IDataTreePathToken[] { new JsonPathToken(token) }));
		}

		public override DataTreePath AppendToken(IDataTreePathToken token)
		{
			return new JsonPath(this.Concat(new IDataTreePathToken[] { token }));
		}

		public override DataTreePath PrependToken(string token)
		{
			return new JsonPath(new IDataTreePathToken[] { new JsonPathToken(token) }.Concat(this));
		}

		public override DataTreePath PrependToken(IDataTreePathToken token)
		{
			return new JsonPath(new IDataTreePathToken[] { token }.Concat(this));
		}

		public override DataTreePath AppendPath(DataTreePath path)
		{
			return new JsonPath(this.Concat(path));
		}

		public override DataTreePath PrependPath(DataTreePath path)
		{
			return new JsonPath(path.Concat(this));
		}
	}
}
namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree.Adapter.Json.NET
{
	/// <summary>
	/// One path segment. ".." marks a parent step, which JsonNode.SelectNode handles by walking
	/// Parent instead of passing it to JPath.
	/// </summary>
	internal class JsonPathToken : IDataTreePathToken
	{
		private readonly string value;

		public bool IsParentPointer => value == "..";

		public JsonPathToken(string value)
		{
			this.value = value;
		}

		/// <summary>
		/// "$" stays bare, ".." becomes "[..]", all-digit values or "*" become unquoted brackets
		/// such as "[3]" or "[*]", and any other value is quoted, such as "['name']".
		/// </summary>
		public override string ToString()
		{
			if (value == "$")
			{
				return "$";
			}
			if (value == "..")
			{
				return "[..]";
			}
			if (Regex.IsMatch(value, "^([0-9]+|\\*)$"))
			{
				return "[" + value + "]";
			}
			return "['" + value + "']";
		}
	}
}
namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree.Adapter.Json.NET.Helpers
{
	internal static class JsonNodeFactory
	{
		/// <summary>
		/// The single mapping from Json.NET tokens to tree nodes: null passes through, arrays
		/// become list nodes, and everything else becomes a plain JsonNode.
		/// </summary>
		public static IDataTreeNode ToGenericNode(JToken jtoken)
		{
			if (jtoken == null)
			{
				return null;
			}
			if (jtoken is JArray jarray)
			{
				return new JsonListNode(jarray);
			}
			return new JsonNode(jtoken);
		}
	}
}
namespace Elteno.Dxp.Data.Adapters.Internals.Tabular
{
	/// <summary>
	/// Turns tabular queries into provider SQL text plus typed parameters, through the injected
	/// transformer, formatter factory and type mappings.
	/// </summary>
	internal sealed class DefaultQueryPreparer : IQueryPreparer
	{
		private readonly ILog logger;

		private readonly TabularQueryTransformer transformer;

		private readonly TypeMapping.TypeMappings typeMappings;

		private readonly IFormatterFactory formatterFactory;

		public DefaultQueryPreparer(ILog logger, TabularQueryTransformer transformer, TypeMapping.TypeMappings typeMappings, IFormatterFactory formatterFactory)
		{
			this.logger = logger;
			this.transformer = transformer;
			this.typeMappings = typeMappings;
			this.formatterFactory = formatterFactory;
		}

		public PreparedQuery PrepareQuery(SqlQuery query, AdapterDataSchema schema)
		{
			SqlQuery transformedQuery = transformer.Transform(query);
			// The formatter gets the original query's parameters, while the transformed query is
			// what it formats.
			SqlQueryFormatterVisitor sqlQueryFormatterVisitor = formatterFactory.CreateFormatterVisitor(schema, query.Parameters);
			// Arguments are evaluated left to right, so PreparedStatementValues is read only after
			// FormatQuery has run over the transformed query.
			return new PreparedQuery(sqlQueryFormatterVisitor.FormatQuery(transformedQuery), PrepareParameters(sqlQueryFormatterVisitor.PreparedStatementValues));
		}

		public PreparedQuery PrepareCustomQuery(string name, string query, SqlParameterCollection parameters)
		{
			SqlQueryFormatterVisitor formatter = formatterFactory.CreateFormatterVisitor(null, parameters);
			// Wraps the user query as a derived table that returns no rows, for example "SELECT *
			// FROM (...) AS <formatted name> WHERE 1 = 0". The query is formatted and its
			// parameters are matched without fetching data.
			string text = "SELECT * FROM (" + query + ") AS " + formatter.FormatIdentifier(name) + " WHERE 1 = 0";
			// When named parameters in the query text and the supplied collection don't line up,
			// each mismatched name is logged at debug level and put into one error message before
			// throwing.
			if (!formatter.TryFormatCustomQuery(text, out var mismatchedParameterNames))
			{
				if (logger.IsDebugEnabled)
				{
					foreach (string mismatchedName in mismatchedParameterNames)
					{
						logger.DebugFormat(CultureInfo.InvariantCulture, "SQL parameter mismatch '{0}.", new object[1] { mismatchedName });
					}
				}
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.AppendLine(Resources.CustomQueryParameterMismatch);
				foreach (string mismatchedName in mismatchedParameterNames)
				{
					stringBuilder.AppendFormat(CultureInfo.InvariantCulture, Resources.CustomQueryParameterMismatchDetailedError, mismatchedName).AppendLine();
				}
				throw ExceptionHelper.Exception(DataAdapterMethodError.CreateUnknownExternalQueryError(stringBuilder.ToString(), query));
			}
			return new PreparedQuery(formatter.Result, PrepareParameters(formatter.PreparedStatementValues));
		}

		/// <summary>
		/// An iterator, so each conversion runs only when the PreparedQuery enumerates the
		/// parameters, not when PrepareQuery returns.
		/// </summary>
		private IEnumerable<PreparedParameter> PrepareParameters(IEnumerable<Tuple<string, SqlConstantValue>> parameters)
		{
			foreach (Tuple<string, SqlConstantValue> item in parameters)
			{
				item.Deconstruct(out var parameterName, out var value);
				// Without external type info, the provider type name is null, and Precision and
				// Scale fall back to -1 below.
				string providerType = value.ExpectedExternalTypeInfo?.TypeName;
				var expectedType = value.ExpectedType;
				// The boolean result is not checked; providerTypeId is whatever the out argument
				// holds after the call.
				typeMappings.TryGetProviderType(expectedType, providerType, out int providerTypeId);
				string typeName = providerType;
				TypeMapping.TypeInfo typeInfo = new TypeMapping.TypeInfo(typeName, value.ExpectedExternalTypeInfo?.Precision ?? (-1), value.ExpectedExternalTypeInfo?.Scale ?? (-1), providerTypeId, TypeMapping.SchemaContext.NamedParameter);
				object boxedValue = value.BoxedValue;
				// A converter is looked up by the pair of expected type and provider type name,
				// and only when one is registered is the boxed value replaced by its result.
				if (typeMappings.TryGetParameterValueConverter(new TypeMapping.ParameterValueConverterKey(expectedType, providerType), out var converter))
				{
					boxedValue = converter(new TypeMapping.ParameterValue(boxedValue, typeInfo));
				}
				yield return new PreparedParameter(parameterName, boxedValue, typeInfo);
			}
		}
	}
}
namespace Elteno.Dxp.Data.Adapters.Internals.Tabular
{
	/// <summary>
	/// Pairs a column name with its provider type info; both are fixed at construction.
	/// </summary>
	internal sealed class ExternalColumn
	{
		public string Name { get; }

		public TypeMapping.TypeInfo TypeInfo { get; }

		public ExternalColumn(string name, TypeMapping.TypeInfo typeInfo)
		{
			Name = name;
			TypeInfo = typeInfo;
		}
	}
}
