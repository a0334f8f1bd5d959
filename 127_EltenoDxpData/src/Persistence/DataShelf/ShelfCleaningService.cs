/*
 * A background thread periodically scans a shelf directory on Windows. It deletes entries whose
 * metadata has expired or cannot be read, then evicts the least recently accessed data files while
 * the tallied size exceeds a limit. Start checks the settings and launches the thread, and Run
 * loops over every .ssmd file with ProcessMetadataFile, then calls TryDeleteEntry on .data files
 * in access order. An entry is touched only while its .lck file is held. Dispose sets a flag under
 * shutdownLock and pulses the thread, which exits after its current pass.
 */
using System;
using Elteno.Dxp.Framework.Services;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Persistence.DataShelf {
	/// <summary>
	/// Keeps track of existing entry metadata files and removes those past their expiry time. 
	/// </summary>
	class ShelfCleaningService : IDisposableService {
		private static readonly ILog log = LogManager.GetLogger(typeof(ShelfCleaningService));

		/// <summary>
		/// Guards the shutdown flag and is held for each whole cleaning pass; Monitor.Wait releases
		/// it, so Dispose can only get in between passes.
		/// </summary>
		private readonly object shutdownLock = new object();
		private readonly object sizeOnDiskLock = new object();
		private bool shutdown = false;
		/// <summary>
		/// Total in bytes of the DataSize values read from metadata of entries still on disk after
		/// the last pass, not a measurement of the file system.
		/// </summary>
		private long approximateSizeOnDisk;
		private Thread thread;

		public long ApproximateSizeOnDisk {
			get
			{
				lock (sizeOnDiskLock) {
					return approximateSizeOnDisk;
				}
			}
			private set
			{
				lock (sizeOnDiskLock) {
					approximateSizeOnDisk = value;
				}
			}
		}

		public void Start(ShelfSettingsService settings) {
			if (!settings.IsEnabled) {
				return;
			}

			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
				log.Warn("Shelf is currently only supported on Windows; disabling.");
				return;
			}

			var baseDirectory = settings.ShelfPath;
			if (string.IsNullOrEmpty(baseDirectory)) {
				log.Warn("No directory for shelf, not starting cleaning service.");
				return;
			}

			if (settings.CleanerIntervalMinutes <= 0) {
				log.Info("CleanerIntervalMinutes set to 0, cleaning service is disabled.");
				return;
			}

			// Converts minutes to milliseconds, e.g. 5 minutes gives 300000 ms between passes.
			var waitTimeMs = settings.CleanerIntervalMinutes * 60000;
			var maxAgeMinutes = settings.MaxAgeMinutes;
			// Megabytes to bytes using long arithmetic, e.g. 100 gives 104857600; a value of zero
			// or less turns off size-based eviction in Run.
			var maxDiskSize = settings.MaxDiskSizeMb * 1024L * 1024L;

			thread = new Thread(() => Run(baseDirectory, waitTimeMs, maxAgeMinutes, maxDiskSize));
			thread.Name = "Data Shelf Cleaner";
			// A background thread does not keep the process alive when the application exits.
			thread.IsBackground = true;
			thread.Priority = ThreadPriority.Normal;
			thread.Start();
		}

		/// <summary>
		/// Signal for the thread to stop.
		/// </summary>
		public void Dispose() {
			log.Debug("Shutting down shelf cleaning service.");
			// Start leaves thread null when it returns early, so there is nothing to signal.
			if (thread != null) {
				// Blocks while a pass is running, because Run holds this lock except inside
				// Monitor.Wait.
				lock (shutdownLock) {
					shutdown = true;
					Monitor.PulseAll(shutdownLock);
				}
			}
			log.Debug("Shelf cleaning service shutdown request sent.");
		}

		/// <summary>
		/// Adds to sizeOnDisk the DataSize of each kept entry; a deleted entry counts only when its
		/// data file could not be removed.
		/// </summary>
		private static void ProcessMetadataFile(string baseDirectory, string metadataFile, int maxAgeMinutes, ref long sizeOnDisk) {
			var now = DateTime.Now.Ticks;

			var lockFile = Path.Combine(baseDirectory,
				Path.GetFileNameWithoutExtension(metadataFile) + ".lck");

			FileStream lockFileStream;
			try {
				// An entry whose lock cannot be taken is skipped for this pass and its size is not
				// counted.
				if (!InternalIOUtilities.TryLock_WINDOWS_ONLY(lockFile, out lockFileStream)) {
					log.DebugFormat("Failed to lock '{0}'.", lockFile);
					return;
				}
			} catch (IOException e1) {
				log.Error(Localization.FormatInvariant("Failed to lock '{0}'.", lockFile), e1);
				return;
			} catch (UnauthorizedAccessException e2) {
				log.Error(Localization.FormatInvariant("Failed to lock file '{0}'.", lockFile), e2);
				return;
			}

			log.DebugFormat("Acquired lock '{0}'.", lockFile);

			// Disposing the lock stream releases the entry lock only after all deletions are done.
			using (var fs = lockFileStream) {
				ShelfEntryMetadata metadata = null;
				bool shouldDelete = false;
				try {
					log.DebugFormat("Trying to deserialize metadata file '{0}'.", metadataFile);
					metadata = ShelfEntryMetadata.Deserialize(File.ReadAllText(metadataFile));
				} catch (IOException e1) {
					log.Error(Localization.FormatInvariant("Failed to deserialize metadata file '{0}'.", metadataFile), e1);
					shouldDelete = true;
				} catch (UnauthorizedAccessException e2) {
					log.Error(Localization.FormatInvariant("Failed to deserialize metadata file '{0}'.", metadataFile), e2);
					shouldDelete = true;
				}

				// A null result from Deserialize is treated like a read failure and removes the
				// entry.
				if (metadata == null) {
					log.InfoFormat("Entry metadata failed to deserialize, removing metadata file '{0}'.", metadataFile);
					shouldDelete = true;
				}

				if (metadata != null && maxAgeMinutes > 0) {
					// With 60 minutes the lifespan is 36,000,000,000 ticks added to ValidityStart
					// and compared with DateTime.Now ticks; zero or less disables age expiry.
					var lifeSpan = new TimeSpan(0, maxAgeMinutes, 0).Ticks;
					var metadataExpires = metadata.ValidityStart + lifeSpan;
					if (metadataExpires < now) {
						log.DebugFormat("Metadata validity end {0} is earlier than current {1}, so removing data and metadata.", metadataExpires, now);
						shouldDelete = true;
					}
				}

				if (shouldDelete) {
					if (metadata != null) {
						log.DebugFormat("Trying to delete '{0}'", metadata.DataLocation);
						if (!InternalIOUtilities.TryDeleteFile(metadata.DataLocation)) {
							// the data is still on disk, so it counts towards the size
							sizeOnDisk += metadata.DataSize;
							log.DebugFormat("'{0}' was not deleted.", metadata.DataLocation);
						}
					}

					log.DebugFormat("Trying to delete '{0}'", metadataFile);
					// The metadata file is removed even when deleting the data file failed.
					if (!InternalIOUtilities.TryDeleteFile(metadataFile)) {
						log.DebugFormat("'{0}' was not deleted.", metadataFile);
					}
				} else {
					// Only reached with non-null metadata, since null metadata always sets
					// shouldDelete.
					sizeOnDisk += metadata.DataSize;
				}
			}
		}

		/// <summary>
		/// Used for size eviction; subtracts DataSize from sizeOnDisk only when the data file was
		/// actually deleted.
		/// </summary>
		private static void TryDeleteEntry(string baseDirectory, string metadataFile, ref long sizeOnDisk) {
			var lockFile = Path.Combine(baseDirectory,
				Path.GetFileNameWithoutExtension(metadataFile) + ".lck");

			FileStream lockFileStream;
			try {
				if (!InternalIOUtilities.TryLock_WINDOWS_ONLY(lockFile, out lockFileStream)) {
					log.DebugFormat("Failed to lock '{0}'.", lockFile);
					return;
				}
			} catch (IOException e1) {
				log.Error(Localization.FormatInvariant("Failed to lock '{0}'.", lockFile), e1);
				return;
			} catch (UnauthorizedAccessException e2) {
				log.Error(Localization.FormatInvariant("Failed to lock file '{0}'.", lockFile), e2);
				return;
			}

			log.DebugFormat("Acquired lock '{0}'.", lockFile);

			using (var fs = lockFileStream) {
				ShelfEntryMetadata metadata = null;
				try {
					log.DebugFormat("Trying to deserialize metadata file '{0}'.", metadataFile);
					metadata = ShelfEntryMetadata.Deserialize(File.ReadAllText(metadataFile));
				} catch (IOException e1) {
					log.Error(Localization.FormatInvariant("Failed to deserialize metadata file '{0}'.", metadataFile), e1);
				} catch (UnauthorizedAccessException e2) {
					log.Error(Localization.FormatInvariant("Failed to deserialize metadata file '{0}'.", metadataFile), e2);
				}

				if (metadata == null) {
					log.InfoFormat("Entry metadata failed to deserialize, removing metadata file '{0}'.", metadataFile);
				}

				if (metadata != null) {
					// It's preferable to delete the cache data file first so users don't experience failed loads for valid metadata.
					log.DebugFormat("Trying to delete '{0}'", metadata.DataLocation);
					// The data file goes before the metadata file, so valid metadata never points
					// at missing data.
					if (InternalIOUtilities.TryDeleteFile(metadata.DataLocation)) {
						// metadata.DataSize is set where metadata is constructed since it must exist.
						sizeOnDisk = sizeOnDisk - metadata.DataSize;
					} else {
						log.DebugFormat("'{0}' was not deleted.", metadata.DataLocation);
					}
				}

				log.DebugFormat("Trying to delete '{0}'", metadataFile);
				if (!InternalIOUtilities.TryDeleteFile(metadataFile)) {
					log.DebugFormat("'{0}' was not deleted.", metadataFile);
				}
			}
		}

		private void Run(string baseDirectory, int waitTimeMs, int maxAgeMinutes, long maxDiskSize) {
			log.InfoFormat("Starting shelf cleaning service with directory '{0}'.", baseDirectory);

			try {
				log.Debug("Deleting stale lock files.");
				// Removes lock files left from an earlier run; any lock still held by another
				// stream simply fails to delete.
				var lockFiles = Directory.EnumerateFiles(baseDirectory, "*.lck");
				foreach (var path in lockFiles) {
					if (InternalIOUtilities.TryDeleteFile(path)) {
						log.InfoFormat("Deleting stale lock file '{0}'.", path);
					}
				}
			}
			catch (IOException) {
				// ignore
			}
			catch (UnauthorizedAccessException) {
				// ignore
			}

			while (true) {
				log.Debug("Performing shelf cleaning.");
				lock (shutdownLock) {
					try {
						log.DebugFormat("Finding shelf metadata files in '{0}'.", baseDirectory);
						var shelfMetadataFiles = Directory.EnumerateFiles(baseDirectory, "*.ssmd");
						// The total is rebuilt from zero on every pass rather than adjusted
						// incrementally.
						long sizeOnDisk = 0L;
						foreach (var path in shelfMetadataFiles) {
							ProcessMetadataFile(baseDirectory, path, maxAgeMinutes, ref sizeOnDisk);
						}

						// Published before eviction so readers see a fresh total even if eviction
						// throws.
						ApproximateSizeOnDisk = sizeOnDisk;

						if (maxDiskSize > 0 && sizeOnDisk > maxDiskSize) {
							// Sorted by last access time, oldest first, so the least recently used
							// entries are evicted first.
							var dataFiles = Directory.EnumerateFiles(baseDirectory, "*.data")
								.Select(fname => new FileInfo(fname))
								.OrderBy(fInfo => fInfo.LastAccessTimeUtc);

							foreach (var dataFile in dataFiles) {
								// resolving to the corresponding metadata file relies on naming convention of paths
								var metadataFile = Path.Combine(baseDirectory, Path.GetFileNameWithoutExtension(dataFile.Name) + ".ssmd");
								TryDeleteEntry(baseDirectory, metadataFile, ref sizeOnDisk);
								// With a 100 MB limit and 130 MB tallied, evicting 20 MB and then
								// 15 MB leaves 95 MB, which stops the loop.
								if (sizeOnDisk < maxDiskSize) {
									break;
								}
							}

							ApproximateSizeOnDisk = sizeOnDisk;
						}
					} catch (IOException e1) {
						log.Error("Failed to enumerate files.", e1);
					} catch (UnauthorizedAccessException e2) {
						log.Error("Failed to enumerate files.", e2);
					}

					log.DebugFormat("Waiting for shutdown or retry for {0} ms.", waitTimeMs);
					// Returns on a pulse from Dispose or after the interval; the flag is checked
					// only afterwards, so a started pass always finishes.
					Monitor.Wait(shutdownLock, waitTimeMs);
					if (shutdown) {
						log.Info("Cleaning thread shutdown.");
						break;
					}
				}
			}
		}
	}
}
