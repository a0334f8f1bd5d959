namespace Elteno.Dxp.Framework.ModTrust
{
    /// <summary>
    /// A structure that groups together the primary (for trust evaluation) identifier of a principal's
    /// identity together with an object that can be used to present the identity to the user.
    /// </summary>
    internal class ModsTrustPrincipalInfo
    {
        private readonly string userId;
        private readonly ModsTrustPrincipalDisplayInfo displayInfo;

        /// <summary>
        /// The user id is the key used for trust decisions, and the display info is used only for
        /// presentation.
        /// </summary>
        public ModsTrustPrincipalInfo(string userId, ModsTrustPrincipalDisplayInfo displayInfo)
        {
            this.userId = userId;
            this.displayInfo = displayInfo;
        }

        public string UserId
        {
            get { return userId; }
        }

        public ModsTrustPrincipalDisplayInfo DisplayInfo
        {
            get { return displayInfo; }
        }
    }
}
