// The library, attachment servlet and preferences of the stand-in server (see StandInServer.cs), a
// stand-in, not the real server: written from the calls of the client's LibraryService,
// AttachmentServletConnection and PreferenceService (138). Everything is held in memory for the
// life of the server: library folders and items (save, list children, load, path to id and back,
// search by title, delete, the id of an item's content), the content uploaded to and downloaded
// from the attachment servlet, and the user's preferences and preference objects, which a
// synchronization stores and answers from what is held.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace EltenoServer
{
	public sealed partial class StandInServer
	{
		private const string LibraryNamespace = "/ws/2008/12/library.xsd";
		private const string PreferencesNamespace = "/ws/2008/10/preferences.xsd";

		/// <summary>The path of the attachment servlet, as the client's library service names it.</summary>
		private const string AttachmentServletPath = "/elteno/AttachmentServlet";

		/// <summary>The id of the library's root folder.</summary>
		private static readonly Guid LibraryRootId = new Guid("6b1f0d3e-2c4a-4e58-9a7d-3f0c8e1b5a21");

		/// <summary>The id of the library's folder type.</summary>
		private static readonly Guid LibraryFolderTypeId = new Guid("0c9e4a71-5d2b-4f36-8e1a-7b4d2c6f9e03");

		private const string FolderLabel = "elteno.folder";

		private readonly object libraryLock = new object();
		private Dictionary<Guid, LibraryItem> library;
		private readonly Dictionary<string, byte[]> attachments = new Dictionary<string, byte[]>();

		// The preferences as key to entry (the element the client sent) and the stamp of its change.
		private readonly Dictionary<string, KeyValuePair<XElement, long>> preferences = new Dictionary<string, KeyValuePair<XElement, long>>();
		private readonly Dictionary<string, KeyValuePair<XElement, long>> preferenceObjects = new Dictionary<string, KeyValuePair<XElement, long>>();
		private readonly long firstPreferenceStamp = DateTime.UtcNow.Ticks;
		private long preferenceStamp;

		/// <summary>An item of the library.</summary>
		private sealed class LibraryItem
		{
			public Guid Id;
			public Guid ParentId;
			public string Title;
			public string Description;
			public string Label;
			public string FormatVersion;
			public DateTime Created;
			public DateTime Modified;
			public string AttachmentId;
			public long Size;
			public List<XElement> Properties = new List<XElement>();
			public List<XElement> Dependencies = new List<XElement>();
			/// <summary>The element of the information model that the item is, as the client sent it; null for other items.</summary>
			public XElement Element;
		}

		/// <summary>
		/// Answers a SOAP call of the library or the preference service from what the server holds;
		/// null for the calls of other services.
		/// </summary>
		private string LibraryOrPreferenceAnswer(string requestBody)
		{
			XElement body = XDocument.Parse(requestBody).Root.Elements().FirstOrDefault(e => e.Name.LocalName == "Body");
			XElement call = body?.Elements().FirstOrDefault();
			if (call == null)
				return null;
			List<XElement> answer;
			// The client's proxies name the library's namespace under more than one host.
			if (call.Name.NamespaceName.EndsWith(LibraryNamespace, StringComparison.Ordinal))
			{
				lock (libraryLock)
					answer = LibraryAnswer(call);
			}
			else if (call.Name.NamespaceName.EndsWith(PreferencesNamespace, StringComparison.Ordinal))
			{
				lock (preferences)
					answer = PreferenceAnswer(call);
			}
			else if (call.Name.NamespaceName.EndsWith(InformationModelNamespace, StringComparison.Ordinal))
			{
				lock (libraryLock)
					answer = InformationModelAnswer(call);
			}
			else
				return null;
			if (answer == null)
				return null;

			XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
			XNamespace ns = call.Name.Namespace;
			var response = new XElement(ns + (call.Name.LocalName + "Response"), new XAttribute(XNamespace.Xmlns + "p", ns), answer);
			// The client reads an empty array of the information model from an end tag; from a
			// self-closing response it reads none.
			if (answer.Count == 0 && call.Name.NamespaceName.EndsWith(InformationModelNamespace, StringComparison.Ordinal))
				response.Add(string.Empty);
			return new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", soap), new XElement(soap + "Body", response)).ToString(SaveOptions.DisableFormatting);
		}

		private static IEnumerable<string> Values(XElement call, string name)
		{
			return call.Elements().Where(e => e.Name.LocalName == name).Select(e => e.Value);
		}

		private static string Value(XElement parent, string name)
		{
			return parent?.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
		}

		private static XElement Child(XElement parent, string name)
		{
			return parent?.Elements().FirstOrDefault(e => e.Name.LocalName == name);
		}

		/// <summary>Creates the library with its root folder on the first call that needs it.</summary>
		private void EnsureLibrary()
		{
			if (library == null)
			{
				library = new Dictionary<Guid, LibraryItem>();
				library[LibraryRootId] = new LibraryItem { Id = LibraryRootId, Title = string.Empty, Label = FolderLabel, Created = DateTime.UtcNow, Modified = DateTime.UtcNow };
				// The root has no title; the client shows it by its display name.
				library[LibraryRootId].Properties.Add(new XElement("properties", new XElement("key", "elteno.DisplayName"), new XElement("value", "Library")));
			}
		}

		private List<XElement> LibraryAnswer(XElement call)
		{
			EnsureLibrary();
			string[] fields = Values(call, "fields").ToArray();
			switch (call.Name.LocalName)
			{
				case "pathToGuid":
				{
					string label = TypeLabel(Child(call, "type"));
					LibraryItem item = library.Values.FirstOrDefault(i => string.Equals(PathOf(i), Value(call, "path"), StringComparison.OrdinalIgnoreCase) && (label == null || i.Label == label));
					return Return(item?.Id.ToString());
				}
				case "guidToPath":
				{
					LibraryItem item = Find(Value(call, "item"));
					return Return(item == null ? null : PathOf(item));
				}
				case "loadItems":
					return Values(call, "items").Select(Find).Where(i => i != null).Select(i => ItemElement(i, fields)).ToList();
				case "listChildren":
				{
					LibraryItem parent = Find(Value(call, "parent"));
					string[] labels = call.Elements().Where(e => e.Name.LocalName == "types").Select(TypeLabel).ToArray();
					return library.Values.Where(i => parent != null && i.ParentId == parent.Id && i.Id != LibraryRootId && (labels.Length == 0 || labels.Contains(i.Label)))
						.OrderBy(i => i.Title, StringComparer.OrdinalIgnoreCase).Select(i => ItemElement(i, fields)).ToList();
				}
				case "saveItem":
				{
					LibraryItem saved = Save(Child(call, "item"), Value(call, "attachmentID"));
					return saved == null ? new List<XElement>() : new List<XElement> { ItemElement(saved, fields) };
				}
				case "search":
				{
					Func<LibraryItem, bool>[] terms = SearchTerms(Value(Child(call, "parameters"), "searchExpression"));
					return library.Values.Where(i => i.Id != LibraryRootId && terms.All(t => t(i)))
						.OrderBy(PathOf, StringComparer.OrdinalIgnoreCase).Select(i => ItemElement(i, fields)).ToList();
				}
				case "deleteItems":
				case "tryDeleteItems":
				{
					bool all = true;
					foreach (string id in Values(call, "items").ToList())
					{
						LibraryItem item = Find(id);
						all &= item != null && item.Id != LibraryRootId;
						if (item != null && item.Id != LibraryRootId)
							Delete(item);
					}
					return call.Name.LocalName == "tryDeleteItems" ? Return(all ? "true" : "false") : new List<XElement>();
				}
				case "loadContent":
					return Return(Find(Value(call, "item"))?.AttachmentId);
				case "loadTypes":
					return Values(call, "labels").Select(label => TypeElement("return", label)).ToList();
				default:
					return null;
			}
		}

		private static List<XElement> Return(string value)
		{
			return value == null ? new List<XElement>() : new List<XElement> { new XElement("return", value) };
		}

		private LibraryItem Find(string id)
		{
			return Guid.TryParse(id, out Guid guid) && library.TryGetValue(guid, out LibraryItem item) ? item : null;
		}

		private string PathOf(LibraryItem item)
		{
			if (item.Id == LibraryRootId)
				return "/";
			string parent = library.TryGetValue(item.ParentId, out LibraryItem folder) ? PathOf(folder) : "/";
			return (parent == "/" ? string.Empty : parent) + "/" + item.Title;
		}

		/// <summary>
		/// Creates the item the client sent, or updates the one it names by id (or the one of its
		/// type at its path), with the uploaded content <paramref name="attachmentId"/> when given.
		/// Null when its folder does not exist.
		/// </summary>
		private LibraryItem Save(XElement sent, string attachmentId)
		{
			string label = TypeLabel(Child(sent, "type")) ?? FolderLabel;
			LibraryItem item = Find(Value(sent, "id"));
			LibraryItem parent = Find(Value(sent, "parentId")) ?? (item == null ? null : Find(item.ParentId.ToString()));
			if (parent == null || parent.Label != FolderLabel)
				return null;
			string title = Value(sent, "title") ?? item?.Title ?? string.Empty;
			if (item == null)
				item = library.Values.FirstOrDefault(i => i.ParentId == parent.Id && i.Label == label && string.Equals(i.Title, title, StringComparison.OrdinalIgnoreCase));
			if (item == null)
			{
				item = new LibraryItem { Id = Guid.NewGuid(), Created = DateTime.UtcNow };
				library[item.Id] = item;
			}

			item.ParentId = parent.Id;
			item.Title = title;
			item.Label = label;
			item.Description = Value(sent, "description") ?? item.Description;
			item.FormatVersion = Value(sent, "formatVersion") ?? item.FormatVersion;
			item.Modified = DateTime.UtcNow;
			if (sent.Elements().Any(e => e.Name.LocalName == "properties"))
				item.Properties = sent.Elements().Where(e => e.Name.LocalName == "properties").Select(e => new XElement(e)).ToList();
			if (sent.Elements().Any(e => e.Name.LocalName == "dependencies"))
				item.Dependencies = sent.Elements().Where(e => e.Name.LocalName == "dependencies").Select(e => new XElement(e)).ToList();
			lock (attachments)
			{
				if (!string.IsNullOrEmpty(attachmentId) && attachments.TryGetValue(attachmentId, out byte[] content))
				{
					item.AttachmentId = attachmentId;
					item.Size = content.Length;
				}
			}
			return item;
		}

		/// <summary>Deletes the item, what is below it and their content.</summary>
		private void Delete(LibraryItem item)
		{
			foreach (LibraryItem child in library.Values.Where(i => i.ParentId == item.Id && i.Id != LibraryRootId).ToList())
				Delete(child);
			library.Remove(item.Id);
			lock (attachments)
			{
				if (item.AttachmentId != null)
					attachments.Remove(item.AttachmentId);
			}
		}

		/// <summary>
		/// The terms of a search expression, all of which an item must meet (AND between them is
		/// the same): <c>title:X</c> (or <c>title::X</c>) is the whole title, <c>PARENT_ID::X</c> the
		/// id of the item's folder, <c>key::X</c> a value of the item's property, a plain word a part
		/// of the title; <c>*</c> stands for any text. Terms on other fields are left out.
		/// </summary>
		private static Func<LibraryItem, bool>[] SearchTerms(string expression)
		{
			var terms = new List<Func<LibraryItem, bool>>();
			foreach (Match term in Regex.Matches(expression ?? string.Empty, "(?:([\\w.]+)(::?))?(?:\"([^\"]*)\"|(\\S+))"))
			{
				string field = term.Groups[1].Value;
				string text = term.Groups[3].Success ? term.Groups[3].Value : term.Groups[4].Value;
				if (field.Length == 0 && text.Equals("AND", StringComparison.OrdinalIgnoreCase))
					continue;
				var pattern = new Regex("^" + Regex.Escape(text).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
				if (field.Equals("title", StringComparison.OrdinalIgnoreCase))
					terms.Add(item => pattern.IsMatch(item.Title));
				else if (field.Equals("PARENT_ID", StringComparison.OrdinalIgnoreCase))
					terms.Add(item => pattern.IsMatch(item.ParentId.ToString()));
				else if (term.Groups[2].Value == "::")
					terms.Add(item => item.Properties.Any(p => Value(p, "key") == field && p.Elements().Any(v => v.Name.LocalName == "value" && pattern.IsMatch(v.Value))));
				else if (field.Length == 0)
					terms.Add(item => Regex.IsMatch(item.Title, Regex.Escape(text).Replace("\\*", ".*"), RegexOptions.IgnoreCase));
			}
			return terms.ToArray();
		}

		/// <summary>The full label ("elteno.dxp") of an item type the client sent, by its id or its label; null when none was sent.</summary>
		private static string TypeLabel(XElement type)
		{
			if (type == null)
				return null;
			if (Guid.TryParse(Value(type, "id"), out Guid id) && id == LibraryFolderTypeId)
				return FolderLabel;
			string label = Value(type, "label");
			if (string.IsNullOrEmpty(label))
				return null;
			if (label == "root")
				return FolderLabel;
			return label.Contains(".") ? label : (Value(type, "labelPrefix") ?? "elteno") + "." + label;
		}

		/// <summary>The id of the item type of a label: the same for a label every time.</summary>
		private static Guid TypeId(string label)
		{
			if (label == FolderLabel)
				return LibraryFolderTypeId;
			using (MD5 md5 = MD5.Create())
				return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(label)));
		}

		private static XElement TypeElement(string name, string label)
		{
			int dot = label.LastIndexOf('.');
			string shortLabel = label.Substring(dot + 1);
			return new XElement(name,
				new XElement("id", TypeId(label)),
				new XElement("label", shortLabel),
				new XElement("labelPrefix", dot > 0 ? label.Substring(0, dot) : "elteno"),
				new XElement("displayName", shortLabel),
				new XElement("container", label == FolderLabel ? "true" : "false"));
		}

		/// <summary>The item as the client reads it, with the fields it asked for and its path.</summary>
		private XElement ItemElement(LibraryItem item, string[] fields)
		{
			var element = new XElement("return",
				new XElement("id", item.Id),
				new XElement("title", item.Title),
				item.Description == null ? null : new XElement("description", item.Description),
				TypeElement("type", item.Label),
				item.FormatVersion == null ? null : new XElement("formatVersion", item.FormatVersion),
				item.ParentId == Guid.Empty ? null : new XElement("parentId", item.ParentId),
				new XElement("created", XmlConvert.ToString(item.Created, XmlDateTimeSerializationMode.Utc)),
				new XElement("modified", XmlConvert.ToString(item.Modified, XmlDateTimeSerializationMode.Utc)),
				new XElement("accessed", XmlConvert.ToString(item.Modified, XmlDateTimeSerializationMode.Utc)),
				new XElement("size", item.Size),
				new XElement("path", PathOf(item)),
				new XElement("hidden", "false"));
			if (fields.Contains("Properties"))
				element.Add(item.Properties.Select(p => new XElement(p)));
			if (fields.Contains("Dependencies"))
				element.Add(item.Dependencies.Select(d => new XElement(d)));
			// The stand-in keeps no access rules: the signed-in user may do everything with every item.
			if (fields.Contains("Permissions"))
				element.Add(new[] { "Read", "Write", "Owner", "Execute" }.Select(p => new XElement("permissions", p)));
			element.Add(fields.Where(f => f == "Properties" || f == "Dependencies" || f == "Permissions").Concat(new[] { "Path" }).Select(f => new XElement("fieldsSet", f)));
			return element;
		}

		/// <summary>
		/// The attachment servlet: a POST stores its body and answers the id it is stored under; a
		/// GET with <c>?id=</c> gives the content back, or 404 for an unknown id.
		/// </summary>
		private void AnswerAttachmentServlet(HttpListenerContext context)
		{
			if (context.Request.HttpMethod == "POST")
			{
				var content = new MemoryStream();
				context.Request.InputStream.CopyTo(content);
				string id = Guid.NewGuid().ToString("N");
				lock (attachments)
					attachments[id] = content.ToArray();
				Send(context, 200, "text/plain", id);
				return;
			}

			byte[] data;
			lock (attachments)
				attachments.TryGetValue(context.Request.QueryString["id"] ?? string.Empty, out data);
			if (data == null)
			{
				Send(context, 404, "text/plain", "No such attachment");
				return;
			}
			context.Response.StatusCode = 200;
			context.Response.ContentType = "application/octet-stream";
			context.Response.ContentLength64 = data.Length;
			context.Response.OutputStream.Write(data, 0, data.Length);
			context.Response.Close();
		}

		/// <summary>
		/// The preference service: a synchronization stores the user's changes the client sends and
		/// answers, from what is held, the changes since the client's time stamp (all, as a full
		/// synchronization, for a time stamp this server did not give); the set calls store.
		/// </summary>
		private List<XElement> PreferenceAnswer(XElement call)
		{
			XElement request = Child(call, "request");
			switch (call.Name.LocalName)
			{
				case "synchronizePreferences":
					return SynchronizeAnswer(request, preferences, "userPreferences", "groupPreferences", "key", PreferenceKey);
				case "synchronizePreferenceObjects":
					return SynchronizeAnswer(request, preferenceObjects, "userPreferenceObjects", "groupPreferenceObjects", "preferenceObjectKey", PreferenceObjectKey);
				case "setPreferences":
					Store(call.Elements().Where(e => e.Name.LocalName == "preferences"), preferences, PreferenceKey);
					return new List<XElement>();
				case "setPreferenceObjects":
					Store(call.Elements().Where(e => e.Name.LocalName == "preferenceObjects"), preferenceObjects, PreferenceObjectKey);
					return new List<XElement>();
				default:
					return null;
			}
		}

		private static string PreferenceKey(XElement entry)
		{
			XElement key = Child(entry, "key");
			return Value(key, "categoryName") + "\n" + Value(key, "typeName") + "\n" + Value(key, "name");
		}

		private static string PreferenceObjectKey(XElement entry)
		{
			XElement key = Child(entry, "preferenceObjectKey");
			return Value(key, "className") + "\n" + Value(key, "name");
		}

		private void Store(IEnumerable<XElement> entries, Dictionary<string, KeyValuePair<XElement, long>> held, Func<XElement, string> keyOf)
		{
			foreach (XElement entry in entries)
				held[keyOf(entry)] = new KeyValuePair<XElement, long>(new XElement(entry), firstPreferenceStamp + ++preferenceStamp);
		}

		private List<XElement> SynchronizeAnswer(XElement request, Dictionary<string, KeyValuePair<XElement, long>> held, string userList, string groupList, string keyName, Func<XElement, string> keyOf)
		{
			bool full = !long.TryParse(Value(request, "timestamp"), out long since) || since < firstPreferenceStamp || since > firstPreferenceStamp + preferenceStamp;
			Store(request?.Elements().Where(e => e.Name.LocalName == userList) ?? Enumerable.Empty<XElement>(), held, keyOf);
			List<XElement> user = held.Values.Where(v => full || v.Value > since).Select(v => new XElement(v.Key) { Name = userList }).ToList();
			// The client reads both lists, and an empty list would reach it as none: an empty list
			// holds one entry without a value (the removal of a preference nobody has; a preference's
			// type name is its version and sub-category, joined by "###"). The stand-in has no groups.
			XElement nothing = keyName == "key"
				? new XElement("key", new XElement("categoryName", "EltenoServer.StandIn"), new XElement("typeName", "###EltenoServer.StandIn"), new XElement("name", "none"))
				: new XElement("preferenceObjectKey", new XElement("className", "EltenoServer.StandIn"), new XElement("name", "none"));
			if (user.Count == 0)
				user.Add(new XElement(userList, new XElement(nothing)));
			var group = new XElement(groupList, nothing);
			if (keyName != "key")
				group.Add(new XElement("default", "false"));
			// The lists go in the order the client's type has them.
			var answer = new XElement("return", keyName == "key" ? new object[] { group, user } : new object[] { user, group },
				new XElement("fullSynchronization", full ? "true" : "false"),
				new XElement("timestamp", firstPreferenceStamp + preferenceStamp));
			return new List<XElement> { answer };
		}
	}
}
