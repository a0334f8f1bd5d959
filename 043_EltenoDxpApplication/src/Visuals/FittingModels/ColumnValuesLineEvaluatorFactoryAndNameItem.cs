/*
 * Reads a multi-line geometry stored as a binary blob in a curve's result values and turns each
 * line into a list of device-space points for drawing. Points pass through optional per-axis value
 * transformers before the axis device mappers, and a point is dropped if either transformer
 * rejects it. The factory creates ColumnValuesLine instances under the CurveDraw licensed feature.
 * The name detail item shows one of four localized labels picked by its stored indicator. Its
 * tooltip adds the matching column name from the enclosing ColumnValuesLine.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.FittingModels {
	/// <summary>
	/// Holds the axis mappers and transformers passed at construction; Evaluate ignores context and
	/// panel and always reads the result named "MultiLine Binary Data".
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ColumnValuesLineEvaluator : ICurveEvaluator {
		private readonly DeviceMapper xaxisMapper;
		private readonly IValueTransformer xTransformer;
		private readonly DeviceMapper yaxisMapper;
		private readonly IValueTransformer yTransformer;

		public ColumnValuesLineEvaluator(DeviceMapper xaxisMapper, IValueTransformer xTransformer,
			DeviceMapper yaxisMapper, IValueTransformer yTransformer) {
			this.xaxisMapper = xaxisMapper;
			this.xTransformer = xTransformer;
			this.yaxisMapper = yaxisMapper;
			this.yTransformer = yTransformer;
		}

		public IList<IList<PointF>> Evaluate(ResultValueCollection resultValues, Plot2dViewContext context, Plot2dPanel panel) {
			return FromBlobToDeviceSegments(resultValues, "MultiLine Binary Data", xaxisMapper, xTransformer, yaxisMapper, yTransformer);
		}

		[DoNotUseOutsideAssembly]
		internal static IList<IList<PointF>> FromBlobToDeviceSegments(ResultValueCollection resultValues, string blobName,
			DeviceMapper xAxisDeviceMapper, IValueTransformer xTransformer, DeviceMapper yAxisDeviceMapper, IValueTransformer yTransformer) {
			// A null result value casts to null and falls through to the empty list returned at
			// the end.
			var blob = (BinaryLargeObject)resultValues.GetResult(blobName).Value;
			if (blob != null) {
				using (var byteStream = blob.GetByteStream()) {
					using (var s = new BinaryReader(byteStream)) {
						WKBMultiLineString multiLineString = new WKBMultiLineString(s, true);
						// Sized to the number of lines, so each line fills one slot in order
						// through index k.
						ChunkedArray<IList<PointF>> chunkedArray = new ChunkedArray<IList<PointF>>(new ChunkedArray<PointF>(default(PointF), 0), multiLineString.Lines.Length);
						int k = 0;
						foreach (WKBLineString line in multiLineString.Lines) {
							Elteno.Dxp.Data.Collections.ChunkedList<PointF> resultPoints = new Elteno.Dxp.Data.Collections.ChunkedList<PointF>(line.Points.Length);

							for (int i = 0; i < line.Points.Length; i++) {
								double x = line.Points[i].X;
								double y = line.Points[i].Y;
								// A point is kept only when every non-null transformer accepts its
								// coordinate; for a three-point line whose middle y fails
								// TryTransform, the segment holds two points.
								if (xTransformer == null || xTransformer.TryTransform(x, out x)) {
									if (yTransformer == null || yTransformer.TryTransform(y, out y)) {
										resultPoints.Add(new PointF(xAxisDeviceMapper.MapToDevice(x), yAxisDeviceMapper.MapToDevice(y)));
									}
								}
							}

							// The segment is stored even when all its points were dropped, so the
							// result always has as many entries as the blob has lines.
							chunkedArray[k++] = resultPoints;
						}
						return chunkedArray;
					}
				}
			}
			return new List<IList<PointF>>();
		}
	}

	/// <summary>
	/// Registers ColumnValuesLine under its type identifier and the CurveDraw licensed feature;
	/// CreateCore returns a new, unconfigured instance.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ColumnValuesLineFactory : FittingModelFactory<ColumnValuesLine> {

		public ColumnValuesLineFactory()
			: base(FittingModelTypeIdentifiers.ColumnValuesLine, LicensedFeatures.CurveDraw) {
		}

		protected override ColumnValuesLine CreateCore() {
			return new ColumnValuesLine();
		}

		protected override string GetContextMenuName() {
			return Elteno.Dxp.Application.Properties.Resources.ColumnValuesLineContextMenuTitle;
		}
	}

	[Serializable]
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(52, 0)]
	[PersistenceCompatibilityFieldRemoved(52, 0, "DispalyName", typeof(string))]
	internal class ColumnValuesLineNameReferenceDetailItem : ReferenceDetailItem {

		/// <summary>
		/// Picks which label DisplayName returns and which column name the tooltip looks up; set
		/// once, then persisted.
		/// </summary>
		private readonly ColumnValuesLineNamesIndicator nameIndicator;

		public ColumnValuesLineNameReferenceDetailItem(ColumnValuesLineNamesIndicator nameIndicator)
			: base("Name") {
			this.CreateReadOnlyProperty(PrivatePropertyNames.NameIndicator, nameIndicator, out this.nameIndicator);
		}

		internal ColumnValuesLineNameReferenceDetailItem(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.NameIndicator, out this.nameIndicator);
		}

		public override string DisplayName {
			get {
				switch (this.nameIndicator) {
					case ColumnValuesLineNamesIndicator.DataTableIndicator:
						return Elteno.Dxp.Application.Properties.Resources.ColumnValuesLineDataTableDetailItemName;
					case ColumnValuesLineNamesIndicator.XValuesColumnIndicator:
						return Elteno.Dxp.Application.Properties.Resources.ColumnValuesLineXValuesColumnDetailItemName;
					case ColumnValuesLineNamesIndicator.YValuesColumnIndicator:
						return Elteno.Dxp.Application.Properties.Resources.ColumnValuesLineYValuesColumnDetailItemName;
					case ColumnValuesLineNamesIndicator.SortColumnIndicator:
						return Elteno.Dxp.Application.Properties.Resources.ColumnValuesLineSortColumnDetailItemName;
					default:
						// Reached for any indicator value outside the four cases, which also makes
						// the tooltip and older-version serialization throw.
						throw ExceptionHelper.NotSupported(string.Format("Unsupported name indicator: ${0}", nameIndicator));
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal override string GetTooltipText(int category, ResultValueCollection resultValues) {
			// Needs a ColumnValuesLine ancestor in the document context; the text is the label,
			// the colon separator, then that ancestor's column name for this indicator.
			var ancestor = Context.GetAncestor<ColumnValuesLine>();
			return DisplayName + Elteno.Dxp.Application.Properties.Resources.ColonWithSpaceStringForDisplay + ancestor.GetColumnName(this.nameIndicator);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.NameIndicator, this.nameIndicator);

			// Persisting to a version below 52.0 also writes the display text under the old
			// "DispalyName" key declared in the compatibility attribute.
			if (context.GetPersistingVersion().IsLessThan(52, 0)) {
				info.AddValue("DispalyName", DisplayName);
			}
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
			public static readonly PropertyName NameIndicator = DocumentNode.PropertyNames.CreatePropertyName("NameIndicator");
		}
	}
}
