/*
 * Computes two scale-bar labels and bar lengths for a map view, one in miles or feet and one in
 * kilometres or metres. The constructor measures the horizontal ground distance across the extent
 * at its vertical centre, divides it by the map's pixel width to get distance per pixel, and picks
 * a bar width. Each formatter then rounds the distance that bar would span down to a 1, 2 or 5
 * step and shortens the bar to match the label.
 */
using System;
using System.Globalization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.MapComponents.Util;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
	/// <summary>
	/// Class for calculating the map scale.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class MapScale
	{
		private const char Space = ' ';
		private const float SuggestedWidthScale = 0.1f;
		private const float MinWidth = 68f;
		private const float MaxWidth = 250f;

		internal MapScale(GeographicExtent geographicExtent, float totalWidth)
		{
			var centerY = DistanceCalculations.CenterOf(geographicExtent.YRange.Low, geographicExtent.YRange.High);
			var miles = DistanceCalculations.HorizontalDistanceInMiles(geographicExtent.XRange.Low, geographicExtent.XRange.High, centerY);
			var km = DistanceCalculations.HorizontalDistanceInKm(geographicExtent.XRange.Low, geographicExtent.XRange.High, centerY);

			// totalWidth should be width in pixels with full scale (from rendering)
			var width = CalculateMaxWidth(totalWidth);

			FormatMile(miles / totalWidth, width);
			FormatKm(km / totalWidth, width);
		}

		internal string MilesText { get; private set; }
		internal string KilometerText { get; private set; }
		internal float MilesWidth { get; private set; }
		internal float KilometerWidth { get; private set; }

		/// <summary>
		/// Scales the value into [1, 10) by its power of ten and snaps down: 347 gives exponent 3
		/// and 3.47, so 200. A scaled value of exactly 2 snaps to 1, and zero or negative input
		/// returns 0.
		/// </summary>
		private double RoundedToOneTwoFive(double distance)
		{
			double roundedInMiles = 0;
			double exponent = Math.Floor(Math.Log10(distance) + 1);
			double rounded = distance / Math.Pow(10, exponent - 1);

			if (rounded >= 5) {
				roundedInMiles = 5 * Math.Pow(10, exponent - 1);
			} else if (rounded < 5 && rounded > 2) {
				roundedInMiles = 2 * Math.Pow(10, exponent - 1);
			} else if (rounded > 0) {
				roundedInMiles = Math.Pow(10, exponent - 1);
			}
			return roundedInMiles;
		}

		/// <summary>
		/// Calculates maximum with for <paramref name="totalWidth"/>
		/// </summary>
		/// <param name="totalWidth">Total width of the map in pixels</param>
		private float CalculateMaxWidth(float totalWidth)
		{
			// Takes 10% of the map width, limited to 136 to 250 pixels: 800 px gives 80, which is
			// raised to 136.
			float preferredWidth = totalWidth * SuggestedWidthScale;
			if (preferredWidth / 2 < MinWidth) {
				return MinWidth * 2;
			} else if (preferredWidth > MaxWidth) {
				return MaxWidth;
			}
			return preferredWidth;
		}

		private void FormatMile(double distancePerPixel, float width)
		{
			double miles = distancePerPixel * width;
			var unit = Resources.MapScaleMileUnit;
			// Below one mile the label switches to feet, so it never shows a fraction of a mile.
			if (miles < 1) {
				unit = Resources.MapScaleFootUnit;
				miles = miles * 5280;
			}
			var val = RoundedToOneTwoFive(miles);
			// The offset equals val / miles: for 347 miles over 200 px, val is 200 and the bar is
			// about 115 px.
			double offset = 1 - (miles - val) / miles;
			MilesText = Convert.ToString(val, CultureInfo.CurrentCulture) + Space + unit;
			MilesWidth = Convert.ToSingle(width * offset);
		}

		private void FormatKm(double distancePerPixel, float width)
		{
			double km = distancePerPixel * width;
			var unit = Resources.MapScaleKilometerUnit;
			if (km < 1) {
				unit = Resources.MapScaleMeterUnit;
				km = km * 1000;
			}
			var val = RoundedToOneTwoFive(km);
			var diff = km - val;
			double offset = 1 - diff / km;

			KilometerText = Convert.ToString(val, CultureInfo.CurrentCulture) + Space + unit;
			KilometerWidth = Convert.ToSingle(width * offset);
		}
	}
}
