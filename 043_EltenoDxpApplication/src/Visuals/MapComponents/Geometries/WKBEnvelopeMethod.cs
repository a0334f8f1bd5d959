/*
 * Row methods that read a binary column of WKB geometry and return one double per row, taken from
 * the geometry's bounding box. The abstract base parses the blob, takes the geometry's BoundingBox
 * and hands it to CalculateWKB. Each of the six subclasses implements CalculateWKB to pick the low
 * or high end of the X or Y range, or a coordinate of the box center. A row becomes null when the
 * argument is not a binary blob, when parsing gives no geometry, when the geometry has no box, or
 * when a needed axis range is not valid. Each subclass passes its method name and a map column
 * name, which the base stores in the output column properties.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries
{
	/// <summary>
	/// Shared pipeline for the envelope methods: subclasses supply only the axis choice, the name,
	/// the map column identifier and the resource texts.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute()]
	internal abstract class WKBEnvelopeMethodBase : RowMethod<double>
	{
		/// <summary>
		/// Called only with a non-null box; implementations must either set a value or set null on
		/// result, because the base writes nothing after this call.
		/// </summary>
		protected abstract void CalculateWKB(BoundingBox box, DataValue<double> result);

		/// <summary>
		/// Equal input rows give equal results; the output column is tagged with the map column
		/// type the subclass passes in.
		/// </summary>
		protected WKBEnvelopeMethodBase(string name, string mapIdentifier)
			: base(name, "Elteno", MethodProperties.None, CreateOutputProperties(mapIdentifier), CalculationType.Columns(DataType.Binary)) { }

		/// <summary>
		/// Reads only arguments[0], the single binary column declared through
		/// CalculationType.Columns(DataType.Binary), and checks at each stage before going further,
		/// so a bad row gives null and the box is never read from a missing geometry.
		/// </summary>
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
		{
			// The as cast yields null when the argument is not a binary value, and that row
			// becomes null instead of failing.
			DataValue<BinaryLargeObject> blob = arguments[0] as DataValue<BinaryLargeObject>;
			if (blob == null)
				result.SetNullValue();
			else
			{
				// A null return, checked next, is treated as unreadable geometry.
				WKBGeometry wkbGeometry = WKBGeometry.CreateSlow(blob.ValidValue);
				if (wkbGeometry == null)
					result.SetNullValue();
				else
				{
					BoundingBox box = wkbGeometry.BoundingBox;
					// A geometry can parse yet have no box; that row becomes null rather than
					// reaching the subclass.
					if (box == null)
						result.SetNullValue();
					else
						CalculateWKB(box, result);
				}
			}
		}

		/// <summary>
		/// The query operator name is the method name itself, for example "WKBEnvelopeXMin".
		/// </summary>
		internal override string QueryOperatorName
		{
			get { return this.Name; }
		}

		/// <summary>
		/// Lists these methods among the spatial functions.
		/// </summary>
		public override string Section
		{
			get { return Sections.SpatialFunctions; }
		}

		/// <summary>
		/// Tags the output column with "MapChart.ColumnTypeId", so a result column carries the map
		/// role of its subclass, for example MapDataSourceColumn.XMin.Name for WKBEnvelopeXMin.
		/// </summary>
		private static IDataPropertiesAccessor CreateOutputProperties(string mapIdentifier)
		{
			var result = new UnboundPropertyContainer();
			result.SetProperty("MapChart.ColumnTypeId", mapIdentifier);
			return result;
		}
	}

	[DoNotUseOutsideAssemblyAttribute()]
	internal class WKBEnvelopeXMin : WKBEnvelopeMethodBase
	{
		/// <summary>
		/// The same string serves as the method name and, through QueryOperatorName, as the
		/// operator name.
		/// </summary>
		public WKBEnvelopeXMin() : base("WKBEnvelopeXMin", MapDataSourceColumn.XMin.Name) { }

		/// <summary>
		/// Checks only the X range; for a box whose X runs from 2 to 8 the result is 2.
		/// </summary>
		protected override void CalculateWKB(BoundingBox box, DataValue<double> result)
		{
			if (!box.X.IsValidRange)
				result.SetNullValue();
			else
				result.ValidValue = box.X.Low;
		}

		public override string Description
		{
			get { return Resources.WKBEnvelopeXMinMethod_Description; }
		}

		public override string DisplayName
		{
			get { return Resources.WKBEnvelopeXMinMethod_DisplayName; }
		}
	}

	[DoNotUseOutsideAssemblyAttribute()]
	internal class WKBEnvelopeXMax : WKBEnvelopeMethodBase
	{
		public WKBEnvelopeXMax() : base("WKBEnvelopeXMax", MapDataSourceColumn.XMax.Name) { }

		/// <summary>
		/// For a box whose X runs from 2 to 8 the result is 8; an invalid X range gives null
		/// whatever Y holds.
		/// </summary>
		protected override void CalculateWKB(BoundingBox box, DataValue<double> result)
		{
			if (!box.X.IsValidRange)
				result.SetNullValue();
			else
				result.ValidValue = box.X.High;
		}

		public override string Description
		{
			get { return Resources.WKBEnvelopeXMaxMethod_Description; }
		}

		public override string DisplayName
		{
			get { return Resources.WKBEnvelopeXMaxMethod_DisplayName; }
		}
	}

	[DoNotUseOutsideAssemblyAttribute()]
	internal class WKBEnvelopeYMin : WKBEnvelopeMethodBase
	{
		public WKBEnvelopeYMin() : base("WKBEnvelopeYMin", MapDataSourceColumn.YMin.Name) { }

		/// <summary>
		/// Uses only the Y range; for Y from 1 to 5 the result is 1.
		/// </summary>
		protected override void CalculateWKB(BoundingBox box, DataValue<double> result)
		{
			if (!box.Y.IsValidRange)
				result.SetNullValue();
			else
				result.ValidValue = box.Y.Low;
		}

		public override string Description
		{
			get { return Resources.WKBEnvelopeYMinMethod_Description; }
		}

		public override string DisplayName
		{
			get { return Resources.WKBEnvelopeYMinMethod_DisplayName; }
		}
	}

	[DoNotUseOutsideAssemblyAttribute()]
	internal class WKBEnvelopeYMax : WKBEnvelopeMethodBase
	{
		public WKBEnvelopeYMax() : base("WKBEnvelopeYMax", MapDataSourceColumn.YMax.Name) { }

		/// <summary>
		/// For Y from 1 to 5 the result is 5.
		/// </summary>
		protected override void CalculateWKB(BoundingBox box, DataValue<double> result)
		{
			if (!box.Y.IsValidRange)
				result.SetNullValue();
			else
				result.ValidValue = box.Y.High;
		}

		public override string Description
		{
			get { return Resources.WKBEnvelopeYMaxMethod_Description; }
		}

		public override string DisplayName
		{
			get { return Resources.WKBEnvelopeYMaxMethod_DisplayName; }
		}
	}

	[DoNotUseOutsideAssemblyAttribute()]
	internal class WKBEnvelopeXCenter : WKBEnvelopeMethodBase
	{
		public WKBEnvelopeXCenter() : base("WKBEnvelopeXCenter", MapDataSourceColumn.XCenter.Name) { }

		/// <summary>
		/// Unlike the min and max methods, this one needs both ranges valid, so a box with a valid
		/// X but an invalid Y still gives null.
		/// </summary>
		protected override void CalculateWKB(BoundingBox box, DataValue<double> result)
		{
			if (!box.X.IsValidRange || !box.Y.IsValidRange)
				result.SetNullValue();
			else
				result.ValidValue = box.Center.X;
		}

		public override string Description
		{
			get { return Resources.WKBEnvelopeXCenterMethod_Description; }
		}

		public override string DisplayName
		{
			get { return Resources.WKBEnvelopeXCenterMethod_DisplayName; }
		}
	}

	[DoNotUseOutsideAssemblyAttribute()]
	internal class WKBEnvelopeYCenter : WKBEnvelopeMethodBase
	{
		public WKBEnvelopeYCenter() : base("WKBEnvelopeYCenter", MapDataSourceColumn.YCenter.Name) { }

		/// <summary>
		/// Needs both axes valid, the same as WKBEnvelopeXCenter, and returns the Y part of the box
		/// center.
		/// </summary>
		protected override void CalculateWKB(BoundingBox box, DataValue<double> result)
		{
			if (!box.X.IsValidRange || !box.Y.IsValidRange)
				result.SetNullValue();
			else
				result.ValidValue = box.Center.Y;
		}

		public override string Description
		{
			get { return Resources.WKBEnvelopeYCenterMethod_Description; }
		}

		public override string DisplayName
		{
			get { return Resources.WKBEnvelopeYCenterMethod_DisplayName; }
		}
	}
}
