using System;
using Elteno.Dxp.Data.Access;
using log4net;

namespace Elteno.Dxp.Data.Adapters.Internals.Common {
	/// <summary>
	/// Converts DECIMAL values using precision and scale.
	/// </summary>
	internal class DefaultPrecisionConverter : DatabaseTypeConverter {

		/// <summary>
		/// Initializes a new instance of this type.
		/// </summary>
		/// <param name="logger">The logger to track attempted conversions in.</param>
		public DefaultPrecisionConverter(ILog logger) : base(logger) { }

		/// <summary>
		/// Tries to convert a value.
		/// </summary>
		/// <param name="metadata">The metadata to convert.</param>
		/// <param name="type">A <see cref="DataValueType"/> instance.</param>
		/// <returns><c>true</c> on success, <c>false</c> otherwise.</returns>
		protected override bool TryConvert(MetadataInfo metadata, out DataValueType type) {
			if (!"DECIMAL".Equals(metadata.ExternalDataType, StringComparison.OrdinalIgnoreCase)) {
				type = null;
				return false;
			}

			// Whole numbers up to 9 digits fit an int and up to 18 a long; any scale, or precision
			// above 18, becomes a double, e.g. DECIMAL(10,0) maps to Long and DECIMAL(5,2) to
			// Double.
			if ((metadata.Precision <= 9) && (metadata.Scale == 0)) {
				type = DataValueType.Int;
			} else if ((metadata.Precision <= 18) && (metadata.Scale == 0)) {
				type = DataValueType.Long;
			} else {
				type = DataValueType.Double;
			}

			return true;
		}
	}
}
