/*
 * Keeps the document's mod definitions, each paired with its origin, in an undoable list property
 * so that changes take part in document undo. Add inserts a mod directly and throws on a duplicate
 * id. AddWithConfirmation instead returns a deferred action that the caller runs with Confirm.
 * Event handlers keep ids unique and drop mods no node refers to. Library-sourced mods can be
 * checked for newer content, yielding LibraryUpdate objects that apply only when PerformUpdate is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using log4net;
using static Elteno.Dxp.Application.Extension.CustomLicense;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Resources = Elteno.Dxp.Application.Properties.Resources;

namespace Elteno.Dxp.Application.Mods
{
	/// <summary>
	/// Keeps the mod definitions used in the document.
	/// </summary>
	[PersistenceVersion(47, 0)]
	[PersistenceCompatibilityTypeAdded(47, 0)]
	[Serializable]
	internal sealed class ModManager : DocumentNode, PersistenceManager.IRewriteForOlderFileVersion
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ModManager));
		/// <summary>
		/// Entry ids must be unique. The handler declared in DeclareInternalEventHandlers throws
		/// when two entries share an id.
		/// </summary>
		private readonly UndoableList<ManagedModDefinition> managedMods;

		/// <summary>
		/// Initializes a new instance of the ModManager class.
		/// </summary>
		internal ModManager()
		{
			CreateProperty(PropertyNames.ManagedMods, out managedMods);
		}

		private ModManager(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.ManagedMods, out managedMods);
		}

		/// <summary>
		/// Gets the list of <see cref="ManagedModDefinition"/> child objects.
		/// </summary>
		public IList<ManagedModDefinition> ManagedMods => managedMods;

		/// <summary>
		/// Gets the <see cref="ModDefinition"/> of each managed mod.
		/// </summary>
		public IEnumerable<ModDefinition> ModDefinitions => managedMods.Select(mm => mm.ModDefinition);

		public static void DisableModsIfOldServer(ConnectivityService connectivityService, LicenseManager licenseManager)
		{
			// Nothing is disabled when offline, or when online but the server is null.
			if (!connectivityService.IsOnline) return;
			var server = connectivityService.Server;
			if (server != null && !server.SupportsMods)
			{
				Log.Info(
					$"The server '{server}' does not support mods. Disabling related licenses.");
				// Disabling ModsLocalFile also makes ModFileReader.IsLicensed report false.
				licenseManager.Disable(Functions.ModsDevelopment, Functions.ModsLocalFile,
					Functions.ModsOpenFromLibrary, Functions.ModsSaveToLibrary,
					Functions.ModsUseTrust);
			}
		}

		public ManagedModDefinition Add(ModDefinition modDefinition, ModOrigin modOrigin)
		{
			// Unlike AddWithConfirmation, this path does no trust check and rejects an id already
			// present instead of offering a replacement.
			if (TryGet(modDefinition.Id, out ManagedModDefinition existingMod))
			{
				throw ExceptionHelper.InvalidOperation("Attempt to add mod with id {0} already present in document".Printf(modDefinition.Id));
			}
			var newManagedMod = new ManagedModDefinition(modDefinition, modOrigin);
			managedMods.Add(newManagedMod);
			return newManagedMod;
		}

		/// <summary>
		/// Chooses an outcome without changing the document; only Confirm applies it. An untrusted
		/// mod gives an error notification and null. Same id, hash and origin: Confirm returns the
		/// existing entry. Same id and hash with another origin: Confirm updates only the origin.
		/// Same id with a different hash: Confirm replaces definition and origin. A new id: Confirm
		/// adds an entry.
		/// </summary>
		public AddConfirmation AddWithConfirmation(ModDefinition modDefinition, ModOrigin modOrigin)
		{
			if (!modDefinition.IsTrusted())
			{
				this.RequireService<NotificationService>().AddErrorNotification(
					Resources.ModManager_AddWithConfirmation_Untrusted_NotificationTitle,
					Resources.ModManager_AddWithConfirmation_Untrusted_NotificationSummary.Printf(
						modDefinition.Id));
				return null;
			}
			var existingMetadata = modDefinition.GetMetadata();
			if (TryGet(existingMetadata.Id,
				out ManagedModDefinition existingManagedMod))
			{
				if (existingMetadata.Hash.EqualsOrdinal(existingManagedMod.ModDefinition.Hash))
				{
					if (modOrigin.Equals(existingManagedMod.ModOrigin))
					{
						// Built with the single-argument constructor, so ConfirmationRequired is
						// false and the caller can confirm without asking.
						return new AddConfirmation(() => existingManagedMod);
					}
					return new AddConfirmation(existingManagedMod.ModDefinition, existingManagedMod.ModOrigin,
						modDefinition, modOrigin, () =>
						{
							existingManagedMod.ModOrigin = modOrigin;
							return existingManagedMod;
						});
				}
				return new AddConfirmation(existingManagedMod.ModDefinition, existingManagedMod.ModOrigin,
					modDefinition, modOrigin, () =>
					{
						existingManagedMod.Replace(modDefinition, modOrigin);
						return existingManagedMod;
					});
			}
			// The new entry is added only when Confirm runs, so a caller that never confirms
			// leaves the list unchanged.
			return new AddConfirmation(() =>
			{
				var newManagedMod = new ManagedModDefinition(modDefinition, modOrigin);
				managedMods.Add(newManagedMod);
				return newManagedMod;
			});
		}

		/// <summary>
		/// Looks in the document's managed mods first and only then asks the InstalledMods service.
		/// </summary>
		public bool CanCreateMod(string modId)
		{
			if (TryGet(modId, out _))
			{
				return true;
			}
			var installedMods = this.RequireService<InstalledMods>();
			if (installedMods.TryGet(modId, out _))
			{
				return true;
			}
			return false;
		}

		public IEnumerable<Guid> GetLibraryDependencies()
		{
			foreach (var modOrigin in ManagedMods.Select(md => md.ModOrigin))
			{
				// Mods whose origin has the empty Guid as library id are skipped. A library id
				// shared by several mods is yielded once per mod.
				if (modOrigin.LibraryId != default(Guid))
				{
					yield return modOrigin.LibraryId;
				}
			}
		}

		public ManagedModDefinition[] GetUntrustedMods()
		{
			var trustService = this.RequireService<SignatureTrustService>();
			return ManagedMods.Where(managedModDefinition => !managedModDefinition.IsTrusted(trustService)).ToArray();
		}

		public void Remove(ManagedModDefinition managedModDefinition)
		{
			managedMods.Remove(managedModDefinition);
		}

		public bool TryGet(string id, out ManagedModDefinition managedMod)
		{
			// When several entries match, the first one in list order is returned.
			managedMod = managedMods.FirstOrDefault(m => m.Id.EqualsOrdinal(id));
			return managedMod != null;
		}

		public bool TryGetModWithHash(string hash, out ManagedModDefinition managedMod)
		{
			managedMod = managedMods.FirstOrDefault(m => m.ModDefinition.Hash.EqualsOrdinal(hash));
			return managedMod != null;
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			// Runs whenever a ModId changes anywhere under this node. Comparing the distinct count
			// with the list size detects duplicates: ids a, b, a give 2 distinct against 3
			// entries, so the handler throws.
			eventManager.AddEventHandler((node, name) =>
			{
				var ids = ManagedMods.Select(mm => mm.Id).Distinct();
				if (ids.Count() != ManagedMods.Count)
				{
					throw ExceptionHelper.InvalidOperation("The mods in the document does not have unique identifiers");
				}
			}, Trigger.CreateSubTreeTrigger(this, typeof(ManagedModDefinition), ManagedModDefinition.PropertyNames.ModId));
			// The document root is resolved once, when handlers are declared, and must be a
			// DocumentNode. The triggers below watch pages, visuals and mod references across the
			// whole document.
			var document = (this.GetAncestorInterface<IDocumentRoot>() as DocumentNode).ValidateNotNull();
			eventManager.AddInvariantKeeper(() =>
			{
				// When page, visual or mod reference changes leave a managed mod with no referring
				// node, that mod is removed. ToArray snapshots the matches before any removal.
				foreach (var modDefinition in ManagedMods.Where(mm => TransactionContext.GetReferringNodes(mm).Count == 0).ToArray())
				{
					Remove(modDefinition);
				}
			}, PrivatePropertyNames.References,
				Trigger.CreateSubTreeTrigger(document, typeof(PageCollection), PageCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(document, typeof(VisualCollection), VisualCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(document, typeof(ModVisualization), ModVisualization.PropertyNames.ModReference));
		}

		/// <summary>
		/// Returns data to be serialized.
		/// </summary>
		/// <param name="info"> Serialization info. </param>
		/// <param name="context"> Serialization context. </param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, managedMods);
			if (context.IsPersistenceSerialization())
			{
				// intentionally left blank
			}
		}

		void PersistenceManager.IRewriteForOlderFileVersion.Rewrite(PersistenceVersionAttribute olderVersion, string fileFormatVersion, PersistenceManager.RewriteContext rewriteContext)
		{
			// When rewriting for an older file version, mods whose ApiVersion exceeds what that
			// version supports are removed. A null maximum applies no limit.
			var maximumSupportedVersion = ModManifest.GetSupportedModVersion(olderVersion);
			if (maximumSupportedVersion != null)
			{
				foreach (var item in this.managedMods)
				{
					if (item.ModDefinition.ApiVersion > maximumSupportedVersion)
					{
						// remove in case the version is greater than supported version.
						ManagedMods.Remove(item);
					}
				}
			}
		}

		/// <summary>
		/// Lazily checks each library-sourced mod and yields one LibraryUpdate for each mod whose
		/// changed content loaded. The checks run only as the result is enumerated, and the
		/// document is not changed here. Other origins, an offline client, a different id at the
		/// path, an equal hash, a missing entry or a failed load are each logged and skipped.
		/// </summary>
		internal IEnumerable<LibraryUpdate> UpdateModsFromLibrary()
		{
			var libraryMods = this.RequireService<ILibraryMods>();
			foreach (var managedMod in ManagedMods)
			{
				var modDefinition = managedMod.ModDefinition;
				var modOrigin = managedMod.ModOrigin;
				if (modOrigin.Origin != ModOrigin.OriginValue.Library) continue;
				var id = modOrigin.LibraryId;
				var path = modOrigin.Value;
				if (!libraryMods.IsOnline)
				{
					Log.Info($"The mod {modDefinition.Id} was originally loaded from '{modOrigin}' " + "but since the client is currently offline no update information can be retrieved." + "No action is taken.");
					continue;
				}
				// A false result is treated as the mod no longer being present in the library.
				if (libraryMods.TryLoadModMetadata(id, path, out var libraryEntryMetadata, out var libraryEntryId, out _))
				{
					if (!libraryEntryMetadata.Id.EqualsOrdinal(modDefinition.Id))
					{
						Log.Info($"The mod {modDefinition.Id} was loaded from '{modOrigin}'. " + " A mod with a different id '" + libraryEntryMetadata.Id + "' is now saved in that path." + "No action is taken.");
						continue;
					}
					if (libraryEntryMetadata.Hash.EqualsOrdinal(modDefinition.Hash))
					{
						Log.Debug($"The mod {modDefinition.Id} exists at '{modOrigin}' and has the same hash. " + "No action is taken.");
						continue;
					}
					Log.Info($"The mod {modDefinition.Id} exists at '{modOrigin}' and the hash differs. An update will be attempted.");
					if (libraryMods.TryLoadModDefinition(libraryEntryId,
						out var loadModDefinitionResult, out var origin, out var exception))
					{
						Log.Info($"Update of {modDefinition.Id} from '{modOrigin}' scheduled. Replacing with mod version {libraryEntryMetadata.Version}");
						var updatedModDefinition = loadModDefinitionResult.ModDefinition.ValidateNotNull();
						yield return new LibraryUpdate(managedMod, updatedModDefinition, origin);
					}
					else
					{
						Log.Info($"Update of {modDefinition.Id} from '{modOrigin}' failed.", exception);
					}
				}
				else
				{
					Log.Info($"The mod {modDefinition.Id} was originally loaded from '{modOrigin}' but is no longer present in the library. " + "No action is taken.");
				}
			}
		}

		/// <summary>
		/// Predefined property names of the mod manager.
		/// </summary>
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>The property name of <see cref="ManagedMods"/>.</summary>
			public static readonly PropertyName ManagedMods = CreatePropertyName("ManagedMods");

			/// <summary>
			/// Initializes a new instance of the PropertyNames class.
			/// </summary>
			protected PropertyNames() { }
		}

		/// <summary>
		/// Result of AddWithConfirmation. It holds the deferred change and, for id conflicts, the
		/// existing and incoming mods with their origins, so a choice can be shown before Confirm.
		/// </summary>
		public class AddConfirmation
		{
			private readonly string confirmationMessage;
			private readonly Func<ManagedModDefinition> getModDefinition;

			public AddConfirmation(Func<ManagedModDefinition> getModDefinition)
			{
				this.getModDefinition = getModDefinition;
			}

			public AddConfirmation(ModDefinition existingMod, ModOrigin existingModOrigin,
				ModDefinition newMod, ModOrigin newModOrigin, Func<ManagedModDefinition> getModDefinition)
			{
				ExistingMod = existingMod;
				ExistingModOrigin = existingModOrigin;
				NewMod = newMod;
				NewModOrigin = newModOrigin;
				confirmationMessage = Resources.ModManager_AddWithConfirmation_SelectVersionDialogMessage;
				this.getModDefinition = getModDefinition;
			}

			/// <summary>
			/// Only the conflict constructor sets a message. Instances from the single-argument
			/// constructor therefore report false and leave the mod properties null.
			/// </summary>
			public bool ConfirmationRequired => !string.IsNullOrEmpty(confirmationMessage);

			public ModDefinition ExistingMod { get; }

			public ModOrigin ExistingModOrigin { get; }

			public string Message => confirmationMessage;

			public ModDefinition NewMod { get; }

			public ModOrigin NewModOrigin { get; }

			public ManagedModDefinition Confirm()
			{
				return getModDefinition();
			}
		}

		/// <summary>
		/// One pending replacement of a managed mod with newer library content, produced by
		/// UpdateModsFromLibrary and applied separately through PerformUpdate.
		/// </summary>
		internal class LibraryUpdate
		{
			private readonly ManagedModDefinition managedMod;
			private readonly ModDefinition updatedModDefinition;
			private readonly ModOrigin updateModOrigin;

			public LibraryUpdate(ManagedModDefinition managedMod, ModDefinition updatedModDefinition, ModOrigin updateModOrigin)
			{
				this.updateModOrigin = updateModOrigin;
				this.updatedModDefinition = updatedModDefinition;
				this.managedMod = managedMod;
			}

			public SignatureInfo GetUpdatedModSignatureInfo()
			{
				return updatedModDefinition.SignatureInfo;
			}

			public void PerformUpdate(NotificationService notificationService)
			{
				// Trust is checked again when the update is applied. An untrusted update leaves
				// the managed mod unchanged and only posts an information notification naming the
				// mod and its origin.
				if (updatedModDefinition.IsTrusted())
				{
					var oldVersion = managedMod.ModDefinition.Version;
					managedMod.Replace(updatedModDefinition, updateModOrigin);
					Log.Info($"Successfully updated {updatedModDefinition.Id} from '{updateModOrigin}', replaced version {oldVersion} with {updatedModDefinition.Version}");
				}
				else
				{
					Log.Info($"Could not update {updatedModDefinition.Id} from '{updateModOrigin}'. The mod is not trusted by the current user.");
					notificationService.AddInformationNotification(
						Resources.ModManagerUpdateNotTrustedNotificationTitle,
						Resources.ModManagerUpdateNotTrustedNotificationSummary.Printf(updatedModDefinition.Id),
						updateModOrigin.ToString());
				}
			}
		}

		private class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public PrivatePropertyNames()
			{ }

			public static readonly PropertyName References = CreatePropertyName("References");
		}
	}
}
