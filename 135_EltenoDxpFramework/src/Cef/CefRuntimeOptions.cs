using System;
using System.IO;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Framework.Cef {
	/// <summary>
	/// Holds CEF runtime options.
	/// </summary>
	[FriendVisible(true)]
	internal static class CefRuntimeOptions
	{
		/// <summary>
		/// Used when the key is absent, and as the target value when preferences ask for the
		/// default.
		/// </summary>
		private const int DefaultExportRendererTimeoutMs = 10000;

		private const string FileName = "CefRuntimeOptions.json";

		private static JsonBundle store;

		private static readonly ILog Log = LogManager.GetLogger(typeof(CefRuntimeOptions));

		/// <summary>
		/// Gets a value indicating whether to disable D3D11.
		/// </summary>
		public static bool DisableD3D11
		{
			// Read-only here; only a value already present in the JSON file can enable it.
			get
			{
				if (Store.TryGet("DisableD3D11", out bool value))
				{
					return value;
				}

				return false;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to disable hardware acceleration for the browsers.
		/// </summary>
		public static bool DisableHardwareAcceleration
		{
			get
			{
				if (Store.TryGet("DisableHardwareAcceleration", out bool value))
				{
					return value;
				}

				return false;
			}

			set
			{
				Store["DisableHardwareAcceleration"] = value;
			}
		}

		/// <summary>
		/// Gets the timeout of the export renderer in milliseconds.
		/// </summary>
		public static int ExportRendererTimeoutMs
		{
			get
			{
				if (Store.TryGet<int>("ExportRendererTimeoutMs", out int value))
				{
					return value;
				}

				return DefaultExportRendererTimeoutMs;
			}

			private set
			{
				Store["ExportRendererTimeoutMs"] = value;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether to ignore GPU blacklisting and always use GPU.
		/// Note that setting this to true could lead to instabilities.
		/// </summary>
		public static bool IgnoreGpuBlacklist
		{
			get
			{
				if (Store.TryGet<bool>("IgnoreGpuBlacklist", out bool result))
				{
					return result;
				}

				return false;
			}

			private set
			{
				Store["IgnoreGpuBlacklist"] = value;
			}
		}
		
		/// <summary>
		/// Gets the off screen debug folder.
		/// </summary>
		public static string OffScreenDebugFolder
		{
			get
			{
				if (Store.TryGet<string>("OffScreenDebugFolder", out string result))
				{
					return result;
				}

				// null is returned when no folder is configured.
				return null;
			}
		}

		/// <summary>
		/// Gets the port to use if remote debugging is wanted.
		/// </summary>
		public static int RemoteDebuggingPort
		{
			get
			{
				if (Store.TryGet("RemoteDebuggingPort", out int port))
				{
					return port;
				}

				// 0 is returned when no port is configured.
				return 0;
			}
		}

		private static JsonBundle Store
		{
			get
			{
				// Loaded lazily on first access and cached for the process lifetime, so later
				// edits to the file are not seen. The null check is not synchronized, so
				// concurrent first access may read the file twice.
				return store ?? (store = InitializeSettings());
			}
		}

		/// <summary>
		/// Gets the path of the CEF AppData folder (UserDataPath).
		/// </summary>
		/// <returns>The path to the folder.</returns>
		public static string GetAppDataPath()
		{
			return Path.Combine(ProductConstants.GetLocalApplicationBaseDirectory(), "CEF");
		}
		
		/// <summary>
		/// Synchronizes the CEF runtime options with the specified preferences settings.
		/// </summary>
		/// <param name="preferences">The preferences.</param>
		/// <param name="notificationService">The notification service.</param>
		public static void SynchronizeWithPreferences(CefPreferences preferences, NotificationService notificationService)
		{
			Robustness.ValidateArgumentNotNull("preferences", preferences);
			Robustness.ValidateArgumentNotNull("notificationService", notificationService);

			// Set when any option changed, so Save runs at most once per call.
			bool isSynchronized = false;
			if (DisableHardwareAcceleration != preferences.DisableHardwareAcceleration)
			{
				DisableHardwareAcceleration = preferences.DisableHardwareAcceleration;
				isSynchronized = true;
			}
			
			if (IgnoreGpuBlacklist != preferences.IgnoreGpuBlacklist)
			{
				IgnoreGpuBlacklist = preferences.IgnoreGpuBlacklist;
				isSynchronized = true;
			}
			
			// A preference of -1 means "use the default"; any other negative value is ignored. The
			// current value is compared through the getter, so a missing key reads as 10000 and
			// setting 10000 explicitly still writes the key.
			if (preferences.ExportRendererTimeoutMs > -1 && preferences.ExportRendererTimeoutMs != ExportRendererTimeoutMs)
			{
				ExportRendererTimeoutMs = preferences.ExportRendererTimeoutMs;
				isSynchronized = true;
			}
			else if (preferences.ExportRendererTimeoutMs == -1 && ExportRendererTimeoutMs != DefaultExportRendererTimeoutMs)
			{
				Store.Remove("ExportRendererTimeoutMs");
				isSynchronized = true;
			}

			if (isSynchronized)
			{
				// The restart notice is shown only when the file was actually written; on a failed
				// save the in-memory store still holds the new values for this session.
				if (Save())
				{
					notificationService.AddInformationNotification(Resources.CefRuntimeOptionsRestartRequired, Resources.CefRuntimeOptionsSettingsChanged, null);
				}
			}
		}

		/// <summary>
		/// Never throws for the handled I/O and security exceptions; any failure yields an empty
		/// bundle, so every getter returns its default.
		/// </summary>
		private static JsonBundle InitializeSettings()
		{
			try
			{
				// The Application Settings directory
				string dir = ProductConstants.GetLocalApplicationSettingsDirectory();
				if (Directory.Exists(dir))
				{
					// The AppSettings directory exists...
					string path = Path.Combine(dir, FileName);
					if (File.Exists(path))
					{
						// ... and the settings file exists.
						string json = File.ReadAllText(path);
						JsonBundle bundle;
						// A file that fails to deserialize falls through to an empty bundle, and
						// the next Save overwrites it.
						if (JsonBundle.TryDeserialize(json, out bundle) == true)
						{
							Log.InfoFormat("Using the settings read from disk: {0}", json);
							return bundle;
						}
					}
				}
				else
				{
					Log.Warn("Could not read settings. The directory '{0}' does not exist.".Printf(dir));
				}
			}
			catch (IOException e)
			{
				Log.Warn("Could not read settings.", e);
			}
			catch (UnauthorizedAccessException e)
			{
				Log.Warn("Could not read settings.", e);
			}
			catch (System.Security.SecurityException e)
			{
				Log.Warn("Could not read settings.", e);
			}

			Log.Info("Using default settings");
			return new JsonBundle();
		}
		
		private static bool Save()
		{
			try
			{
				string dir = ProductConstants.GetLocalApplicationSettingsDirectory();
				// The settings directory is never created here; if it is missing, nothing is
				// written and false is returned.
				if (Directory.Exists(dir))
				{
					File.WriteAllText(Path.Combine(dir, FileName), Store.ToJson());

					return true;
				}

				Log.Warn("Could not write settings. The directory '{0}' does not exist.".Printf(dir));
			}
			catch (IOException e)
			{
				Log.Warn("Could not write settings.", e);
			}
			catch (UnauthorizedAccessException e)
			{
				Log.Warn("Could not write settings.", e);
			}
			catch (System.Security.SecurityException e)
			{
				Log.Warn("Could not write settings.", e);
			}

			return false;
		}
	}
}
