using Elteno.Dxp.Internal.Diagnostics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Web;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Framework.Services;


namespace Elteno.Dxp.Framework.Login {
	/// <summary>
	/// Persisted list of remembered logins plus the chosen login and last login time. The chosen
	/// login is kept as a member of the list, and entries are merged by server and area when saving
	/// and loading.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal class LoginInfoCollection : ICollection<LoginInfo> {
		/// <summary>
		/// The name of the file we write login information to, without the full path.
		/// </summary>
		private const string LoginInfoFileName = "LoginInformation.xml";
		private const string HomeServerFileName = "DefaultServer.data";
		/// <summary>
		/// A last login equal to this value means the user has never logged in.
		/// </summary>
		private static readonly DateTime LastLoginDefaultValue = DateTime.MinValue;
		private static readonly ILog Log = LogManager.GetLogger(typeof(LoginInfoCollection));

		private List<LoginInfo> logins;
		private LoginInfo chosenLogin;
		private DateTime lastLogin;
		/// <summary>
		/// This flag is not written to the file. Load recomputes it.
		/// </summary>
		[NonSerialized]
		private bool anyLoginLoadedFromFile;

		public LoginInfoCollection() {
			AnyLoginLoadedFromFile = false;
			logins = new List<LoginInfo>();
			chosenLogin = null;
			lastLogin = LastLoginDefaultValue;
		}

		public LoginInfoCollection(LoginInfoCollection other) {
			Copy(other);
		}

		public static string PreferredFilename {
			get { return LoginInfoFileName; }
		}

		public bool UserHasPreviouslyLoggedIn {
			get { return !LastLoginDefaultValue.Equals(LastLogin); }
		}

		/// <summary>
		/// True when offline work must be refused. In portable mode, a last login that fails the
		/// checksum check counts as triggered.
		/// </summary>
		private bool HasTimebombTriggered {
			get {
				if (ProductConstants.IsPortable) {
					if (!Checksum.ChecksumIsOk(LastLogin)) {
						return true;
					}
				}

				// Checks the last login time to decide if offline is allowed
				TimeSpan difference = DateTime.Now - LastLogin;
				double days = difference.TotalDays;
				// Below -0.1 days means the last login lies more than 2.4 hours in the future. A
				// clock moved back therefore triggers, as does having no chosen login.
				if (days < -0.1
					|| ChosenLogin == null
					|| days > ChosenLogin.Server.OfflineDaysPermitted
					) {
					return true;
				}

				return false;
			}
		}

		public bool IsWorkOfflineAllowed {
			get {
				// All three must hold. A never-used collection has MinValue as its last login,
				// which would otherwise give a huge day count.
				return !HasTimebombTriggered && (ChosenLogin?.Server.IsOfflineAllowed == true) && UserHasPreviouslyLoggedIn;
			}
		}

		public bool HasOfflineLicenseExpired {
			get { return HasTimebombTriggered && UserHasPreviouslyLoggedIn; }
		}

		public bool AnyLoginLoadedFromFile {
			get { return anyLoginLoadedFromFile; }
			private set { anyLoginLoadedFromFile = value; }
		}

		public LoginInfo ChosenLogin {
			get { return chosenLogin; }
			set {
				if (TraceLogger.IsTraceEnabled(Log)) {
					TraceLogger.Trace(Log, "Set ChosenLogin from <" + chosenLogin?.GetLoggingString() + "> to <" + value?.GetLoggingString() + ">");
				}
				// Assigning a login that is not in the list adds it. Assigning one equal to an
				// entry replaces that entry.
				chosenLogin = value;
				UpholdChosenLoginInvariant();
			}
		}

		/// <summary>
		/// Changes the identity stored on disk for <paramref name="modifiedLoginInfo"/> with
		/// <paramref name="updateStoredIdentity"/>, so only what it sets (e.g. a new refresh token) is
		/// saved. Nothing happens when the user did not choose remember-me, the server was not saved, or
		/// the stored identity is no <typeparamref name="TIdentity"/>.
		/// </summary>
		/// <param name="modifiedLoginInfo">The current server</param>
		/// <param name="updateStoredIdentity">Changes the stored identity.</param>
		public static void UpdateLoginInformationToDisk<TIdentity>(LoginInfo modifiedLoginInfo, Action<TIdentity> updateStoredIdentity) where TIdentity : EltenoIdentity {
			Robustness.ValidateArgumentNotNull("modifiedLoginInfo", modifiedLoginInfo);
			Robustness.ValidateArgumentNotNull("updateStoredIdentity", updateStoredIdentity);
			if (modifiedLoginInfo.UserAllowsRememberMe == false) {
				Log.Debug("No need to update remember-me information to disk, user did not select remember-me.");
				return;
			}

			LoginInfoCollection storedLogins = Load(ProductConstants.GetLocalApplicationSettingsDirectory());
			LoginInfo found = storedLogins.Find(modifiedLoginInfo.Equals);
			if (!(found?.Identity is TIdentity storedIdentity)) {
				Log.Info(string.Format("Cannot update remember-me information to disk, current server '{0}' was not in saved collection with a {1}.", modifiedLoginInfo, typeof(TIdentity)));
				return;
			}

			updateStoredIdentity(storedIdentity);
			storedLogins.Persist(ProductConstants.GetLocalApplicationSettingsDirectory());
		}

		/// <summary>
		/// Saves the remember me information in the verification field,
		/// by saving the verification field in the login information on disk.
		/// If the current server wasn't previously saved, nothing will happen.
		/// </summary>
		/// <param name="modifiedLoginInfo">The current server</param>
		public static void UpdateLoginInformationToDisk(LoginInfo modifiedLoginInfo) {
			Log.Debug("Saving remember-me information to disk...");

			Robustness.ValidateArgumentNotNull("modifiedLoginInfo", modifiedLoginInfo);
			// An explicit false skips the save. Null or true proceeds.
			if (modifiedLoginInfo.UserAllowsRememberMe == false) {
				Log.Debug("No need to update remember-me information to disk, user did not select remember-me.");
				return;
			}

			// Load stored logins
			LoginInfoCollection storedLogins = Load(ProductConstants.GetLocalApplicationSettingsDirectory());
			LoginInfo found = storedLogins.Find(modifiedLoginInfo.Equals);
			if (found == null) {
				Log.Info(string.Format("Cannot update remember-me information to disk, current server '{0}' was not in saved collection. Remember-me information probably removed by another instance.",
				                       modifiedLoginInfo));
				return;
			}

			// A stored identity is only overwritten by one of the same runtime type. Null on both
			// sides counts as matching.
			if (found.Identity?.GetType() != modifiedLoginInfo.Identity?.GetType()) {
				Log.Error(string.Format("Cannot update remember-me information to disk, identity to update is not a {0}, but {1}.", found.Identity?.GetType(), modifiedLoginInfo.Identity?.GetType()));
				return;
			}

			// Update stored logins
			found.Identity = modifiedLoginInfo.Identity;

			// Persist the updated login info
			storedLogins.Persist(ProductConstants.GetLocalApplicationSettingsDirectory());
		}

		/// <summary>
		/// Keeps the chosen login inside the list. An equal entry is replaced by the chosen
		/// instance, and the chosen instance inherits the old identity and modules where its own
		/// are null.
		/// </summary>
		private void UpholdChosenLoginInvariant() {
			TraceLogger.Trace(Log, "UpholdChosenLoginInvariant");
			if (chosenLogin == null) {
				return;
			}

			LoginInfo found =
				logins.Find(
					loginInfo => loginInfo.Equals(chosenLogin));
			if (found == null) {
				TraceLogger.Trace(Log, "UpholdChosenLoginInvariant: was new server.");
				logins.Add(chosenLogin);
				logins.Sort(LoginInfo.Compare);
			}
			else {
				TraceLogger.Trace(Log, "UpholdChosenLoginInvariant: replace old.");
				logins.Remove(found);
				logins.Add(chosenLogin);


				if (chosenLogin.Identity == null && found.Identity != null) {
					chosenLogin.Identity = found.Identity;
				}
				if (chosenLogin.ModulesSpecifiedByServer == null && found.ModulesSpecifiedByServer != null) {
					chosenLogin.ModulesSpecifiedByServer = found.ModulesSpecifiedByServer;
				}
			}
		}

		public DateTime LastLogin {
			get { return lastLogin; }
			set { lastLogin = value; }
		}

		/// <summary>
		/// A method to get recent server modules.
		/// </summary>
		/// <returns>A list of server modules.</returns>
		public ModuleReferenceCollection GetModulesInUse() {
			ModuleReferenceCollection list = new ModuleReferenceCollection();

			// Modules are de-duplicated by id and version. The first login listing a module
			// supplies its name.
			foreach (LoginInfo login in this) {
				if (login.ModulesSpecifiedByServer == null) {
					continue;
				}

				foreach (ModuleInfo module in login.ModulesSpecifiedByServer) {
					if (!list.Contains(module.Id, module.Version)) {
						list.Add(new ModuleReference(module.Id, module.Name, module.Version));
					}
				}
			}

			return list;
		}

		public List<LoginInfo> FindAll(Predicate<LoginInfo> match) {
			return logins.FindAll(match);
		}

		public LoginInfo Find(Predicate<LoginInfo> match) {
			Robustness.ValidateArgumentNotNull("match", match);
			int i = logins.FindIndex(match);
			if (i >= 0) {
				return logins[i];
			}
			return null;
		}

		internal void Copy(LoginInfoCollection other) {
			logins = new List<LoginInfo>();
			foreach (LoginInfo otherLogin in other.logins) {
				LoginInfo newLogin = LoginInfo.CloneWithoutDownloadingManifest(otherLogin);
				logins.Add(newLogin);
				// Matched by reference, so the clone of the other chosen login becomes this chosen
				// login.
				if (otherLogin == other.chosenLogin) {
					chosenLogin = newLogin;
				}
			}

			if (other.chosenLogin == null) {
				chosenLogin = null;
			}
			lastLogin = other.lastLogin;
			AnyLoginLoadedFromFile = other.AnyLoginLoadedFromFile;
		}

		internal void Persist(string serializationPath) {
			Log.Info(string.Format("Saving {0} logins to '{1}'.", logins.Count, serializationPath));
			// Add makes each added item the chosen one, so the real chosen login must be set after
			// the loop.
			var copy = new LoginInfoCollection();
			foreach (LoginInfo login in logins) {
				copy.Add(login);
			}

			copy.ChosenLogin = ChosenLogin;
			copy.LastLogin = LastLogin;

			copy = RemoveDuplicates(copy);

			// Save failures are only logged. The caller is not told the file was not written.
			try {
				var di = new DirectoryInfo(serializationPath);
				if (!di.Exists) {
					di.Create();
				}
				Serialize(copy, serializationPath);
			}
			catch (ArgumentException e) {
				Log.Error("Failed to save logins", e);
			}
			catch (IOException e) {
				Log.Error("Failed to save logins", e);
			}
			catch (SerializationException e) {
				Log.Error("Failed to save logins", e);
			}
			catch (InvalidOperationException e) {
				Log.Error("Failed to save logins", e);
			}
		}

		internal static LoginInfoCollection Load(string serializationPath, string loginInfoName = null) {
			LoginInfoCollection info = null;

			string file = Path.Combine(serializationPath, loginInfoName ?? LoginInfoFileName);
			if (File.Exists(file)) {
				if (Log.IsDebugEnabled) {
					Log.DebugFormat("Loading logins from {0}", file);
				}
				info = Deserialize(file);
			}
			else {
				if (Log.IsDebugEnabled) {
					Log.DebugFormat("Could not load logins from {0}, file not found.", file);
				}
			}

			// no logins could be loaded, back up and remove the file and start from the default server file if there is one
			if (info == null) {
				Log.Info("No logins loaded");

				// A file that is missing or unreadable is backed up and deleted before starting
				// over.
				InternalIOUtilities.TryBackupFileToSameFolder(file);
				InternalIOUtilities.TryDeleteFile(file);

				info = new LoginInfoCollection();

				// check for a default server file
				string homeServerFile = Path.Combine(Environment.CurrentDirectory, HomeServerFileName);
				if (File.Exists(homeServerFile)) {
					string fileContents = null;

					//read server file
					using (var reader = new StreamReader(File.OpenRead(homeServerFile))) {
						fileContents = reader.ReadToEnd();
					}
					if (!string.IsNullOrEmpty(fileContents)) {
						//split on semicolon
						string[] parts = fileContents.Split(';');
						LoginInfo defaultLoginInfo = null;
						foreach (string part in parts) {
							string serverInfo = HttpUtility.UrlDecode(part);
							//split it into url and area
							string[] serverParts = serverInfo.Split('|');
							Log.Debug("Could not add server '" + serverInfo + "' from home server file.");
							string area = serverParts.Length > 1 ? serverParts[1].Trim() : null;

							if (!Uri.TryCreate(serverParts[0], UriKind.Absolute, out Uri serverUri)) {
								continue;
							}
							if (LoginInfo.TryCreateAndDownloadManifest(out LoginInfo li, serverUri, area?.Trim(), null)) {
								 info.Add(li);
								// The first server that succeeds becomes the chosen login. Servers
								// whose manifest cannot be fetched are skipped.
								if (defaultLoginInfo == null) {
									defaultLoginInfo = li;
								}
							}

						}
						if (defaultLoginInfo != null) {
							info.ChosenLogin = defaultLoginInfo;
						}

					}
				}
			}

			info = RemoveDuplicates(info);

			HandleServerless(info);
			info.logins.Sort(LoginInfo.Compare);

			info.UpholdChosenLoginInvariant();
			// The check for empty logins is needed for users who didn't login successfully the first time (hence there are no logins)
			info.AnyLoginLoadedFromFile = info.logins.Count > 0 && !LastLoginDefaultValue.Equals(info.LastLogin);

			Log.Info($"Loaded {info.Count} logins from disk.");
			return info;

		}

		public override string ToString() {
			return $"No of logins: {Count}, Offline allowed: {IsWorkOfflineAllowed}, Offline expired: {HasOfflineLicenseExpired}, Has logged in: {UserHasPreviouslyLoggedIn}, {ChosenLogin?.GetLoggingString()}";
		}

		// Methods gets the server and area for each LoginInfo object and checks to see if this server/area combination
		// is already in the collection. If it is not, it adds the object to the collection, otherwise it does not.
		// This has the effect of removing server/area duplicates from the output. It uses the following tricks:
		// 1: Make sure we always add the "chosen" login first, so we guarantee it will be in the final collection
		// 2: Put HashSets on the objects we are adding to the final collection so that we can quickly see if something is
		//    already added to the final collection.
		public ICollection<LoginInfo> GetServerLogins() {
			LoginInfoCollection loginInfoCollection = new LoginInfoCollection();
			HashSet<string> serverKeySet = new HashSet<string>();
			string serverKey = null;
			if (ChosenLogin != null) {
				// Only logins that remember their area include it in the key. Otherwise one server
				// with several areas collapses to one entry.
				serverKey = ChosenLogin.Server.Uri.ToString() + (ChosenLogin.UserAllowedRememberDeploymentArea ? ChosenLogin.Area : string.Empty);
				serverKeySet.Add(serverKey);
				loginInfoCollection.Add(ChosenLogin);
			}

			foreach (LoginInfo loginInfo in logins) {
				serverKey = loginInfo.Server.Uri.ToString() + (loginInfo.UserAllowedRememberDeploymentArea ? loginInfo.Area : string.Empty);
				if (!serverKeySet.Contains(serverKey)) {
					serverKeySet.Add(serverKey);
					loginInfoCollection.Add(loginInfo);
				}
			}

			return RemoveDuplicates(loginInfoCollection);
		}

		// Gets a collection that should be saved to disk. This method tries to figure out if there really is a server with the
		// same server and area, even though it is not exactly the same object. If it believes there is a duplicate, it tries
		// to select the best matching server (UserAllowedRememberDeploymentArea or Area != Null).
		// If there is a duplicate, the ChosenLogin object is always unchanged.
		private static LoginInfoCollection RemoveDuplicates(LoginInfoCollection infos){
			LoginInfoCollection newLoginInfoCollection = new LoginInfoCollection();
			HashSet<string> serverDeploymentKeySet = new HashSet<string>();
			HashSet<string> serverKeySet = new HashSet<string>();
			List<LoginInfo> deploymentsToUse = new List<LoginInfo>();
			List<LoginInfo> serversToUse = new List<LoginInfo>();
			// Get the key for this object.
			string key = null;
			// The chosen login is keyed first so no duplicate can displace it.
			if (infos.ChosenLogin != null)
			{
				if (infos.ChosenLogin.UserAllowedRememberDeploymentArea)
				{
					key = infos.ChosenLogin.Server.Uri.ToString() + infos.ChosenLogin.Area;
					deploymentsToUse.Add(infos.ChosenLogin);
					serverDeploymentKeySet.Add(key);
				}
				else
				{
					key = infos.ChosenLogin.Server.Uri.ToString();
					serversToUse.Add(infos.ChosenLogin);
					serverKeySet.Add(key);
				}
			}
			// Two separate key spaces are used: server plus area for entries that remember their
			// area, and server alone for the rest. The same server can therefore appear once in
			// each.
			foreach (LoginInfo loginInfo in infos.logins){
				if (loginInfo.UserAllowedRememberDeploymentArea){
					key = loginInfo.Server.Uri.ToString() + loginInfo.Area;
					if (!serverDeploymentKeySet.Contains(key)){
						deploymentsToUse.Add(loginInfo);
						serverDeploymentKeySet.Add(key);
					}
				}else{
					key = loginInfo.Server.Uri.ToString();
					if (!serverKeySet.Contains(key)){
						serversToUse.Add(loginInfo);
						serverKeySet.Add(key);
					}
					// Server already listed without an area: replace that entry with this one unless it is the chosen one
					else if (!string.IsNullOrEmpty(loginInfo.Area)){
						for(int i = 0; i<serversToUse.Count; i++){
							if (serversToUse[i].Server.Uri == loginInfo.Server.Uri && string.IsNullOrEmpty(serversToUse[i].Area) && !serversToUse[i].Equals(infos.ChosenLogin)){
								serversToUse[i] = loginInfo;
							}
						}
					}
				}
			}

			// Each Add re-sorts and moves the chosen login, so the original chosen login and last
			// login are restored after the loops.
			foreach (LoginInfo info in deploymentsToUse){
				newLoginInfoCollection.Add(info);
			}
			foreach (LoginInfo info in serversToUse){
				newLoginInfoCollection.Add(info);
			}

			newLoginInfoCollection.ChosenLogin = infos.ChosenLogin;
			newLoginInfoCollection.LastLogin = infos.LastLogin;
			return newLoginInfoCollection;
		}

		private static void HandleServerless(LoginInfoCollection collection) {
			LoginInfo serverlessLogin = null;
			foreach (LoginInfo login in collection) {
				// Only the first serverless entry is used. Its modules are copied onto the shared
				// serverless login.
				if (login.Server.Uri == ServerInformation.ServerlessServer.Uri) {
					serverlessLogin = login;
					break;
				}
			}

			if (serverlessLogin == null) {
				return;
			}

			LoginInfo.ServerlessLoginInfo.ModulesSpecifiedByServer = serverlessLogin.ModulesSpecifiedByServer;
		}

		private static void Serialize(LoginInfoCollection collection, string serializationPath) {
			string fileName = Path.Combine(serializationPath, LoginInfoFileName);
			// Uses the same operation name as Deserialize so a read and a write of this file do
			// not interleave. FileMode.Create truncates any existing file.
			InternalIOUtilities.DoMutexOperation("Serialize Logininfo", () => {
				using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write)) {
					PersistenceManager.SerializeForPersistence(fs, collection, null, null, null, new SystemTypeSerializationSettings(true, Array.Empty<string>()));
				}
			});
		}

		public static LoginInfoCollection Deserialize(string filePath) {
			var pm = PreparePersistenceManager();
			try {
				LoginInfoCollection retVal = null;
				InternalIOUtilities.DoMutexOperation("Serialize Logininfo", () => {
					using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
						// "as" yields null when the file holds a graph of another type. Callers
						// treat null as "nothing loaded".
						retVal = pm.DeserializePersistedGraph(fs, new SystemTypeSerializationSettings(true, Array.Empty<string>())) as LoginInfoCollection;
					}
				});
				return retVal;
			}
			catch (ArgumentException ex) {
				Log.Error("Failed to load logins", ex);
			}
			catch (IOException ex) {
				Log.Error("Failed to load logins", ex);
				// On IO failure this returns before the length log, since the file itself cannot
				// be read.
				return null;
			}
			catch (SerializationException ex) {
				Log.Error("Failed to load logins", ex);
			}
			catch (InvalidCastException ex) {
				Log.Error("Failed to load logins", ex);
			}
			Log.Info("File content for " + filePath + " could not be read as logins, length: " + TryGetFileLength(filePath));
			return null;
		}

		/// <summary>
		/// Used only for logging. It returns 0 when the length cannot be read, which is also the
		/// value for an empty file.
		/// </summary>
		private static long TryGetFileLength(string filePath) {
			try {
				return new FileInfo(filePath).Length;
			}
			catch (IOException ex) {
				Log.Info("Could not load " + filePath, ex);
				return 0;
			}
		}

		private static PersistenceManager PreparePersistenceManager() {
			var pm = new PersistenceManager();
			var thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			var servicesAssembly = typeof(ServerInformation).Assembly;
			// Maps the assembly and type names stored in existing files onto the current
			// assemblies and OAuth2Identity so older files still deserialize.
			pm.AddAssemblyBinding("Elteno.Dxp.Loader, PublicKeyToken=789861576bd64dc5", thisAssembly);
			pm.AddAssemblyBinding("Elteno.Dxp.Services, PublicKeyToken=789861576bd64dc5", servicesAssembly);
			pm.AddAssemblyBinding("Elteno.Dxp.Framework, PublicKeyToken=789861576bd64dc5", thisAssembly);
			pm.AddTypeBinding("Elteno.Dxp.Services, PublicKeyToken=789861576bd64dc5", "Elteno.Dxp.Services.EltenoOAuth2Identity", 1, 1, typeof(OAuth2Identity));
			return pm;
		}

		#region ICollection<LoginInfo> Members

		/// <summary>
		/// Adding always makes the item the chosen login, even when an equal item is already
		/// present and nothing is inserted.
		/// </summary>
		public void Add(LoginInfo item) {
			if (!Contains(item)) {
				logins.Add(item);
				logins.Sort(LoginInfo.Compare);
			}

			chosenLogin = item;
		}

		public void Clear() {
			chosenLogin = null;
			logins.Clear();
		}

		public bool Contains(LoginInfo item) {
			return logins.Contains(item);
		}

		public void CopyTo(LoginInfo[] array, int arrayIndex) {
			logins.CopyTo(array, arrayIndex);
		}

		public int Count {
			get { return logins.Count; }
		}

		public bool IsReadOnly {
			get { return false; }
		}

		public bool Remove(LoginInfo item) {
			int i = logins.FindIndex(delegate(LoginInfo info) { return info.Equals(item); });
			if (i >= 0) {
				// Removing the chosen login picks the next entry, else the previous one, else
				// none. Example: removing index 2 of 3 entries chooses index 1.
				if (chosenLogin != null && chosenLogin.Equals(item)) {
					if (i + 1 < logins.Count) {
						chosenLogin = logins[i + 1];
					}
					else if (i - 1 >= 0) {
						chosenLogin = logins[i - 1];
					}
					else {
						chosenLogin = null;
					}
				}
				logins.RemoveAt(i);
				return true;
			}
			return false;
		}

		#endregion

		#region IEnumerable<LoginInfo> Members

		public IEnumerator<LoginInfo> GetEnumerator() {
			return logins.GetEnumerator();
		}

		#endregion

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
