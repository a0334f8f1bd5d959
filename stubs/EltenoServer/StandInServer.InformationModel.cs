// The information model of the stand-in server (see StandInServer.cs), a stand-in, not the real
// server: written from the calls of the client's ElementManager and QueryManager (138). Its model
// starts empty and keeps what it is given, in memory for the life of the server: each element
// (folder, column, filter, join, procedure, information link, data source) is also a library item
// of its type in its parent folder (StandInServer.Library.cs), so that the library lists, loads,
// searches and deletes it; a folder of the library is a folder of the model. The data source
// types are the ones this server offers (PostgreSQL and MySQL). What needs a database behind the
// server (a data source's catalogs, schemas and tables, an information link's or procedure's job)
// is answered with a SOAP fault saying that the stand-in reaches no database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace EltenoServer
{
	public sealed partial class StandInServer
	{
		private const string InformationModelNamespace = "/ws/2008/11/im.xsd";
		private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

		/// <summary>The library labels of the model's element types (the xsi:type of an element).</summary>
		private static readonly Dictionary<string, string> ElementLabels = new Dictionary<string, string>
		{
			{ "Folder", FolderLabel }, { "Column", "elteno.column" }, { "Filter", "elteno.filter" }, { "Join", "elteno.join" },
			{ "Procedure", "elteno.procedure" }, { "InformationLink", "elteno.query" }, { "DataSource", "elteno.datasource" },
		};

		/// <summary>The values that every element has.</summary>
		private static readonly string[] BaseValues = { "id", "name", "description", "parentId", "path", "properties" };

		/// <summary>A SOAP fault of the information model service: its fault code and message.</summary>
		private sealed class InformationModelFault : Exception
		{
			public InformationModelFault(string code, string message)
				: base(message)
			{
				Code = code;
			}

			public string Code { get; }
		}

		/// <summary>
		/// Answers a call of the information model's services from the model held; null for the
		/// calls that it leaves to the empty answer. Throws <see cref="InformationModelFault"/> for
		/// what it cannot do.
		/// </summary>
		private List<XElement> InformationModelAnswer(XElement call)
		{
			EnsureLibrary();
			XNamespace ns = call.Name.Namespace;
			switch (call.Name.LocalName)
			{
				case "listDataSourceTypes":
					return new List<XElement>
					{
						DataSourceType(ns, "PostgreSQL", "jdbc:postgresql://<host>:<port5432>/<database>"),
						DataSourceType(ns, "MySQL", "jdbc:mysql://<host>:<port3306>/<database>"),
					};
				case "addElement":
					return new List<XElement> { ElementAnswer(KeepElement(Child(call, "element"), true)) };
				case "updateElement":
					return new List<XElement> { ElementAnswer(KeepElement(Child(call, "element"), false)) };
				case "loadElement":
				case "loadElements":
					return call.Elements().Where(e => e.Name.LocalName == "elementID" || e.Name.LocalName == "elementIds").Select(e => Find(e.Value))
						.Where(i => i != null && (i.Element != null || i.Label == FolderLabel)).Select(ElementAnswer).ToList();
				case "validateElements":
				case "getSQL":
				case "findJoins":
				case "getNamedParameterReferences":
					return new List<XElement>();
				case "getJobSpecForId":
				{
					LibraryItem link = Find(Value(call, "informationLinkId"));
					if (link?.Element == null || link.Label != "elteno.query")
						throw new InformationModelFault("Server.InformationModelService.InvalidElementIdError", "No information link has the id " + Value(call, "informationLinkId") + ".");
					return new List<XElement> { JobSpec(ns, ElementAnswer(link)) };
				}
				case "getJobSpecForLink":
					return new List<XElement> { JobSpec(ns, Child(call, "informationLink")) };
				case "listDataSourceElements":
				case "loadDataSourceElement":
				case "openJobEx":
					throw new InformationModelFault("Server.InformationModelService.DataSourceError",
						"The server stand-in reaches no database: it cannot read a data source's catalogs, schemas and tables, nor run an information link's or procedure's job.");
				default:
					return null;
			}
		}

		/// <summary>
		/// The SOAP fault of the information model service, its code the client's fault code
		/// (SOAP 1.1's dotted form of the Server code) and its message. It carries no detail:
		/// Mono's client reads a fault's detail as an exception detail of its own.
		/// </summary>
		private static string Fault(InformationModelFault fault)
		{
			XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
			return new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", soap),
				new XElement(soap + "Body", new XElement(soap + "Fault",
					new XElement("faultcode", "s:" + fault.Code),
					new XElement("faultstring", fault.Message)))).ToString(SaveOptions.DisableFormatting);
		}

		private static XElement DataSourceType(XNamespace ns, string name, string urlPattern)
		{
			return new XElement("return",
				new XElement(ns + "typeName", name),
				new XElement(ns + "displayName", name),
				new XElement(ns + "urlPattern", urlPattern),
				new XElement(ns + "pingCommand", "SELECT 1"),
				new XElement(ns + "usernamePassword", "SUPPORTED"),
				new XElement(ns + "userAuthentication", "UNSUPPORTED"),
				new XElement(ns + "fetchSize", 10000),
				new XElement(ns + "batchSize", 100),
				new XElement(ns + "credentialsTimeout", 86400),
				new XElement(ns + "authenticationMethod", "USERNAME-PASSWORD"));
		}

		/// <summary>
		/// The job of an information link (as the client reads one): the link and the kept
		/// elements it refers to; no data sources, procedures or named parameters (empty arrays,
		/// which the client reads from end tags).
		/// </summary>
		private XElement JobSpec(XNamespace ns, XElement informationLink)
		{
			var link = new XElement(Detached(informationLink)) { Name = ns + "informationLink" };
			link.SetAttributeValue(Xsi + "type", null);
			IEnumerable<XElement> referenced = link.Elements().Where(e => e.Name.LocalName == "elementRefs").Elements()
				.Select(r => Find(Value(r, "elementId"))).Where(i => i?.Element != null).Select(ElementAnswer);
			return new XElement("return", link,
				new XElement(ns + "dataSourceStatusesRefs", string.Empty),
				new XElement(ns + "referencedElementsRefs", string.Empty, referenced.Select(e => new XElement(e) { Name = ns + "IMElement" })),
				new XElement(ns + "preProceduresRefs", string.Empty),
				new XElement(ns + "postProceduresRefs", string.Empty),
				new XElement(ns + "namedParameterReferencesRefs", string.Empty));
		}

		/// <summary>A copy of an element the client sent, with the prefixes its type and values were written with.</summary>
		private static XElement Detached(XElement sent)
		{
			var element = new XElement(sent);
			foreach (XAttribute declaration in sent.Ancestors().SelectMany(a => a.Attributes()).Where(a => a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.Xmlns))
			{
				if (element.Attribute(declaration.Name) == null)
					element.Add(new XAttribute(declaration));
			}
			return element;
		}

		/// <summary>
		/// Keeps the element the client sent: a new one (<paramref name="add"/>) under a fresh id,
		/// or the one of its id, as a library item of its type in its parent folder (the root when
		/// it names none). Faults when its type is not a model element's, its folder does not exist
		/// or, to update, its id is unknown.
		/// </summary>
		private LibraryItem KeepElement(XElement sent, bool add)
		{
			XAttribute type = sent?.Attribute(Xsi + "type");
			string typeName = type == null ? null : type.Value.Substring(type.Value.IndexOf(':') + 1);
			if (typeName == null || !ElementLabels.TryGetValue(typeName, out string label))
				throw new InformationModelFault("Server.InformationModelService.InvalidElementTypeError", "Not an element of the information model: " + typeName + ".");
			LibraryItem item = add ? null : Find(Value(sent, "id"));
			if (!add && item == null)
				throw new InformationModelFault("Server.InformationModelService.InvalidElementIdError", "No element has the id " + Value(sent, "id") + ".");
			string parentId = Value(sent, "parentId");
			LibraryItem parent = string.IsNullOrEmpty(parentId) ? library[LibraryRootId] : Find(parentId);
			if (parent == null || parent.Label != FolderLabel)
				throw new InformationModelFault("Server.InformationModelService.InvalidElementIdError", "No folder has the id " + parentId + ".");
			if (item == null)
			{
				item = new LibraryItem { Id = Guid.NewGuid(), Created = DateTime.UtcNow };
				library[item.Id] = item;
			}

			item.ParentId = parent.Id;
			item.Title = Value(sent, "name") ?? string.Empty;
			item.Description = Value(sent, "description");
			item.Label = label;
			item.Modified = DateTime.UtcNow;
			item.Element = Detached(sent);
			return item;
		}

		/// <summary>
		/// The element of an item as the client reads it, with the id, folder and path the model
		/// gave it; a folder of the library that the client did not send is a folder element.
		/// </summary>
		private XElement ElementAnswer(LibraryItem item)
		{
			XElement element;
			if (item.Element != null)
				element = new XElement(item.Element) { Name = "return" };
			else
				element = new XElement("return", new XAttribute(XNamespace.Xmlns + "im", "http://elteno.tibco.com" + InformationModelNamespace),
					new XAttribute(XNamespace.Xmlns + "xsi", Xsi), new XAttribute(Xsi + "type", "im:Folder"));
			XNamespace ns = element.Elements().FirstOrDefault()?.Name.Namespace ?? "http://elteno.tibco.com" + InformationModelNamespace;
			// The element's own values first, in the order of its type: id, name, description,
			// folder, path and properties, then those of its kind.
			List<XElement> properties = element.Elements().Where(e => e.Name.LocalName == "properties").ToList();
			List<XElement> kind = element.Elements().Where(e => !BaseValues.Contains(e.Name.LocalName)).ToList();
			element.RemoveNodes();
			element.Add(new XElement(ns + "id", item.Id),
				new XElement(ns + "name", item.Id == LibraryRootId ? string.Empty : item.Title),
				item.Description == null ? null : new XElement(ns + "description", item.Description),
				item.ParentId == Guid.Empty ? null : new XElement(ns + "parentId", item.ParentId),
				new XElement(ns + "path", PathOf(item)),
				properties, kind);
			return element;
		}
	}
}
