/*
 * Holds the export options for one visualization as an immutable value: each With method returns a
 * copy with one field replaced. Nullable fields keep unset values distinct from explicit ones. The
 * JSON constructor and ToBundle use the same keys: the title is stored under
 * showVisualizationTitle, and the axis selectors are stored as checkbox strings. Unfold settings
 * nest as their own bundle; the JSON constructor leaves them null when the key is absent, while
 * CreateDefault fills them in.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Json;
using System;

namespace Elteno.Dxp.Application.Export
{
	internal sealed class VisualizationExportSettings
	{
		private readonly bool? showLegend;
		private readonly AxisSelectorsVisible? showAxisSelectors;
		private readonly UnfoldSettings unfoldSettings;
		private readonly bool? unfold;
		private readonly bool? showTitle;

		public VisualizationExportSettings(bool? unfold, UnfoldSettings unfoldSettings, bool? showLegend,
			AxisSelectorsVisible? showAxisSelectors, bool? showTitle)
		{
			this.unfold = unfold;
			this.showLegend = showLegend;
			this.showAxisSelectors = showAxisSelectors;
			this.unfoldSettings = unfoldSettings;
			this.showTitle = showTitle;
		}

		/// <summary>
		/// A null bundle leaves every field unset, including UnfoldSettings, which then reads as
		/// null.
		/// </summary>
		public VisualizationExportSettings(JsonBundle bundle)
		{
			if (bundle == null)
			{
				return;
			}

			if (bundle.ContainsKey("showLegend"))
			{
				showLegend = bundle.GetBool("showLegend", false);
			}

			if (bundle.ContainsKey("showAxisSelectors"))
			{
				// Any string other than the three checkbox states throws.
				showAxisSelectors = FromCheckboxStatus(bundle.GetString("showAxisSelectors", null));
			}

			if (bundle.ContainsKey("unfold"))
			{
				unfold = bundle.GetBool("unfold", false);
			}

			if (bundle.ContainsKey("unfoldSettings"))
			{
				unfoldSettings = new UnfoldSettings(bundle.GetBundle("unfoldSettings"));
			}

			if (bundle.ContainsKey("showVisualizationTitle"))
			{
				showTitle = bundle.GetBool("showVisualizationTitle", false);
			}
		}

		/// <summary>
		/// ShowLegend and ShowTitle return null when unset, while Unfold and ShowAxisSelectors fall
		/// back to false and None.
		/// </summary>
		public bool? ShowLegend => showLegend;

		public AxisSelectorsVisible ShowAxisSelectors => showAxisSelectors ?? AxisSelectorsVisible.None;

		public UnfoldSettings UnfoldSettings => unfoldSettings;

		public bool Unfold => unfold ?? false;

		public bool? ShowTitle => showTitle;

		public VisualizationExportSettings WithUnfold(bool? value)
		{
			return new VisualizationExportSettings(value, unfoldSettings, showLegend, showAxisSelectors, showTitle);
		}

		public VisualizationExportSettings WithShowLegend(bool? value)
		{
			return new VisualizationExportSettings(unfold, unfoldSettings, value, showAxisSelectors, showTitle);
		}

		/// <summary>
		/// Goes through ToNullableBool, so a Visibility other than Visible or Hidden clears the
		/// legend setting to null.
		/// </summary>
		public VisualizationExportSettings WithShowLegend(Visibility value)
		{
			return WithShowLegend(ToNullableBool(value));
		}

		public VisualizationExportSettings WithShowAxisSelectors(AxisSelectorsVisible value)
		{
			return new VisualizationExportSettings(unfold, unfoldSettings, showLegend, value, showTitle);
		}

		/// <summary>
		/// Unlike the legend and title overloads, a Visibility other than Visible or Hidden becomes
		/// Some rather than unset.
		/// </summary>
		public VisualizationExportSettings WithShowAxisSelectors(Visibility value)
		{
			var visibility = AxisSelectorsVisible.Some;
			switch (value)
			{
				case Visibility.Visible:
					visibility = AxisSelectorsVisible.All;
					break;
				case Visibility.Hidden:
					visibility = AxisSelectorsVisible.None;
					break;
			}

			return WithShowAxisSelectors(visibility);
		}

		public VisualizationExportSettings WithShowTitle(bool? value)
		{
			return new VisualizationExportSettings(unfold, unfoldSettings, showLegend, showAxisSelectors, value);
		}

		public VisualizationExportSettings WithShowTitle(Visibility value)
		{
			return WithShowTitle(ToNullableBool(value));
		}

		/// <summary>
		/// Replaces the whole nested settings object; passing null makes UnfoldSettings null and
		/// leaves it out of ToBundle.
		/// </summary>
		public VisualizationExportSettings WithUnfoldSettings(UnfoldSettings unfoldSettings)
		{
			return new VisualizationExportSettings(unfold, unfoldSettings, showLegend, showAxisSelectors, showTitle);
		}

		internal JsonBundle ToBundle()
		{
			var bundle = new JsonBundle();
			if (unfold != null)
			{
				bundle["unfold"] = unfold;
			}

			if (showLegend != null)
			{
				bundle["showLegend"] = showLegend;
			}

			if (showAxisSelectors != null)
			{
				// The nullable value is cast back to the enum and written as "checked",
				// "undeterminate" or "unchecked".
				bundle["showAxisSelectors"] = ToCheckboxStatus((AxisSelectorsVisible)showAxisSelectors);
			}

			if (showTitle != null)
			{
				bundle["showVisualizationTitle"] = showTitle;
			}

			if (unfoldSettings != null)
			{
				bundle["unfoldSettings"] = unfoldSettings.ToBundle();
			}

			return bundle;
		}

		/// <summary>
		/// Unlike the JSON path, the default carries a non-null UnfoldSettings with all of its
		/// options unset.
		/// </summary>
		public static VisualizationExportSettings CreateDefault()
		{
			return new VisualizationExportSettings(null, UnfoldSettings.CreateDefault(), null, null, null);
		}

		/// <summary>
		/// Inverse of ToCheckboxStatus. Matching is exact and case-sensitive, and an unknown state
		/// throws ArgumentOutOfRangeException carrying the value.
		/// </summary>
		private static AxisSelectorsVisible FromCheckboxStatus(string checkState)
		{
			switch (checkState)
			{
				case "checked":
					return AxisSelectorsVisible.All;
				case "unchecked":
					return AxisSelectorsVisible.None;
				case "undeterminate":
					return AxisSelectorsVisible.Some;
				default:
					throw new ArgumentOutOfRangeException(nameof(checkState), checkState, null);
			}
		}

		private static string ToCheckboxStatus(AxisSelectorsVisible axisSelectorsVisible)
		{
			switch (axisSelectorsVisible)
			{
				case AxisSelectorsVisible.All:
					return "checked";
				case AxisSelectorsVisible.Some:
					return "undeterminate";
				case AxisSelectorsVisible.None:
					return "unchecked";
				default:
					throw new ArgumentOutOfRangeException(nameof(axisSelectorsVisible), axisSelectorsVisible, null);
			}
		}

		private static bool? ToNullableBool(Visibility value)
		{
			switch (value)
			{
				case Visibility.Visible:
					return true;
				case Visibility.Hidden:
					return false;
				default:
					return null;
			}
		}
	}
}
