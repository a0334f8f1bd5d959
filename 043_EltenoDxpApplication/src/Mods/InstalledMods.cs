/*
 * Keeps the set of installed mods in a dictionary keyed by mod id, where the dictionary is both
 * the lock for all shared state and the monitor for Wait/Pulse signalling between threads.
 * UpdateFromPreference turns each saved preference entry into an InstalledMod. It tries the
 * library first (only when online and the origin is Library), then the definition cache by hash,
 * then the cache by id, and otherwise keeps an entry with no Definition. On the server, a
 * background thread loads local *.mod files into the cache and then keeps that folder matching the
 * installed set. Install, Uninstall and UpdateFromPreference pulse that thread and raise Changed
 * outside the lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using JetBrains.Annotations;

using log4net;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Mods
{
	/// <summary>
	/// Maintains a set of <see cref="InstalledMod"/>s, also stored in preferences.
	/// One instance exists also on the elteno server instance.
	/// </summary>
	internal sealed class InstalledMods : IDisposableService
	{
		public InstalledMods([NotNull]ClientType clientType,
			[NotNull]ModDefinitionCache modDefinitionCache,
			[NotNull] IInstalledModsPreference installedModsPreference)
		{
			// Set before the server branch below, so the server's disk thread is already started
			// when the constructor returns.
			disposeTracker = DisposeTrackerLog<InstalledMods>.CreateDisposeTracker();
			this.modDefinitionCache = Robustness.ValidateNotNull(modDefinitionCache);
			this.installedModsPreference = Robustness.ValidateNotNull(installedModsPreference);

			// The flag must be set before the thread starts, so that any UpdateFromPreference call
			// blocks until the local mod files are in the cache; on other client types it stays
			// false and callers never wait.
			if (clientType == ClientType.Server)
			{
				// On the server, we must be fully aware of which mods are installed before we can load any analysis.

				waitForDiskSynchronization = true;

				// The last downloaded mods are stored on disk.
				// If this was the Client, then this would need to be the last downloaded definition,
				// but the *Elteno Server* keeps all available mod definitions
				// for given modhash, and only executes installed mods on analyses. It cannot be instructed to use a particular mod. 

				StartDiskSynchronization();
			}
		}

		public event Action Changed;

		public void Dispose()
		{
			DisposeTracker.DisposeAndClear(ref disposeTracker);
			// Setting disposed under the lock and pulsing wakes a thread blocked in Monitor.Wait,
			// so it can see the flag and leave its loop.
			lock (installedMods)
			{
				disposed = true;
				Monitor.Pulse(installedMods);
			}
		}

		public IEnumerable<InstalledMod> GetInstalledMods(bool includeStandIns = false)
		{
			lock (installedMods)
			{
				// ToArray takes the snapshot while the lock is held; a deferred Where would
				// otherwise be enumerated by the caller after the lock is released.
				return installedMods.Values.Where(im =>
						includeStandIns ||
						im.Definition != null)
					.ToArray();
			}
		}

		public string GetPreferenceJson()
		{
			// Passes true so that entries with no Definition are still written out and survive a
			// round trip through the preference.
			return InstalledModsPreference.GetPreferenceJson(GetInstalledMods(true));
		}

		public void InstallAndSavePreference(ModDefinition modDefinition, ModOrigin modOrigin)
		{
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();

			// Install must run first, because SavePreference serializes the current dictionary and
			// would otherwise omit the new mod.
			Install(InstalledMod.Create(modDefinition, modOrigin));
			SavePreference();
		}

		public bool IsInstalled(LibraryEntry libraryEntry)
		{
			if (!libraryEntry.ItemType.Type.Equals(InternalLibraryItemType.KnownType.VisualizationMod))
			{
				return false;
			}

			var modMetadata = libraryEntry.GetModMetadata();

			InstalledMod im;
			if (!TryGet(modMetadata.Id, out im))
			{
				return false;
			}

			// An installed mod with the same id only counts when its origin refers to this entry,
			// by library id or by ordinal path match; a copy of the same mod stored as another
			// library item returns false.
			return im.Origin.LibraryId == libraryEntry.Id ||
				   im.Origin.Value.EqualsOrdinal(libraryEntry.Path);
		}

		public bool IsInstalled(string modId, bool includeStandIns)
		{
			return TryGet(modId, includeStandIns, out _);
		}

		public void ResetPreference([NotNull]ILibraryMods libraryMods, [NotNull]ApplicationThread applicationThread)
		{
			// The update runs on a pool thread, so this returns before the dictionary changes, and
			// Changed is raised later from that thread.
			installedModsPreference.Reset();
			UpdateFromPreferenceAsync(libraryMods, applicationThread);
		}

		public void SynchronizeUsingPreferences([NotNull]ILibraryMods libraryMods, [NotNull] ApplicationThread applicationThread)
		{
			installedModsPreference.Synchronize();
			UpdateFromPreferenceAsync(libraryMods, applicationThread);
		}

		public bool TryGet(LibraryEntry libraryEntry, out InstalledMod mod)
		{
			mod = null;
			if (!IsInstalled(libraryEntry))
			{
				return false;
			}

			InstalledMod im;
			// This second lookup takes the lock again, so the mod may have been removed since
			// IsInstalled succeeded; the result is then false.
			if (TryGet(libraryEntry.GetModMetadata().Id, out im))
			{
				mod = im;
			}

			return mod != null;
		}

		public bool TryGet(string modId, out InstalledMod mod)
		{
			return TryGet(modId, false, out mod);
		}

		public bool TryGet(PreferenceIds.InternalId internalId, out InstalledMod mod)
		{
			mod = null;
			var prefix = VisualTypeIdentifiers.Mod.Name + ".";
			// Internal ids of mods have the form "<Mod type name>.<mod id>", matching the fallback
			// in InstalledMod.InternalId; other ids return false, as do mods with no Definition.
			if (internalId.Id.StartsWith(prefix, StringComparison.Ordinal))
			{
				var id = internalId.Id.ReplaceOrdinal(prefix, string.Empty);
				return TryGet(id, false, out mod);
			}

			return false;
		}

		public void UninstallAndSavePreference(string modId)
		{
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();

			// Uninstall throws for an unknown id, and the preference is then not saved.
			Uninstall(modId);
			SavePreference();
		}

		public void UpdateFromPreference(ILibraryMods libraryMods, ApplicationThread applicationThread)
		{
			lock (installedMods)
			{
				// On non-server clients waitForDiskSynchronization is false, so the loop exits at
				// once; on the server it waits until the disk thread clears the flag or the object
				// is disposed.
				while (!disposed)
				{
					if (!waitForDiskSynchronization)
					{
						break;
					}

					Monitor.Wait(installedMods);
				}

				if (disposed)
				{
					return;
				}
			}

			var modIdsInPreference = new HashSet<string>();
			var modsToInstall = new List<InstalledMod>();
			// The entries are resolved without holding the lock, because library loads may be slow
			// and would otherwise block every reader.
			foreach (var installedModEntry in installedModsPreference.GetEntries())
			{
				var modId = installedModEntry.Id;
				var modName = installedModEntry.Name;
				var modHash = installedModEntry.Hash;
				var modOrigin = installedModEntry.Origin;
				
				modIdsInPreference.Add(modId);
				// A failed library load falls through to the cache lookups below instead of
				// dropping the entry.
				if (libraryMods.IsOnline)
				{
					InstalledMod modToInstall;
					if (modOrigin.Origin == ModOrigin.OriginValue.Library &&
						TryInstallModFromLibrary(libraryMods, modId, modOrigin, out modToInstall))
					{
						modsToInstall.Add(modToInstall);
						continue;
					}	
				}
				// The hash lookup finds the exact saved version; the id lookup accepts any cached
				// version of the same mod.
				if (modDefinitionCache.TryGet(modHash, out var md))
				{
					modsToInstall.Add(InstalledMod.Create(md, modOrigin));
					continue;
				}
				else if (modDefinitionCache.Find(definition => modId.EqualsOrdinal(definition.Id), out var byIdMd))
				{
					modsToInstall.Add(InstalledMod.Create(byIdMd, modOrigin));
					continue;
				}
				
				// stand-in mod - unable to find given mod. But needed for additional information.
				modsToInstall.Add(InstalledMod.CreateStandIn(modId, modHash, modName, modOrigin));
			}

			// Every entry adds exactly one item to the list, but the set ignores repeated ids. For
			// example, two entries with id "a" give a count of 2 against 1, so duplicate ids throw
			// here before the dictionary is touched.
			if (modsToInstall.Count != modIdsInPreference.Count)
			{
				throw ExceptionHelper.InvalidOperation("Not all mods in preference installed");
			}

			bool notify;
			lock (installedMods)
			{
				foreach (var modToInstall in modsToInstall)
				{
					if (modToInstall.Definition != null)
					{
						modDefinitionCache.Add(modToInstall.Definition);
					}

					// Assignment by id replaces whichever version was installed before.
					installedMods[modToInstall.Id] = modToInstall;
				}

				// The ids are copied with ToArray before removing, because removing while
				// enumerating Keys is not allowed.
				var installedModsToRemove = installedMods.Keys
					.Where(id => !modIdsInPreference.Contains(id))
					.ToArray();
				foreach (var installedModToRemove in installedModsToRemove)
				{
					installedMods.Remove(installedModToRemove);
				}

				// Any processed entry counts, so reloading an unchanged preference with three mods
				// still raises Changed.
				notify = modsToInstall.Count + installedModsToRemove.Length > 0;
				// Until this is true, the disk thread neither deletes nor writes files; the pulse
				// wakes it to reconcile with the new set.
				initializedFromPreference = true;
				Monitor.Pulse(installedMods);
			}

			if (notify)
			{
				OnChanged();
			}
		}

		private static string GetLocalsModsFolderPath()
		{
			return Path.Combine(ProductConstants.GetLocalApplicationBaseDirectory(), "Mods");
		}

		private static void PerformDiskOperationAsync(Action action)
		{
			// Fire-and-forget: the caller does not wait, and failures are only logged.
			Task.Factory.StartNew(() =>
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					Log.Warn("PerformDiskOperationAsync failed", ex);
				}
			});
		}

		private bool TryInstallModFromLibrary(ILibraryMods libraryMods, string modId, ModOrigin preferenceModOrigin, out InstalledMod modToInstall)
		{
			modToInstall = null;
			ModMetadata modMetadata;
			Guid modGuid;
			Exception metadataException;
			// The mod is looked up by the library id and path saved in the preference origin; a
			// metadata id different from the preference id is rejected as a different mod.
			if (!libraryMods.TryLoadModMetadata(preferenceModOrigin.LibraryId, preferenceModOrigin.Value, out modMetadata, out modGuid, out metadataException))
			{
				return false;
			}

			if (!modMetadata.Id.EqualsOrdinal(modId))
			{
				return false;
			}

			ModDefinition cachedDefinition;
			if (modDefinitionCache.TryGet(modMetadata.Hash, out cachedDefinition))
			{
				// A cached definition keeps the preference's origin, whereas a downloaded one
				// below takes the origin reported by the load.
				modToInstall = InstalledMod.Create(cachedDefinition, preferenceModOrigin);
				return true;
			}

			ModDefinition.ReadResult readResult;
			ModOrigin loadedOrigin;
			Exception loadException;
			if (libraryMods.TryLoadModDefinition(modGuid, out readResult, out loadedOrigin, out loadException))
			{
				var loadedDefinition = readResult.ModDefinition;
				if (loadedDefinition != null)
				{
					modToInstall = InstalledMod.Create(loadedDefinition, loadedOrigin);
					return true;
				}

				// The load itself succeeded but yielded no definition, so the read issues are
				// logged.
				Log.Warn("Failed to create installed mod with id " + modId + ". Mod issues: " + readResult.Issues.UnLines(), loadException);
			}
			else
			{
				Log.Warn("Failed to download mod with id " + modId, loadException);
			}

			return false;
		}

		private bool TryGet(string modId, bool includeStandIns, out InstalledMod mod)
		{
			mod = null;
			if (String.IsNullOrEmpty(modId))
			{
				return false;
			}

			lock (installedMods)
			{
				InstalledMod im;
				if (installedMods.TryGetValue(modId, out im))
				{
					// Entries with no Definition are hidden unless includeStandIns is true.
					if (includeStandIns ||
						im.Definition != null)
					{
						mod = im;
					}
				}
			}

			return mod != null;
		}

		private void Install(InstalledMod installedMod)
		{
			lock (installedMods)
			{
				if (installedMod.Definition != null)
				{
					// Adding to the cache keeps later preference loads able to resolve this mod by
					// hash or id.
					modDefinitionCache.Add(installedMod.Definition);
				}
				installedMods[installedMod.Id] = installedMod;
				// Wakes the disk thread so the new or changed mod file is written; Changed is
				// raised after the lock is released, so handlers do not run while holding it.
				Monitor.Pulse(installedMods);
			}
			OnChanged();
		}

		private void OnChanged()
		{
			Changed?.Invoke();
		}

		private void SavePreference()
		{
			installedModsPreference.Save(GetInstalledMods(true));
		}

		private void StartDiskSynchronization()
		{
			var localPath = GetLocalsModsFolderPath();
			new Thread(() =>
			{
				try
				{
					if (!Directory.Exists(localPath))
					{
						Directory.CreateDirectory(localPath);
					}
				}
				catch (Exception ex)
				{
					Log.Warn("Failed to initialize mods directory", ex);
					Log.Warn("Terminating mods thread. Failed to initialize mods directory.");
					// Clearing the flag even on failure keeps UpdateFromPreference from waiting
					// forever; the thread then ends without any disk reconciliation.
					lock (installedMods)
					{
						waitForDiskSynchronization = false;
						Monitor.Pulse(installedMods);
					}
					return;
				}

				// Tracks what the thread believes is on disk, updated as soon as it schedules a
				// delete or write.
				Dictionary<string, ModDefinition> localMods; // <filePath, definition>
				try
				{
					localMods = new Dictionary<string, ModDefinition>();
					foreach (var filePath in Directory.GetFiles(localPath, "*.mod", SearchOption.TopDirectoryOnly))
					{
						var mdr = ModDefinition.TryReadFromAsice(filePath);
						var definition = mdr.ModDefinition;
						if (definition != null)
						{
							localMods.Add(filePath, definition);
						}
						else
						{
							Log.Warn($"Failed to read local mod at '{filePath}'. Issues:\r\n{string.Join(Environment.NewLine, mdr.Issues)}");
						}
					}
				}
				catch (Exception ex)
				{
					Log.Warn("Failed to initialize mods directory", ex);
					Log.Warn("Terminating mods thread. Failed to initialize mods directory.");
					lock (installedMods)
					{
						waitForDiskSynchronization = false;
						Monitor.Pulse(installedMods);
					}
					return;
				}

				// The cache is filled before the waiters are released, so their hash and id
				// lookups can find the disk copies.
				foreach(var modDefinition in localMods.Values)
				{
					modDefinitionCache.Add(modDefinition);
				}

				lock (installedMods)
				{
					waitForDiskSynchronization = false;
					Monitor.Pulse(installedMods);
				}
				
				// Each pass reconciles the folder and then waits for the next pulse from Install,
				// Uninstall, UpdateFromPreference or Dispose.
				while (!disposed)
				{
					lock (installedMods)
					{
						if (initializedFromPreference)
						{
							// Files whose mod id is no longer installed are deleted in the
							// background and dropped from the map at once.
							var modDefinitionsToRemove = localMods.Where(kvp => !installedMods.ContainsKey(kvp.Value.Id)).Select(kvp => kvp.Key).ToArray();

							foreach (var filePath in modDefinitionsToRemove)
							{
								PerformDiskOperationAsync(() =>
								{
									File.Delete(filePath);
								});
								localMods.Remove(filePath);
							}

							foreach(var installedMod in installedMods.Values)
							{
								var modDefinition = installedMod.Definition;
								if (modDefinition == null)
								{
									// mod not loaded - this is according to design
									continue;
								}

								var existingModFile = localMods.Values.FirstOrDefault(lm => lm.Id.EqualsOrdinal(installedMod.Id));
								// Example: mod "a" is installed with hash h2 but the file holds
								// h1, so a.mod is rewritten; with no file at all, a new one is
								// created.
								if (existingModFile == null ||
									!existingModFile.Hash.EqualsOrdinal(installedMod.Hash))
								{
									// change or write mod file!

									var modFilePath = Path.Combine(localPath, InternalIOUtilities.SanitizeFileName(installedMod.Id + ".mod", 0));
									PerformDiskOperationAsync(() =>
									{
										using (var fs = File.Create(modFilePath))
										{
											modDefinition.WriteAsiceZip(fs);
										}
									});
									// Recording the definition now stops the next pass from
									// writing the same file again.
									localMods[modFilePath] = modDefinition;
								}
							}
						}

						Monitor.Wait(installedMods);
					}
				}
			})
			{
				Name = "Mod Installer Background Thread",
				IsBackground = true
			}.Start();
		}



		private void Uninstall(string modId)
		{
			lock (installedMods)
			{
				// Unknown ids throw; the pulse lets the disk thread delete the mod's file.
				if (!installedMods.Remove(modId))
				{
					throw ExceptionHelper.InvalidOperation("Attempt to remove non existing mod");
				}
				Monitor.Pulse(installedMods);	
			}
			
			OnChanged();
		}

		private void UpdateFromPreferenceAsync(ILibraryMods libraryMods, ApplicationThread applicationThread)
		{
			// The returned Task is not kept, so callers cannot observe completion or an exception
			// thrown by UpdateFromPreference.
			Task.Factory.StartNew(() => { UpdateFromPreference(libraryMods, applicationThread); });
		}

		private readonly IInstalledModsPreference installedModsPreference;
		private readonly ModDefinitionCache modDefinitionCache;
		/// <summary>
		/// Read by the disk thread's loop and by UpdateFromPreference; set under the lock by
		/// Dispose.
		/// </summary>
		private bool disposed;
		private DisposeTracker disposeTracker;
		/// <summary>
		/// Set once by the first completed UpdateFromPreference; it gates all file writes and
		/// deletes.
		/// </summary>
		private bool initializedFromPreference;

		/// <summary>
		/// Key is mod id.
		/// </summary>
		private readonly Dictionary<string, InstalledMod> installedMods = new Dictionary<string, InstalledMod>();

		/// <summary>
		/// On the *Elteno Server*, we must be aware of the installed mods well before we can handle analysis files.
		/// This member makes sure of this behavior.
		/// </summary>
		private bool waitForDiskSynchronization;

		private static readonly ILog Log = LogManager.GetLogger(typeof(InstalledMods));
	}
}
