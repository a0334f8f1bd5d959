/*
 * Holds the Visualization category of user preferences, where each setting is a PreferenceProperty
 * field registered with the PreferenceBase base through AddPreference. The constructor runs Init,
 * which creates every property with a persisted name, a version string, Server persistence scope,
 * a usage kind, a default and, for some, lower and upper bounds. The properties further down read
 * and write the Value of those fields, and each font is exposed as FontInfo, FontMetadata, a
 * cached SfFont and an obsolete System.Drawing.Font. SynchronizeDefaultPreferences can later
 * replace the defaults of the two color scheme preferences with names from a
 * PreferenceObjectService, falling back to resource names.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// User preferences for Visualization panel.
	/// </summary>
	[ApiVersion("3.0.0")]
	[PersistenceVersion(13, 0)]
	public sealed class VisualizationPreferences : PreferenceBase
	{
		#region Initialize members

		/// <summary>
		/// Every field below stays null until Init assigns it the value returned by AddPreference.
		/// Any accessor in this class reads one of these fields without a null check, so Init has
		/// to run before that accessor is used.
		/// </summary>
		PreferenceProperty<bool> defaultAntiAlias;
		PreferenceProperty<bool> hardwareAcceleration;
		PreferenceProperty<string> initialVisualization;
		PreferenceProperty<bool> filterPanelVisible;
		PreferenceProperty<bool> detailsOnDemandVisible;
		PreferenceProperty<bool> visualizationTitlesVisible;
		PreferenceProperty<bool> visualizationDescriptionsVisible;
		PreferenceProperty<bool> coverPageVisible;
		PreferenceProperty<bool> numberedTabTitles;
		PreferenceProperty<PreferencesPageNavigationMode> pageNavigationMode;
		PreferenceProperty<Color> markedColor;
		PreferenceProperty<Color> fixedColor;
		PreferenceProperty<string> categoricalColorScheme;
		PreferenceProperty<string> continuousColorScheme;
		PreferenceProperty<TooltipFormat> tooltipFormat;
		PreferenceProperty<FontInfo> trellisLabelFont;
		PreferenceProperty<FontInfo> scaleLabelFont;
		PreferenceProperty<FontInfo> otherLabelFont;
		PreferenceProperty<FontInfo> legendFont;
		PreferenceProperty<FontInfo> linesAndCurvesFont;
		PreferenceProperty<AxesZoom> axesZoom;
		PreferenceProperty<FontInfo> axisTitleFont;
		PreferenceProperty<FontInfo> axisTitleScatterPlot3DFont;
		PreferenceProperty<bool> gridlinesVisible;
		PreferenceProperty<string> tooltipStyle;
		PreferenceProperty<FontInfo> descriptionFont;
		PreferenceProperty<FontInfo> limitingMarkingsEmptyMessageFont;
		PreferenceProperty<bool> autoHideTableScrollbars;
		PreferenceProperty<LimitingMarkingsEmptyBehavior> limitingMarkingsEmptyBehavior;
		PreferenceProperty<string> limitingMarkingsEmptyMessage;
		PreferenceProperty<bool> useDarkTheme;
		PreferenceProperty<bool> onTopNavPosition;
		PreferenceProperty<bool> onTopStatusPosition;
		PreferenceProperty<string> preferredAggregationMethodForNumericColumns;
		PreferenceProperty<int> defaultDynamicLayoutWidth;
		PreferenceProperty<int> maxValuesPerLegendItem;
		PreferenceProperty<bool> useDefaultValueForMaxValuesPerLegendItem;
		PreferenceProperty<bool> referenceLineColumnPropertyCompatibilityMode;

		/// <summary>
		/// Persisted name of the initial visualization preference. It is internal, so other code
		/// can use the same key that Init registers.
		/// </summary>
		internal const string InitialVisualizationPreferenceName = "DefaultInitialVisualization";

		internal static PreferenceIds.PublicId InitialVisualizationNone
		{
			// Builds a new PublicId from a fixed public string on each read. Its Id string is the
			// stored default of initialVisualization, so callers can compare against this value to
			// detect the unset choice.
			get { return PreferenceIds.PublicId.FromPublicString("Elteno.NoInitialVisualization"); }
		}

		[DoNotUseOutsideAssembly]
		internal VisualizationPreferences()
		{
			// Init must run here because every accessor dereferences a field that Init fills.
			Init();
		}

		/// <summary>
		/// Registers the preferences in a fixed order, one call per field. Each call passes name,
		/// version string, scope, usage and default, and some also pass bounds. The stored name,
		/// not the field name, is what identifies a value, so renaming a string here changes which
		/// stored value is read.
		/// </summary>
		private void Init()
		{
			defaultAntiAlias = AddPreference(new PreferenceProperty<bool>("DefaultAntiAlias", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			hardwareAcceleration = AddPreference(new PreferenceProperty<bool>("HardwareAcceleration", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			// The default is the Id string of InitialVisualizationNone, not the PublicId itself,
			// because the preference stores a string. The InitialVisualization accessor converts
			// in both directions.
			initialVisualization = AddPreference(new PreferenceProperty<string>(InitialVisualizationPreferenceName, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, InitialVisualizationNone.Id));
			filterPanelVisible = AddPreference(new PreferenceProperty<bool>("FilterPanelVisible", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			detailsOnDemandVisible = AddPreference(new PreferenceProperty<bool>("DetailsOnDemandVisible", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			visualizationTitlesVisible = AddPreference(new PreferenceProperty<bool>("VisualizationTitlesVisible", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			visualizationDescriptionsVisible = AddPreference(new PreferenceProperty<bool>("VisualizationDescriptionsVisible", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			coverPageVisible = AddPreference(new PreferenceProperty<bool>("CoverPageVisible", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			numberedTabTitles = AddPreference(new PreferenceProperty<bool>("NumberedTabTitles", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			pageNavigationMode = AddPreference(new PreferenceProperty<PreferencesPageNavigationMode>("PageNavigationMode", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, PreferencesPageNavigationMode.TitledTabs));
			// The marked color defaults to the first entry of MarkingPaletteColors, and the fixed
			// color defaults to ColorPalette.DefaultColor. Both carry version "3.0" while most
			// other preferences here carry "1.0" or "2.0".
			markedColor = AddPreference(new PreferenceProperty<Color>("MarkedColor", "3.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, ColorPalette.MarkingPaletteColors[0]));
			fixedColor = AddPreference(new PreferenceProperty<Color>("FixedColor", "3.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, ColorPalette.DefaultColor));
			// The categorical and continuous schemes are NotEditable preferences. Their defaults come
			// from resources at first and may later be replaced by SynchronizeDefaultPreferences.
			categoricalColorScheme = AddPreference(new PreferenceProperty<string>("CategoricalColorScheme", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, Resources.DefaultCategoricalSchemeName));
			continuousColorScheme = AddPreference(new PreferenceProperty<string>("ContinuousColorScheme", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, Resources.DefaultSchemeName));
            // The default comes from TooltipFormat.ValueNames, reached through the UserPreferences
            // namespace.
            tooltipFormat = AddPreference(new PreferenceProperty<TooltipFormat>("TooltipFormat", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, UserPreferences.TooltipFormat.ValueNames));
			// Each font preference gets its own new FontInfo as default, so no two preferences
			// share one default instance.
			trellisLabelFont = AddPreference(new PreferenceProperty<FontInfo>("TrellisLabelFont", "2.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new FontInfo()));
			scaleLabelFont = AddPreference(new PreferenceProperty<FontInfo>("ScaleLabelFont", "2.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new FontInfo()));
			otherLabelFont = AddPreference(new PreferenceProperty<FontInfo>("OtherLabelFont", "2.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new FontInfo()));
			legendFont = AddPreference(new PreferenceProperty<FontInfo>("LegendFont", "2.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new FontInfo()));
			linesAndCurvesFont = AddPreference(new PreferenceProperty<FontInfo>("LinesAndCurvesFont", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new FontInfo()));
			axesZoom = AddPreference(new PreferenceProperty<AxesZoom>("AxesZoom", "2.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, AxesZoom.Automatic));
			axisTitleFont = AddPreference(new PreferenceProperty<FontInfo>("AxisTitleFont", "2.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new FontInfo()));
            axisTitleScatterPlot3DFont = AddPreference(new PreferenceProperty<FontInfo>("AxisTitleScatterPlot3DFont", "2.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new FontInfo()));
			gridlinesVisible = AddPreference(new PreferenceProperty<bool>("GridlinesVisible", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			// The style type is named with its full namespace because inside this class the simple
			// name TooltipStyle binds to the string property declared below, not to the style
			// class.
			tooltipStyle = AddPreference(new PreferenceProperty<string>("TooltipStyle", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, Elteno.Dxp.Framework.Styles.TooltipStyle.GetDefaultStyleName()));
			descriptionFont = AddPreference(new PreferenceProperty<FontInfo>("DescriptionFont", "2.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new FontInfo()));
			autoHideTableScrollbars = AddPreference(new PreferenceProperty<bool>("AutoHideTableScrollbars", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			limitingMarkingsEmptyMessageFont = AddPreference(new PreferenceProperty<FontInfo>("LimitingMarkingsEmptyMessageFont", "2.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new FontInfo()));
			// The default is ShowAll; the two values after it bound the range
			// from the first to the last value of the enum.
			limitingMarkingsEmptyBehavior = AddPreference(new PreferenceProperty<LimitingMarkingsEmptyBehavior>("LimitingMarkingsEmptyBehavior", "1.1", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, LimitingMarkingsEmptyBehavior.ShowAll, LimitingMarkingsEmptyBehavior.ShowAll, LimitingMarkingsEmptyBehavior.ShowMessage));
			limitingMarkingsEmptyMessage = AddPreference(new PreferenceProperty<string>("LimitingMarkingsEmptyMessage", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, Resources.DefaultLimitingMarkingsEmptyMessage));
			useDarkTheme = AddPreference(new PreferenceProperty<bool>("UseDarkTheme", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			// The field and its accessor say DefaultDynamicLayoutWidth, but the value is stored
			// under "DefaultMobileLayoutWidth", with a default of 600.
			defaultDynamicLayoutWidth = AddPreference(new PreferenceProperty<int>("DefaultMobileLayoutWidth", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 600));
			// The default is string.Empty, which matches the public setter below: it resets this
			// preference whenever it is given null or an empty string.
			preferredAggregationMethodForNumericColumns = AddPreference(new PreferenceProperty<string>("PreferredAggregationMethodForNumericColumns", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, string.Empty));
			// NavOnTop and StatusOnTop are stored under "ShowPageNavigationAtTheTop" and
			// "ShowStatusBarAtTheTop". Both default to false.
			onTopNavPosition = AddPreference(new PreferenceProperty<bool>("ShowPageNavigationAtTheTop", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			onTopStatusPosition = AddPreference(new PreferenceProperty<bool>("ShowStatusBarAtTheTop", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			// The default is 50, followed by the bounds 1 and 250, in the same default, minimum,
			// maximum order as the LimitingMarkingsEmptyBehavior call above.
			maxValuesPerLegendItem = AddPreference(new PreferenceProperty<int>("MaxValuesPerLegendItem", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 50, 1, 250));
			// This is a NotEditable flag that sits beside MaxValuesPerLegendItem. It records whether
			// the legend limit is the default value or a custom one.
			useDefaultValueForMaxValuesPerLegendItem = AddPreference(new PreferenceProperty<bool>("UseDefaultValueForMaxValuesPerLegendItem", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, true));
			// A single-user flag that defaults to false. This class only stores it and reads it
			// back.
			referenceLineColumnPropertyCompatibilityMode = AddPreference(new PreferenceProperty<bool>("ReferenceLineColumnPropertyCompatibilityMode", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
		}

		#endregion

		/// <summary>
		/// Synchronize the default value for some preferences with the default value setup for the server.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void SynchronizeDefaultPreferences(PreferenceObjectService preferenceObjectService)
		{
			// Only the defaults change here, not any user-set value. Passing a null service sets
			// both defaults back to the resource names through the fallbacks below. The two
			// assignments do not depend on each other, so their order does not matter.
			continuousColorScheme.DefaultValue = GetDefaultContinuousColorSchemeName(preferenceObjectService);
			categoricalColorScheme.DefaultValue = GetDefaultCategoricalColorSchemeName(preferenceObjectService);
		}

		/// <summary>
		/// Returns the server's default categorical scheme name only when the service exists and
		/// reports a non-null, non-empty name. Otherwise it returns the resource default. For
		/// example, a service that reports no name gives Resources.DefaultCategoricalSchemeName.
		/// </summary>
		private static string GetDefaultCategoricalColorSchemeName(PreferenceObjectService preferenceObjectService)
		{
			if (preferenceObjectService != null)
			{
				// The type argument and the "CategoricalColorSchemes" key together choose which
				// set of server objects is asked for its default.
				string defaultSchemeName = preferenceObjectService.GetDefaultObjectName<CategoricalColorScheme>("CategoricalColorSchemes");
				if (!string.IsNullOrEmpty(defaultSchemeName))
				{
					return defaultSchemeName;
				}
			}

			return Resources.DefaultCategoricalSchemeName;
		}

		/// <summary>
		/// Same fallback as the categorical version, but it asks for ContinuousColorScheme objects
		/// under "ContinuousColorSchemes" and falls back to Resources.DefaultSchemeName.
		/// </summary>
		private static string GetDefaultContinuousColorSchemeName(PreferenceObjectService preferenceObjectService)
		{
			if (preferenceObjectService != null)
			{
				string defaultSchemeName = preferenceObjectService.GetDefaultObjectName<ContinuousColorScheme>("ContinuousColorSchemes");
				if (!string.IsNullOrEmpty(defaultSchemeName))
				{
					return defaultSchemeName;
				}
			}

			return Resources.DefaultSchemeName;
		}

		#region GUI access to preferences

		internal bool DefaultAntiAlias
		{
			get { return defaultAntiAlias.Value; }
			set { defaultAntiAlias.Value = value; }
		}

		internal bool HardwareAcceleration
		{
			get { return hardwareAcceleration.Value; }
			set { hardwareAcceleration.Value = value; }
		}

		internal PreferenceIds.PublicId InitialVisualization
		{
			// The getter builds a new PublicId from the stored string on each read, and the setter
			// stores only value.Id. The preference itself therefore always holds a plain string.
			get { return PreferenceIds.PublicId.FromPublicString(initialVisualization.Value); }
			set { initialVisualization.Value = value.Id; }
		}

		/// <summary>
		/// Static and independent of any stored preference. It lists one item per
		/// MiniatureVisualizationType value, each titled by PlotFactory.PlotDefaultTitle.
		/// </summary>
		internal static ReadOnlyCollection<MiniatureVisualizationItem> AvailableMiniatureVisualizations
		{
			get
			{
				// A new list is built on every read, so the caller gets a fresh read-only wrapper
				// each time. The items follow the order Enum.GetValues returns, which is sorted by
				// underlying value.
				List<MiniatureVisualizationItem> availableMiniatureVisualizations = new List<MiniatureVisualizationItem>();
				foreach (MiniatureVisualizationType miniatureVisualizationType in Enum.GetValues(typeof(MiniatureVisualizationType)))
				{
					availableMiniatureVisualizations.Add(new MiniatureVisualizationItem(miniatureVisualizationType, Elteno.Dxp.Application.Visuals.PlotFactory.PlotDefaultTitle(miniatureVisualizationType)));
				}

				return availableMiniatureVisualizations.AsReadOnly();
			}
		}

		internal bool FilterPanelVisible
		{
			get { return filterPanelVisible.Value; }
			set { filterPanelVisible.Value = value; }
		}

		internal bool DetailsOnDemandVisible
		{
			get { return detailsOnDemandVisible.Value; }
			set { detailsOnDemandVisible.Value = value; }
		}

		internal bool VisualizationTitlesVisible
		{
			get { return visualizationTitlesVisible.Value; }
			set { visualizationTitlesVisible.Value = value; }
		}

		internal bool VisualizationDescriptionsVisible
		{
			get { return visualizationDescriptionsVisible.Value; }
			set { visualizationDescriptionsVisible.Value = value; }
		}

		internal bool CoverPageVisible
		{
			get { return coverPageVisible.Value; }
			set { coverPageVisible.Value = value; }
		}

		internal bool NumberedTabTitles
		{
			get { return numberedTabTitles.Value; }
			set { numberedTabTitles.Value = value; }
		}

		internal PreferencesPageNavigationMode PageNavigationMode
		{
			get { return pageNavigationMode.Value; }
			set { pageNavigationMode.Value = value; }
		}

		/// <summary>
		/// mode always receives the effective value, and the return value tells whether it was set
		/// explicitly. If neither a group value nor a user value exists, mode becomes the default
		/// TitledTabs and the method returns false. If either exists, it returns true.
		/// </summary>
		internal bool TryGetPageNavigationMode(out PreferencesPageNavigationMode mode)
		{
			mode = pageNavigationMode.Value;
			return pageNavigationMode.HasGroupValue || pageNavigationMode.HasUserValue;
		}

		internal Color MarkedColor
		{
			get { return markedColor.Value; }
			set { markedColor.Value = value; }
		}

		internal Color FixedColor
		{
			get { return fixedColor.Value; }
			set { fixedColor.Value = value; }
		}

		internal string CategoricalColorScheme
		{
			get { return categoricalColorScheme.Value; }
			set { categoricalColorScheme.Value = value; }
		}

		internal string ContinuousColorScheme
		{
			get { return continuousColorScheme.Value; }
			set { continuousColorScheme.Value = value; }
		}

		internal TooltipFormat TooltipFormat
		{
			get { return tooltipFormat.Value; }
			set { tooltipFormat.Value = value; }
		}

        /// <summary>
        /// The obsolete public getter goes through TrellisLabelFontInternal, then converts the
        /// cached SfFont to a System.Drawing.Font on each read.
        /// </summary>
        [Obsolete("This API will not work on Linux. Please use TrellisLabelFontMetadata instead.")]
		public System.Drawing.Font TrellisLabelFont
		{
			[ApiVersion("3.0.0")]
			get { return TrellisLabelFontInternal.ConvertToSystemDrawing(); }
		}

		/// <summary>
		/// Builds the metadata directly from the stored FontInfo. It uses neither the cached SfFont
		/// nor System.Drawing.
		/// </summary>
		public FontMetadata TrellisLabelFontMetadata
		{
			[ApiVersion("12.5.0")]
			get { return trellisLabelFont.Value.ToMetadata(); }
		}

        internal SfFont TrellisLabelFontInternal
        {
			// ToCachedFont turns the stored FontInfo into the SfFont used in drawing.
			get { return trellisLabelFont.Value.ToCachedFont(); }
        }

		/// <summary>
		/// This is the only read-write access to the trellis font. The three read-only forms above
		/// all derive from the value set here.
		/// </summary>
		internal FontInfo TrellisLabelFontInfo
		{
			get { return trellisLabelFont.Value; }
			set { trellisLabelFont.Value = value; }
		}

		/// <summary>
		/// Same pattern as the trellis label font: an obsolete System.Drawing getter, a metadata
		/// getter, a cached SfFont and a read-write FontInfo, all over scaleLabelFont.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use ScaleLabelFontMetadata instead.")]
		public System.Drawing.Font ScaleLabelFont
		{
			[ApiVersion("3.0.0")]
			get { return ScaleLabelFontInternal.ConvertToSystemDrawing(); }
		}

		public FontMetadata ScaleLabelFontMetadata
		{
			[ApiVersion("12.5.0")]
			get { return scaleLabelFont.Value.ToMetadata(); }
		}

		internal SfFont ScaleLabelFontInternal
        {
			get { return scaleLabelFont.Value.ToCachedFont(); }
        }

		internal FontInfo ScaleLabelFontInfo
		{
			get { return scaleLabelFont.Value; }
			set { scaleLabelFont.Value = value; }
		}

		/// <summary>
		/// Same four-way access pattern, over otherLabelFont.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use OtherLabelFontMetadata instead.")]
		public System.Drawing.Font OtherLabelFont
		{
			[ApiVersion("3.0.0")]
			get { return OtherLabelFontInternal.ConvertToSystemDrawing(); }
		}

		public FontMetadata OtherLabelFontMetadata
		{
			[ApiVersion("12.5.0")]
			get { return otherLabelFont.Value.ToMetadata(); }
		}

        internal SfFont OtherLabelFontInternal
        {
			get { return otherLabelFont.Value.ToCachedFont(); }
        }

		internal FontInfo OtherLabelFontInfo
		{
			get { return otherLabelFont.Value; }
			set { otherLabelFont.Value = value; }
		}

		/// <summary>
		/// Same four-way access pattern, over legendFont.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use LegendFontMetadata instead.")]
		public System.Drawing.Font LegendFont
		{
			[ApiVersion("3.0.0")]
			get { return LegendFontInternal.ConvertToSystemDrawing(); }
		}

		public FontMetadata LegendFontMetadata
		{
			[ApiVersion("12.5.0")]
			get { return legendFont.Value.ToMetadata(); }
		}

        internal SfFont LegendFontInternal
        {
			get { return legendFont.Value.ToCachedFont(); }
        }

		internal FontInfo LegendFontInfo
		{
			get { return legendFont.Value; }
			set { legendFont.Value = value; }
		}

		/// <summary>
		/// Same four-way access pattern, over linesAndCurvesFont.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use LinesAndCurvesFontMetadata instead.")]
		public System.Drawing.Font LinesAndCurvesFont
		{
			[ApiVersion("3.0.0")]
			get { return LinesAndCurvesFontInternal.ConvertToSystemDrawing(); }
		}

		public FontMetadata LinesAndCurvesFontMetadata
		{
			[ApiVersion("12.5.0")]
			get { return linesAndCurvesFont.Value.ToMetadata(); }
		}

        internal SfFont LinesAndCurvesFontInternal
        {
			get { return linesAndCurvesFont.Value.ToCachedFont(); }
        }

		internal FontInfo LinesAndCurvesFontInfo
		{
			get { return linesAndCurvesFont.Value; }
			set { linesAndCurvesFont.Value = value; }
		}

		internal AxesZoom AxesZoom
		{
			get { return axesZoom.Value; }
			set { axesZoom.Value = value; }
		}

		/// <summary>
		/// Same four-way access pattern, over axisTitleFont. The 3D scatter plot variant below has
		/// only FontInfo access.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use AxisTitleFontMetadata instead.")]
		public System.Drawing.Font AxisTitleFont
		{
			[ApiVersion("3.0.0")]
			get { return AxisTitleFontInternal.ConvertToSystemDrawing(); }
		}

		public FontMetadata AxisTitleFontMetadata
		{
			[ApiVersion("12.5.0")]
			get { return axisTitleFont.Value.ToMetadata(); }
		}

        internal SfFont AxisTitleFontInternal
        {
			get { return axisTitleFont.Value.ToCachedFont(); }
        }

		internal FontInfo AxisTitleFontInfo
		{
			get { return axisTitleFont.Value; }
			set { axisTitleFont.Value = value; }
		}

		/// <summary>
		/// Unlike the axis title font, this one has no public metadata, SfFont or System.Drawing
		/// access.
		/// </summary>
		internal FontInfo AxisTitleScatterPlot3DFontInfo
		{
			get { return axisTitleScatterPlot3DFont.Value; }
			set { axisTitleScatterPlot3DFont.Value = value; }
		}

		internal bool GridlinesVisible
		{
			get { return gridlinesVisible.Value; }
			set { gridlinesVisible.Value = value; }
		}

		internal string TooltipStyle
		{
			get { return tooltipStyle.Value; }
			set { tooltipStyle.Value = value; }
		}

		/// <summary>
		/// The description font and the limiting-markings message font are reachable here only as
		/// FontInfo.
		/// </summary>
		internal FontInfo DescriptionFontInfo
		{
			get { return descriptionFont.Value; }
			set { descriptionFont.Value = value; }
		}

		internal FontInfo LimitingMarkingsEmptyMessageFontInfo
		{
			get { return limitingMarkingsEmptyMessageFont.Value; }
			set { limitingMarkingsEmptyMessageFont.Value = value; }
		}

		internal bool AutoHideTableScrollbars
		{
			get { return autoHideTableScrollbars.Value; }
			set { autoHideTableScrollbars.Value = value; }
		}

		/// <summary>
		/// Name of the category.
		/// </summary>
		[ApiVersion("3.0.0")]
		public override string Category
		{
			// A fixed string, the same for every instance. Together with SubCategory it places
			// these preferences in the GUI.
			get { return "Visualization"; }
		}

		/// <summary>
		/// Defines which object that the preferences will be attached to in the GUI.
		/// </summary>
		[ApiVersion("3.0.0")]
		public override string SubCategory
		{
			// Fixed string naming the object the preferences attach to in the GUI.
			get { return "VisualizationPreferences"; }
		}

		/// <summary>
		/// Gets or sets the visual behavior of visualizations with limiting markings that returns an empty marking.
		/// </summary>
		public LimitingMarkingsEmptyBehavior LimitingMarkingsEmptyBehavior
		{
			// Valid values run from ShowAll to ShowMessage, the bounds given in Init.
			[ApiVersion("5.5.0")]
			get { return limitingMarkingsEmptyBehavior.Value; }
			[ApiVersion("5.5.0")]
			set { limitingMarkingsEmptyBehavior.Value = value; }
		}

		/// <summary>
		/// Gets or sets the message to display on visualizations where the limiting marking selection is empty.
		/// </summary>
		public string LimitingMarkingsEmptyMessage
		{
			// The default text comes from Resources.DefaultLimitingMarkingsEmptyMessage. The
			// setter stores any string it is given unchanged.
			[ApiVersion("5.5.0")]
			get { return limitingMarkingsEmptyMessage.Value; }
			[ApiVersion("5.5.0")]
			set { limitingMarkingsEmptyMessage.Value = value; }
		}

		/// <summary>
		/// Gets or sets the aggregation method that should be preferred when defining visualizations.
		/// </summary>
		public string PreferredAggregationMethodForNumericColumns
		{
			[ApiVersion("10.0.0")]
			get { return preferredAggregationMethodForNumericColumns.Value; }
			[ApiVersion("10.0.0")]
			set
			{
				// Null or empty input resets the preference to its default rather than storing the
				// value. For example, setting "" calls Reset, and a later read returns the
				// string.Empty default, not a stored user value.
				if (string.IsNullOrEmpty(value))
				{
					preferredAggregationMethodForNumericColumns.Reset();
					return;
				}
				preferredAggregationMethodForNumericColumns.Value = value;
			}
		}

		/// <summary>
		/// Single-user flag that defaults to false.
		/// </summary>
		internal bool UseDarkTheme
		{
			get { return useDarkTheme.Value; }
			set { useDarkTheme.Value = value; }
		}

		internal bool NavOnTop
		{
			get { return onTopNavPosition.Value; }
			set { onTopNavPosition.Value = value; }
		}

		internal bool StatusOnTop
		{
			get { return onTopStatusPosition.Value; }
			set { onTopStatusPosition.Value = value; }
		}

		/// <summary>
		/// Reads and writes the value stored under "DefaultMobileLayoutWidth".
		/// </summary>
		internal int DefaultDynamicLayoutWidth
		{
			get { return defaultDynamicLayoutWidth.Value; }
			set { defaultDynamicLayoutWidth.Value = value; }
		}

		/// <summary>
		/// Setting this does not change UseDefaultValueForMaxValuesPerLegendItem. The limit and the
		/// flag are stored as separate preferences.
		/// </summary>
		internal int MaxValuesPerLegendItem
		{
			get { return maxValuesPerLegendItem.Value; }
			set { maxValuesPerLegendItem.Value = value; }
		}

		/// <summary>
		/// Indicates if the preference is currently using the default value for MaxValuesPerLegendItem or is using some custom value.
		/// </summary>
		internal bool UseDefaultValueForMaxValuesPerLegendItem
		{
			// Backed by a NotEditable preference that defaults to true. The setter changes only
			// this flag, not MaxValuesPerLegendItem.
			get { return useDefaultValueForMaxValuesPerLegendItem.Value; }
			set { useDefaultValueForMaxValuesPerLegendItem.Value = value; }
		}

		internal bool ReferenceLineColumnPropertyCompatibilityMode
		{
			// Single-user flag that defaults to false.
			get { return referenceLineColumnPropertyCompatibilityMode.Value; }
			set { referenceLineColumnPropertyCompatibilityMode.Value = value; }
		}

		#endregion
	}
}
