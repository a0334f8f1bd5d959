/*
 * Changes a column's type with a plain cast to the result type. It has no user settings: GetUiData
 * returns null, GetSettings marks hasSettings false, and AssignSettings ignores the bundle.
 * AddHistoryDetails adds no details beyond the base class.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.ConversionExpressions
{
	[Serializable]
	[PersistenceVersion(21, 0)]
    [PersistenceCompatibilityTypeAdded(21, 0)]
	internal sealed class SimpleCastTypeConversion : ChangeDataTypeConversion
	{
        public SimpleCastTypeConversion(DataType resultType)
			: base(resultType)
		{
		}

		private SimpleCastTypeConversion(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override string ConversionIdentifier
		{
			get
			{
				return "SimpleCast";
			}
		}

		public override string GetExpression(DataType inputType)
		{
			// With a result type named Real this yields cast ([Value] as Real).
			return "cast ([Value] as " + this.ResultType.Name + ")";
		}

		public override JsonBundle GetUiData(DataColumn column)
		{
			return null;
		}

		public override JsonBundle GetSettings(DataColumn column)
		{
			JsonBundle settings = base.GetSettings(column);
			settings["hasSettings"] = false;
			return settings;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		public override ConversionExpression AssignSettings(JsonBundle settings)
		{
            // Only ResultType is carried over; nothing is read from the bundle.
            return new SimpleCastTypeConversion(this.ResultType);
		}

		protected override void AddHistoryDetails(DataHistoryBuilder builder)
		{
		}
	}
}
