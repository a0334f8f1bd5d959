/*
 * Represents one stop on a continuous color scale: a color plus a position that is the data
 * minimum, the data maximum or a literal value. While a ColorBreakpoint is referenced, Color,
 * Method and Value read from and write to that breakpoint, and the entry's own undoable properties
 * sit unused. Parsing, formatting and the target type for literal values come from an
 * IColorValueFormatter_OBSOLETE service in Context when present, else from the continuous data
 * axis's row mapper. NumericValue resolves the position to a double, and CompareTo sorts entries
 * by it. Event relays report breakpoint changes under the public Color, Method and Value names.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Defines the color and the value for each color entry on a continuous color scale.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(6, 0)]
	[Obsolete("Use Coloring and ContinuousColorRule instead.")]
	public class ContinuousColorEntry : DocumentNode, IComparable
	{
		/// <summary>
		/// The entry's own color, read only while ColorBreakPointReference is null.
		/// </summary>
		private readonly UndoableProperty<Color> color;
		private readonly UndoableProperty<ColorSchemeMethod> method;
		/// <summary>
		/// The entry's own literal value, meaningful when the own method is Value; it is set to
		/// null when switching to Min or Max.
		/// </summary>
		private readonly UndoableProperty<object> entryValue;
		/// <summary>
		/// When non-null, this breakpoint overrides the three fields above for reads and writes.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<ColorBreakpoint> colorBreakpointReference;

		/// <summary>
		/// Standalone entry: no breakpoint, so the given color and method are what the getters
		/// return, and the value starts as null.
		/// </summary>
		internal ContinuousColorEntry(Color color, ColorSchemeMethod method)
		{
			CreateProperty(PrivatePropertyNames.Color, out this.color, color);
			CreateProperty(PrivatePropertyNames.Method, out this.method, method);
			CreateProperty(PrivatePropertyNames.Value, out this.entryValue, null);
			CreateProperty(PropertyNames.ColorBreakPointReference, out this.colorBreakpointReference, null);

			// Relays must be created after the properties exist; the deserialization constructor
			// does the same.
			InitRuntimeProperties();
		}

		/// <summary>
		/// Breakpoint-backed entry: the own color and method get placeholder values that stay
		/// hidden while the reference is set.
		/// </summary>
		internal ContinuousColorEntry(ColorBreakpoint breakPoint)
		{
			CreateProperty(PrivatePropertyNames.Color, out this.color, Color.Empty);
			CreateProperty(PrivatePropertyNames.Method, out this.method, ColorSchemeMethod.Min);
			CreateProperty(PrivatePropertyNames.Value, out this.entryValue, null);
			CreateProperty(PropertyNames.ColorBreakPointReference, out this.colorBreakpointReference, breakPoint);

			InitRuntimeProperties();
		}

		private void InitRuntimeProperties()
		{
			// Stored properties use the private names, while relays publish under the public
			// names, so listeners of PropertyNames.Color also see changes from the referenced
			// breakpoint.
			CreateEventRelay(PropertyNames.Color, ColorTrigger, EventRelayMode.DoNotPropagateViewEvents);
			CreateEventRelay(PropertyNames.Method, MethodAndValueTrigger, EventRelayMode.DoNotPropagateViewEvents);
			// Method and Value share one trigger because both derive from the breakpoint's single
			// ConditionValue.
			CreateEventRelay(PropertyNames.Value, MethodAndValueTrigger, EventRelayMode.DoNotPropagateViewEvents);
		}

		/// <summary>
		/// Gets or sets the color
		/// </summary>
		[ApiVersion("2.0")]
		public Color Color
		{
			get
			{
				if (ColorBreakPointReference != null)
					return ColorBreakPointReference.Color;

				return color.Value;
			}
			set
			{
				// With a breakpoint, only the breakpoint changes; the own color keeps its old
				// value.
				if (ColorBreakPointReference != null)
					ColorBreakPointReference.Color = value;
				else
					color.Value = value;
			}
		}

		/// <summary>
		/// Gets the value
		/// </summary>
		[ApiVersion("2.0")]
		public object Value
		{
			get
			{
				if (ColorBreakPointReference != null)
					return ColorBreakPointReference.Value.Value;

				return entryValue.Value;
			}
		}

		/// <summary>
		/// Attempts to set the Value property to the specific value. The method returns true if 
		/// the value was successfully set or false otherwise.
		/// </summary>
		/// <param name="value">The value to set</param>
		/// <returns>True if value was successfuly set or false otherwise</returns>
		[ApiVersion("2.0")]
		public bool TrySetValue(object value)
		{
			if (Method == ColorSchemeMethod.Value)
			{
				// Null skips type checks and clears the value.
				if (value == null)
					return SetValue(null);

				// Null when neither the service nor a continuous column is available; the method
				// then falls through and returns false.
				Type t = GetRepresentationType();
				if (t != null)
				{
					// Exact type match is stored as is, without conversion.
					if (t == value.GetType())
						return SetValue(value);

					try
					{// try a data conversion first
						// Converts with the current culture, e.g. the string "2,5" becomes 2.5
						// only under a comma-decimal culture; exceptions other than the two caught
						// below reach the caller.
						object convertedValue = Convert.ChangeType(value, t, System.Globalization.CultureInfo.CurrentCulture);
						// Can still return false if the breakpoint rejects the literal.
						return SetValue(convertedValue);
					}
					catch (InvalidCastException)
					{
						return false;
					}
					catch (FormatException)
					{
						return false;
					}
				}
			}
			else
			{
				throw new InvalidOperationException("ContinuousColorEntry.Value is read only. The Method property must be set to Value.");
			}

			return false;
		}

		/// <summary>
		/// Attempts to set the Value property to the specific value. The method returns true if 
		/// the value was successfully set or false otherwise.
		/// </summary>
		/// <param name="theValue">The string representation of the value to set</param>
		/// <returns>True if value was successfuly set or false otherwise</returns>
		[ApiVersion("2.0")]
		public bool TrySetValue(string theValue)
		{
			// Checked before parsing, so a wrong method throws even for null or blank input.
			if (Method != ColorSchemeMethod.Value)
			{
				throw new InvalidOperationException("ContinuousColorEntry.Value is read only. The Method property must be set to Value.");
			}

			object objectValue = null;
			// SetValue runs only after a successful parse; on failure the stored value is left
			// unchanged.
			return TryParseValue(theValue, out objectValue) && SetValue(objectValue);
		}

		private bool TryParseValue(string theValue, out object objectValue)
		{
			// Trimming makes whitespace-only input count as empty, which returns false.
			if (theValue != null)
			{
				theValue = theValue.Trim();
			}

			bool success = false;

			objectValue = null;
			if (!String.IsNullOrEmpty(theValue))
			{
				// The service, when present, takes over parsing completely; the axis formatter is
				// used only without it.
				IColorValueFormatter_OBSOLETE colorValueFormatter = Context.GetService<IColorValueFormatter_OBSOLETE>();
				if (colorValueFormatter != null)
				{
					success = colorValueFormatter.TryParseValue(theValue, out objectValue);
				}
				else
				{
					IDataFormatter dataFormatter = GetDataFormatter();
					object value;
					// A null formatter (no continuous axis) leaves success false.
					if (dataFormatter != null && dataFormatter.TryParse(theValue, out value))
					{
						objectValue = value;
						success = true;
					}
				}
			}

			return success;
		}

		/// <summary>
		/// Gets the value as a string
		/// </summary>
		[ApiVersion("2.0")]
		public string FormattedValue
		{
			get
			{
				IColorValueFormatter_OBSOLETE colorValueFormatter = Context.GetService<IColorValueFormatter_OBSOLETE>();
				// With the service present, its result is final; a failed format gives an empty
				// string rather than falling back to the axis.
				if (colorValueFormatter != null)
				{
					string formattedString;
					if (colorValueFormatter.TryFormatValue(Method, Value, out formattedString))
					{
						return formattedString;
					}
					return string.Empty;
				}

				string strValue = string.Empty;

				switch (Method)
				{
					// Min and Max are not stored; they are computed from the column's current row
					// values, so the text changes when the data changes.
					case ColorSchemeMethod.Min:
						IDataColumn column;
						if (TryGetColumn(out column))
						{
							DataValue minValue = column.RowValues.GetMinValue();
							// An empty or all-invalid column gives no valid min or max, leaving
							// the empty string.
							if (minValue.HasValidValue)
								strValue = GetDataFormatter().Format(minValue.ValidValue);
						}
						break;
					case ColorSchemeMethod.Max:
						IDataColumn dataColumn;
						if (TryGetColumn(out dataColumn))
						{
							DataValue maxValue = dataColumn.RowValues.GetMaxValue();
							if (maxValue.HasValidValue)
								strValue = GetDataFormatter().Format(maxValue.ValidValue);
						}
						break;
					case ColorSchemeMethod.Value:
						object objValue = Value;
						if (objValue != null)
						{
							IDataFormatter dataFormatter = GetDataFormatter();
							if (dataFormatter != null)
							{
								// If the formatter cannot handle the value's type, plain ToString
								// is used instead; a null formatter leaves the result empty.
								try
								{
									strValue = dataFormatter.Format(objValue);
								}
								catch (InvalidCastException)
								{
									strValue = objValue.ToString();
								}
							}
						}
						break;
				}
				return strValue;
			}
		}

		/// <summary>
		/// Gets the numeric value for this color entry
		/// </summary>
		[ApiVersion("2.0")]
		public double NumericValue
		{
			get
			{
				// Min and Max take the ends of the numeric range: for a range 10 to 50, a Min
				// entry gives 10 and a Max entry 50.
				if (Method == ColorSchemeMethod.Min || Method == ColorSchemeMethod.Max)
				{
					Range range;
					IColorValueFormatter_OBSOLETE colorValueFormatter = Context.GetService<IColorValueFormatter_OBSOLETE>();
					if (colorValueFormatter != null)
					{
						range = colorValueFormatter.NumericRange;
					}
					else
					{
						IDataAxis dataAxis = Context.GetService<IDataAxis>();
						range = dataAxis.RowMapper.NumericRange;
					}
					return (Method == ColorSchemeMethod.Min) ? range.Low : range.High;
				}
				else
				{
					double numVal = 0;
					// The conversion result is ignored, so a null or non-numeric value yields 0.
					DataType.TryConvertToNumeric(Value, out numVal);
					return numVal;
				}
			}
		}

		/// <summary>
		/// Gets or sets the method (Min, Max, or Value)
		/// </summary>
		[ApiVersion("2.0")]
		public ColorSchemeMethod Method
		{
			get
			{
				// Maps the breakpoint's condition type; any other type falls through to the own
				// method field.
				if (ColorBreakPointReference != null)
				{
					ConditionValue value = ColorBreakPointReference.Value;
					if (value.Type == ConditionValueType.MaxValue)
						return ColorSchemeMethod.Max;
					else if (value.Type == ConditionValueType.MinValue)
						return ColorSchemeMethod.Min;
					else if (value.Type == ConditionValueType.Literal)
						return ColorSchemeMethod.Value;
				}
				return method.Value;
			}
			set
			{
				// Compares against the resolved method, so setting the current method is a no-op.
				if (Method == value)
					return;

				object literalValue = null;
				// Captured while the entry is still Min or Max, so FormattedValue reflects the
				// computed bound: a Max entry over a column whose maximum is 42 becomes the
				// literal 42; a failed parse leaves null.
				if (value == ColorSchemeMethod.Value)
				{
					// Save the current formatted value so it can be set when converting to a literal value.
					TryParseValue(FormattedValue, out literalValue);
				}

				// With a breakpoint, only its ConditionValue is rewritten; the own method and
				// value fields stay untouched.
				if (ColorBreakPointReference != null)
				{
					if (value == ColorSchemeMethod.Value)
						SetValue(literalValue);
					else
					{
						ColorBreakPointReference.Value = (value == ColorSchemeMethod.Min) ?
							ConditionValue.MinValue : ConditionValue.MaxValue;
					}
					return;
				}

				// One transaction updates method and value together; switching to Min or Max
				// stores null as the literal.
				Transactions.ExecuteTransaction(delegate
				{
					method.Value = value;
					entryValue.Value = literalValue;
				});
			}
		}

		private bool SetValue(object value)
		{
			if (ColorBreakPointReference != null)
			{
				try
				{
					// An ArgumentException from building or assigning the condition returns false
					// and leaves the old condition in place.
					ColorBreakPointReference.Value = new ConditionValue(ConditionValueType.Literal, value);
				}
				catch (System.ArgumentException)
				{
					return false;
				}
			}
			else
			{
				entryValue.Value = value;
			}
			return true;
		}

		[DoNotUseOutsideAssembly]
		internal ColorBreakpoint ColorBreakPointReference
		{
			get { return colorBreakpointReference.Value; }
			set { colorBreakpointReference.Value = value; }
		}

		/// <summary>
		/// Finds the column behind the continuous axis; false when there is no axis or it is not
		/// continuous.
		/// </summary>
		private bool TryGetColumn(out IDataColumn column)
		{
			column = null;
			IDataAxis dataAxis = Context.GetService<IDataAxis>();
			if (dataAxis != null)
			{
				IContinuousAxis continuous = dataAxis.Continuous;
				if (continuous != null)
				{
					column = continuous.RowMapper.DataColumn;
				}
			}
			return (column != null);
		}

		/// <summary>
		/// Returns null when no continuous axis is available, so callers must check.
		/// </summary>
		private IDataFormatter GetDataFormatter()
		{
			IDataAxis dataAxis = Context.GetService<IDataAxis>();
			if (dataAxis != null)
			{
				IContinuousAxis continuous = dataAxis.Continuous;

				if (continuous != null)
				{
					return continuous.RowMapper.RowValuesFormatter;
				}
			}
			return null;
		}

		/// <summary>
		/// Uses the same priority as parsing: the service first, then the continuous column's
		/// representation type.
		/// </summary>
		private Type GetRepresentationType()
		{
			IColorValueFormatter_OBSOLETE colorValueFormatter = Context.GetService<IColorValueFormatter_OBSOLETE>();
			if (colorValueFormatter != null)
			{
				return colorValueFormatter.GetRepresentationType();
			}

			IDataAxis dataAxis = Context.GetService<IDataAxis>();
			if (dataAxis != null)
			{
				IContinuousAxis continuous = dataAxis.Continuous;
				if (continuous != null && continuous.RowMapper != null && continuous.RowMapper.DataColumn != null)
					return continuous.RowMapper.DataColumn.RowValues.DataType.RepresentationType;
			}

			return null;
		}

        /// <summary>
        /// Orders by resolved NumericValue using double.CompareTo, under which NaN sorts before
        /// every number; Min and Max entries compare by the current range ends.
        /// </summary>
        private static int Compare(ContinuousColorEntry itemA, ContinuousColorEntry itemB)
		{
            Robustness.ValidateArgumentNotNull("itemA", itemA);
            Robustness.ValidateArgumentNotNull("itemB", itemB);

            double valueA = itemA.NumericValue;
			double valueB = itemB.NumericValue;
			return valueA.CompareTo(valueB);
		}

		/// <summary>
		/// Deserialization constructor
		/// </summary>
		protected ContinuousColorEntry(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.Color, out color);
			DeserializeProperty(info, context, PrivatePropertyNames.Method, out method);
			DeserializeProperty(info, context, PrivatePropertyNames.Value, out entryValue);
			// Data older than 6.0 has no breakpoint reference, so one is created empty and the
			// entry behaves as standalone.
			if (GetPersistedVersion(info, context, typeof(ContinuousColorEntry)).IsLessThan(6, 0))
			{
			    CreateProperty(PropertyNames.ColorBreakPointReference, out this.colorBreakpointReference, null);
			}
			else
			{
                DeserializeProperty(info, context, PropertyNames.ColorBreakPointReference, out this.colorBreakpointReference);
			}
			

			// Runtime relays are not serialized and must be rebuilt after deserialization.
			InitRuntimeProperties();
		}

		/// <summary>
		/// Implements ISerializable
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// All four properties are written, including the reference, matching what versions 6.0
			// and later read back.
			SerializeProperty(info, context, color);
			SerializeProperty(info, context, method);
			SerializeProperty(info, context, entryValue);
			SerializeProperty(info, context, colorBreakpointReference);
		}
        #region IComparable Members
        /// <summary>
        /// Compares the numeric values
        /// </summary>
        [ApiVersion("2.0")]
		public int CompareTo(object obj)
		{
			// Any other type, including null, throws rather than comparing.
			if (!(obj is ContinuousColorEntry))
                throw new ArgumentException("obj is not a ContinuousColorItem");
			ContinuousColorEntry theEntry = (ContinuousColorEntry) obj;
            return ContinuousColorEntry.Compare(this, theEntry);
		}
		#endregion

		#region Property Names
		/// <summary>Property names</summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
			/// <summary>The name of the color property.</summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Color = CreatePropertyName("_Color_");
			/// <summary>The name of the value property.</summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Value = CreatePropertyName("_Value_");
			/// <summary>The name of the method property.</summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Method = CreatePropertyName("_Method_");

            /// <summary>The name of the colorbreakpointreference property.</summary>
            [DoNotUseOutsideAssembly]
			internal static readonly PropertyName ColorBreakPointReference = CreatePropertyName("ColorBreakPointReference");
		}
		#endregion

		#region Private property Names
		/// <summary>
		/// Names for the stored properties, kept separate from the public names that the event
		/// relays publish.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName Color = CreatePropertyName("Color");
			public static readonly PropertyName Value = CreatePropertyName("Value");
			public static readonly PropertyName Method = CreatePropertyName("Method");
		}
		#endregion

		#region Event Relay declarers
		/// <summary>
		/// Shared static declarers: each watches the entry's reference property and, through it,
		/// one property of the currently referenced breakpoint.
		/// </summary>
		private static readonly StatelessDependencyDeclarer ColorTrigger = ColorTrigger_;
        private static readonly ReferenceTriggerDeclarer<ColorBreakpoint> ColorReferenceTrigger = ColorReferenceTrigger_;
        private static readonly StatelessDependencyDeclarer MethodAndValueTrigger = MethodAndValueTrigger_;
		private static readonly ReferenceTriggerDeclarer<ColorBreakpoint> ConditionValueReferenceTrigger = ConditionValueReferenceTrigger_;

		private static Trigger ColorTrigger_(DocumentNode node)
		{
			// Watches the reference itself, so replacing the breakpoint also raises a Color
			// change.
			return Trigger.CreateMutablePropertyTrigger<ColorBreakpoint>(node, PropertyNames.ColorBreakPointReference, ColorReferenceTrigger);
		}

		private static Trigger ColorReferenceTrigger_(ColorBreakpoint breakpoint)
		{
			// Watches the breakpoint's Color.
			return Trigger.CreatePropertyTrigger(breakpoint, ColorBreakpoint.PropertyNames.Color);
		}

		private static Trigger MethodAndValueTrigger_(DocumentNode node)
		{
            return Trigger.CreateMutablePropertyTrigger<ColorBreakpoint>(node, PropertyNames.ColorBreakPointReference, ConditionValueReferenceTrigger);
		}

		private static Trigger ConditionValueReferenceTrigger_(ColorBreakpoint breakpoint)
		{
			// Watches the breakpoint's Value, which feeds both Method and Value.
			return Trigger.CreatePropertyTrigger(breakpoint, ColorBreakpoint.PropertyNames.Value);
		}

		#endregion
	}
}
