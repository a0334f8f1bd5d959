/*
 * Applies property-panel axis settings to a scale axis. Each setting goes either to the whole axis
 * or, when a CategoryKey is given, to the Indexed* entry for one category's scale. Concrete
 * adapters supply GetDefaultScales and Set. InvokeScaleDelegate sends each configured scale to a
 * default-scale or an individual-scale delegate and combines their refresh flags. The static Set*
 * helpers share one pattern: a null or unset setting leaves the axis alone, a null key writes the
 * axis-wide property, and a key writes the indexed dictionary. Scales must be registered through
 * AddToDictionary before SetScalePosition can dock them by merge key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using System.Collections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters
{
  internal abstract class BaseScaleAdapter<TScaleAxis> where TScaleAxis : ScaleAxisBase
  {
    /// <summary>
    /// Inclusive upper bound for a user-entered label count: SetMaxNumberOfTicks ignores 1001 and
    /// applies 1000.
    /// </summary>
    private protected const int MaximumNumberLabels = 1000;
    /// <summary>
    /// Inclusive lower bound for the label count: a value of 1 is ignored and 2 is applied.
    /// </summary>
    private protected const int MinimumNumberLabels = 2;
    /// <summary>
    /// Set only by the two-argument constructor and handed to derived adapters through
    /// GetFormattingNode.
    /// </summary>
    private readonly Func<AxisFormattingKey, FormattingNode> getFormattingNode;
    /// <summary>
    /// Invoked by HandleFormatting; the parameterless constructor leaves it null.
    /// </summary>
    private readonly Action<ConfiguredScale, CategoryKey, FormattingOperations> handleFormattingAction;
    private AxisFormattingKey axisFormattingKey;
    private ScaleType scaleType;

    internal abstract List<ConfiguredScale> GetDefaultScales(TScaleAxis scaleAxis);
    internal abstract bool Set(TScaleAxis scaleAxis, AxisSettings axisSettings);

    /// <summary>
    /// Chains to the parameterless constructor, so CategoryKeyDict exists before the delegates are
    /// stored.
    /// </summary>
    protected BaseScaleAdapter(Action<ConfiguredScale, CategoryKey, FormattingOperations> handleFormattingAction, Func<AxisFormattingKey, FormattingNode> getFormattingNode) : this()
    {
      this.handleFormattingAction = handleFormattingAction;
      this.getFormattingNode = getFormattingNode;
    }

    protected BaseScaleAdapter()
    {
      CategoryKeyDict = new Dictionary<string, CategoryKey>();
    }

    /// <summary>
    /// The base adapter never fires; derived adapters can override this to react to model changes.
    /// </summary>
    public virtual Trigger GetTriggers => Trigger.NeverTrigger;
    protected AxisFormattingKey AxisFormattingKey { get => axisFormattingKey; set => axisFormattingKey = value; }
    /// <summary>
    /// Keyed by CategoryKey.ToString(). SetScalePosition looks scales up here by their MergeKey
    /// string.
    /// </summary>
    internal Dictionary<string, CategoryKey> CategoryKeyDict { get; }
    internal ScaleType ScaleType { get => scaleType; set => scaleType = value; }
    private protected Func<AxisFormattingKey, FormattingNode> GetFormattingNode => getFormattingNode;

    /// <summary>
    /// Runs one delegate per configured scale and returns true if any of them asked for a property
    /// refresh.
    /// </summary>
    internal static bool InvokeScaleDelegate(TScaleAxis scaleAxis, AxisSettings axisSettings,
    Func<TScaleAxis, ConfiguredScale, bool> defaultScaleDelegate, Func<TScaleAxis, ConfiguredScale, bool> individualScaleDelegate)
    {
      bool needRefreshProperties = false;
      var changeMergeKeys = axisSettings.ChangedScaleMergeKeys;

      // Default scales come first, and only the first container's configured scales are appended
      // to them.
      IEnumerable<ConfiguredScale> allConfiguredScale = (axisSettings.ConfiguredScalesContainer.Length == 0)
          ? axisSettings.DefaultScales
          : axisSettings.DefaultScales.Concat(axisSettings.ConfiguredScalesContainer[0].ConfiguredScales);

      // A null change list means every scale is processed. A non-null list keeps only scales whose
      // merge key it contains, so an empty list processes none and the method returns false.
      if (changeMergeKeys != null)
      {
        allConfiguredScale = allConfiguredScale.Where(data => changeMergeKeys.Contains(data.MergeKey)).ToArray();
      }

      foreach (var configuredScale in allConfiguredScale)
      {
        // Only a merge key that parses to DefaultColor, DefaultTrellis or DefaultLine counts as a
        // default scale; any other key, including unparsable text, goes to the individual
        // delegate.
        bool isDefaultScale = Enum.TryParse(configuredScale.MergeKey, out GeneralScaleIdentifier generalScaleIdentifier)
              && (generalScaleIdentifier.Equals(GeneralScaleIdentifier.DefaultColor)
              || generalScaleIdentifier.Equals(GeneralScaleIdentifier.DefaultTrellis)
              || generalScaleIdentifier.Equals(GeneralScaleIdentifier.DefaultLine));
        // Compound |= still evaluates every delegate, so every scale is applied even after one has
        // returned true.
        needRefreshProperties |= isDefaultScale
            ? defaultScaleDelegate.Invoke(scaleAxis, configuredScale)
            : individualScaleDelegate.Invoke(scaleAxis, configuredScale);
      }

      return needRefreshProperties;
    }

    /// <summary>
    /// The first CategoryKey stored under a merge key is kept, and later ones with the same string
    /// are ignored.
    /// </summary>
    internal void AddToDictionary(CategoryKey categoryKey)
    {
      var mergeKey = categoryKey.ToString();
      if (!CategoryKeyDict.ContainsKey(mergeKey))
      {
        CategoryKeyDict.Add(mergeKey, categoryKey);
      }
    }

    internal virtual void CopyFormatter(TScaleAxis fromAxis, TScaleAxis toAxis, AxisSettings axisSettings) { }

    internal virtual List<IndividualConfiguredScale> GetIndividualConfiguredScales(TScaleAxis scaleAxis)
    {
      return new List<IndividualConfiguredScale>();
    }

    internal virtual void Reset(TScaleAxis scaleAxis, AxisSettings axisSettings) { }

    /// <summary>
    /// Left entries dock Near and right entries dock Far. A scale listed on both sides ends up Far
    /// because the right list is applied second. Identifiers whose merge key was never registered
    /// are skipped.
    /// </summary>
    internal void SetScalePosition(ScaleAxis scaleAxis, AxisSettings axisSettings)
    {
      ScaleIdentifier[] scalePositionsLeft = axisSettings.ScaleDockSettings.ScalePositionsLeft;
      scalePositionsLeft?.ForEach(scaleIdentifier => TrySetScalePositions(scaleIdentifier, ScaleDock.Near));

      ScaleIdentifier[] scalePositionsRight = axisSettings.ScaleDockSettings.ScalePositionsRight;
      scalePositionsRight?.ForEach(scaleIdentifier => TrySetScalePositions(scaleIdentifier, ScaleDock.Far));

      void TrySetScalePositions(ScaleIdentifier scaleIdentifier, ScaleDock scaleDock)
      {
        if (!CategoryKeyDict.TryGetValue(scaleIdentifier.MergeKey, out CategoryKey key))
        {
          return;
        }
        scaleAxis.Scale.IndexedDock[key] = scaleDock;
      }
    }

    /// <summary>
    /// Pushes each label-rendering item's checked renderer, image size and URL template into a
    /// ScaleLabelsRendererSettingsAdapter for the axis. Does nothing when no LabelRendering is
    /// supplied.
    /// </summary>
    protected static void SetLabelRendering(ScaleAxis scaleAxis, AxisSettings axisSettings)
    {
      if (axisSettings.LabelRendering == null)
      {
        return;
      }

      var adapter = new ScaleLabelsRendererSettingsAdapter(scaleAxis);
      var item = axisSettings.LabelRendering;
      // The indexed Select overload passes each item's position, which becomes the adapter's
      // expression index before that item's dropdowns are processed.
      item.Items = axisSettings.LabelRendering?.Items.Select(SetValueRendererForCheckedItem).ToArray();

      LabelRenderingItem SetValueRendererForCheckedItem(LabelRenderingItem item, int index)
      {
        // Set first, so that the renderer choice and image settings below are made for this item's
        // expression index.
        adapter.AxisExpressionIndex = index;
        item.DropDownItems.ForEach(dropdownItem =>
        {
          ExtractCheckedState(dropdownItem);
          // An ordinal string match, so only the entry whose Value is exactly "Image from URL"
          // gets the size slider and URL template applied.
          if (dropdownItem.Value == "Image from URL")
          {
            AssignUrlDialogSettings(dropdownItem);
          }
        });
        return item;
      }

      void ExtractCheckedState(LabelRenderingDropdownItem dropdownItem)
      {
        bool? isChecked = dropdownItem.IsChecked;
        // Only an explicit true changes the selection; null or false leaves the previously
        // selected renderer in place.
        if (isChecked.HasValue && dropdownItem.IsChecked == true)
        {
          // Looks up the renderer whose Name equals the dropdown's MergeKey; with no match
          // FirstOrDefault yields null.
          adapter.SelectedValueRenderer = new ScaleLabelsRendererSettingsAdapter(scaleAxis).AvailableValueRenderers.
              FirstOrDefault(typeId => typeId.Name.EqualsOrdinal(dropdownItem.MergeKey));
        }
      }

      void AssignUrlDialogSettings(LabelRenderingDropdownItem dropdownItem)
      {
        AssignUrlSizeSliderValue(dropdownItem);
        AssignUrlTemplate(dropdownItem);
      }

      void AssignUrlSizeSliderValue(LabelRenderingDropdownItem dropdownItem)
      {
        // The slider value is narrowed to float, because that is the type LabelImageSize takes
        // here.
        var labelSize = (float)dropdownItem.LabelSizeSlider.Value;
        adapter.LabelImageSize = labelSize;
      }

      void AssignUrlTemplate(LabelRenderingDropdownItem dropdownItem)
      {
        // The URL is stored only when the adapter's current renderer is image-from-URL settings;
        // otherwise it is ignored.
        if (adapter.ValueRenderer is ImageFromUrlRendererSettings rendererSettings)
        {
          rendererSettings.UrlTemplate = dropdownItem.DialogSettings.Url;
        }
      }
    }

    /// <summary>
    /// Applies the label checkbox, orientation, layout and tick limit, each only when its own
    /// setting is present.
    /// </summary>
    protected static void SetLabelVisibility(ScaleBase scaleAxisScale, LabelVisibilitySettings labelVisibility, CategoryKey key = null)
    {
      if (labelVisibility == null)
      {
        return;
      }

      SetShowLabels();

      if (labelVisibility.LabelOrientation != null)
      {
        SetLabelOrientation();
      }
      // Layout and tick count are both gated on the MaximumNumberLabels block being present.
      if (labelVisibility.MaximumNumberLabels != null)
      {
        SetLabelLayout();
        SetMaxNumberOfTicks();
      }

      void SetShowLabels()
      {
        if (!labelVisibility.IsLabelCheckboxChecked.HasValue)
        {
          return;
        }

        var showLabels = labelVisibility.IsLabelCheckboxChecked.Value;
        if (key == null)
        {
          scaleAxisScale.ShowLabels = showLabels;
        }
        else
        {
          scaleAxisScale.IndexedShowLabels[key] = showLabels;
        }
      }

      void SetLabelOrientation()
      {
        var labelOrientation = labelVisibility.LabelOrientation;
        // A null IsEnabled value and an explicit false both leave the orientation unchanged.
        if (labelOrientation.IsEnabled.Value == null)
        {
          return;
        }

        if (labelOrientation.IsEnabled.Value == true && labelOrientation.Orientation.HasValue)
        {
          LabelOrientation orientation = labelOrientation.Orientation.Value;
          if (key == null)
          {
            scaleAxisScale.LabelOrientation = orientation;
          }
          else
          {
            scaleAxisScale.IndexedLabelOrientation[key] = orientation;
          }
        }
      }

      void SetLabelLayout()
      {
        // Layout exists only on the Scale subtype, so other ScaleBase kinds are skipped.
        if (!labelVisibility.MaximumNumberLabels.IsChecked.HasValue || !(scaleAxisScale is Scale scale))
        {
          return;
        }

        // Checked means a layout limited to the maximum number of ticks, unchecked an automatic layout.
        var labelLayout = labelVisibility.MaximumNumberLabels.IsChecked.Value
            ? ScaleLabelLayout.MaximumNumberOfTicks
            : ScaleLabelLayout.Automatic;
        if (key == null)
        {
          scale.LabelLayout = labelLayout;
        }
        else
        {
          scale.IndexedScaleLabelLayout[key] = labelLayout;
        }
      }

      void SetMaxNumberOfTicks()
      {
        // Accepts only 2 to 1000 inclusive: 50 is applied, while 1, 1001 or an unset value leaves
        // the tick count unchanged.
        if (!labelVisibility.MaximumNumberLabels.Value.HasValue ||
          labelVisibility.MaximumNumberLabels.Value < MinimumNumberLabels ||
          labelVisibility.MaximumNumberLabels.Value > MaximumNumberLabels)
        {
          return;
        }

        var maxNumberOfTicks = labelVisibility.MaximumNumberLabels.Value.Value;
        if (key == null)
        {
          scaleAxisScale.MaximumNumberOfTicks = maxNumberOfTicks;
        }
        else
        {
          scaleAxisScale.IndexedMaximumNumberOfTicks[key] = maxNumberOfTicks;
        }
      }
    }

    /// <summary>
    /// Checked maps to Log10 and unchecked to None. A missing LogScale or an unset checkbox changes
    /// nothing.
    /// </summary>
    protected static void SetLogScale(TScaleAxis scaleAxis, IScaleSettings scaleSettings, CategoryKey key = null)
    {
      var isChecked = scaleSettings.LogScale?.IsChecked;
      if (!isChecked.HasValue)
      {
        return;
      }

      var log10 = isChecked.Value ? AxisTransformType.Log10 : AxisTransformType.None;
      if (key == null)
      {
        scaleAxis.TransformType = log10;
      }
      else
      {
        scaleAxis.IndexedTransformType[key] = log10;
      }
    }

    /// <summary>
    /// Copies the reverse checkbox onto the axis or the keyed scale; an unset checkbox changes
    /// nothing.
    /// </summary>
    protected static void SetReverseScale(TScaleAxis scaleAxis, IScaleSettings scaleSettings, CategoryKey key = null)
    {
      var isChecked = scaleSettings.ReverseScale.IsChecked;
      if (!isChecked.HasValue)
      {
        return;
      }
      var reverse = isChecked.Value;
      if (key == null)
      {
        scaleAxis.Reversed = reverse;
      }
      else
      {
        scaleAxis.IndexedReversed[key] = reverse;
      }
    }

    /// <summary>
    /// A null state or a state without a dock value leaves the dock untouched.
    /// </summary>
    protected static void SetScalePosition(Scale scaleAxisScale, ScalePositionState scalePositionState, CategoryKey key = null)
    {
      var newVal = scalePositionState?.ScaleDock;
      if (!newVal.HasValue)
      {
        return;
      }
      var scaleDock = newVal.Value;
      if (key == null)
      {
        scaleAxisScale.Dock = scaleDock;
      }
      else
      {
        scaleAxisScale.IndexedDock[key] = scaleDock;
      }
    }

    protected void HandleFormatting(ConfiguredScale configuredScale, CategoryKey key, FormattingOperations operation = FormattingOperations.Set)
    {
      handleFormattingAction.Invoke(configuredScale, key, operation);
    }

    /// <summary>
    /// Validates and applies Min, then Max, through ScaleRange. Each input's error is cleared on
    /// success and filled on failure. Returns true when either bound failed, so the caller knows to
    /// refresh the properties.
    /// </summary>
    protected virtual bool SetScaleRange(TScaleAxis scaleAxis, ConfiguredScale configuredScale, ScaleType scaleType, CategoryKey key)
    {
      ScaleRangeSettings scaleRange = configuredScale.ScaleRange;
      bool needRefreshProperties = false;

      if (scaleRange.Min.Text != null)
      {
        var (success, errorMessage) = ScaleRange.ValidateAndSetRangeValue(scaleAxis, scaleRange.Min.Text, ScaleRange.RangeValueType.Low, scaleType, key);
        scaleRange.Min.ValidationError = success ? null : errorMessage;
        needRefreshProperties = !success;
      }

      // Max is checked against the range as updated by Min. For example, Min "10" applied to a
      // range of 0 to 100 followed by Max "5" is rejected because 10 > 5.
      if (scaleRange.Max.Text != null)
      {
        var (success, errorMessage) = ScaleRange.ValidateAndSetRangeValue(scaleAxis, scaleRange.Max.Text, ScaleRange.RangeValueType.High, scaleType, key);
        scaleRange.Max.ValidationError = success ? null : errorMessage;
        needRefreshProperties |= !success;
      }

      var includeOrigin = scaleRange.IncludeOrigin;
      var includeZeroInAutoZoom = includeOrigin.IsChecked;
      var zoomIsActive = includeOrigin.IsEnabled.Value;

      //if zoom is inactive no changes should be made even if Include Zero is checked/unchecked
      if (zoomIsActive.HasValue && zoomIsActive.Value && includeZeroInAutoZoom.HasValue
          && scaleAxis.AxisMode == AxisMode.Continuous)
      {
        if (key == null)
        {
          scaleAxis.IncludeZeroInAutoZoom = includeZeroInAutoZoom.Value;
        }
        else
        {
          scaleAxis.IndexedIncludeZeroInAutoZoom[key] = includeZeroInAutoZoom.Value;
        }
      }

      return needRefreshProperties;
    }

    /// <summary>
    /// Returns false with no changes when the scale has no range settings.
    /// </summary>
    protected bool SetSingleScaleRange(TScaleAxis scaleAxis, ConfiguredScale configuredScale, ScaleType scaleType, CategoryKey key = null)
    {
      ScaleRangeSettings scaleRange = configuredScale.ScaleRange;
      if (scaleRange == null)
      {
        return false;
      }

      // A click first resets the range from the current zoom range; any typed Min or Max applied
      // afterwards overrides that bound.
      if (scaleRange.RangeButton.HasBeenClicked)
      {
        scaleAxis.Range = ((ScaleAxisBase)scaleAxis).CalculateAxisRange(scaleAxis.CurrentRanges.ZoomRange);
      }

      return SetScaleRange(scaleAxis, configuredScale, scaleType, key);
    }
  }
}
