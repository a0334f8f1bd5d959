/*
 * Internal contract for the installed mods preference: read its entries, reset it, save a given
 * set of installed mods, or synchronize it.
 */
namespace Elteno.Dxp.Application.Mods
{
    using System.Collections.Generic;
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal interface IInstalledModsPreference
    {
        IEnumerable<InstalledModsPreference.InstalledModEntry> GetEntries();

        void Reset();
        void Save(IEnumerable<InstalledMod> installedMods);
        void Synchronize();
    }
}
