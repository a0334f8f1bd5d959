/*
 * Checks and formats double values for an action parameter between a minimum and a maximum, each
 * of which can be inclusive or exclusive; the enum entries go to the base class. The four bounds
 * are set once in the constructor or restored from serialization under "Maximum",
 * "ExclusiveMaximum", "Minimum" and "ExclusiveMinimum". All four also take part in Equals and
 * GetHashCode.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Actions {
	[Serializable]
	[PersistenceVersion(60, 0)]
	[PersistenceCompatibilityTypeAdded(60, 0)]
	internal class NumberTypeHandler : TypeHandler<double> {
		internal NumberTypeHandler(double maximum, bool exclusiveMaximum, double minimum, bool exclusiveMinimum, HashSet<double> enumEntries) : base(enumEntries) =>
			(this.maximum , this.exclusiveMaximum, this.minimum, this.exclusiveMinimum) = (maximum, exclusiveMaximum, minimum, exclusiveMinimum);

		private readonly double maximum, minimum;
		private readonly bool  exclusiveMaximum, exclusiveMinimum;

		private NumberTypeHandler(SerializationInfo info, StreamingContext context) : base(info, context) =>
			(maximum, exclusiveMaximum, minimum, exclusiveMinimum) = (info.GetDouble("Maximum"), info.GetBoolean("ExclusiveMaximum"), info.GetDouble("Minimum"), info.GetBoolean("ExclusiveMinimum"));

		protected override string ValueFormatter(double value) => DataType.Real.Formatter.Format(value);

		/// <summary>
		/// Checks the minimum first, then the maximum, and reports only the first violation. For
		/// example, with minimum 0 exclusive the value 0 fails with the exclusive too-small
		/// message; with minimum 0 inclusive, 0 passes and -1 fails.
		/// </summary>
		protected override bool TypeValidation(double value, out string userErrorMessage) {
			if ((!exclusiveMinimum) ? minimum > value : minimum >= value) {
				userErrorMessage = (exclusiveMinimum ? 
					Localization.FormatInvariant(Resources.ValueInput_ValueIsToSmallExclusive, value, minimum)
				  : Localization.FormatInvariant(Resources.ValueInput_ValueIsToSmallInclusive, value, minimum));
				return false;
			}
			if ((!exclusiveMaximum) ? maximum < value : maximum <= value) {
				userErrorMessage = (exclusiveMaximum ? 
					Localization.FormatInvariant(Resources.ValueInput_ValueIsToBigExclusive, value, maximum)
				  : Localization.FormatInvariant(Resources.ValueInput_ValueIsToBigInclusive, value, maximum));
				return false;
			}
			userErrorMessage = null;
			return true;
		}
		protected override double Convert(object value) => value is double d ? d : System.Convert.ToDouble(value);

		internal override PrimitiveParameterType ParameterType => PrimitiveParameterType.Number;

		/// <summary>
		/// These keys must match the ones read by the serialization constructor.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("Maximum",                      maximum);
			info.AddValue("ExclusiveMaximum",     exclusiveMaximum);
			info.AddValue("Minimum",                      minimum);
			info.AddValue("ExclusiveMinimum",     exclusiveMinimum);
		}
		public override bool Equals(object obj) {
			return obj is NumberTypeHandler handler 
			    && handler.exclusiveMinimum.Equals(exclusiveMinimum)
                && handler.exclusiveMaximum.Equals(exclusiveMaximum) 
                && base.Equals(handler)
                && maximum.Equals(handler.maximum) 
                && minimum.Equals(handler.minimum);
		}
		/// <summary>
		/// Folds each bound into the base hash with factor 137; every field compared in Equals
		/// contributes, so equal handlers hash alike.
		/// </summary>
		public override int GetHashCode() {
			int hash = base.GetHashCode();
			hash += 137 * hash + maximum.GetHashCode();
			hash += 137 * hash + exclusiveMaximum.GetHashCode();
			hash += 137 * hash + minimum.GetHashCode();
			hash += 137 * hash + exclusiveMinimum.GetHashCode();
			return hash;
		}
	}
}
