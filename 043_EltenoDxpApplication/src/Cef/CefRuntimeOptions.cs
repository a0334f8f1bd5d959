/*
 * Holds CEF runtime settings, most of them in a JSON bundle loaded lazily from
 * CefRuntimeOptions.json in the local settings directory, with an empty bundle when the file is
 * missing, unreadable or invalid. Each getter returns the stored value or a fixed default, so an
 * empty bundle means all defaults. SynchronizeWithPreferences copies changed preferences into the
 * bundle and saves it, and CefRuntimeService reads these values when it builds switches at runtime
 * start. GetAppDataPath picks and locks the cache folder.
 */
using System;
using System.IO;
using System.Security;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Cef;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Cef
{
	internal static class CefRuntimeOptions
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(CefRuntimeOptions));
		private const int DefaultExportRendererTimeoutMs = 10000;
		/// <summary>
		/// Stays null until the Store property first loads the settings file.
		/// </summary>
		private static JsonBundle store;
		private const string FileName = "CefRuntimeOptions.json";

		public static Action<string> DebugLogger { get; set; }

		/// <summary>
		/// Read-only, so this value can come only from the settings file.
		/// </summary>
		public static bool DisableD3D11
		{
			get
			{
				if(Store.TryGet<bool>(nameof(DisableD3D11), out var value))
				{
					return value;
				}
				return false;
			}
		}

		public static bool DisableHardwareAcceleration
		{
			get
			{
				if(Store.TryGet<bool>(nameof(DisableHardwareAcceleration), out var value))
				{
					return value;
				}
				return false;
			}
			set => Store[nameof(DisableHardwareAcceleration)] = value;
		}

		/// <summary>
		/// DisableRuntime and EnableHighDpiSupport are plain in-memory properties that are never
		/// read from or written to the settings file.
		/// </summary>
		public static bool DisableRuntime { get; set; }

		public static bool EnableHighDpiSupport { get; set; }

		public static int ExportRendererTimeoutMs
		{
			get
			{
				if(Store.TryGet<int>(nameof(ExportRendererTimeoutMs), out var value))
				{
					return value;
				}
				// A missing key gives 10000 ms; the setter stores an explicit value, and
				// SynchronizeWithPreferences removes the key to return to this default.
				return DefaultExportRendererTimeoutMs;
			}
			private set => Store[nameof(ExportRendererTimeoutMs)] = value;
		}

		public static bool IgnoreGpuBlacklist
		{
			get
			{
				if(Store.TryGet<bool>(nameof(IgnoreGpuBlacklist), out var value))
				{
					return value;
				}
				return false;
			}
			private set => Store[nameof(IgnoreGpuBlacklist)] = value;
		}

		public static string OffScreenDebugFolder
		{
			get
			{
				if(Store.TryGet<string>(nameof(OffScreenDebugFolder), out var value))
				{
					return value;
				}
				return null;
			}
		}

		public static int RemoteDebuggingPort
		{
			get
			{
				if(Store.TryGet<int>(nameof(RemoteDebuggingPort), out var value))
				{
					return value;
				}
				// Stays 0 when the key is absent; CefRuntimeService adds the remote-allow-origins
				// switch only for values above zero.
				return 0;
			}
		}

		public static bool SameSiteByDefaultCookies
		{
			get
			{
				if(Store.TryGet<bool>(nameof(SameSiteByDefaultCookies), out var value))
				{
					return value;
				}
				// Unlike the other flags this defaults to true, so the SameSite cookie features
				// stay enabled unless the file turns them off.
				return true;
			}
			private set => Store[nameof(SameSiteByDefaultCookies)] = value;
		}

		/// <summary>
		/// Loaded on the first read or write of any stored property.
		/// </summary>
		private static JsonBundle Store => store ?? (store = InitializeSettings());

		public static string GetAppDataPath(Disposables disposables)
		{
			// To support systems with roaming app data we write the cache to the local appdata folder.
			string cacheFolder = Path.Combine(ProductConstants.GetLocalApplicationBaseDirectory(), "CEF");
			// Local app data is tried first; exclusive access means the folder exists or could be
			// created and its lock file opened with no sharing.
			if(TryGetExclusiveAccess(cacheFolder))
			{
				Log.InfoFormat("Using local appdata as CEF root cache path: {0}", cacheFolder);
				return cacheFolder;
			}

			// If we could not write to local appdata we fall back to temp.
			// Since the caller cannot remove the root cache folder, we do it here (if possible)
			// when the application exits.
			var tempPath = InternalIOUtilities.InitSubTempDirectoryWithCleanup("CEF");
			if(TryGetExclusiveAccess(tempPath))
			{
				// The temp folder is deleted when the disposables are disposed, which
				// CefRuntimeService does after shutting the runtime down; an IOException during
				// deletion is only logged.
				disposables.Add(new DisposableAction(() =>
				{
					try
					{
						if(Directory.Exists(tempPath))
						{
							Log.InfoFormat("Removing CEF root cache folder: '{0}'", tempPath);
							Directory.Delete(tempPath, true);
						}
					}
					catch(IOException ex)
					{
						Log.WarnFormat("Failed to remove temp CEF root cache folder: {0}", ex);
					}
				}));
				Log.InfoFormat("Using temp as CEF root cache path: {0}", tempPath);
				return tempPath;
			}
			// Reached only when neither folder could be locked.
			throw ExceptionHelper.InvalidOperation("Failed determine CEF root cache path");

			bool TryGetExclusiveAccess(string path)
			{
				try
				{
					if(!Directory.Exists(path))
					{
						Directory.CreateDirectory(path);
					}
					// The open stream is the lock itself: it is kept in disposables rather than
					// closed here, so another process cannot open the same lock file until
					// disposal and falls back to the temp folder.
					FileStream f = File.Open(Path.Combine(path, "elteno.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
					disposables.Add(f);
					return true;
				}
				catch (IOException ex)
				{
					Log.Info("Could not get exclusive access to: " + path, ex);
				}
				catch (UnauthorizedAccessException ex)
				{
					Log.Info("Could not get exclusive access to: " + path, ex);
				}
				return false;
			}
		}

		public static void SynchronizeWithPreferences(CefPreferences preferences, NotificationService notificationService)
		{
			Robustness.ValidateArgumentNotNull(nameof(preferences), preferences);
			Robustness.ValidateArgumentNotNull(nameof(notificationService), notificationService);

			bool updated = false;

			// Each changed value is written into the in-memory store, and updated records whether
			// anything needs saving.
			if(DisableHardwareAcceleration != preferences.DisableHardwareAcceleration)
			{
				DisableHardwareAcceleration = preferences.DisableHardwareAcceleration;
				updated = true;
			}

			if(IgnoreGpuBlacklist != preferences.IgnoreGpuBlacklist)
			{
				IgnoreGpuBlacklist = preferences.IgnoreGpuBlacklist;
				updated = true;
			}

			// A value of -1 means use the default, and lower negatives are ignored. For example, a
			// stored 15000 with a preference of -1 removes the key so the getter returns 10000,
			// while a preference of 10000 with no key matches the getter and changes nothing.
			if(preferences.ExportRendererTimeoutMs > -1 &&
				preferences.ExportRendererTimeoutMs != ExportRendererTimeoutMs)
			{
				ExportRendererTimeoutMs = preferences.ExportRendererTimeoutMs;
				updated = true;
			}
			else if(preferences.ExportRendererTimeoutMs == -1 && ExportRendererTimeoutMs != DefaultExportRendererTimeoutMs)
			{
				Store.Remove(nameof(ExportRendererTimeoutMs));
				updated = true;
			}

			if(SameSiteByDefaultCookies != preferences.SameSiteByDefaultCookies)
			{
				SameSiteByDefaultCookies = preferences.SameSiteByDefaultCookies;
				updated = true;
			}

			if(updated)
			{
				// The restart notice appears only after a successful write; if the save fails, the
				// changed values stay in memory for this session only.
				if(Save())
				{
					notificationService.AddInformationNotification(
					Elteno.Dxp.Framework.Properties.Resources.CefRuntimeOptionsRestartRequired,
					Elteno.Dxp.Framework.Properties.Resources.CefRuntimeOptionsSettingsChanged);
				}
			}
		}

		private static JsonBundle InitializeSettings()
		{
			try
			{
				string settingsPath = ProductConstants.GetLocalApplicationSettingsDirectory();
				if(Directory.Exists(settingsPath))
				{
					string fullPath = Path.Combine(settingsPath, FileName);
					if(File.Exists(fullPath))
					{
						string json = File.ReadAllText(fullPath);
						// Invalid JSON, like a missing file, falls through to the empty default
						// bundle.
						if(JsonBundle.TryDeserialize(json, out var store))
						{
							Log.InfoFormat("Using the settings read from disk: {0}", json);
							return store;
						}
					}
				}
				else
				{
					Log.Warn("Could not read settings. The directory '{0}' does not exist.".Printf(settingsPath));
				}
			}
			catch(IOException ex)
			{
				Log.Warn("Could not read settings.", ex);
			}
			catch(UnauthorizedAccessException ex)
			{
				Log.Warn("Could not read settings.", ex);
			}
			catch(SecurityException ex)
			{
				Log.Warn("Could not read settings.", ex);
			}
			Log.Info("Using default settings");
			return new JsonBundle();
		}

		private static bool Save()
		{
			try
			{
				string settingsPath = ProductConstants.GetLocalApplicationSettingsDirectory();
				if(Directory.Exists(settingsPath))
				{
					string fullPath = Path.Combine(settingsPath, FileName);
					// Overwrites the file with the whole bundle; missing directories and I/O
					// errors are logged and make Save return false.
					File.WriteAllText(fullPath, Store.ToJson());
					return true;
				}
				else
				{
					Log.Warn("Could not write settings. The directory '{0}' does not exist.".Printf(settingsPath));
				}
			}
			catch(IOException ex)
			{
				Log.Warn("Could not write settings.", ex);
			}
			catch(UnauthorizedAccessException ex)
			{
				Log.Warn("Could not write settings.", ex);
			}
			catch(SecurityException ex)
			{
				Log.Warn("Could not write settings.", ex);
			}
			return false;
		}
	}
}
