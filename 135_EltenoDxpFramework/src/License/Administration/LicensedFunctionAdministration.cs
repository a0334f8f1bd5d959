using System;
using System.Collections.ObjectModel;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.License.Administration
{
	/// <summary>
	/// Represents a licensed function  and wheter it is explicitly defined for a specific principal (group or user)
	/// when administering the licenses.
	/// </summary>
	internal class LicensedFunctionAdministration
	{
		private License definingLicense;
		private LicensedFunction function;
		private bool enabled;
		private bool readOnly;
		private string confirmationMessage;
		private bool isInherited;
		private ReadOnlyCollection<string> inheritedFromGroupNames;

        [DoNotUseOutsideAssembly]
        internal LicensedFunctionAdministration(License definingLicense, LicensedFunction licensedFunction, bool isEnabled, ReadOnlyCollection<string> enabledInGroupNames, string currentGroupName)
        {
            this.definingLicense = definingLicense;
            this.function = licensedFunction;
            this.enabled = isEnabled;
            this.inheritedFromGroupNames = enabledInGroupNames;
            // Same inheritance rule as CustomizedLicense: enabled in more than one group, or in
            // one group other than the current one.
            this.isInherited = (enabledInGroupNames.Count > 1 || (enabledInGroupNames.Count == 1 && enabledInGroupNames[0] != currentGroupName));
        }

        // this ctor is used when creating the customized licenses
        [DoNotUseOutsideAssembly]
		internal LicensedFunctionAdministration(License definingLicense, LicensedFunction licensedFunction)
		{
			this.definingLicense = definingLicense;
            this.function = licensedFunction;
			// Starts disabled, editable and not inherited.
			this.inheritedFromGroupNames = CustomizedLicense.EmptyStringCollection;
		}

		/// <summary>
		/// Gets the Id of the function. This is equal to the Id of the function the <see cref="LicensedFunctionAdministration"/> represents.
		/// </summary>
		public string Id
			{
			get { return this.function.Id; }
			}

		/// <summary>
		/// Gets the description of the function the <see cref="LicensedFunctionAdministration"/> represents how what it controls.
		/// </summary>
		public string Description
			{
			get { return this.function.Description; }
			}

		/// <summary>
		/// Gets the displayname of the function the <see cref="LicensedFunctionAdministration"/> represents.
		/// </summary>
		public string Name
			{
			get { return this.function.Name; }
			}

        /// <summary>
		/// Gets whether this <see cref="LicensedFunctionAdministration"/> is inherited from a group that is not the current group. 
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
		/// Gets or sets if the license is enabled.
		/// </summary>
		public bool Enabled
			{
			get { return this.enabled; }
			set { this.enabled = value; }
			}

		/// <summary>
		/// Gets or sets if the license is read only or modifiable.
		/// </summary>
		public bool ReadOnly
			{
			get { return this.readOnly; }
			set { this.readOnly = value; }
			}

		/// <summary>
		/// Gets or sets a confirmation message that is given if the user tries to deselect the license.
		/// </summary>
		public string ConfirmationMessage
			{
			get { return this.confirmationMessage; }
			set { this.confirmationMessage = value; }
			}

		/// <summary>
		/// A license function administration comparer that uses the ordering of the defining license,
		/// which is useful for sorting license functions.
		/// </summary>
		public static int Compare(LicensedFunctionAdministration lfa1, LicensedFunctionAdministration lfa2)
			{
			// The comparer may only be used on functions of the same defining license, because the
			// order is defined by that license; mixing licenses throws.
			if (!lfa1.definingLicense.Equals(lfa2.definingLicense))
				{
				// sanity check  
				throw new ArgumentOutOfRangeException("lfa1", lfa1.function.Name, "License functions belongs to different licenses: " + lfa2.function.Name);
				}
			return lfa1.definingLicense.Compare(lfa1.function, lfa2.function);
			}
		}
	}
