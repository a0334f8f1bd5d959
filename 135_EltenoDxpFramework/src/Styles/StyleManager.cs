using System;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.Styles
{
  /// <summary>
  /// Manages styles in Elteno.
  /// </summary>
  [PersistenceVersion(18, 0)]
  [Serializable]
  internal sealed class StyleManager : DocumentNode
  {
    static readonly StatelessDependencyDeclarer StyleSheetTrigger = new StatelessDependencyDeclarer(GetStyleSheetTrigger);
    private readonly UndoableProperty<bool> showRelatedDataTablesIndicators;
    static readonly StatelessPropertyComputer<StyleSheet> StyleSheetCompute = new StatelessPropertyComputer<StyleSheet>(ComputeStyleSheet);
    static readonly SfFont plotTitleFont = FontCache.GetFont(FontGlobals.Arial, 12.75f, SfFontStyle.Bold, SfGraphicsUnit.Point);
    private readonly RuntimeProperty<StyleSheet> styleSheet;
    private readonly UndoableProperty<string> styleSheetText;
    private readonly UndoableProperty<TooltipStyle> tooltipStyle;

    internal StyleManager()
    {
      CreateProperty(PropertyNames.TooltipStyle, out tooltipStyle, TooltipStyle.LightTextOnBlack);
      CreateProperty(PropertyNames.StyleSheetText, out styleSheetText, string.Empty);
      CreateProperty(PropertyNames.ShowRelatedDataTablesIndicators, out showRelatedDataTablesIndicators, false);

      InitRuntimeProperties(out styleSheet);
    }


    /// <summary>
    /// Older documents lack some properties. Before 15.0 the style sheet text starts empty. Before
    /// 18.0 the related-table indicators start shown, while new documents default to hidden.
    /// </summary>
    private StyleManager(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
      DeserializeProperty(info, context, PropertyNames.TooltipStyle, out tooltipStyle);
      var version = GetPersistedVersion(info, context, typeof(StyleManager));
      if (version.IsLessThan(15, 0)) {
        CreateProperty(PropertyNames.StyleSheetText, out styleSheetText, string.Empty);
      } else {
        DeserializeProperty(info, context, PropertyNames.StyleSheetText, out styleSheetText);
      }

      if (version.IsLessThan(18, 0)) {
        CreateProperty(PropertyNames.ShowRelatedDataTablesIndicators, out showRelatedDataTablesIndicators, true);
      } else {
        DeserializeProperty(info, context, PropertyNames.ShowRelatedDataTablesIndicators, out showRelatedDataTablesIndicators);
      }

      InitRuntimeProperties(out styleSheet);
    }

    /// <summary>
    /// Controls if a tab should be shown for data tables that are related to the one in the current plot.
    /// </summary>
    internal bool ShowRelatedDataTablesIndicators
    {
      get { return showRelatedDataTablesIndicators.Value; }
      set { showRelatedDataTablesIndicators.Value = value; }
    }

    internal StyleSheet StyleSheet
    {
      get { return styleSheet.Value; }
    }

    internal string StyleSheetText
    {
      get { return styleSheetText.Value; }
      set { styleSheetText.Value = value; }
    }

    /// <summary>
    /// Gets or sets the style that the tooltip in a visualization should use.
    /// </summary>
    internal TooltipStyle TooltipStyle
    {
      get { return tooltipStyle.Value; }
      set {
        Robustness.ValidateArgumentNotNull("value", value);
        tooltipStyle.Value = value;
      }
    }

    /// <summary>
    /// Gets the default background color of the visualization axis.
    /// </summary>
    /// <returns>The default background color of the visualization axis.</returns>
    public static ColorInfo GetAxisBackgroundColor()
    {
      return ColorInfo.White;
    }

    /// <summary>
    /// Gets the default foreground color of the visualization axis.
    /// </summary>
    /// <returns>The default foreground color of the visualization axis.</returns>
    public static ColorInfo GetAxisForegroundColor()
    {
      return ColorInfo.Black;
    }

    /// <summary>
    /// Gets the default font color of the description.
    /// </summary>
    /// <returns>The default font color of the description.</returns>
    public static System.Drawing.Color GetDescriptionFontColor()
    {
      return System.Drawing.Color.Black;
    }

    /// <summary>
    /// Gets the default background color of the visualization panel.
    /// </summary>
    /// <returns>The default background color of the visualization panel.</returns>
    public static ColorInfo GetPanelBackgroundColor()
    {
      return ColorInfo.White;
    }

    /// <summary>
    /// Gets the default background color of the visualization panel's toolstrip.
    /// </summary>
    /// <returns>The default background color of the visualization panel's toolstrip.</returns>
    public static ColorInfo GetPanelToolStripBackgroundColor()
    {
      return ColorInfo.Gray(243);
    }

    /// <summary>
    /// The horizontal and vertical margin of the visualization canvas to the header panel.
    /// </summary>
    /// <returns>The horizontal and vertical margin of the visualization canvas to the header panel.</returns>
    public static int GetPlotCanvasMargin()
    {
      return 4;
    }

    /// <summary>
    /// The horizontal and vertical margin between the visualization panel and other interface controls.
    /// </summary>
    /// <returns>The horizontal and vertical margin between the visualization panel and other interface controls.</returns>
    public static int GetPlotPanelMargin()
    {
      return 12;
    }

    /// <summary>
    /// Gets the height of the title bar for visualization panels.
    /// </summary>
    /// <returns>The height of the title bar for visualization panels.</returns>
    public static int GetVisualizationTitleBarHeight()
    {
      return GetVisualizationTitleFontHeight() + GetPlotPanelMargin() + GetHeaderPanelMargin();
    }

    /// <summary>
    /// Gets the current tooltip appearance script
    /// </summary>
    public string GetTooltipAppearanceScript()
    {
      var self = this;
      Color tooltipBackgroundColor = self.GetTooltipBackgroundColor();
      Color tooltipTextColor = self.GetTooltipTextColor();
      Color tooltipBorderColor = self.GetTooltipBorderColor();
      int tooltipBorderWidth = self.GetTooltipBorderWidth();
      return Localization.FormatInvariant(
        "Elteno.Visuals.Tooltip.setAppearance('{0}', '{1}', '{2}', {3});" +
        "Elteno.Visuals.PlotTooltip.setAppearance('{0}', '{1}', '{2}', {3});",
        ColorTranslator.ToHtml(tooltipTextColor),
        ColorTranslator.ToHtml(tooltipBackgroundColor),
        ColorTranslator.ToHtml(tooltipBorderColor),
        tooltipBorderWidth);
    }

    /// <summary>
    /// Returns the default when the variable is absent or cannot be evaluated as T.
    /// </summary>
    internal static T GetStylesheetVariableValue<T>(StyleSheet styleSheet, StyleExpressionEnvironment env, string name, T defaultValue)
    {
      StyleExpression expr;
      T value;
      if (styleSheet.Variables.TryGetValue(name, out expr) && expr.TryGetValue(env, out value)) {
        return value;
      }
      return defaultValue;
    }

    internal TooltipStyle GetTooltipStyle(DocumentNode documentNode)
    {
      return TooltipStyle;
    }

    protected override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
      SerializeProperty(info, context, tooltipStyle);
      SerializeProperty(info, context, styleSheetText);
      SerializeProperty(info, context, showRelatedDataTablesIndicators);
    }

    /// <summary>
    /// Text from the style sheet provider service, when present and not empty, replaces the
    /// document's own style sheet text.
    /// </summary>
    private static StyleSheet ComputeStyleSheet(DocumentNode node)
    {
      StyleManager sm = (StyleManager)node;
      string styleSheetText = sm.StyleSheetText;
      var preferencesStylesheets = sm.Context.GetService<IStyleSheetProvider>();
      if (preferencesStylesheets != null) {
        string t = preferencesStylesheets.GetStyleSheetText();
        if (!string.IsNullOrEmpty(t)) {
          styleSheetText = t;
        }
      }
      return StyleSheet.Parse(styleSheetText);
    }

    static int GetHeaderPanelMargin()
    {
      // The header margin is the panel margin less the border width: 12 - 1 = 11.
      return GetPlotPanelMargin() - GetPlotPanelBorderWidth();
    }

    private static int GetPlotPanelBorderWidth()
    {
      return 1;
    }

    private static SfFont GetPlotTitleFont()
    {
      return plotTitleFont;
    }

    /// <summary>
    /// The sheet is recomputed when the document text changes or when the provider signals a
    /// change. Without a provider, only the document text triggers it.
    /// </summary>
    private static Trigger GetStyleSheetTrigger(DocumentNode node)
    {
      StyleManager sm = (StyleManager)node;
      var trigger = Trigger.NeverTrigger;
      var preferencesStylesheets = sm.Context.GetService<IStyleSheetProvider>();
      if (preferencesStylesheets != null) {
        trigger = preferencesStylesheets.GetStyleSheetTrigger();
      }
      return Trigger.CreateCompositeTrigger(
        Trigger.CreatePropertyTrigger(sm, PropertyNames.StyleSheetText),
        trigger);
    }

    private static int GetVisualizationTitleFontHeight()
    {
      SfFont titleFont = GetPlotTitleFont();
      int ascent = titleFont.FontFamily.GetCellAscent(titleFont.Style);
      int descent = titleFont.FontFamily.GetCellDescent(titleFont.Style);
      int lineSpace = titleFont.FontFamily.GetLineSpacing(titleFont.Style);
      // Scales the font height by the share of line spacing taken by ascent plus descent, rounded
      // to whole pixels.
      return (int)Math.Round(titleFont.GetHeight() * (ascent + descent) / (float)lineSpace);
    }

    private Color GetTooltipBackgroundColor()
    {
      return TooltipStyle.BackgroundColor;
    }

    private Color GetTooltipBorderColor()
    {
      return TooltipStyle.BorderColor;
    }

    private int GetTooltipBorderWidth()
    {
      return TooltipStyle.BorderWidth;
    }

    private Color GetTooltipTextColor()
    {
      return TooltipStyle.TextColor;
    }

    /// <summary>
    /// Shared by both constructors so that the computed sheet is set up the same way whether the
    /// node is new or deserialized.
    /// </summary>
    void InitRuntimeProperties(out RuntimeProperty<StyleSheet> styleSheet)
    {
      CreateRuntimeProperty(PropertyNames.StyleSheet, out styleSheet, StyleSheetTrigger, StyleSheetCompute);
    }

    new public abstract class PropertyNames : DocumentNode.PropertyNames
    {
      /// <summary>
      /// The name of the ShowRelatedDataTablesIndicators property.
      /// </summary>
      public static readonly PropertyName ShowRelatedDataTablesIndicators = CreatePropertyName("ShowRelatedDataTablesIndicators");

      /// <summary>
      /// The name of the StyleSheet property.
      /// </summary>
      public static readonly PropertyName StyleSheet = CreatePropertyName("StyleSheet");

      /// <summary>
      /// The name of the StyleSheetText property.
      /// </summary>
      public static readonly PropertyName StyleSheetText = CreatePropertyName("StyleSheetText");

      /// <summary>
      /// The name of the Theme property.
      /// </summary>
      public static readonly PropertyName Theme = CreatePropertyName("Theme");

      /// <summary>
      /// The name of the TooltipStyle property.
      /// </summary>
      public static readonly PropertyName TooltipStyle = CreatePropertyName("TooltipStyle");
    }
  }
}
