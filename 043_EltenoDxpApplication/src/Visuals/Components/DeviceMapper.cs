using System;
using System.Diagnostics;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;


namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// A special ValueMapper to map to device from a numeric or time range to a device (screen,print space) range
	/// </summary>
	internal sealed class DeviceMapper
	{
		/// <summary>
		/// Creates a DeviceMapper.
		/// </summary>
		/// <param name="numericRange">the range of the numeric or time data</param>
		/// <param name="deviceRange">the range of the device (screen, print space, etc)</param>
		public DeviceMapper(Range numericRange, RangeF deviceRange)
			: this(numericRange, deviceRange, new RangeF(-32000, 32000))
		{
		}

		/// <summary>
		/// Creates a DeviceMapper.
		/// </summary>
		/// <param name="numericRange">the range of the numeric or time data</param>
		/// <param name="deviceRange">the range of the device (screen, print space, etc)</param>
		/// <param name="maxDeviceRange">the range that deviceRange will be clamped between</param>
		public DeviceMapper(Range numericRange, RangeF deviceRange, RangeF maxDeviceRange)
		{
			// The default maximum device range of -32000 to 32000 keeps mapped values from growing
			// without bound when data lies far outside the numeric range.
			this.numericRange = numericRange;
			this.deviceRange = deviceRange;
			this.maxDeviceRange = maxDeviceRange;
			var newNumericRange = numericRange;
			Init(newNumericRange);
		}

		/// <summary>
		/// Initializes a new ValueMapper instance.
		/// </summary>
		/// <param name="newNumericRange">The numeric range.</param>
		void Init(Range newNumericRange)
		{
			// Initialize the scale and offset to used for mapping
			scale = deviceRange.Width / newNumericRange.Width;
			// Maps device = (value - numericLow) * scale + deviceLow. For example [0, 10] to [100,
			// 200] gives scale 10, so 5 maps to 150.
			invOffset = newNumericRange.Low;
			offset = deviceRange.Low;

			// Check the mapping so that it is "stable" and we get roundtrip mapping
			// The roundtrip might fail because of precision issues, e.g when mapping from time range [1r, 596528407r] 
			// to a device range [123, 418].
			float lowDevice = MapToRawDevice(numericRange.Low);
			float highDevice = MapToRawDevice(numericRange.High);

			// The mapping is kept only if both ends map back within one device unit. Otherwise the
			// numeric range counts as degenerate and everything maps to the middle of the device
			// range.
			if (Math.Abs(lowDevice - deviceRange.Low) < 1.0f && Math.Abs(highDevice - deviceRange.High) < 1.0f)
			{
				// At screen nothing has changed
				if (Math.Abs(deviceRange.Span) < 1)
				{
					// A device range under one unit wide cannot be inverted, so MapFromDevice
					// returns the numeric midpoint for any input.
					isDegenerateDeviceRange = true;
					invScale = 0;
					invOffset = numericRange.Midpoint;
					return;
				}

				// Scale the inverted scaling factor
				invScale = 1.0 / scale;
			}
			else
			{
				isDegenerateDeviceRange = Math.Abs(deviceRange.Span) < 1;
				isDegenerateNumericRange = true;
				// With scale 0 inside the range, points inside map to the device midpoint and
				// points outside map to the max device range ends.
				scale = 0;
				offset = deviceRange.Midpoint;
				invScale = 0;
				invOffset = numericRange.Midpoint;
			}
		}

		#region properties

		/// <summary>
		/// Gets the numeric range.
		/// </summary>
		/// <value>The numeric range.</value>
		public Range NumericRange
		{
			get { return numericRange; }
		}

		/// <summary>
		/// Gets the device range.
		/// </summary>
		/// <value>The device range.</value>
		public RangeF DeviceRange
		{
			get { return deviceRange; }
		}

		/// <summary>
		/// Gets the maximum device range.
		/// </summary>
		/// <value>The maximum device range.</value>
		public RangeF MaxDeviceRange
		{
			get { return maxDeviceRange; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has degenerate numeric range.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is degenerate numeric; otherwise, <c>false</c>.
		/// </value>
		public bool IsDegenerateNumericRange
		{
			get { return isDegenerateNumericRange; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has degenerate device range.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is degenerate device range; otherwise, <c>false</c>.
		/// </value>
		public bool IsDegenerateDeviceRange
		{
			get { return isDegenerateDeviceRange; }
		}
		#endregion

		#region MapToDevice
		/// <summary>
		/// Maps a numeric value to a device value. Which means that the output is clamped to
		/// lie inside MaxDeviceRange.
		/// Note! That this might mean that the input value might not be mapped linearly if its
		/// mapped value is outside the max device range.
		/// </summary>
		/// <param name="numericValue">The value to map.</param>
		/// <returns>The mapped value.</returns>
		public float MapToDevice(double numericValue)
		{
			// The value is clamped before rounding, so huge values cannot overflow the float cast.
			return (float)Math.Round(maxDeviceRange.Clamp(MapToRawDevice(numericValue)));
		}

		/// <summary>
		/// Maps a numeric value to a device value. Which means that the output is clamped to
		/// lie inside MaxDeviceRange.
		/// Note! That this might mean that the input value might not be mapped linearly if its
		/// mapped value is outside the max device range.
		/// </summary>
		/// <param name="numericValue">The value to map.</param>
		/// <returns>The mapped value.</returns>
		public ExpressionCursorBuilder<float> MapToDevice(ExpressionCursorBuilder<double> numericValue)
		{
			return ExpressionCursorBuilder.Round(maxDeviceRange.Clamp(MapToRawDevice(numericValue)), 0);
		}

		/// <summary>
		/// Maps a range of numeric values to a device range. Which means that
		/// the range is clamped to lie inside MaxDeviceRange.
		/// </summary>
		/// <param name="numericRange">the numeric range to map</param>
		/// <returns>the corresponding device range </returns>
		public RangeF MapToDevice(Range numericRange)
		{
			// MakePositive puts Low below High again when the device range is inverted.
			return new RangeF(MapToDevice(numericRange.Low), MapToDevice(numericRange.High)).MakePositive();
		}

		/// <summary>
		/// This function maps a numeric expression to a device expression (not cursor values). 
		/// </summary>
		/// <param name="numericValue">The numeric value.</param>
		/// <returns>The mapped value.</returns>
		public ExpressionCursorBuilder<float> MapToRawDevice(ExpressionCursorBuilder<double> numericValue)
		{
			// The constant holds offset, which is deviceLow normally and the device midpoint when
			// the numeric range is degenerate.
			var deviceExpressionMinMax = ExpressionCursorBuilder.ValidConstant((float)offset, DataType.SingleReal); // Default value, mapped to center of the device range
			if (!isDegenerateNumericRange)
			{
				// deviceValue = (value - minNumericValue) * scale + minDeviceRange
				return ExpressionCursorBuilder.Plus
					(
						ExpressionCursorBuilder.Cast<float>
						(
							ExpressionCursorBuilder.Times
							(
								ExpressionCursorBuilder.Minus
								(
									numericValue,
									ExpressionCursorBuilder.ValidConstant(invOffset, DataType.Real)
								),
								ExpressionCursorBuilder.ValidConstant(scale, DataType.Real)
							), DataType.SingleReal),
						deviceExpressionMinMax
					);
			}
			// Used only for a degenerate numeric range: values at or below the low end go to the
			// max device low, values above go to the max device high.
			var deviceExpressionFordegenerateNumericRange = ExpressionCursorBuilder.If(ExpressionCursorBuilder.LessThanOrEqual(numericValue, ExpressionCursorBuilder.ValidConstant(numericRange.Low, DataType.Real)),
																ExpressionCursorBuilder.ValidConstant(maxDeviceRange.Low, DataType.SingleReal),
																ExpressionCursorBuilder.ValidConstant(maxDeviceRange.High, DataType.SingleReal));
			return ExpressionCursorBuilder.If(numericRange.Contains(numericValue), deviceExpressionMinMax, deviceExpressionFordegenerateNumericRange);
		}

		/// <summary>
		/// This function maps a numeric value to a device value, using floating points, without rounding.
		/// </summary>
		/// <param name="numericValue">The value to map.</param>
		/// <returns>The mapped value.</returns>
		public float MapToRawDevice(double numericValue)
		{
			double value = numericValue;
			if (!isDegenerateNumericRange)
			{
				// This is not clamped; callers that need limits use MapToDevice.
				return (float)((value - invOffset) * scale + offset);
			}

			// A degenerate range maps like a step: inside goes to the midpoint, outside goes to
			// the max device ends.
			if (numericRange.Contains(numericValue))
			{
				return (float)offset;
			}

			if (numericValue < numericRange.Low)
			{
				return maxDeviceRange.Low;
			}
			return maxDeviceRange.High;
		}

		/// <summary>
		/// Does the same job as MapToDevice(Range numericRange), but avoids the "rounding" in the initial mapping
		/// This is needed when we reverse map values during zoom.
		/// </summary>
		/// <see cref="MapToDevice(Range numericRange)"/>
		/// <param name="numericRange">the numeric range to map</param>
		/// <returns>a device range</returns>
		public RangeF MapToRawDevice(Range numericRange)
		{
			return new RangeF(MapToRawDevice(numericRange.Low), MapToRawDevice(numericRange.High)).MakePositive();
		}
		#endregion

		#region MapFromDevice
		/// <summary>
		/// Maps the specified device value.
		/// </summary>
		/// <param name="deviceValue">The device value.</param>
		public double MapFromDevice(float deviceValue)
		{
			// invScale is 0 in the degenerate cases, so every device value gives the numeric
			// midpoint.
			return (deviceValue - offset) * invScale + invOffset;
		}

		#endregion

		#region ToString
		/// <summary>
		/// Returns a string describing this mapper.
		/// </summary>
		/// <returns>A string describing the ranges of this mapper.</returns>
		/// <filterpriority>1</filterpriority>
		public override string ToString()
		{
			if (numericRange.IsValidRange && deviceRange.IsValidRange)
			{
				return Internal.Utilities.Localization.Format("ValueMapper[NumericRange=[{0}, {1}], DeviceRange=[{2}, {3}]]", numericRange.Low, numericRange.High, deviceRange.Low, deviceRange.High);
			}
			return "ValueMapper[(Invalid)]";
		}
		#endregion

		#region private data members

		private Range numericRange;
		private RangeF deviceRange;
		private RangeF maxDeviceRange;
		private double scale, invScale;
		private double offset, invOffset;
		private bool isDegenerateNumericRange;
		private bool isDegenerateDeviceRange;
		#endregion
	}
}
