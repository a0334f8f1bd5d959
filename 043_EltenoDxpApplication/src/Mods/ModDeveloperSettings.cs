using System;
using System.Collections.Generic;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Mods
{
	/// <summary>
	/// Holds the settings configured by the UI in the development server tab for each loaded mod visualization. 
	/// </summary>
	internal sealed class ModDeveloperSettings : Framework.Services.IDisposableService
	{
		/// <summary>
		/// Defines the development server URL to use by default.
		/// </summary>
		public const string DefaultDevelopmentSeverUrl = "http://127.0.0.1:8090/";

		/// <summary>
		/// Keyed by visual id. The settings exist only for the current document and are cleared
		/// whenever the document changes.
		/// </summary>
		private readonly Dictionary<Guid, Settings> modVisualizationToSettingsMap =
			new Dictionary<Guid, Settings>();

		private AnalysisApplication analysisApplication;
		private bool developerMode;

		/// <summary>
		/// Holds the developer mode.
		/// When developer mode is disabled, no visualization uses its development server any longer.
		/// </summary>
		public bool DeveloperMode
		{
			get => developerMode;
			set
			{
				// The change is measured before the field is written, so the event fires only on a
				// real change.
				bool hasChanged = developerMode != value;

				developerMode = value;

				// Turning developer mode off clears every visual's server flag even when the mode
				// was already off; the saved URLs are kept.
				if (!developerMode)
				{
					lock (modVisualizationToSettingsMap)
					{
						foreach (Settings settings in modVisualizationToSettingsMap.Values)
						{
							settings.UseDevelopmentServer = false;
						}
					}
				}

				if (hasChanged)
				{
					DeveloperModeChanged?.Invoke();
				}
			}
		}

		public event Action DeveloperModeChanged;

		/// <summary>
		/// Unsubscribes from document changes; calling it again does nothing.
		/// </summary>
		public void Dispose()
		{
			if (analysisApplication != null)
			{
				analysisApplication.DocumentChanged -= OnDocumentChanged;
				analysisApplication = null;
			}
		}

		/// <summary>
		/// Returns the a set of all mod ids configured to a development server.
		/// </summary>
		public HashSet<string> GetModsUsingDevelopmentServer(Document document)
		{
			var modIds = new HashSet<string>();

			lock (modVisualizationToSettingsMap)
			{
				// The lookup runs while the lock is held and walks every page for each flagged
				// entry.
				foreach (KeyValuePair<Guid, Settings> item in modVisualizationToSettingsMap)
				{
					if (item.Value.UseDevelopmentServer &&
						TryGetModVisualization(item.Key, out ModVisualization visualization) &&
						visualization.ModReference != null)
					{
						modIds.Add(visualization.ModReference.Id);
					}
				}
			}

			return modIds;

			// Stops at the first page holding the visual id; if that visual is not a mod
			// visualization, the result is false.
			bool TryGetModVisualization(Guid visualId, out ModVisualization modVisualization)
			{
				foreach (Page page in document.Pages)
				{
					if (page.Visuals.TryGetVisual(visualId, out Visual visual))
					{
						modVisualization = visual.As<ModVisualization>();
						return modVisualization != null;
					}
				}

				modVisualization = null;
				return false;
			}
		}

		/// <summary>
		/// Gets the settings for the provided visualization assuming visualization is a ModVisualization.
		/// </summary>
		public Settings GetOrCreateSettings(ModVisualization modVisualization)
		{
			var visual = Robustness.ValidateNotNull(modVisualization.Visual);
			lock (modVisualizationToSettingsMap)
			{
				if (!modVisualizationToSettingsMap.TryGetValue(visual.Id, out Settings settings))
				{
					settings = new Settings
					{
						DevelopmentServerUrl = DefaultDevelopmentSeverUrl,
						UseDevelopmentServer = false,
					};

					modVisualizationToSettingsMap.Add(visual.Id, settings);
				}

				return settings;
			}
		}

		/// <summary>
		/// May be called only once per instance; a second call throws.
		/// </summary>
		public void Initialize(AnalysisApplication analysisApplication)
		{
			if (this.analysisApplication != null)
			{
				throw ExceptionHelper.InvalidOperation("Already initialized", Array.Empty<object>());
			}

			this.analysisApplication = Robustness.ValidateNotNull(analysisApplication);
			this.analysisApplication.DocumentChanged += OnDocumentChanged;
		}

		/// <summary>
		/// Tries to get the settings for the provided visualization.
		/// </summary>
		public bool TryGetSettings(ModVisualization modVisualization, out Settings settings)
		{
			var visual = Robustness.ValidateNotNull(modVisualization.Visual);
			lock (modVisualizationToSettingsMap)
			{
				return modVisualizationToSettingsMap.TryGetValue(visual.Id, out settings);
			}
		}

		/// <summary>
		/// Any document change drops all per-visual settings, because visual ids belong to the
		/// previous document.
		/// </summary>
		private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
		{
			lock (modVisualizationToSettingsMap)
			{
				modVisualizationToSettingsMap.Clear();
			}
		}

		/// <summary>
		/// Represents the settings configured by the UI in the development server tab for a visualization.
		/// </summary>
		public class Settings
		{
			public string DevelopmentServerModId { get; set; }

			/// <summary>
			/// Holds the configured development server.
			/// </summary>
			public string DevelopmentServerUrl { get; set; }

			/// <summary>
			/// Holds whether to use the configured development server.
			/// </summary>
			public bool UseDevelopmentServer { get; set; }

			public event Action Disconnected;

			/// <summary>
			/// Raises Disconnected only when something was actually cleared, so calling it again
			/// does nothing.
			/// </summary>
			public void Disconnect()
			{
				bool hasChanged = UseDevelopmentServer || !string.IsNullOrEmpty(DevelopmentServerModId);
				UseDevelopmentServer = false;
				DevelopmentServerModId = null;
				if (hasChanged)
				{
					Disconnected?.Invoke();
				}
			}
		}
	}
}
