/*
 * Builds block cursors that turn per-row numeric data into device-space positions and error-bar
 * values for a 2D plot panel. CreateCursor checks four setups in order: a map layer, a marker
 * layer (scatter-axis values or longitude/latitude reprojected through a CRS transformation), a
 * single X/Y device mapper pair, and one X mapper with a per-facet Y mapper picked by a feature
 * cursor. Each setup wraps child cursors in a BlockGetter lambda that reads their current blocks
 * and fills the values and valid arrays for count rows. If no setup applies or one fails, an
 * invalid cursor is returned. The error cursors follow the same pattern, through
 * CreateSingleScaleErrorCursor or a per-facet lookup.
 */
using System;
using SharpDX;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Extensions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;

namespace Elteno.Dxp.Application.Visuals.Components {
	[DoNotUseOutsideAssembly]
	internal static class Plot2dPanelCursor {
		/// <summary>
		/// keepPrecision is passed to TryMapValues for maps, skips rounding for marker layers, and
		/// picks MapToRawDevice over MapToDevice for a single mapper pair. The facet setup does not
		/// read it.
		/// </summary>
		internal static IDataRowCompatibleCursor<Pair<float, float>> CreateCursor(Plot2dPanel panel, bool keepPrecision, DataRowCursorBuilder cursorBuilder, MarkerLayerViewContext markerLayerViewContext, DataView2 view, ScatterLayer scatterLayer = null) {
			IDataRowCompatibleCursor<Pair<float, float>> cursor = null;

			//Create position cursor for maps.
			if (panel.MapLayer != null) {
				var viewContext = panel.ViewContext;
				ExpressionCursor<double> xNumericCursor;
				ExpressionCursor<double> yNumericCursor;
				// If either input cursor can't be obtained, cursor stays null and the final line
				// returns an invalid cursor.
				if (panel.MapLayer.TryGetInputCursors(viewContext, cursorBuilder, out xNumericCursor, out yNumericCursor)) {
					var mapLayout = viewContext.Items.MapLayout;
					// mapLayout is captured once, but panel.MapLayer and panel.InnerBounds are
					// read again on every block. A row is valid only if both coordinates are valid
					// and TryMapValues succeeds. Invalid rows keep whatever was already in
					// values[i].
					BlockGetter<Pair<float, float>> blockGetter = (values, valid, count) => {
						bool[] validX;
						bool[] validY;
						var vx = xNumericCursor.GetCurrentBlock(out validX);
						var vy = yNumericCursor.GetCurrentBlock(out validY);
						for (int i = 0; i < count; i++) {
							float x;
							float y;
							if (validX[i] && validY[i] && panel.MapLayer.TryMapValues(panel.InnerBounds, mapLayout, viewContext, keepPrecision, vx[i], vy[i], out x, out y)) {
								values[i] = new Pair<float, float>(x, y);
								valid[i] = true;
							}
							else {
								valid[i] = false;
							}
						}
					};
					cursor = cursorBuilder.Create(blockGetter);
				}
			}
			else if (markerLayerViewContext != null) {
				var crsTransformation = markerLayerViewContext.CrsTransformation;
				ExpressionCursor<double> xNumericCursor;
				ExpressionCursor<double> yNumericCursor;
				// Without geocoding, positions come from the scatter layer's axis row mappers. A
				// missing scatterLayer, a null mapper, or a mapper that can't build a transformed
				// cursor returns an invalid cursor at once.
				if (!markerLayerViewContext.UseGeocoding) {
					ExpressionCursorBuilder<double> xCursorBuilder;
					ExpressionCursorBuilder<double> yCursorBuilder;

					INumericRowMapper xRowMapper = null;
					INumericRowMapper yRowMapper = null;
					if (scatterLayer != null) {
						// The direct cast throws InvalidCastException if an axis scale does not
						// implement IPlot2dPanelMapperProvider.
						xRowMapper = ((IPlot2dPanelMapperProvider)scatterLayer.XAxis.Scale).RowMapper;
						yRowMapper = ((IPlot2dPanelMapperProvider)scatterLayer.YAxis.Scale).RowMapper;
					}
					if (xRowMapper == null || !xRowMapper.TryCreateTransformedNumericCursor(out xCursorBuilder) || yRowMapper == null || !yRowMapper.TryCreateTransformedNumericCursor(out yCursorBuilder)) {
						return cursorBuilder.CreateInvalid<Pair<float, float>>();
					}
					xNumericCursor = cursorBuilder.Create(xCursorBuilder);
					yNumericCursor = cursorBuilder.Create(yCursorBuilder);
				}
				else {
					IDataColumn xCol;
					IDataColumn yCol;
					// With geocoding, X is read from the view's "__Longitude__" column and Y from
					// "__Latitude__". If either column is missing, an invalid cursor is returned.
					if (!view.TryGetColumn("__Longitude__", out xCol) || !view.TryGetColumn("__Latitude__", out yCol)) {
						return cursorBuilder.CreateInvalid<Pair<float, float>>();
					}
					xNumericCursor = cursorBuilder.CreateNumeric(xCol);
					yNumericCursor = cursorBuilder.CreateNumeric(yCol);
				}

				// Two passes are used. The first marks validity and counts the valid rows. The
				// second packs only the valid rows into points, and pointToIndexLocation records
				// each point's row, so the CRS transform runs once per block. Example: count 4
				// with validity [T,F,T,T] gives 3 points and the map [0,2,3], so points[1] is
				// written back to row 2.
				BlockGetter<Pair<float, float>> blockGetter = (values, valid, count) => {
					bool[] validX;
					bool[] validY;
					double[] vx = xNumericCursor.GetCurrentBlock(out validX);
					double[] vy = yNumericCursor.GetCurrentBlock(out validY);
					int validCount = 0;
					for (int i = 0; i < count; i++) {
						valid[i] = validX[i] && validY[i];
						validCount += valid[i] ? 1 : 0;
					}
					var points = new PointD[validCount];
					var pointToIndexLocation = new int[validCount];
					int p = 0;
					for (int i = 0; i < count; i++) {
						if (valid[i]) {
							points[p] = new PointD(vx[i], vy[i]);
							pointToIndexLocation[p] = i;
							p++;
						}
					}
					if (validCount > 0) {
						// Success is judged per point afterwards: a NaN in either coordinate marks
						// that row invalid.
						crsTransformation.TryTransform(points, false);

						for (int p2 = 0; p2 < points.Length; p2++) {
							int i = pointToIndexLocation[p2];
							if (keepPrecision) {
								values[i] = new Pair<float, float>((float)points[p2].X, (float)points[p2].Y);
							}
							else {
								// Math.Round rounds midpoints to even by default, so 12.5 becomes
								// 12 and 13.5 becomes 14.
								values[i] = new Pair<float, float>((float)Math.Round(points[p2].X), (float)Math.Round(points[p2].Y));
							}

							valid[i] = !float.IsNaN(values[i].First) && !float.IsNaN(values[i].Second);
						}
					}
				};
				cursor = cursorBuilder.Create(blockGetter);
			}

			//Create position cursor for facetted lines.
			else if (panel.XDeviceMapper != null && panel.YDeviceMapper != null) {
				var xDeviceMapper = panel.XDeviceMapper;
				var yDeviceMapper = panel.YDeviceMapper;
				ExpressionCursor<double> xNumericCursor;
				ExpressionCursor<double> yNumericCursor;

				ExpressionCursorBuilder<double> xCursorBuilder;
				ExpressionCursorBuilder<double> yCursorBuilder;
				if (panel.XRowMapper.TryCreateTransformedNumericCursor(out xCursorBuilder) && panel.YRowMapper.TryCreateTransformedNumericCursor(out yCursorBuilder)) {
					xNumericCursor = cursorBuilder.Create(xCursorBuilder);
					yNumericCursor = cursorBuilder.Create(yCursorBuilder);
					BlockGetter<Pair<float, float>> blockGetter = (values, valid, count) => {
						bool[] validX;
						bool[] validY;
						double[] vx = xNumericCursor.GetCurrentBlock(out validX);
						double[] vy = yNumericCursor.GetCurrentBlock(out validY);
						for (int i = 0; i < count; i++) {
							if (validX[i] && validY[i]) {
								if (keepPrecision) {
									values[i] = new Pair<float, float>(xDeviceMapper.MapToRawDevice(vx[i]), yDeviceMapper.MapToRawDevice(vy[i]));
								}
								else {
									values[i] = new Pair<float, float>(xDeviceMapper.MapToDevice(vx[i]), yDeviceMapper.MapToDevice(vy[i]));
								}
								valid[i] = true;
							}
							else {
								valid[i] = false;
							}
						}
					};
					cursor = cursorBuilder.Create(blockGetter);
				}
			}

			//Create position cursor for facetted lines, different range for each facet, when not using multiple columns.
			else if (panel.XDeviceMapper != null && panel.YDeviceMappers != null && panel.YDeviceMappers.Length > 0 && panel.YRowMappers[0].DataColumn != null) {
				var xDeviceMapper = panel.XDeviceMapper;
				ExpressionCursorBuilder<double> xCursorBuilder;
				if (panel.XRowMapper.TryCreateTransformedNumericCursor(out xCursorBuilder)) {
					var xNumericCursor = cursorBuilder.Create(xCursorBuilder);
					var yNumericCursor = cursorBuilder.CreateNumeric(panel.YRowMappers[0].DataColumn);
					// For each row, the feature cursor gives an index into YRowMappers and
					// YDeviceMappers.
					var featureCursor = panel.YFeatureMap.CreateCursor(cursorBuilder);
					BlockGetter<Pair<float, float>> blockGetter = (values, valid, count) => {
						bool[] validFeature;
						bool[] validX;
						bool[] validY;
						int[] features = featureCursor.GetCurrentBlock(out validFeature);
						double[] vx = xNumericCursor.GetCurrentBlock(out validX);
						double[] vy = yNumericCursor.GetCurrentBlock(out validY);
						for (int rowIndex = 0; rowIndex < count; rowIndex++) {
							// The feature index selects the facet's mapper. Rows whose feature
							// is invalid are marked invalid.
							int featureIndex = features[rowIndex];
							if (validFeature[rowIndex] && validX[rowIndex] && validY[rowIndex]) {
								double y = vy[rowIndex];
								IValueTransformer yTransformer = panel.YRowMappers[featureIndex].Transformer;
								// A null transformer leaves y unchanged. A failed transform marks
								// only this row invalid.
								if (yTransformer != null && !yTransformer.TryTransform(y, out y)) {
									valid[rowIndex] = false;
									continue;
								}
								values[rowIndex] = new Pair<float, float>(xDeviceMapper.MapToDevice(vx[rowIndex]), panel.YDeviceMappers[featureIndex].MapToDevice(y));
								valid[rowIndex] = true;
							}
							else {
								valid[rowIndex] = false;
							}
						}
					};
					cursor = cursorBuilder.Create(blockGetter);
				}
			}
			// Catches the setups that fell through or failed to build, so CreateCursor never
			// returns null.
			return cursor ?? cursorBuilder.CreateInvalid<Pair<float, float>>();
		}

		/// <summary>
		/// For a single Y mapper, a transformer is used only if YRowMapper is a
		/// ContinuousRowMapper. With neither YDeviceMapper nor YDeviceMappers set, this returns
		/// null, so callers must check for it.
		/// </summary>
		public static IDataRowCompatibleCursor<float> CreateYErrorCursor(Plot2dPanel panel, ExpressionCursor<double> numericValueCursor, DataRowCursorBuilder builder) {
			if (panel.YDeviceMapper != null) {
				IValueTransformer transformer = null;
				var rowMapper = panel.YRowMapper as ContinuousRowMapper;
				if (rowMapper != null) {
					transformer = rowMapper.Transformer;
				}
				return CreateSingleScaleErrorCursor(numericValueCursor, transformer, panel.YDeviceMapper, builder);
			}
			else if (panel.YDeviceMappers != null) {
				var featureCursor = panel.YFeatureMap.CreateCursor(builder);
				var rowMappers = panel.YRowMappers;
				var deviceMappers = panel.YDeviceMappers;
				BlockGetter<float> blockGetter = (values, valid, count) => {
					bool[] validFeature;
					bool[] validVal;
					int[] features = featureCursor.GetCurrentBlock(out validFeature);
					double[] vy = numericValueCursor.GetCurrentBlock(out validVal);
					for (int rowIndex = 0; rowIndex < count; rowIndex++) {
						int featureIndex = features[rowIndex];
						// Clearing valid first means every failure path leaves the row invalid
						// without needing an else branch.
						valid[rowIndex] = false;
						if (validFeature[rowIndex] && validVal[rowIndex]) {
							double y = vy[rowIndex];
							var transformer = rowMappers[featureIndex].Transformer;
							if (transformer == null || transformer.TryTransform(y, out y)) {
								values[rowIndex] = deviceMappers[featureIndex].MapToDevice(y);
								valid[rowIndex] = true;
							}
						}
					}
				};
				return builder.Create(blockGetter);
			}
			return null;
		}

		/// <summary>
		/// Shared by the X and Y error cursors. Rows with an invalid value, or whose transform
		/// fails, are marked invalid. All other rows are mapped with MapToDevice.
		/// </summary>
		private static IDataRowCompatibleCursor<float> CreateSingleScaleErrorCursor(IDataRowCompatibleCursor<double> numericValueCursor, IValueTransformer transformer, DeviceMapper deviceMapper, DataRowCursorBuilder builder) {
			BlockGetter<float> blockGetter = (values, valid, count) => {
				bool[] validVal;
				double[] vy = numericValueCursor.GetCurrentBlock(out validVal);
				for (int rowIndex = 0; rowIndex < count; rowIndex++) {
					if (!validVal[rowIndex]) {
						valid[rowIndex] = false;
						continue;
					}
					double y = vy[rowIndex];
					if (transformer != null && !transformer.TryTransform(y, out y)) {
						valid[rowIndex] = false;
						continue;
					}
					values[rowIndex] = deviceMapper.MapToDevice(y);
					valid[rowIndex] = true;
				}
			};
			return builder.Create(blockGetter);
		}

		public static IDataRowCompatibleCursor<float> CreateXErrorCursor(Plot2dPanel panel, IDataRowCompatibleCursor<double> numericValueCursor, DataRowCursorBuilder builder) {
			// The direct cast throws if XRowMapper is some other kind of mapper. A null XRowMapper
			// throws when .Transformer is read.
			return CreateSingleScaleErrorCursor(numericValueCursor, ((ContinuousRowMapper)panel.XRowMapper).Transformer, panel.XDeviceMapper, builder);
		}
	}
}
