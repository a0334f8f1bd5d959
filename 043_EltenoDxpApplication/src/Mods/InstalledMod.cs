using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Mods
{
	/// <summary>
	/// Refers to a specific installed version of a mod.
	/// </summary>
	internal sealed class InstalledMod
	{
		/// <summary>
		/// The id of the installed mod.
		/// </summary>
		public string Id { get; }

		/// <summary>
		/// The internal id of the installed mod.
		/// </summary>
		public PreferenceIds.InternalId InternalId => Definition?.InternalId ??
													  PreferenceIds.InternalId.FromInternalString(VisualTypeIdentifiers.Mod.Name + "." +
																								  Id);

		/// <summary>
		/// The hash of the installed mod.
		/// </summary>
		public string Hash { get; }

		/// <summary>
		/// The name of the mod.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// The origin of the mod.
		/// </summary>
		public ModOrigin Origin { get; }

		/// <summary>
		/// Create from <paramref name="modDefinition"/> and  <paramref name="modOrigin"/>.
		/// </summary>
		public static InstalledMod Create(ModDefinition modDefinition, ModOrigin modOrigin)
		{
			return new InstalledMod(Robustness.ValidateNotNull(modDefinition),
				modOrigin);
		}

		/// <summary>
		/// Used when a preference entry cannot be resolved to a definition. The entry keeps id,
		/// hash, name and origin so it can still be written back to preferences.
		/// </summary>
		public static InstalledMod CreateStandIn(string modId, string modHash, string name, ModOrigin modOrigin)
		{
			return new InstalledMod(modId, modHash, name, modOrigin);
		}

		/// <summary>
		/// All three strings must be non-empty and origin non-null, so a mod read back from
		/// preferences always carries enough data to be saved again.
		/// </summary>
		private InstalledMod(string modId, string modHash, string name, ModOrigin origin)
		{
			Id = Robustness.ValidateNotNullOrEmpty(modId);
			Hash = Robustness.ValidateNotNullOrEmpty(modHash);
			Origin = Robustness.ValidateNotNull(origin);

			Name = Robustness.ValidateNotNullOrEmpty(name);
		}

		/// <summary>
		/// Id, hash and name are taken from the definition itself, so they always match the
		/// resolved definition.
		/// </summary>
		private InstalledMod(ModDefinition mod, ModOrigin origin)
			: this(mod.Id, mod.Hash, mod.Name, origin)
		{
			Definition = mod;
		}

		public ModDefinition Definition { get; }
	}
}
