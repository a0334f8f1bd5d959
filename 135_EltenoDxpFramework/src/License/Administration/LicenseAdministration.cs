using System.Collections.ObjectModel;

namespace Elteno.Dxp.Framework.License.Administration
{
    /// <summary>
	/// Represents one group/user, its assigned customized licenses and possibly functions relevant when administering the licenses.
	/// </summary>
	internal class LicenseAdministration
    {
        private string groupId;
        private string groupOrUserName;
        private ReadOnlyCollection<CustomizedLicense> licenses;

        /// <summary>
        /// For a user, the manager passes the empty GUID string as groupId, and Save uses it as the
        /// principal id.
        /// </summary>
        internal LicenseAdministration(string groupId, string groupOrUserName, ReadOnlyCollection<CustomizedLicense> licenses)
        {
            this.groupId = groupId;
            this.groupOrUserName = groupOrUserName;
            this.licenses = licenses;
        }

        /// <summary>
        /// Gets the Id of the user group in which these licenses are defined.
        /// Returns the empty GUID string "{00000000-0000-0000-0000-000000000000}" for a user.
        /// </summary>
        public string GroupId
        {
            get
            {
                return this.groupId;
            }
        }

        /// <summary>
        /// Gets the name of the user/group in which these licenses are defined.
        /// </summary>
        public string GroupOrUserName
            {
            get
                {
                return this.groupOrUserName;
                }
            }

        /// <summary>
        /// Gets the licenses of the administration
        /// </summary>
        public ReadOnlyCollection<CustomizedLicense> CustomizedLicenses
            {
            get
                {
                return this.licenses;
                }
            }

        /// <summary>
        /// Tries to return an instance of the license administration representation of the <paramref name="licensedFunction"/>.
        /// </summary>
        public LicensedFunctionAdministration GetLicensedFunction(LicensedFunction licensedFunction)
            {
            // Linear search: finds the license by the function's ParentId, then the function by
            // Id. Returns null when either is not present.
            foreach (CustomizedLicense license in this.licenses)
                {
                if (license.Id == licensedFunction.ParentId)
                    {
                    foreach (LicensedFunctionAdministration function in license.Functions)
                        {
                        if (function.Id == licensedFunction.Id)
                            {
                            return function;
                            }
                        }
                    }
                }
            return null;
            }
        }
}
