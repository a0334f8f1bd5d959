/*
 * Starts the shared CEF runtime when the first service instance is created and shuts it down when
 * the last one is disposed, using a static reference count guarded by one lock. A count of -1
 * marks a failed start, after which construction and disposal leave the runtime alone and
 * ValidateRunning reports false. Once shut down, the runtime cannot be started again in this
 * process.
 */
using System;
using Elteno.Dxp.Internal;
using log4net;
using Elteno.Dxp.Cef;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Cef
{
	[DoNotUseOutsideAssembly]
	internal sealed class CefRuntimeService : IDisposableService
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(CefRuntimeService));
		private static readonly object runtimeLock = new object();
		/// <summary>
		/// Counts live instances while the runtime runs; it is -1 after a failed initialization.
		/// </summary>
		private static int instanceCount = 0;
		private static bool shutdown = false;

		private bool disposed;
		private DisposeTracker disposeTracker = DisposeTrackerLog<CefRuntimeService>.CreateDisposeTracker();
		private readonly Disposables disposables = new Disposables();

		public CefRuntimeService()
		{
			if(CefRuntimeOptions.DisableRuntime)
			{
				return;
			}
			lock(runtimeLock)
			{
				if(shutdown)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to start the CEF runtime after it has been shutdown");
				}
				if(instanceCount < 0)
				{
					return;
				}
				// Only the instance that takes the count from 0 to 1 initializes the runtime;
				// later ones just add to the count.
				if(++instanceCount > 1)
				{
					return;
				}
				Logger.Info("Initializing CEF runtime");
				InitializeRuntimeOptions(disposables);
				if(!Runtime.Initialize())
				{
					// The -1 marker makes later constructors and Dispose calls skip the runtime
					// entirely.
					instanceCount = -1;
					Logger.Error("Failed to initialize CEF runtime");
				}
			}
		}

		public static bool ValidateRunning()
		{
			lock(runtimeLock)
			{
				return instanceCount > 0;
			}
		}

		public void Dispose()
		{
			lock(runtimeLock)
			{
				// The per-instance flag turns a second Dispose into a no-op, so the count is never
				// decremented twice for one instance.
				if(disposed)
				{
					return;
				}
				DisposeTracker.DisposeAndClear(ref disposeTracker);
				disposed = true;

				if(instanceCount < 0)
				{
					return;
				}
				if(--instanceCount > 0)
				{
					return;
				}
				try
				{
					Logger.Info("Shutting down CEF runtime");
					Runtime.ShutDown(false);
					disposables.Dispose(); // We do this before leaking CEF to make sure all files locks are removed
				}
				catch(InvalidOperationException ex)
				{
					Logger.Error("Failed to shutdown gracefully", ex);
				}
				finally
				{
					// Set in finally so that even a failed shutdown blocks any later start.
					shutdown = true;
				}
			}
		}

		private static void InitializeRuntimeOptions(Disposables disposables)
		{
			if(CefRuntimeOptions.DisableHardwareAcceleration)
			{
				RuntimeOptions.CommandLineSwitches.Add("--disable-gpu");
			}

			if(CefRuntimeOptions.IgnoreGpuBlacklist)
			{
				RuntimeOptions.CommandLineSwitches.Add("--ignore-gpu-blacklist");
			}

			if(CefRuntimeOptions.DisableD3D11)
			{
				RuntimeOptions.CommandLineSwitches.Add("--disable-d3d11");
			}

			if(!CefRuntimeOptions.EnableHighDpiSupport)
			{
				RuntimeOptions.CommandLineSwitches.Add("--force-device-scale-factor", "1");
			}

			// Added on every start, whatever the settings.
			RuntimeOptions.CommandLineSwitches.Add("--force-color-profile", "srgb");

			if(!CefRuntimeOptions.SameSiteByDefaultCookies)
			{
				RuntimeOptions.CommandLineSwitches.Add("--disable-features", "SameSiteByDefaultCookies,CookiesWithoutSameSiteMustBeSecure");
			}

			if(CefRuntimeOptions.RemoteDebuggingPort > 0)
			{
				RuntimeOptions.CommandLineSwitches.Add("--remote-allow-origins", $"http://localhost:{CefRuntimeOptions.RemoteDebuggingPort}");
			}

			RuntimeOptions.RemoteDebuggingPort = CefRuntimeOptions.RemoteDebuggingPort;
			RuntimeOptions.OffScreenDebugFolder = CefRuntimeOptions.OffScreenDebugFolder; 
			RuntimeOptions.SetDebugLogger(CefRuntimeOptions.DebugLogger);
			// The cache-folder lock and the temp cleanup are registered with this instance's
			// disposables, which are released after Runtime.ShutDown.
			RuntimeOptions.AppDataPath = CefRuntimeOptions.GetAppDataPath(disposables);

			if(System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
			{
				RuntimeOptions.EnableDevShmUsage = false;
			}
		}
	}
}
