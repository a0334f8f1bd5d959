/*
 * Holds a fixed, descending list of map scale steps for one projection and picks the step that
 * fits an extent on a device. The constructor builds 19 steps from the projection's limiting
 * extent, each half the one before. Deserialization reads stored steps instead, and upgrades data
 * saved before version 14. CalculateScaleStepIndex chooses an index, and ExtendExtentToStep uses
 * that index to widen the projected extent so it fills the device at that step's scale.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Compatibility;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;


namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	[Serializable]
	[Immutable]
	[PersistenceVersion(14, 0)]
	internal sealed class ScaleStepCollection : ISerializable
	{
		public static readonly ScaleStepCollection Default = new ScaleStepCollection(Projection.WebMercator);

		private readonly Projection projection;
		/// <summary>
		/// Map units per device pixel, largest at index 0; the index search in
		/// CalculateScaleStepIndex relies on this descending order.
		/// </summary>
		private readonly double[] scales;

		public ScaleStepCollection(Projection projection)
		{
			this.projection = projection;
			scales = GetScales().ToArray();
		}

		private ScaleStepCollection(SerializationInfo info, StreamingContext context)
		{

			PersistenceVersionAttribute persistedVersion = context.GetPersistedVersion(info, typeof(ScaleStepCollection));

			if (persistedVersion.IsLessThan(14, 0))
			{
				var crs = (Pre65MapChartCrs)info.GetValue("Crs", typeof(Pre65MapChartCrs));
				projection = Pre65MapChartCrs.CreateProjection(crs);
			}
			else
			{
				projection = (Projection)info.GetValue("Projection", typeof(Projection));
			}

			scales = (double[])info.GetValue("Scales", typeof(double[]));

			// Steps persisted before version 14 are re-sorted to descending order, which the index
			// search assumes.
			if(persistedVersion.IsLessThan(14,0))
			{
				scales = scales.OrderByDescending(x => x).ToArray();
			}
		}

		public int Count => scales.Length;

		public Projection Projection => projection;

		public double[] Scales => scales;

		public double this[int index] => scales[index];

		public Tuple<GeographicExtent, int> ExtendExtentToStep(SizeF deviceSize,
			GeographicExtent extent, int? limitLow, int? limitHigh)
		{
			GeographicExtent projected = extent.ProjectTo(Projection, false);
			double originalWidth = Math.Abs(projected.XRange.Span);
			double originalHeight = Math.Abs(projected.YRange.Span);

			// Example: a projected 1000 by 200 extent on a 100 by 50 device with steps 16, 8, 4
			// picks 16; the expected size is 1600 by 800, so Extend receives dx 600 and dy 600.
			int scaleIndex = CalculateScaleStepIndex(deviceSize, extent, limitLow, limitHigh);
			double scale = scaleIndex == -1 ? scales.Last() : scales[scaleIndex];
			double expectedWidth = scale * deviceSize.Width;
			double expectedHeight = scale * deviceSize.Height;

			double dx = expectedWidth - originalWidth;
			double dy = expectedHeight - originalHeight;

			var extended = projected.Extend(dx, dy);

			return new Tuple<GeographicExtent, int>(extended, scaleIndex);
		}

		public int CalculateScaleStepIndex(SizeF deviceSize, GeographicExtent extent, int? limitLow, int? limitHigh)
		{
			if (deviceSize.Width <= 0 || deviceSize.Height <= 0)
			{
				return -1;
			}

			GeographicExtent projected = extent.ProjectTo(Projection, false);
			double extentWidth = Math.Abs(projected.XRange.Span);
			double extentHeight = Math.Abs(projected.YRange.Span);
			double devicePixelWidth = extentWidth / deviceSize.Width;
			double devicePixelHeight = extentHeight / deviceSize.Height;
			double devicePixelSize = Math.Max(devicePixelWidth, devicePixelHeight);

			// Walks from the smallest allowed step toward larger ones and returns the first whose
			// scale covers the pixel size, within 1 percent; with pixel size 10, steps 4 and 8
			// fail and 16 is returned.
			for (int i = limitHigh ?? (scales.Length - 1); i >= (limitLow ?? 0); --i)
			{
				double scaleStep = scales[i];
				if (devicePixelSize <= scaleStep || Math.Abs(scaleStep - devicePixelSize) < scaleStep / 100.0)
				{
					return i;
				}
			}

			// When no step is large enough, falls back to the low limit, or to -1 when there are
			// no steps at all.
			return scales.Any() ? (limitLow ?? 0) : -1;
		}

		public void GetObjectData(SerializationInfo info,
			StreamingContext context)
		{
			info.AddValue("Scales", scales);
			info.AddValue("Projection", projection);
		}

		private IEnumerable<double> GetScales()
		{
			if (Projection == Projection.None)
			{
				return Array.Empty<double>();
			}

			if (Projection.LimitingExtent == null)
			{
				return Array.Empty<double>();
			}
			// Example: if the larger span of the limiting extent is 512, the steps are 2, 1, 0.5
			// and so on.
			double tile0Size = Math.Max(Projection.LimitingExtent.XRange.Span, Projection.LimitingExtent.YRange.Span) / 256;

			var list = new List<double>(19);
			for (int i = 0; i < 19; ++i)
			{
				double tileSize = tile0Size / Math.Pow(2, i);
				list.Add(tileSize);
			}
			return list;
		}
	}
}
