/*
 * Chooses between the System.Drawing and Skia backends and hands out one factory per backend,
 * created on first use. The process-wide default is DefaultOverride when set, else the value read
 * once from settings. A thread can switch for a while through UseImplementation or ExecuteWith,
 * which set a thread-static factory and restore the previous one on dispose. Current returns that
 * thread's factory, else the default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Properties;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;

using log4net;

using SkiaFactory = Elteno.Dxp.Drawing.Skia.SkiaGraphicsFactory;
using SystemDrawingFactory = Elteno.Dxp.Drawing.SystemDrawing.SystemDrawingGraphicsFactory;

namespace Elteno.Dxp.Drawing
{
	internal sealed class GraphicsFactory
	{
		private static readonly Dictionary<GraphicsBackend, IGraphicsFactory> factoryInstances = new Dictionary<GraphicsBackend, IGraphicsFactory>();
		private static readonly ILog Log = LogManager.GetLogger(typeof(GraphicsFactory));
		/// <summary>
		/// Static initializers run in textual order, so Log, declared above, already exists when
		/// FromSettings logs. Settings are read only once, at type initialization.
		/// </summary>
		private static readonly GraphicsBackend settingsDefault = FromSettings();

		/// <summary>
		/// Set only by FactorySetter and visible only to this thread. Null means the thread uses
		/// Default.
		/// </summary>
		[ThreadStatic]
		private static IGraphicsFactory currentThreadFactory;
		/// <summary>
		/// Process-wide, unlike the thread-static field above.
		/// </summary>
		private static GraphicsBackend? defaultOverride;

		public static IGraphicsFactory Current => currentThreadFactory ?? Default;

		public static GraphicsBackend CurrentBackend => Current.Backend;

		public static IGraphicsFactory Default => GetOrCreateFactory(DefaultBackend);

		public static GraphicsBackend? DefaultOverride
		{
			get => defaultOverride;
			// An unsupported backend throws before assignment, which leaves the override
			// unchanged. Null removes the override and returns to the settings value.
			set
			{
				if (value != null)
				{
					ValidateBackendSupported(value.Value);
				}

				if (value != null)
				{
					Log.Info($"Overriding default graphics backend, now using '{value}'");
				}
				else
				{
					Log.Info($"No longer overriding default graphics backend, now using '{settingsDefault}' from app.config");
				}

				defaultOverride = value;
			}
		}

		public static bool IsRunningWindowsSystemDrawing =>
			RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && IsRunning(GraphicsBackend.SystemDrawing);

		/// <summary>
		/// True where System.Drawing draws through libgdiplus, that is System.Drawing away from Windows.
		/// </summary>
		public static bool IsRunningLibGdiPlus =>
			!RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && IsRunning(GraphicsBackend.SystemDrawing);

		/// <summary>
		/// Depends only on the operating system, not on which backend is running.
		/// </summary>
		public static bool SupportsMetaFiles => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

		private static GraphicsBackend DefaultBackend => DefaultOverride ?? settingsDefault;

		/// <summary>
		/// A null buffer gives an empty stream.
		/// </summary>
		public static Stream CreateMemoryStream(byte[] buffer = null) =>
			buffer == null ? new ChunkedMemoryStream() : new ChunkedMemoryStream(buffer);

		/// <summary>
		/// The using block restores the previous factory whether the action returns or throws.
		/// </summary>
		public static void ExecuteWith(GraphicsBackend impl,
			[InstantHandle] Action action)
		{
			using (UseImplementation(impl))
			{
				action();
			}
		}

		public static TResult ExecuteWith<TResult>(GraphicsBackend impl,
			[InstantHandle] Func<TResult> func)
		{
			using (UseImplementation(impl))
			{
				return func();
			}
		}

		public static bool IsBackendSupported(GraphicsBackend impl)
		{
			// Any value other than the two known backends is unsupported, so validation throws for
			// it.
			return impl switch
			{
				// Mono provides System.Drawing on every platform (through libgdiplus).
				GraphicsBackend.SystemDrawing when Type.GetType("Mono.Runtime") != null => true,
				GraphicsBackend.SystemDrawing => RuntimeInformation.IsOSPlatform(OSPlatform.Windows),
				GraphicsBackend.Skia => true,
				_ => false
			};
		}

		public static bool IsRunning(GraphicsBackend backend) => CurrentBackend == backend;

		/// <summary>
		/// Reads the current thread's backend, which a scope may have switched, but sets the
		/// process-wide override. Example: on Linux outside Mono, toggling from Skia asks for
		/// System.Drawing, which the setter rejects with InvalidOperationException.
		/// </summary>
		public static GraphicsBackend ToggleBackend()
		{
			var newBackend = IsRunning(GraphicsBackend.SystemDrawing)
				? GraphicsBackend.Skia
				: GraphicsBackend.SystemDrawing;

			DefaultOverride = newBackend;
			return newBackend;
		}

		public static IDisposable UseCurrentImplementation() => UseImplementation(CurrentBackend);

		/// <summary>
		/// Uses the backend that created the object, so work on that object runs with the matching
		/// factory.
		/// </summary>
		public static IDisposable UseImplementation(IGraphicsBackendAware impl) =>
			new FactorySetter(GetOrCreateFactory(impl.ImplBackend));

		public static IDisposable UseImplementation(GraphicsBackend impl) =>
			new FactorySetter(GetOrCreateFactory(impl));

		public static void ValidateBackendSupported(GraphicsBackend impl)
		{
			if (!IsBackendSupported(impl))
			{
				var msg =
					$"{impl} is not supported on '{RuntimeInformation.FrameworkDescription} {RuntimeInformation.OSDescription}'";
				Log.Error(msg);
				throw new InvalidOperationException(msg);
			}
		}

		public static void ValidateSystemDrawingSupported() => ValidateBackendSupported(GraphicsBackend.SystemDrawing);

		/// <summary>
		/// Linux always gets Skia, whatever the setting says. Elsewhere the setting is parsed
		/// ignoring case, and a value that does not parse falls back to Skia.
		/// </summary>
		private static GraphicsBackend FromSettings()
		{
			// Running on Linux. System.Drawing is not supported.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{
				Log.Info("Running Skia. Skia is the only supported backend on Linux");
				return GraphicsBackend.Skia;
			}

			// Use setting, falling back to Skia
			var settingsDefault = Settings.Default.DefaultGraphicsBackend;
			if (Enum.TryParse(settingsDefault, true, out GraphicsBackend graphicsBackend))
			{
				Log.Info($"Using backend specified in app.config: '{graphicsBackend}'");
			}
			else
			{
				graphicsBackend = GraphicsBackend.Skia;
				Log.Info(
					$"The value '{settingsDefault}' in app.config is not a valid backend. Falling back to: '{graphicsBackend}'");
			}

			return graphicsBackend;
		}

		private static IGraphicsFactory GetOrCreateFactory(GraphicsBackend impl)
		{
			// Validation comes first, so an unsupported backend throws InvalidOperationException
			// before any factory is built or cached.
			ValidateBackendSupported(impl);

			if (!factoryInstances.TryGetValue(impl, out var instance))
			{
				instance = impl switch
				{
					GraphicsBackend.SystemDrawing => new SystemDrawingFactory(),
					GraphicsBackend.Skia => new SkiaFactory(),
					_ => throw new ArgumentOutOfRangeException(nameof(impl), impl, null)
				};

				factoryInstances[impl] = instance;
			}

			return instance;
		}

		/// <summary>
		/// Scopes nest as a stack and must be disposed in reverse order. Example: open A and then
		/// B, then dispose A first. The thread returns to the factory in use before A, and
		/// disposing B afterwards switches it back to A.
		/// </summary>
		private class FactorySetter : IDisposable
		{
			private readonly IGraphicsFactory previousFactory;

			public FactorySetter(IGraphicsFactory factory)
			{
				previousFactory = currentThreadFactory;
				currentThreadFactory = factory;
			}

			public void Dispose() => currentThreadFactory = previousFactory;
		}
	}
}
