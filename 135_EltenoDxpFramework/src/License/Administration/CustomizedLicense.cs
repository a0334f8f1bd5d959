using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.License.Administration
{
	/// <summary>
	/// Represents one license definition and the possibly customized functions for a specific principal (group or user)
	/// when administering the licenses.
	/// </summary>
	///
	internal class CustomizedLicense
	{
		/// <summary>
		/// Shared empty list used for licenses and functions that have no enabling groups, so
		/// callers never get null.
		/// </summary>
		internal static readonly ReadOnlyCollection<string> EmptyStringCollection = new List<string>().AsReadOnly();

		private ReadOnlyCollection<string> inheritedFromGroupNames;
		private License license;
		private bool enabled;
		private bool readOnly;
		private bool isInherited;
		private ReadOnlyCollection<LicensedFunctionAdministration> functions;

		[DoNotUseOutsideAssembly]
		internal CustomizedLicense(LicenseDefinition licenseDef)
		{
			this.license = licenseDef.DefiningLicense;
			this.inheritedFromGroupNames = EmptyStringCollection;
			// This constructor is for a license not assigned to the principal: the license and all
			// its functions start disabled and are not inherited.
			List<LicensedFunctionAdministration> list = licenseDef.Functions.ConvertAll(delegate(LicensedFunction lf) { return new LicensedFunctionAdministration(licenseDef.DefiningLicense, lf); });
			// Functions are sorted with the defining license's ordering. The comparer throws if
			// two functions come from different licenses, which cannot happen here because all
			// share one defining license.
			list.Sort(LicensedFunctionAdministration.Compare);
			this.functions = list.AsReadOnly();
		}

        [DoNotUseOutsideAssembly]
		internal CustomizedLicense(LicenseDefinition licenseDef, ReadOnlyCollection<string> enabledInGroupNames, Dictionary<string, ReadOnlyCollection<string>> enabledFunctions, string currentGroupName)
		{
            this.license = licenseDef.DefiningLicense;
            this.enabled = true;
			this.inheritedFromGroupNames = enabledInGroupNames;
			// Inherited when enabled in any group other than the current one. For example, ["A"]
			// with current "A" is not inherited; ["A","B"] is; an empty list is not.
			this.isInherited = (enabledInGroupNames.Count > 1 || (enabledInGroupNames.Count == 1 && enabledInGroupNames[0] != currentGroupName));
            // A function counts as enabled only if its Id is a key in enabledFunctions; the group
            // names come from that entry.
            List<LicensedFunctionAdministration> list = licenseDef.Functions.ConvertAll(delegate(LicensedFunction lf) { bool enab = enabledFunctions.ContainsKey(lf.Id); ReadOnlyCollection<string> names = EmptyStringCollection; if (enab) names = enabledFunctions[lf.Id]; return new LicensedFunctionAdministration(licenseDef.DefiningLicense, lf, enab, names, currentGroupName); });
            list.Sort(LicensedFunctionAdministration.Compare);
            this.functions = list.AsReadOnly();
        }

        /// <summary>
        /// Returns true if the license is enabled.
        /// </summary>
        public bool Enabled
            {
            get
                {
                return this.enabled;
                }
            set
                {
                this.enabled = value;
                }
            }

        /// <summary>
        /// Returns true if the license and its functions cannot be modified.
        /// </summary>
        public bool ReadOnly
            {
            get
                {
                return this.readOnly;
                }
            // Setting ReadOnly also sets it on every function, so a locked license cannot have its
            // functions edited one by one.
            set
                {
                this.readOnly = value;
				foreach (var f in this.functions)
                    {
					f.ReadOnly = value;
                    }
                }
            }

		/// <summary>
		/// Gets whether this <see cref="CustomizedLicense"/> is inherited from a group that is not the current group. 
		/// </summary>
		public bool IsInherited
        {
			get { return this.isInherited; }
		}

		/// <summary>
		/// Gets the names of the enclosing groups for which this <see cref="CustomizedLicense"/> is enabled.
		/// </summary>
		public ReadOnlyCollection<string> InheritedFromGroupNames
		{
			get { return this.inheritedFromGroupNames; }
		}

        /// <summary>
		/// Gets the <see cref="LicensedFunctionAdministration"/> available within the license.
		/// </summary>
        public ReadOnlyCollection<LicensedFunctionAdministration> Functions
            {
            get
                {
                return this.functions;
                }
            }

		/// <summary>
		/// A customized license comparer that compares the represented licenses,
		/// which is useful for sorting customized licenses.
		/// </summary>
		public static int Compare(CustomizedLicense cl1, CustomizedLicense cl2)
			{
			// Both arguments must be non-null; the order comes from License.Compare on the
			// defining licenses.
			Robustness.ValidateArgumentNotNull("cl1", cl1);
			Robustness.ValidateArgumentNotNull("cl2", cl2);
			return License.Compare(cl1.license, cl2.license);
			}

		/// <summary>
		/// Gets the Id of the <see cref="CustomizedLicense"/>. This is equal to the Id of the license the <see cref="CustomizedLicense"/> represents.
		/// </summary>
		public string Id
			{
			get { return this.license.Id; }
			}

		/// <summary>
		/// Gets the description of the license the <see cref="CustomizedLicense"/> represents how what it controls.
		/// </summary>
		public string Description
			{
			get { return this.license.Description; }
			}

		/// <summary>
		/// Gets the displayname of the license the <see cref="CustomizedLicense"/> represents.
		/// </summary>
		public string Name
			{
			get { return this.license.Name; }
			}

		}
}
