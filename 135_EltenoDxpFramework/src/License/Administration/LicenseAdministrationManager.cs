using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

using log4net;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.License;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Framework.License.Administration
{
    /// <summary>
    /// A class used for managing (accessing) the license administration.
    /// </summary>
    internal class LicenseAdministrationManager
	{
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public LicenseAdministrationManager(ModulesService modulesService)
		{
			Robustness.ValidateArgumentNotNull("modulesService", modulesService);

			this.Init(modulesService);
		}

		/// <summary>
		/// Builds one LicenseDefinition per license Id from every license type that the modules
		/// report. Types that cannot be resolved or created, or that are not a License, are logged
		/// and skipped.
		/// </summary>
		private void Init(ModulesService modulesService)
		{
			// load all license types from all modules
			string[] licenseTypes = AdministrationService.GetAllLicenseTypes();
			// The resolved types line up by index with licenseTypes, and an entry is null when a
			// type is not found.
			Type[] types = modulesService.ResolveTypes(licenseTypes);

			for (int i = 0; i < licenseTypes.Length; ++i)
			{
				string licenseType = licenseTypes[i];
				Type type = types[i];
				if (type == null)
				{
					if (Log.IsWarnEnabled)
					{
						Log.Warn(Localization.Format("Cannot find type '{0}'.", licenseType));
					}
					continue;
				}

				License l = null;
				try
				{
					// The "as" cast gives null for a type that is not a License, and the shared
					// null check below handles that case as well as a failed construction.
					l = Activator.CreateInstance(type) as License;
				}
				catch (MemberAccessException err)
				{
					if (Log.IsWarnEnabled)
					{
						Log.Warn(Localization.Format("Ignoring type '{0}'. Failed to access constructor.", type), err);
					}
				}
				catch (TargetInvocationException err)
				{
					if (Log.IsWarnEnabled)
					{
						Log.Warn(Localization.Format("Ignoring type '{0}'. Construction of license object failed.", type), err);
					}
				}
				if (l == null)
				{
					if (Log.IsWarnEnabled)
					{
						Log.Warn(Localization.Format("Ignoring type '{0}'. It is not a License.", type));
					}
					continue;
				}

				LicenseDefinition ld;
				// Several license types with the same Id are merged into one definition, and the
				// first one added becomes its DefiningLicense.
				if (!this.licenseDefinitions.TryGetValue(l.Id, out ld))
				{
					ld = new LicenseDefinition();
					this.licenseDefinitions.Add(l.Id, ld);
				}
				ld.AddDefiningLicense(l);
			}
		}

        /// <summary>
        /// Caches names by group Id per request, so each distinct Id causes at most one service
        /// call.
        /// </summary>
        private string LookupGroupName(Dictionary<string, string> groupIdToNameDict, string groupId)
        {
            string groupName;
            if (!groupIdToNameDict.TryGetValue(groupId, out groupName))
            {
                groupName = AdministrationService.GetPrincipalName(groupId);
                groupIdToNameDict.Add(groupId, groupName);
            }
            return groupName;
        }

        /// <summary>
        /// Returns null, after logging an error, when the server reports a license that no loaded
        /// module defines.
        /// </summary>
        private LicenseDefinition LookupLicenseDefinition(string licensId, string groupOrUserName)
        {
            LicenseDefinition licenseDefinition = null;
            if (!licenseDefinitions.TryGetValue(licensId, out licenseDefinition))
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error(Localization.Format("License '{0}' is not known to the application but the server claims that it is assigned to group/user '{1}'. This license will be ignored by the license administration system.", licensId, groupOrUserName));
                }
            }
            return licenseDefinition;
        }

        private Dictionary<string, ReadOnlyCollection<string>> TransformEnabledFunctions(Dictionary<string, string> groupIdToNameDict, LicenseNameGroupIDs[] enabledFunctions)
        {
            Dictionary<string, ReadOnlyCollection<string>> enabledFunctionNamesDict = new Dictionary<string, ReadOnlyCollection<string>>();

            foreach (LicenseNameGroupIDs licGroup in enabledFunctions)
            {
                // map the function Id to a collection of user group names where the function is enabled
                List<string> groupNames = new List<string>();
                foreach (string groupID in licGroup.groupIDs)
                {
                    // search for the group in our dictionary
                    groupNames.Add(LookupGroupName(groupIdToNameDict, groupID));
                }
                groupNames.Sort();
                // Add throws if the service returns the same function Id twice.
                enabledFunctionNamesDict.Add(licGroup.licenseName, groupNames.AsReadOnly());
            }

            return enabledFunctionNamesDict;
        }

        /// <summary>
        /// Returns the license administration for the specified user group, with settings inherited from enclosing groups.
        /// </summary>
        public LicenseAdministration GetLicenseAdministrationForGroup(string groupId)
		{
			// get a dictionary of all group names by Id since the web-services only return the Ids
			Dictionary<string, string> groupIdToNameDict = new Dictionary<string, string>();

            // lookup the name for the current group (the one we are potentially inheriting from).
            string inheritedFromGroupName = LookupGroupName(groupIdToNameDict, groupId);

			// loop over all licenses in this group
            List<CustomizedLicense> customizedLicenses = new List<CustomizedLicense>();
            // Records the licenses assigned to the group, so the loop below adds disabled entries
            // only for the rest.
            HashSet<string> handledLicenses = new HashSet<string>();
            foreach (LicenseNameGroupIDs licGroup in AdministrationService.GetLicensesForGroup(groupId))
            {
                List<string> groupNames = new List<string>();
                // groupIDs may be null here and is treated as empty, unlike the function loop
                // below, which assumes it is non-null.
                for (int i = 0; licGroup.groupIDs != null && i < licGroup.groupIDs.Length; i++)
                {
                    groupNames.Add(LookupGroupName(groupIdToNameDict, licGroup.groupIDs[i]));
                }

                LicenseDefinition ld;
                if (!this.licenseDefinitions.TryGetValue(licGroup.licenseName, out ld))
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error(Localization.Format("License '{0}' is not known to the application but the server claims that it is assigned to group '{1}' ({2}). This license will be ignored by the license administration system.", licGroup.licenseName, inheritedFromGroupName, groupId));
                    }
                    // continue with the next license
                    continue;
                }

                handledLicenses.Add(licGroup.licenseName);

                // map the function Id to a collection of user group names where the function is enabled
                Dictionary<string, ReadOnlyCollection<string>> enabledFunctionNamesDict = new Dictionary<string, ReadOnlyCollection<string>>();

                foreach(LicenseNameGroupIDs licG in AdministrationService.GetAllEnabledFunctionsForGroup(groupId, licGroup.licenseName))
                {
                    List<string> groupsNames = new List<string>();
                    foreach(string groupID in licG.groupIDs)
                    {
                        // search for the group in our dictionary
                        groupsNames.Add(LookupGroupName(groupIdToNameDict, groupID));
                    }
                    groupsNames.Sort();
                    enabledFunctionNamesDict.Add(licG.licenseName, groupsNames.AsReadOnly());
                }
                groupNames.Sort();
                // The group's own name is passed as the current group, so a license enabled only
                // in this group is not marked inherited.
                CustomizedLicense cl = new CustomizedLicense(ld, groupNames.AsReadOnly(), enabledFunctionNamesDict, inheritedFromGroupName);
                customizedLicenses.Add(cl);
            }

            foreach(LicenseDefinition def in this.licenseDefinitions.Values)
            {
                if (!handledLicenses.Contains(def.DefiningLicense.Id))
                {
                    // a license that is not assigned to the group is disabled, but we need to show it in the UI.
                    CustomizedLicense cl = new CustomizedLicense(def);
                    customizedLicenses.Add(cl);
                }
            }

            // Administrates is a special built in license that should not be disabled in the administrator group.
            if (Role.Administrator.Equals(inheritedFromGroupName))
            {
                foreach(CustomizedLicense cl in customizedLicenses)
                {
                    if(cl.Id == Administrator.Functions.Administrate.ParentId)
                    {
                        cl.ReadOnly = true;
                    }
                }
            }

            // Sorting happens last, so the disabled licenses appended above are placed in license
            // order too.
            customizedLicenses.Sort(CustomizedLicense.Compare);

            return new LicenseAdministration(groupId, inheritedFromGroupName, customizedLicenses.AsReadOnly());
        }

        /// <summary>
        /// Returns the license administration for the specified user, with settings inherited from groups.
        /// </summary>
        public LicenseAdministration GetLicenseAdministrationForUser(string userName)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("userName", userName);

            // get a dictionary of all group names by Id since the web-services only return the Ids
            Dictionary<string, string> groupIdToNameDict = new Dictionary<string, string>();

            // loop over all licenses in this user
            List<CustomizedLicense> customizedLicenses = new List<CustomizedLicense>();
            HashSet<string> handledLicenses = new HashSet<string>();
            foreach (string licenseName in this.AdministrationService.GetLicensesForUser(userName))
            {
                LicenseDefinition ld = LookupLicenseDefinition(licenseName, userName);
                if (ld == null)
                {
                    continue;
                }

                handledLicenses.Add(licenseName);

				// get the function that are enabled explicitly since the web-services only return the functions that belong to group where the license is enabled or disabled
				// we need to enumerate over all functions and then check whether a function is enabled or not

                Dictionary<string, ReadOnlyCollection<string>> enabledFunctionNamesDict = TransformEnabledFunctions(groupIdToNameDict, this.AdministrationService.GetAllEnabledFunctionsForUser(userName, licenseName));

			    // The license's group list is the set union of all groups that enable any of its
			    // functions, so duplicates collapse.
			    HashSet<string> enabledGroupNames = new HashSet<string>();
                foreach (ReadOnlyCollection<string> g in enabledFunctionNamesDict.Values)
                {
                    enabledGroupNames.AddRange(g);
                }

                List<string> enabledGroupNamesList = new List<string>(enabledGroupNames);
                enabledGroupNamesList.Sort();
                // A fresh GUID serves as the current-group name so that it never matches a real
                // group name. Any enabling group therefore makes the license and its functions
                // inherited for a user.
                Guid guidUser = Guid.NewGuid();
                CustomizedLicense cl = new CustomizedLicense(ld, enabledGroupNamesList.AsReadOnly(), enabledFunctionNamesDict, guidUser.ToString());
                customizedLicenses.Add(cl);
            }

            foreach(LicenseDefinition def in this.licenseDefinitions.Values)
            {
                if (!handledLicenses.Contains(def.DefiningLicense.Id))
                {
                    // a license that is not assigned to the user is disabled, but we need to show it in the UI
                    CustomizedLicense cl = new CustomizedLicense(def);
                    customizedLicenses.Add(cl);
                }
            }

            customizedLicenses.Sort(CustomizedLicense.Compare);

            // Users are represented with the empty GUID as group Id, and Save sends that Id to the
            // service.
            return new LicenseAdministration(Guid.Empty.ToString(), userName, customizedLicenses.AsReadOnly());
        }

		/// <summary>
		/// Saves the settings in the <paramref name="licenseAdministration"/>.
		/// </summary>
		public void Save(LicenseAdministration licenseAdministration)
		{
			// Every license is written back, not only the changed ones: enabled licenses are sent
			// with the Ids of their disabled functions, and the others are disabled.
			string groupId = licenseAdministration.GroupId.ToString();
			foreach (var cl in licenseAdministration.CustomizedLicenses)
			{
				if (cl.Enabled)
				{
					List<string> excluded = new List<string>();
					foreach (LicensedFunctionAdministration f in cl.Functions)
					{
						if (!f.Enabled)
						{
							excluded.Add(f.Id);
						}
					}
					AdministrationService.SetLicenseAndExcludedFunctions(groupId, cl.Id, excluded.ToArray());
				}
				else
				{
					AdministrationService.DisableLicense(groupId, cl.Id);
				}
			}
		}

		private ILicenseAdministrationService AdministrationService
		{
			get
			{
				// Don't retain a reference to the SoapHttps_LicenseManager any longer, that will cause problems
				// after login/logout since a new instance of the SoapHttps_LicenseManager has to be created with
				// the new session cookie.
				return Servers.GetWebService<LicenseAdministrationService>(Elteno.Dxp.Services.EltenoPrincipal.Current);
			}
		}

		private static readonly ILog Log = LogManager.GetLogger(typeof(LicenseAdministrationManager));

		private readonly Dictionary<string, LicenseDefinition> licenseDefinitions = new Dictionary<string, LicenseDefinition>();
        }
}
