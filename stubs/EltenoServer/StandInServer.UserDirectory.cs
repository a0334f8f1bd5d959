// The user directory of the stand-in server (see StandInServer.cs), a stand-in, not the real
// server: written from the calls of the client's UserDirectoryService (138) as the Administration
// Manager, Library Administration and Manage Data Connections make them (109
// AdministrationServerConnection, UserDirectoryHandler). It keeps, in memory for the life of the
// server, the users (the one it is started with, who belongs to Administrators as a server's first
// administrator does, and those created through it), the groups (Everyone, which holds every user
// and whose members cannot be edited, Administrators, and those created through it), who is a
// member of which group, primary groups and display names. Each user signs in with the password it
// was given. It answers the calls from what it holds: groups by name, the administrator group,
// members, parent groups, users and groups by regular expression, the group hierarchy, searches
// kept under an id and read page by page, create, rename, remove, passwords, members, parent
// groups, primary groups, whether the caller is an administrator and whether users and groups may
// be modified (they may), and the import and export of users and groups as tab-separated text
// through the attachment servlet. What it refuses it answers with the directory's SOAP fault.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace EltenoServer
{
	public sealed partial class StandInServer
	{
		private const string UserDirectoryNamespace = "/ws/2008/10/userdir.xsd";
		private const string DirectoryDomain = "EltenoServer";
		private const string EveryoneName = "Everyone";
		private const string AdministratorsName = "Administrators";
		private const string FaultPrefix = "Server.UserDirectoryService.";

		/// <summary>The namespace the client reads the directory's answers and types in.</summary>
		private static readonly XNamespace DirectoryTypes = "http://elteno.tibco.com" + UserDirectoryNamespace;

		private readonly object directoryLock = new object();
		private readonly Dictionary<Guid, DirectoryPrincipal> directory = new Dictionary<Guid, DirectoryPrincipal>();
		// The searches the client reads page by page, by the id they were given.
		private readonly Dictionary<string, List<Guid>> searches = new Dictionary<string, List<Guid>>();
		private Guid everyoneId;
		private Guid administratorsId;

		/// <summary>A user or group of the directory.</summary>
		private sealed class DirectoryPrincipal
		{
			public Guid Id;
			public string Name;
			public string DisplayName;
			public bool IsGroup;
			/// <summary>The SHA-256 of a user's password (hexadecimal), as the export gives it.</summary>
			public string PasswordHash;
			/// <summary>True for the groups every server has, which cannot be renamed or removed.</summary>
			public bool Fixed;
			/// <summary>The groups the principal is a member of (besides Everyone, which holds every user).</summary>
			public HashSet<Guid> Groups = new HashSet<Guid>();
			/// <summary>The principal's primary group, one of its groups; empty for none.</summary>
			public Guid PrimaryGroup;
		}

		/// <summary>A SOAP fault of the user directory: its fault code (after Server.UserDirectoryService.) and message.</summary>
		private sealed class UserDirectoryFault : Exception
		{
			public UserDirectoryFault(string code, string message)
				: base(message)
			{
				Code = FaultPrefix + code;
			}

			public string Code { get; }
		}

		/// <summary>Fills the directory with its two groups and the user the server is started with.</summary>
		private void CreateDirectory(string user, string userPassword)
		{
			everyoneId = Add(EveryoneName, true, null).Id;
			administratorsId = Add(AdministratorsName, true, null).Id;
			directory[everyoneId].Fixed = true;
			directory[administratorsId].Fixed = true;
			Add(user, false, userPassword).Groups.Add(administratorsId);
		}

		private DirectoryPrincipal Add(string name, bool group, string userPassword)
		{
			var principal = new DirectoryPrincipal { Id = Guid.NewGuid(), Name = name, DisplayName = name, IsGroup = group, PasswordHash = group ? null : Hash(userPassword) };
			directory[principal.Id] = principal;
			return principal;
		}

		private static string Hash(string text)
		{
			using (SHA256 sha = SHA256.Create())
				return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
		}

		/// <summary>
		/// True when <paramref name="name"/> (the user's name, or the qualified name the sign-in
		/// hands back) is a user of the directory whose password is <paramref name="userPassword"/>;
		/// <paramref name="user"/> is then its id.
		/// </summary>
		private bool SignIn(string name, string userPassword, out Guid user)
		{
			lock (directoryLock)
			{
				DirectoryPrincipal found = directory.Values.FirstOrDefault(p => !p.IsGroup && (Same(p.Name, name) || Same(CompositeName(p), name)));
				user = found != null && found.PasswordHash == Hash(userPassword) ? found.Id : Guid.Empty;
				return user != Guid.Empty;
			}
		}

		/// <summary>True while the user of the id is in the directory.</summary>
		private bool IsUser(Guid user)
		{
			lock (directoryLock)
				return directory.TryGetValue(user, out DirectoryPrincipal principal) && !principal.IsGroup;
		}

		/// <summary>The signed-in user as the sign-in answers it, with no groups or licences.</summary>
		private string MeAnswer(Guid user)
		{
			DirectoryPrincipal principal;
			lock (directoryLock)
				principal = directory[user];
			return "{\"user\":{\"name\":\"" + JsonText(principal.Name) + "\",\"domain\":\"" + DirectoryDomain + "\",\"composite-name\":\"" + JsonText(CompositeName(principal)) + "\"," +
				"\"display-name\":\"" + JsonText(principal.DisplayName) + "\",\"email\":\"\",\"id\":\"" + principal.Id + "\"},\"groups\":[],\"licenses\":{}}";
		}

		private static string CompositeName(DirectoryPrincipal principal) => principal.Name + "@" + DirectoryDomain;

		private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

		/// <summary>
		/// Answers a call of the user directory for <paramref name="caller"/> from the directory held;
		/// null for the calls of other services and those it leaves to the empty answer. Throws
		/// <see cref="UserDirectoryFault"/> for what it refuses.
		/// </summary>
		private string UserDirectoryAnswer(string requestBody, Guid caller)
		{
			XElement body = XDocument.Parse(requestBody).Root.Elements().FirstOrDefault(e => e.Name.LocalName == "Body");
			XElement call = body?.Elements().FirstOrDefault();
			// The client's proxies name the directory's namespace under more than one host.
			if (call == null || !call.Name.NamespaceName.EndsWith(UserDirectoryNamespace, StringComparison.Ordinal))
				return null;
			List<XElement> answer;
			lock (directoryLock)
				answer = UserDirectoryAnswer(call, caller);
			if (answer == null)
				return null;

			XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
			var response = new XElement(DirectoryTypes + (call.Name.LocalName + "Response"),
				new XAttribute(XNamespace.Xmlns + "p", DirectoryTypes), new XAttribute(XNamespace.Xmlns + "xsi", Xsi), answer);
			return new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", soap), new XElement(soap + "Body", response)).ToString(SaveOptions.DisableFormatting);
		}

		private List<XElement> UserDirectoryAnswer(XElement call, Guid caller)
		{
			switch (call.Name.LocalName)
			{
				case "getGroup":
					return One(Named(Value(call, "name"), true));
				case "getAdministratorGroup":
					return One(directory[administratorsId]);
				case "getPrincipal":
					return One(Guid.TryParse(Value(call, "id"), out Guid id) && directory.TryGetValue(id, out DirectoryPrincipal byId) ? byId : null);
				case "getGroups":
					return Matching(Value(call, "regularExpression"), true, false, false).Select(PrincipalAnswer).ToList();
				case "getUsers":
					return Matching(Value(call, "regularExpression"), false, true, false).Select(PrincipalAnswer).ToList();
				case "getGroupHierarchy":
					return Sorted(directory.Values.Where(p => p.IsGroup && p.Groups.Count == 0)).Select(Hierarchy).ToList();
				case "getMembers":
					return Sorted(MembersOf(Existing(Child(call, "group"), true))).Select(PrincipalAnswer).ToList();
				case "getParentGroups":
					return Sorted(ParentsOf(Existing(Child(call, "principal"), null))).Select(PrincipalAnswer).ToList();
				case "getPrimaryGroup":
				{
					DirectoryPrincipal principal = Existing(Child(call, "principal"), null);
					return One(principal.PrimaryGroup == Guid.Empty ? null : directory[principal.PrimaryGroup]);
				}
				case "isAdministrator":
					return Return(IsAdministrator(caller));
				case "isUserModificationSupported":
				case "isGroupModificationSupported":
					return Return(true);
				case "searchUsers":
					return Search(Matching(Value(call, "regularExpression"), false, true, false));
				case "searchGroups":
					return Search(Matching(Value(call, "regularExpression"), true, false, false));
				case "searchUsersAndGroups":
					return Search(Matching(Value(call, "regularExpression"), true, true, false));
				case "searchPrincipals":
				{
					string[] types = Values(call, "principalTypes").ToArray();
					return Search(Matching(Value(call, "regularExpression"), types.Contains("Group"), types.Contains("User"), Values(call, "principalPropertyTypes").Contains("DISPLAY_NAME")));
				}
				case "searchMembers":
					return Search(Sorted(MembersOf(Existing(Child(call, "group"), true))));
				case "getSearchResults":
				{
					if (!searches.TryGetValue(Value(call, "searchId") ?? string.Empty, out List<Guid> found))
						throw new UserDirectoryFault("MissingSearchResultError", "No search has the id " + Value(call, "searchId") + ".");
					// The client counts its pages from 1.
					int size = int.Parse(Value(call, "pageSize"));
					int page = Math.Max(int.Parse(Value(call, "pageNumber")), 1);
					return found.Skip((page - 1) * size).Take(size).Where(directory.ContainsKey).Select(p => PrincipalAnswer(directory[p])).ToList();
				}
				case "discardSearchResults":
					searches.Remove(Value(call, "searchId") ?? string.Empty);
					return new List<XElement>();
			}

			// What follows changes the directory, which only an administrator may do.
			if (!IsAdministrator(caller))
				throw new UserDirectoryFault("NoAdministratorPrivilegesError", "Only an administrator may change the user directory.");
			switch (call.Name.LocalName)
			{
				case "createUser":
				{
					string name = NewName(Value(call, "username"), false);
					string userPassword = Value(call, "password");
					if (string.IsNullOrEmpty(userPassword))
						throw new UserDirectoryFault("InvalidPasswordError", "A user needs a password.");
					return One(Add(name, false, userPassword));
				}
				case "createGroup":
					return One(Add(NewName(Value(call, "groupName"), true), true, null));
				case "createChildGroup":
				{
					DirectoryPrincipal parent = Editable(Existing(Child(call, "parentGroup"), true));
					DirectoryPrincipal group = Add(NewName(Value(call, "groupName"), true), true, null);
					group.Groups.Add(parent.Id);
					return One(group);
				}
				case "renamePrincipal":
				{
					DirectoryPrincipal principal = Existing(Child(call, "principal"), null);
					if (principal.Fixed)
						throw new UserDirectoryFault("InvalidPrincipalTypeError", "The group " + principal.Name + " is built in and cannot be renamed.");
					string name = Same(principal.Name, Value(call, "newName")) ? Value(call, "newName").Trim() : NewName(Value(call, "newName"), principal.IsGroup);
					if (principal.DisplayName == principal.Name)
						principal.DisplayName = name;
					principal.Name = name;
					return new List<XElement>();
				}
				case "setDisplayName":
					Existing(Child(call, "principal"), null).DisplayName = Value(call, "newName") ?? string.Empty;
					return new List<XElement>();
				case "removePrincipal":
				{
					DirectoryPrincipal principal = Existing(Child(call, "principal"), null);
					if (principal.Fixed)
						throw new UserDirectoryFault("InvalidPrincipalTypeError", "The group " + principal.Name + " is built in and cannot be removed.");
					if (principal.Id == caller)
						throw new UserDirectoryFault("InvalidPrincipalTypeError", "The signed-in user cannot be removed.");
					directory.Remove(principal.Id);
					foreach (DirectoryPrincipal member in directory.Values)
						Leave(member, principal.Id);
					return new List<XElement>();
				}
				case "setPasswordForUser":
				{
					DirectoryPrincipal user = Existing(Child(call, "user"), false);
					if (string.IsNullOrEmpty(Value(call, "password")))
						throw new UserDirectoryFault("InvalidPasswordError", "A user needs a password.");
					user.PasswordHash = Hash(Value(call, "password"));
					return new List<XElement>();
				}
				case "setMembers":
				case "addMembers":
				{
					DirectoryPrincipal group = Editable(Existing(Child(call, "group"), true));
					List<DirectoryPrincipal> members = call.Elements().Where(e => e.Name.LocalName == "principals").Select(e => Existing(e, null)).ToList();
					foreach (DirectoryPrincipal member in members)
						Refuse(member, group);
					if (call.Name.LocalName == "setMembers")
					{
						foreach (DirectoryPrincipal former in directory.Values.Where(p => p.Groups.Contains(group.Id) && !members.Contains(p)))
							Leave(former, group.Id);
					}
					foreach (DirectoryPrincipal member in members)
						member.Groups.Add(group.Id);
					return new List<XElement>();
				}
				case "setGroups":
				{
					DirectoryPrincipal principal = Existing(Child(call, "principal"), null);
					List<DirectoryPrincipal> groups = call.Elements().Where(e => e.Name.LocalName == "groups").Select(e => Existing(e, true))
						.Where(g => g.Id != everyoneId || principal.IsGroup).ToList();
					foreach (DirectoryPrincipal group in groups)
						Refuse(principal, Editable(group));
					foreach (Guid former in principal.Groups.Where(g => !groups.Any(group => group.Id == g)).ToList())
						Leave(principal, former);
					foreach (DirectoryPrincipal group in groups)
						principal.Groups.Add(group.Id);
					return new List<XElement>();
				}
				case "setPrimaryGroup":
				{
					DirectoryPrincipal principal = Existing(Child(call, "principal"), null);
					XElement sent = Child(call, "group");
					DirectoryPrincipal group = sent == null || sent.Attribute(Xsi + "nil")?.Value == "true" ? null : Existing(sent, true);
					if (group != null && !ParentsOf(principal).Contains(group))
						throw new UserDirectoryFault("InvalidPrimaryGroupError", principal.Name + " is not a member of " + group.Name + ".");
					principal.PrimaryGroup = group?.Id ?? Guid.Empty;
					return new List<XElement>();
				}
				case "exportUsers":
					return Return(Attach(ExportUsers((int.Parse(Value(call, "flag")) & 2) != 0)));
				case "exportGroups":
				{
					int flag = int.Parse(Value(call, "flag"));
					return Return(Attach(ExportGroups((flag & 2) != 0, (flag & 4) != 0)));
				}
				case "importUsers":
				{
					int flag = int.Parse(Value(call, "flag"));
					return Return(Attach(ImportUsers(Attachment(Value(call, "attachmentId")), (flag & 2) != 0, (flag & 4) != 0, (flag & 8) != 0)));
				}
				case "importGroups":
				{
					int flag = int.Parse(Value(call, "flag"));
					return Return(Attach(ImportGroups(Attachment(Value(call, "attachmentId")), (flag & 2) != 0, (flag & 4) != 0, (flag & 8) != 0)));
				}
				default:
					return null;
			}
		}

		private static List<XElement> Return(bool value) => new List<XElement> { new XElement("return", value ? "true" : "false") };

		private List<XElement> One(DirectoryPrincipal principal) => principal == null ? new List<XElement>() : new List<XElement> { PrincipalAnswer(principal) };

		/// <summary>The principal as the client reads it, its type named (users and groups come in one list).</summary>
		private XElement PrincipalAnswer(DirectoryPrincipal principal) => PrincipalElement("return", principal);

		private XElement PrincipalElement(string name, DirectoryPrincipal principal)
		{
			var element = new XElement(name, new XAttribute(Xsi + "type", "p:" + (principal.IsGroup ? "GroupPrincipal" : "UserPrincipal")),
				new XElement("guid", principal.Id),
				new XElement("name", principal.Name),
				new XElement("domainName", DirectoryDomain),
				new XElement("compositeName", CompositeName(principal)),
				new XElement("displayName", principal.DisplayName));
			// The values of its kind, in the order of its type.
			if (principal.IsGroup)
				element.Add(new XElement("immutable", principal.Id == everyoneId ? "true" : "false"), new XElement("fixed", principal.Fixed ? "true" : "false"));
			else
				element.Add(new XElement("enabled", "true"), new XElement("fixed", "false"), new XElement("locked", "false"));
			return element;
		}

		private XElement Hierarchy(DirectoryPrincipal group)
		{
			return new XElement("return", PrincipalElement("group", group),
				Sorted(directory.Values.Where(p => p.IsGroup && p.Groups.Contains(group.Id))).Select(g => new XElement(Hierarchy(g)) { Name = "members" }));
		}

		private static IEnumerable<DirectoryPrincipal> Sorted(IEnumerable<DirectoryPrincipal> principals)
		{
			return principals.OrderBy(p => p.IsGroup ? 0 : 1).ThenBy(p => p.Name, StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>Keeps the principals found under a new id, as the client reads them page by page.</summary>
		private List<XElement> Search(IEnumerable<DirectoryPrincipal> found)
		{
			string id = Guid.NewGuid().ToString("N");
			searches[id] = found.Select(p => p.Id).ToList();
			return new List<XElement> { new XElement("return", new XElement("id", id), new XElement("size", searches[id].Count)) };
		}

		/// <summary>
		/// The groups and/or users whose name (a user's also its qualified name, or its display name
		/// when <paramref name="displayName"/>) the client's regular expression matches, ignoring case.
		/// </summary>
		private IEnumerable<DirectoryPrincipal> Matching(string expression, bool groups, bool users, bool displayName)
		{
			if (expression == null)
				throw new UserDirectoryFault("NullArgumentError", "No regular expression was given.");
			Regex pattern;
			try
			{
				pattern = new Regex(expression, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
			}
			catch (ArgumentException e)
			{
				throw new UserDirectoryFault("InvalidRegularExpressionError", e.Message);
			}
			return Sorted(directory.Values.Where(p => (p.IsGroup ? groups : users) &&
				(pattern.IsMatch(p.Name) || (!p.IsGroup && pattern.IsMatch(CompositeName(p))) || (displayName && pattern.IsMatch(p.DisplayName))))).ToList();
		}

		private DirectoryPrincipal Named(string name, bool group)
		{
			return directory.Values.FirstOrDefault(p => p.IsGroup == group && Same(p.Name, name));
		}

		/// <summary>
		/// The principal the client sent (by its id, else by its name), which must be a group, a user
		/// or either (<paramref name="group"/> null); faults when there is none.
		/// </summary>
		private DirectoryPrincipal Existing(XElement sent, bool? group)
		{
			if (sent == null)
				throw new UserDirectoryFault("NullArgumentError", "No principal was given.");
			DirectoryPrincipal principal = Guid.TryParse(Value(sent, "guid"), out Guid id) ? (directory.TryGetValue(id, out DirectoryPrincipal byId) ? byId : null)
				: directory.Values.FirstOrDefault(p => Same(p.Name, Value(sent, "name")) && (group == null || p.IsGroup == group));
			if (principal == null)
				throw new UserDirectoryFault("NoSuchPrincipalError", "No user or group " + Value(sent, "name") + " is in the directory.");
			if (group != null && principal.IsGroup != group)
				throw new UserDirectoryFault("InvalidPrincipalTypeError", principal.Name + " is not a " + (group.Value ? "group." : "user."));
			return principal;
		}

		/// <summary>The group, whose members may be edited (not Everyone's, which holds every user).</summary>
		private DirectoryPrincipal Editable(DirectoryPrincipal group)
		{
			if (group.Id == everyoneId)
				throw new UserDirectoryFault("InvalidPrincipalTypeError", "The members of " + group.Name + " cannot be edited: it holds every user.");
			return group;
		}

		/// <summary>Faults when <paramref name="member"/> is <paramref name="group"/> or a group above it.</summary>
		private void Refuse(DirectoryPrincipal member, DirectoryPrincipal group)
		{
			if (member.IsGroup && (member.Id == group.Id || Above(group).Contains(member.Id)))
				throw new UserDirectoryFault("CircularMembershipError", member.Name + " cannot be a member of " + group.Name + ".");
		}

		/// <summary>The ids of the groups the principal is in, directly or through other groups.</summary>
		private HashSet<Guid> Above(DirectoryPrincipal principal)
		{
			var above = new HashSet<Guid>();
			var next = new Stack<Guid>(principal.Groups);
			while (next.Count > 0)
			{
				Guid id = next.Pop();
				if (above.Add(id) && directory.TryGetValue(id, out DirectoryPrincipal group))
				{
					foreach (Guid parent in group.Groups)
						next.Push(parent);
				}
			}
			return above;
		}

		private bool IsAdministrator(Guid user)
		{
			return directory.TryGetValue(user, out DirectoryPrincipal principal) && Above(principal).Contains(administratorsId);
		}

		/// <summary>The members of a group: every user for Everyone.</summary>
		private IEnumerable<DirectoryPrincipal> MembersOf(DirectoryPrincipal group)
		{
			return directory.Values.Where(p => group.Id == everyoneId ? !p.IsGroup : p.Groups.Contains(group.Id));
		}

		/// <summary>The groups a principal is a member of: Everyone too for a user.</summary>
		private IEnumerable<DirectoryPrincipal> ParentsOf(DirectoryPrincipal principal)
		{
			IEnumerable<DirectoryPrincipal> groups = principal.Groups.Where(directory.ContainsKey).Select(g => directory[g]);
			return principal.IsGroup ? groups : groups.Concat(new[] { directory[everyoneId] });
		}

		/// <summary>Takes the principal out of a group, and the group from being its primary group.</summary>
		private static void Leave(DirectoryPrincipal principal, Guid group)
		{
			principal.Groups.Remove(group);
			if (principal.PrimaryGroup == group)
				principal.PrimaryGroup = Guid.Empty;
		}

		/// <summary>The name, trimmed, for a new user or group; faults when it is empty, holds a colon or is taken.</summary>
		private string NewName(string name, bool group)
		{
			name = name?.Trim();
			if (string.IsNullOrEmpty(name) || name.Contains(":"))
				throw new UserDirectoryFault("InvalidPrincipalNameError", "'" + name + "' is not a valid name.");
			if (Named(name, group) != null)
				throw new UserDirectoryFault("PrincipalAlreadyExistsError", "A " + (group ? "group" : "user") + " named " + name + " exists.");
			return name;
		}

		/// <summary>Stores text as an attachment and gives its id, as the client downloads an export or report.</summary>
		private string Attach(string text)
		{
			string id = Guid.NewGuid().ToString("N");
			lock (attachments)
				attachments[id] = Encoding.UTF8.GetBytes(text);
			return id;
		}

		/// <summary>The lines of an uploaded attachment.</summary>
		private string[] Attachment(string id)
		{
			byte[] content;
			lock (attachments)
				attachments.TryGetValue(id ?? string.Empty, out content);
			if (content == null)
				throw new UserDirectoryFault("NullArgumentError", "No file was uploaded under the id " + id + ".");
			return new StreamReader(new MemoryStream(content), Encoding.UTF8).ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
		}

		/// <summary>
		/// The users, a line each: name, display name and, when <paramref name="hashes"/>, the
		/// password's SHA-256, separated by tabs, after a line telling so.
		/// </summary>
		private string ExportUsers(bool hashes)
		{
			var text = new StringBuilder("# User name\tDisplay name" + (hashes ? "\tPassword (SHA-256)" : string.Empty) + "\n");
			foreach (DirectoryPrincipal user in Sorted(directory.Values.Where(p => !p.IsGroup)))
				text.Append(user.Name + "\t" + user.DisplayName + (hashes ? "\t" + user.PasswordHash : string.Empty) + "\n");
			return text.ToString();
		}

		/// <summary>
		/// The groups, a line each with its name, and after it a line for each member of the kinds
		/// asked for: group name, member name and User or Group, separated by tabs.
		/// </summary>
		private string ExportGroups(bool memberGroups, bool memberUsers)
		{
			var text = new StringBuilder("# Group name\tMember name\tMember type (User or Group)\n");
			foreach (DirectoryPrincipal group in Sorted(directory.Values.Where(p => p.IsGroup)))
			{
				text.Append(group.Name + "\n");
				if (group.Id == everyoneId)
					continue;
				foreach (DirectoryPrincipal member in Sorted(MembersOf(group)).Where(m => m.IsGroup ? memberGroups : memberUsers))
					text.Append(group.Name + "\t" + member.Name + "\t" + (member.IsGroup ? "Group" : "User") + "\n");
			}
			return text.ToString();
		}

		/// <summary>
		/// Reads users as the export writes them (lines starting with # are left out): an existing user
		/// takes the display name and, when <paramref name="passwords"/>, the password (its SHA-256, or
		/// the password itself when <paramref name="unhashed"/>); a missing one is created when
		/// <paramref name="create"/>. Gives the report of what was done, a line a user.
		/// </summary>
		private string ImportUsers(string[] lines, bool passwords, bool unhashed, bool create)
		{
			var report = new StringBuilder();
			for (int i = 0; i < lines.Length; i++)
			{
				if (lines[i].Trim().Length == 0 || lines[i].StartsWith("#", StringComparison.Ordinal))
					continue;
				string[] fields = lines[i].Split('\t');
				string name = fields[0].Trim();
				string hash = !passwords || fields.Length < 3 || fields[2].Length == 0 ? null : unhashed ? Hash(fields[2]) : fields[2].Trim().ToLowerInvariant();
				DirectoryPrincipal user = Named(name, false);
				if (user == null && !create)
				{
					report.Append("Line " + (i + 1) + ": " + name + " is not a user of the directory; left out.\n");
					continue;
				}
				if (user == null)
				{
					if (name.Length == 0 || name.Contains(":") || hash == null)
					{
						report.Append("Line " + (i + 1) + ": a user needs a valid name and a password; left out.\n");
						continue;
					}
					user = Add(name, false, string.Empty);
					report.Append("Created user " + name + ".\n");
				}
				else
				{
					report.Append("Updated user " + user.Name + ".\n");
				}
				if (fields.Length > 1 && fields[1].Trim().Length > 0)
					user.DisplayName = fields[1].Trim();
				if (hash != null)
					user.PasswordHash = hash;
			}
			return report.ToString();
		}

		/// <summary>
		/// Reads groups as the export writes them: a group missing is created when
		/// <paramref name="create"/>, and a member line of a kind asked for makes the user or group
		/// (which must exist) a member. Gives the report of what was done, a line each.
		/// </summary>
		private string ImportGroups(string[] lines, bool memberGroups, bool memberUsers, bool create)
		{
			var report = new StringBuilder();
			for (int i = 0; i < lines.Length; i++)
			{
				if (lines[i].Trim().Length == 0 || lines[i].StartsWith("#", StringComparison.Ordinal))
					continue;
				string[] fields = lines[i].Split('\t').Select(f => f.Trim()).ToArray();
				DirectoryPrincipal group = Named(fields[0], true);
				if (group == null && create && fields[0].Length > 0 && !fields[0].Contains(":"))
				{
					group = Add(fields[0], true, null);
					report.Append("Created group " + group.Name + ".\n");
				}
				if (group == null)
				{
					report.Append("Line " + (i + 1) + ": " + fields[0] + " is not a group of the directory; left out.\n");
					continue;
				}
				if (fields.Length < 3)
					continue;
				bool isGroup = Same(fields[2], "Group");
				if (!(isGroup ? memberGroups : memberUsers))
					continue;
				DirectoryPrincipal member = Named(fields[1], isGroup);
				if (member == null || group.Id == everyoneId || (isGroup && (member.Id == group.Id || Above(group).Contains(member.Id))))
				{
					report.Append("Line " + (i + 1) + ": " + fields[1] + " cannot be made a member of " + group.Name + "; left out.\n");
					continue;
				}
				if (member.Groups.Add(group.Id))
					report.Append("Added " + member.Name + " to " + group.Name + ".\n");
			}
			return report.ToString();
		}

		/// <summary>The SOAP fault of the user directory, as the information model's (no detail).</summary>
		private static string Fault(UserDirectoryFault fault)
		{
			XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
			return new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", soap),
				new XElement(soap + "Body", new XElement(soap + "Fault",
					new XElement("faultcode", "s:" + fault.Code),
					new XElement("faultstring", fault.Message)))).ToString(SaveOptions.DisableFormatting);
		}
	}
}
