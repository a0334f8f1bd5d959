/*
 * Lists the mods a user can pick from by merging mods installed on the machine with mods held by a
 * document's mod manager, filtered by license when a license manager is given.
 * EnumerateIncludingStandIns does the merging and keeps installed entries that lack a definition
 * as right-side InstalledMod values. Enumerate drops those entries and unwraps the rest. Create
 * wraps a new AvailableMod as the left side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Mods
{
    internal sealed class AvailableMod
    {
        public AvailableMod(ModDefinition modDefinition, ModOrigin modOrigin, ModLocation modLocation)
        {
            Definition = modDefinition;
            Origin = modOrigin;
            Location = modLocation;
        }

        public ModDefinition Definition { get; }
        public ModLocation Location { get; }
        public ModOrigin Origin { get; }

        public static IEnumerable<AvailableMod> Enumerate(InstalledMods installedMods, LicenseManager licenseManager = null, ModManager modManager = null)
            => EnumerateIncludingStandIns(installedMods, licenseManager, modManager).Where(e => e.IsLeft).Select(e => e.Left);

        /// <summary>
        /// Runs lazily, so nothing is read until the first MoveNext. Document mods come first,
        /// sorted by name, followed by installed ones, sorted by definition name or installed name;
        /// both sorts are ordinal. A document mod whose hash matches an installed mod is skipped,
        /// so that mod appears only once, as Installed. For example, installed b and a plus managed
        /// c and a yield c, a, b.
        /// </summary>
        public static IEnumerable<Either<AvailableMod, InstalledMod>> EnumerateIncludingStandIns(InstalledMods installedMods, LicenseManager licenseManager = null, ModManager modManager = null)
        {
            var installedAvailableMods = new HashSet<string>();
            var installedIncludingStandIns = new List<Either<AvailableMod, InstalledMod>>();

            foreach (var installedMod in installedMods.GetInstalledMods(true).Where(im => licenseManager is null || im.Origin.IsLicensedToOpen(licenseManager)))
            {
                installedAvailableMods.Add(installedMod.Hash);
                installedIncludingStandIns.Add(installedMod.Definition is { } md ? Create(md, installedMod.Origin, ModLocation.Installed) : Either<AvailableMod, InstalledMod>.CreateRight(installedMod));
            }

            if (modManager is { })
            {
                foreach (var managedMod in modManager.ManagedMods.Where(mm => licenseManager is null || mm.ModOrigin.IsLicensedToOpen(licenseManager))
                                                     .Where(mm => !installedAvailableMods.Contains(mm.ModDefinition.Hash))
                                                     .OrderBy(md => md.ModDefinition.Name, StringComparer.Ordinal))
                {
                    yield return Create(managedMod.ModDefinition, managedMod.ModOrigin, ModLocation.Document);
                }
            }

            foreach (var element in installedIncludingStandIns.OrderBy(e => e.Select(am => am.Definition?.Name, im => im.Name), StringComparer.Ordinal))
                yield return element;
        }

        internal static Either<AvailableMod, InstalledMod> Create(ModDefinition modDefinition, ModOrigin modOrigin, ModLocation modLocation)
            => Either<AvailableMod, InstalledMod>.CreateLeft(new AvailableMod(modDefinition, modOrigin, modLocation));
    }
}
