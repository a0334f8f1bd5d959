/*
 * Declares two user-group preferences for signature trust that persist on the server: a list of
 * signer display name templates and a flag for whether only validly signed content may be trusted.
 * Both are registered with AddPreference in the constructor, and the public properties read
 * through to the preference values.
 */
using System;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Framework.SignatureTrust;

/// <summary>
/// A preference for mods trust settings.
/// </summary>
[PersistenceVersion(majorVersion: 1, minorVersion: 0)]
class ModsTrustPreferences : PreferenceBase, IModsTrustPreferences
{
    public ModsTrustPreferences()
    {
        // Defaults to an empty array, so readers of SignerDisplayNameTemplates get no templates,
        // not null, until a value is stored.
        this.signerDisplayNameTemplates = AddPreference(new PreferenceProperty<string[]>(
            name: "Signer display name templates",
            version: "1.0",
            persistenceScope: PreferencePersistenceScope.Server,
            usage: PreferenceUsage.UserGroup,
            defaultValue: Array.Empty<string>()));
        // Defaults to true, so a valid signature is required unless an administrator stores false.
        this.requireValidSignatureToAllowTrust = AddPreference(new PreferenceProperty<bool>(
            name: "Require valid signature to allow trust",
            version: "1.0",
            persistenceScope: PreferencePersistenceScope.Server,
            usage: PreferenceUsage.UserGroup,
            defaultValue: true));
    }

    public string[] SignerDisplayNameTemplates
    {
        get { return this.signerDisplayNameTemplates.Value; }
        // Writes through to the preference property; there is no copy, so the array assigned here
        // is the one later readers see.
        set { this.signerDisplayNameTemplates.Value = value; }
    }

    /// <summary>
    /// Read-only in this class; the value can only be changed through the preference system.
    /// </summary>
    public bool RequireValidSignatureToAllowTrust => this.requireValidSignatureToAllowTrust.Value;

    /// <summary>
    /// The preference category.
    /// </summary>
    public override string Category
    {
        get { return "Application"; }
    }

    /// <summary>
    /// The preference subcategory.
    /// </summary>
    public override string SubCategory
    {
        get { return "Trust"; }
    }

    private readonly PreferenceProperty<string[]> signerDisplayNameTemplates;
    private readonly PreferenceProperty<bool> requireValidSignatureToAllowTrust;
}
