/*
 * Keeps an ordered list of visual factories, adds to it, and finds a factory by type identifier,
 * plot type or visual type. A registration that reuses an equal identifier is rejected, and
 * factories added through Register are also kept in a second list. The conversion and details
 * listings filter the full list by license and by visual type. Reads and writes are each gated by
 * the base registry's checks.
 */
namespace Elteno.Dxp.Application.Extension
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;

	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application.Visuals.Maps;
	using Elteno.Dxp.Application.Visuals.Miniatures;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.License;
	using Elteno.Dxp.Internal.Utilities;
	using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;

	internal sealed class VisualRegistry : ExtensionRegistry
	{
		public VisualRegistry()
		{
		}
		/// <summary>
		/// RegisterInternal runs first, so a duplicate throws before the factory reaches
		/// customFactories; factories added only through RegisterInternal never appear in
		/// CustomFactories.
		/// </summary>
		public void Register(VisualFactory factory)
		{
			this.ValidateModificationAllowed();
			this.RegisterInternal (factory);
			this.customFactories.Add (factory);
		}

		internal void RegisterInternal(VisualFactory factory)
		{
			Robustness.ValidateArgumentNotNull("factory", factory);
			this.ValidateModificationAllowed();

			// Because duplicates are refused here, each identifier has one factory, and
			// LookupFactory's first match is the only match.
			if (this.LookupFactory(factory.TypeId) != null)
			{
				throw new ArgumentException(Localization.Format("A factory with the TypeIdentifier \"{0}\" has already been registered.", factory.TypeId.Name), "factory");
			}

			this.factories.Add(factory);
		}

		/// <summary>
		/// Delegates to the factory's AutoConfigure; it throws rather than returns when no factory
		/// has the visual's identifier.
		/// </summary>
		internal void ConfigureVisual(VisualContent visual)
		{
			Robustness.ValidateArgumentNotNull("visual", visual);
			this.ValidateReadingAllowed();

			VisualFactory f = this.LookupFactory(visual.TypeId);
			if ( f == null )
			{
				throw new InvalidOperationException(Localization.Format("No factory with the TypeIdentifier \"{0}\" exists.", visual.TypeId.Name));
			}
			f.AutoConfigure(visual);
		}

		/// <summary>
		/// As an iterator, this body and its check run only once enumeration starts. A null
		/// licenseManager skips license filtering, so every otherwise eligible factory is listed.
		/// </summary>
		internal IEnumerable<VisualFactory> ListConversionTargets(VisualContent sourceVisual, LicenseManager licenseManager = null)
		{
			this.ValidateReadingAllowed();

			foreach (VisualFactory f in factories)
			{
				if (f.TypeId != sourceVisual.TypeId)
				{
					if (licenseManager == null || f.IsLicensed(licenseManager))
					{
						// Miniature and layer subtypes are excluded, while KpiVisualization and
						// MapChart are excluded only by exact type, so subclasses of them still
						// pass.
						if (typeof(Visualization).IsAssignableFrom(f.VisualType) && 
							!typeof(MiniatureVisualization).IsAssignableFrom(f.VisualType) && 
							!typeof(LayerVisualization).IsAssignableFrom(f.VisualType) && 
							typeof(KpiVisualization) != f.VisualType && 
							typeof(MapChart) != f.VisualType &&
							f.TypeId != VisualTypeIdentifiers.Mod)
						{
							yield return f;
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlike ListConversionTargets, a license is required, no source type is skipped, and
		/// KpiVisualization subclasses are excluded too.
		/// </summary>
		internal IEnumerable<VisualFactory> ListDetailsTargets(LicenseManager licenseManager)
		{
			foreach ( VisualFactory f in this.Factories )
			{
				if (f.IsLicensed(licenseManager) && 
					f.TypeId != VisualTypeIdentifiers.Mod && 
					typeof(Visualization).IsAssignableFrom(f.VisualType) && 
					!typeof(MiniatureVisualization).IsAssignableFrom(f.VisualType) && 
					!typeof(KpiVisualization).IsAssignableFrom(f.VisualType) && 
					!typeof(LayerVisualization).IsAssignableFrom(f.VisualType) && 
					typeof(MapChart) != f.VisualType)
				{
					yield return f;
				}
			}
		}

		internal VisualFactory LookupFactory(TypeIdentifier typeId)
		{
			Robustness.ValidateArgumentNotNull("typeId", typeId);
			this.ValidateReadingAllowed();

			foreach ( VisualFactory f in this.Factories )
			{
				if ( f.TypeId.Equals(typeId) )
				{
					return f;
				}
			}
			return null;
		}

		internal VisualFactory LookupFactory(Visuals.PlotType plotType)
		{
			this.ValidateReadingAllowed();
			return this.LookupFactory(VisualTypeIdentifiers.FromPlotType(plotType));
		}

		/// <summary>
		/// Compares exact types, so a subclass of a factory's VisualType returns null.
		/// </summary>
		internal VisualFactory LookupFactory(Type visualType)
		{
			Robustness.ValidateArgumentNotNull("visualType", visualType);
			this.ValidateReadingAllowed();

			foreach ( VisualFactory f in this.Factories )
			{
				if ( visualType == f.VisualType)
				{
					return f;
				}
			}
			return null;
		}

		internal IEnumerable<VisualFactory> Factories
		{
			get 
			{
				this.ValidateReadingAllowed();
				// The wrapper blocks changes through this property yet still reflects later
				// registrations.
				return new ReadOnlyCollection<VisualFactory>(this.factories);
			}
		}

		internal IEnumerable<VisualFactory> CustomFactories
		{
			get 
			{
				this.ValidateReadingAllowed();
				return new ReadOnlyCollection<VisualFactory>(this.customFactories);
			}
		}

		/// <summary>
		/// Holds every registered factory in registration order.
		/// </summary>
		private readonly List<VisualFactory> factories = new List<VisualFactory>();

		/// <summary>
		/// Holds only the factories added through Register.
		/// </summary>
		private readonly List<VisualFactory> customFactories = new List<VisualFactory>();
	}
}
