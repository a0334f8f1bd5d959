/*
 * Declares the server-stored mod trust settings that apply per user group: a string array of
 * signer display name templates that starts empty, and a boolean about requiring a valid signature
 * before trust that starts true. Both are registered with the preference base in the constructor
 * and read through the properties, and the category strings place them under Application and
 * Trust.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ModTrust
{
    [FriendVisible(true)]
    [PersistenceVersion(1, 0)]
    internal class ModsTrustPreferences : PreferenceBase, IModsTrustPreferences
    {
        private readonly PreferenceProperty<string[]> signerDisplayNameTemplates;
        private readonly PreferenceProperty<bool> requireValidSignatureToAllowTrust;

        public ModsTrustPreferences()
        {
            signerDisplayNameTemplates = AddPreference(new PreferenceProperty<string[]>(
                "Signer display name templates",
                "1.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserGroup,
                new string[0]));

            requireValidSignatureToAllowTrust = AddPreference(new PreferenceProperty<bool>(
                "Require valid signature to allow trust",
                "1.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserGroup,
                true));
        }

        public string[] SignerDisplayNameTemplates
        {
            get { return signerDisplayNameTemplates.Value; }
            set { signerDisplayNameTemplates.Value = value; }
        }

        public bool RequireValidSignatureToAllowTrust
        {
            // Read-only here; it can change only through the underlying preference property, not
            // through this class.
            get { return requireValidSignatureToAllowTrust.Value; }
        }

        public override string Category { get { return "Application"; } }

        public override string SubCategory { get { return "Trust"; } }
    }
}
