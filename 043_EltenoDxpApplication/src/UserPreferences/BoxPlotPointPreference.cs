using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// The preferred look of one reference point of new box plots: the statistical method it marks,
	/// whether it is shown, its colour (null for the theme colour), line style and marker shape, and
	/// whether it is drawn as a line.
	/// </summary>
	[Serializable]
	[PersistenceVersion(1, 0)]
	internal sealed class BoxPlotPointPreference
	{
		private readonly string methodName;
		private bool visible;
		private ColorInfo? colorInfo;
		private LineStyle lineStyle;
		private PreferenceMarkerType markerShape;
		private bool showAsLine;

		/// <summary>
		/// Creates a reference point preference.
		/// </summary>
		public BoxPlotPointPreference(string methodName, bool visible, ColorInfo? colorInfo, LineStyle lineStyle, PreferenceMarkerType markerShape, bool showAsLine)
		{
			this.methodName = methodName;
			this.visible = visible;
			this.colorInfo = colorInfo;
			this.lineStyle = lineStyle;
			this.markerShape = markerShape;
			this.showAsLine = showAsLine;
		}

		/// <summary>
		/// Creates a copy of the preference.
		/// </summary>
		public BoxPlotPointPreference(BoxPlotPointPreference other)
			: this(other.methodName, other.visible, other.colorInfo, other.lineStyle, other.markerShape, other.showAsLine)
		{
		}

		/// <summary>Gets the name of the statistical method the point marks.</summary>
		public string MethodName => methodName;

		/// <summary>Gets or sets whether the point is shown.</summary>
		public bool Visible { get => visible; set => visible = value; }

		/// <summary>Gets or sets the colour of the point, or null for the theme colour.</summary>
		public ColorInfo? ColorInfo { get => colorInfo; set => colorInfo = value; }

		/// <summary>Gets or sets the line style of the point.</summary>
		public LineStyle LineStyle { get => lineStyle; set => lineStyle = value; }

		/// <summary>Gets or sets the marker shape of the point.</summary>
		public PreferenceMarkerType MarkerShape { get => markerShape; set => markerShape = value; }

		/// <summary>Gets or sets whether the point is drawn as a line across the box.</summary>
		public bool ShowAsLine { get => showAsLine; set => showAsLine = value; }

		/// <summary>
		/// Gets the preferred reference point for the method: the one in the box plot preferences
		/// with its name, or a hidden point with the theme colour, a single line and a circle marker.
		/// </summary>
		internal static BoxPlotPointPreference GetDefaultObject(IPublicMethod method)
		{
			BoxPlotPreferences preferences = AnalysisServices.GetService<PreferenceManager>()?.GetPreference<BoxPlotPreferences>();
			if (preferences != null)
			{
				foreach (BoxPlotPointPreference point in preferences.ReferencePoints)
				{
					if (string.Equals(point.MethodName, method.Name, StringComparison.OrdinalIgnoreCase))
					{
						return point;
					}
				}
			}

			return new BoxPlotPointPreference(method.Name, false, null, LineStyle.Single, PreferenceMarkerType.Circle, false);
		}

		/// <summary>
		/// Gets the name of the method, among <paramref name="methods"/>, that has the given name
		/// regardless of case, spelt as the method spells it; null when none has.
		/// </summary>
		internal static string GetExactMethodName(IList<IPublicMethod> methods, string name)
		{
			if (name == null)
			{
				return null;
			}

			foreach (IPublicMethod method in methods)
			{
				if (string.Equals(method.Name, name, StringComparison.OrdinalIgnoreCase))
				{
					return method.Name;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the names of the box plot's available methods for the given names, in their order;
		/// names no method has are left out.
		/// </summary>
		internal static IList<string> GetExactMethodList(IEnumerable<string> names)
		{
			IList<IPublicMethod> methods = BoxPlot.AvailableAggregationMethods;
			var result = new List<string>();
			foreach (string name in names)
			{
				string exactName = GetExactMethodName(methods, name);
				if (exactName != null)
				{
					result.Add(exactName);
				}
			}

			return result;
		}
	}
}
