/*
 * Decides whether licensed functions are enabled, using a license cache that is read from a file,
 * built from the server's license data or built locally for a serverless client. Loading a cache
 * fills a map from each declared license id to the function ids hidden under it, and records
 * whether the cache signature is valid. IsEnabled checks the always-on and always-off sentinels
 * first, then functions switched off through Disable, then privileged mode, and finally that map.
 * Members that read state call ValidateReadingAllowed first, and loading goes through
 * ValidateModificationAllowed.
 */
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Framework.License.Cache;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.License;
using log4net;

namespace Elteno.Dxp.Framework.License {
	#region Documentation of class LicenseManager

	/// <summary>
	/// Represents a license manager.
	/// </summary>
	#endregion
	[ApiVersion("2.0")]
	public class LicenseManager : ReadOnlyService {
		#region Declarations

		private static readonly ILog Log = LogManager.GetLogger(typeof(LicenseManager));

		private readonly ClientType clientType;
		/// <summary>
		/// Keys are the declared license ids and values are the function ids hidden within each
		/// license. An empty set means the license is declared with nothing hidden. Only InitCore
		/// fills this map.
		/// </summary>
		private readonly Dictionary<string, HashSet<string>> declaredLicenseIdToHiddenFunctionIds = new();
		/// <summary>
		/// Filled only by Disable and never emptied. It is checked before privileged mode, so these
		/// functions stay off even when every other function would be on.
		/// </summary>
		private readonly HashSet<LicensedFunction> disabledFunctions = new();
		/// <summary>
		/// Only the three-argument constructor sets this, after Init has already loaded the cache.
		/// It only affects functions whose parent license is not declared.
		/// </summary>
		private readonly bool explicitDisableMode; // Means licensing is fully enabled, but disable certain features explicitly.
		/// <summary>
		/// Only the ClientType-only constructor sets this to true, and that path loads no cache, so
		/// the license map stays empty.
		/// </summary>
		private readonly bool isPrivilegedModeEnabled; // Privileged mode is the mode that is used on server.
		/// <summary>
		/// InitCore sets this from cache.HasValidSignature. It stays false when no cache is loaded,
		/// and IsEnabled never reads it.
		/// </summary>
		private bool validSignature;

		#endregion
		#region Constructors

		#region Documentation for constructor LicenseManager(ClientType)
		/// <summary>
		/// Initializes an instance of the <see cref="LicenseManager"/> class.
		/// </summary>
		#endregion
		internal LicenseManager(ClientType clientType) : this(true, clientType) { }

		#region Documentation for constructor LicenseManager(LicenseCache)
		/// <summary>
		/// Initializes an instance of the <see cref="LicenseManager"/> class with the specified license cache.
		/// </summary>
		#endregion
		internal LicenseManager(LicenseCache cache, ClientType clientType) : this(false, clientType) { Init(cache); }

		/// <summary>
		/// The chained constructor has already run Init by the time explicitDisableMode is assigned
		/// here. A readonly field may still be written inside a constructor.
		/// </summary>
		internal LicenseManager(LicenseCache cache, ClientType clientType, bool explicitDisableMode) : this(cache, clientType) {
			this.explicitDisableMode = explicitDisableMode;
		}

		[DoNotUseOutsideAssembly]
		internal LicenseManager(string fileName, ClientType clientType) : this(false, clientType) { Init(LicenseCache.Read(fileName)); }
		#endregion

		/// <summary>
		/// Every other constructor chains to this one, and only the ClientType-only constructor
		/// passes true.
		/// </summary>
		private LicenseManager(bool isPrivilegedModeEnabled, ClientType clientType) {
			this.isPrivilegedModeEnabled = isPrivilegedModeEnabled;
			this.clientType = clientType;
		}

		#region Internals

		[DoNotUseOutsideAssembly]
		internal bool ValidSignature {
			get {
				ValidateReadingAllowed();
				return validSignature;
			}
		}

		/// <summary>
		/// Adding a function twice has no effect because the HashSet ignores duplicates. Calling
		/// with no arguments changes nothing.
		/// </summary>
		internal void Disable(params LicensedFunction[] licensedFunctions) {
			foreach (var disabledFunction in licensedFunctions)
				disabledFunctions.Add(disabledFunction);
		}

		/// <summary>
		/// Determines whether a <paramref name="licensedFunction"/> is enabled.
		/// </summary>
		[ApiVersion("2.0")]
		public bool IsEnabled(LicensedFunction licensedFunction) {
			Robustness.ValidateArgumentNotNull(nameof(licensedFunction), licensedFunction);

			ValidateReadingAllowed();

			// The order of these checks matters: the sentinels override everything, and explicit
			// disables override both privileged mode and the cache.
			if (licensedFunction.Equals(License.Functions.AlwaysEnabled)) {
				return true;
			} else if (licensedFunction.Equals(License.Functions.AlwaysDisabled)) {
				return false;
			} else if (disabledFunctions.Contains(licensedFunction)) {
				return false;
			}

			if (isPrivilegedModeEnabled) {
				return true; // The default behavior when privileged mode is used is to enable all functions.
			}

			// Example: the cache declares license A and hides f. Then A.f gives false and A.g
			// gives true. A function under an undeclared license B gives true only in
			// explicitDisableMode and false otherwise.
			if (declaredLicenseIdToHiddenFunctionIds.TryGetValue(licensedFunction.ParentId, out var hiddenFunctions)) {
				return !hiddenFunctions.Contains(licensedFunction.Id);
			} else {
				if (explicitDisableMode) {
					return true; // The license is enabled but this specific function was not explicitly disabled
				} else {
					return false; // The license is not declared.
				}
			}
		}

		/// <summary>
		/// Returns a new list that the caller may change freely. It includes licenses whose
		/// functions are all hidden, and its order follows the dictionary's enumeration.
		/// </summary>
		internal List<string> EnabledLicenseIDs() {
			var list = new List<string>();

			ValidateReadingAllowed();

			foreach (var licenseId in declaredLicenseIdToHiddenFunctionIds.Keys)
				list.Add(licenseId);

			return list;
		}

		[DoNotUseOutsideAssembly]
		internal bool HasLicenses() {
			ValidateReadingAllowed();

			// This is true as soon as one license is declared, even if every function in it is
			// hidden.
			return declaredLicenseIdToHiddenFunctionIds.Count > 0;
		}

		internal bool IsEnabled(ILicensedFeature licensedFeature) {
			// The feature decides, usually by calling back into this manager.
			return licensedFeature.IsEnabled(this);
		}

		[DoNotUseOutsideAssembly]
		internal ILicensedFeature ChooseLicensedFeature(ILicensedFeature desktopLicense, ILicensedFeature webLicense) {
			// Every client type other than Web gets the desktop feature.
			return clientType == ClientType.Web ? webLicense : desktopLicense;
		}

		internal bool IsWebClient_BADDESIGN() {
			return clientType == ClientType.Web;
		}
		#endregion

		#region Privates

		/// <summary>
		/// Throws when licenseId is null or empty. If the delegate returns null, HiddenFunctions
		/// stays unset, while an empty array gives a zero-length HiddenFunctions.
		/// </summary>
		private static Cache.License GetLicense(string licenseId, System.Func<string, string[]> getDisabledFunctions) {
			Robustness.ValidateArgumentNotNullOrEmptyString(nameof(licenseId), licenseId);

			Cache.License result = new Cache.License { Id = licenseId };

			var functions = getDisabledFunctions(licenseId);

			if (TraceLogger.IsTraceEnabled(Log)) {
				if (functions == null || functions.Length == 0) {
					TraceLogger.Trace(Log, "License " + licenseId + " has no disabled functions.");
				}
			}

			if (functions != null) {
				result.HiddenFunctions = new Function[functions.Length];
				for (int j = 0; j < functions.Length; j++) {
					if (TraceLogger.IsTraceEnabled(Log)) {
						TraceLogger.Trace(Log, "Function " + licenseId + "." + functions[j] + " is disabled.");
					}
					result.HiddenFunctions[j] = new Function(functions[j]);
				}
			}

			return result;
		}

		private void Init(LicenseCache cache) {
			Robustness.ValidateArgumentNotNull(nameof(cache), cache);
			ValidateModificationAllowed();
			InitCore(cache);
		}

		private void InitCore(LicenseCache cache) {
			TraceLogger.Trace(Log, "Checking cache signature.");
			// The signature result is only recorded. The licenses below are loaded whether the
			// signature is valid or not.
			if (cache.HasValidSignature()) {
				validSignature = true;
			} else {
			    validSignature = false;
				TraceLogger.Trace(Log, "Invalid cache signature.");
			}

			TraceLogger.Trace(Log, "Reading cache.");

			// An empty cache is supported.
			if (Log.IsDebugEnabled) {
				if (cache.License == null || cache.License.Length == 0) {
					Log.Debug("No licenses enabled.");
				}
			}

			// Clearing first makes a repeated load replace the earlier licenses instead of merging
			// with them.
			declaredLicenseIdToHiddenFunctionIds.Clear();

			if (cache.License != null) {
				foreach (Cache.License ls in cache.License) {
					// If the cache lists the same license id twice, the hidden functions of both
					// entries go into one set.
					if (!declaredLicenseIdToHiddenFunctionIds.ContainsKey(ls.Id))
						declaredLicenseIdToHiddenFunctionIds.Add(ls.Id, new HashSet<string>());

					if (ls.HiddenFunctions == null || ls.HiddenFunctions.Length == 0) {
						if (TraceLogger.IsTraceEnabled(Log)) {
							TraceLogger.Trace(Log, "License " + ls.Id + " has no disabled functions.");
						}
					} else {
						HashSet<string> functionsDisabledForLicense = declaredLicenseIdToHiddenFunctionIds[ls.Id];

						foreach (Function f in ls.HiddenFunctions) {
							if (Log.IsDebugEnabled) {
								Log.Debug("Function " + ls.Id + "." + f.Id + " is disabled.");
							}
							functionsDisabledForLicense.Add(f.Id);
						}
					}
				}
			}

			TraceLogger.Trace(Log, "Cache successfully read.");
		}

		[DoNotUseOutsideAssembly]
		internal static LicenseCache CreateLicenseCacheForServerlessClient() {
			// Each value lists the function ids that the built cache marks as hidden under that
			// license key.
			var licenseIdsAndFunctionIdsAllowedToBeVisibleByDefaultToAllUsers = new Dictionary<string, string[]>();
			licenseIdsAndFunctionIdsAllowedToBeVisibleByDefaultToAllUsers.Add(Licenses.View.InstanceId,
				new [] {
					Licenses.View.Functions.OpenFromLibrary.Id,
					Licenses.EnterprisePlayer.Functions.SaveToLibrary.Id,
					Licenses.EnterprisePlayer.Functions.ChangePassword.Id,

					// these are licenses and functions that were declared on the serverless client before unification.
					Licenses.EnterprisePlayer.Functions.WebPagePanel.Id
				}
			);
			// The WebAuthor and EnterprisePlayer entries reuse the View array instance.
			// Dictionary.Add throws ArgumentException if any of these keys repeat.
			licenseIdsAndFunctionIdsAllowedToBeVisibleByDefaultToAllUsers.Add(Licenses.WebAuthor.Functions.WebAuthor.ParentId, licenseIdsAndFunctionIdsAllowedToBeVisibleByDefaultToAllUsers[Licenses.View.InstanceId]);
			licenseIdsAndFunctionIdsAllowedToBeVisibleByDefaultToAllUsers.Add(Licenses.EnterprisePlayer.InstanceId, licenseIdsAndFunctionIdsAllowedToBeVisibleByDefaultToAllUsers[Licenses.View.InstanceId]);
			licenseIdsAndFunctionIdsAllowedToBeVisibleByDefaultToAllUsers.Add(Licenses.Professional.InstanceId,
				new [] {
					Licenses.WebAuthor.Functions.OpenLibraryData.Id,
					Licenses.WebAuthor.Functions.OpenInformationLinks.Id,

					// these are licenses and functions that were declared on the serverless client before unification.
					Licenses.Professional.Functions.CreateInformationLink.Id,
					Licenses.Professional.Functions.Exportability.Id
				}
			);
			var dataScienceDisabledFunctions = new List<string>();
			// For the Data Science product this list stays empty, giving a declared DataScience
			// licence with nothing hidden.
			if (ProductConstants.InstalledLicensedProduct != InstalledLicensedProductEnum.EltenoDataScience) {
				// Disabled serverside, but we might as well explicitly disable them client-side too
				dataScienceDisabledFunctions.Add(Licenses.DataScience.Functions.CreateAndConfigureDataScienceMods.Id);
				dataScienceDisabledFunctions.Add(Licenses.DataScience.Functions.AddAndConfigureBuiltInDataFunctions.Id);
				dataScienceDisabledFunctions.Add(Licenses.DataScience.Functions.ConfigureViolin.Id);
				dataScienceDisabledFunctions.Add(Licenses.DataScience.Functions.AddAndConfigureReferenceLayers.Id);
			}
			// DataScience is always declared: on the Data Science product nothing is hidden, and
			// otherwise four functions are hidden.
			licenseIdsAndFunctionIdsAllowedToBeVisibleByDefaultToAllUsers.Add(Licenses.DataScience.InstanceId, dataScienceDisabledFunctions.ToArray());

			// Added during unification
			licenseIdsAndFunctionIdsAllowedToBeVisibleByDefaultToAllUsers.Add("Elteno.Dxp.Extensions",
				new [] {
					"Elteno.Automation.JobBuilder"
				}
			);
			licenseIdsAndFunctionIdsAllowedToBeVisibleByDefaultToAllUsers.Add(Licenses.InformationModeler.InstanceId,
				new [] {
					Licenses.InformationModeler.Functions.InformationModelAdministrate.Id,
					Licenses.InformationModeler.Functions.InformationModelElementAdministrate.Id,
					Licenses.InformationModeler.Functions.PromptForParameter.Id
				}
			);
			licenseIdsAndFunctionIdsAllowedToBeVisibleByDefaultToAllUsers.Add(Licenses.Administrator.InstanceId,
				new [] {
					Licenses.Administrator.Functions.Administrate.Id,
					Licenses.Administrator.Functions.LibraryAdministrator.Id,
				}
			);
			licenseIdsAndFunctionIdsAllowedToBeVisibleByDefaultToAllUsers.Add(Licenses.Diagnostics.InstanceId,
				new [] {
					Licenses.Diagnostics.Functions.ApplicationProfiler.Id
				}
			);

			// The keys are copied to an array so the loop can index them. Their order follows the
			// dictionary's enumeration.
			string[] licenseIds = new string[licenseIdsAndFunctionIdsAllowedToBeVisibleByDefaultToAllUsers.Keys.Count];
			licenseIdsAndFunctionIdsAllowedToBeVisibleByDefaultToAllUsers.Keys.CopyTo(licenseIds, 0);

			var result = new LicenseCache();
			result.License = new Cache.License[licenseIds.Length];

			for (int i = 0; i < licenseIds.Length; i++) {
				Cache.License license = new Cache.License { Id = licenseIds[i] };

				var functions = licenseIdsAndFunctionIdsAllowedToBeVisibleByDefaultToAllUsers[licenseIds[i]];
				// A null or empty list leaves HiddenFunctions null, and InitCore treats that as a
				// license with nothing hidden.
				if (functions != null && functions.Length > 0) {
					license.HiddenFunctions = new Function[functions.Length];
					for (int j = 0; j < functions.Length; j++) {
						license.HiddenFunctions[j] = new Function(functions[j]);
					}
				}

				result.License[i] = license;
			}

			// Signing is the last step, after the licenses and the username are in place.
			result.Username = System.Environment.UserName;
			result.CreateSignature();
			return result;
		}

		internal static string GetLicenseCacheFileName() {
			// The cache file has a fixed name inside the local application settings folder.
			return Path.Combine(ProductConstants.GetLocalApplicationSettingsPath(), "LicenseCache.xml");
		}

		internal static LicenseCache GetLicenseCacheFromServer() {
			TraceLogger.Trace(Log, "Fetching licenses from server.");
			// Temporary data held by the current principal is used first and cleared by the call.
			// The web service is asked only when that data is null.
			var licensesAndDisabledFunctions = EltenoPrincipal.CurrentNotNull.GetAndClearTemporaryLicenseCacheData() ?? EltenoPrincipal.CurrentNotNull.GetWebService<LicenseService>().GetLicensesAndDisabledFunctions();

			var licenseIds = new string[licensesAndDisabledFunctions.Keys.Count];
			licensesAndDisabledFunctions.Keys.CopyTo(licenseIds, 0);

			var cache = new LicenseCache();
			cache.License = new Cache.License[licenseIds.Length];

			for (int i = 0; i < licenseIds.Length; i++) {
				// The lambda looks up the dictionary by key, so GetLicense gets the
				// disabled-function array for that license.
				cache.License[i] = GetLicense(licenseIds[i], licenseId => licensesAndDisabledFunctions[licenseId]);
			}
			TraceLogger.Trace(Log, "Fetched licenses from server.");
			return cache;
		}

		internal static bool IsLicenseSaved() {
			// This checks only that the file exists. It does not check that the file can be read
			// or that its signature is valid.
			return File.Exists(GetLicenseCacheFileName());
		}
		#endregion
	}
}
