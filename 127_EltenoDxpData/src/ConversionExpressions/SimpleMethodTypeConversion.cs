/*
 * Changes a column's type by applying a named function to the value. The function name is fixed at
 * construction and persisted under "Method". Like the plain cast, it exposes no settings, so
 * AssignSettings copies the result type and method unchanged and no history details are added.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.ConversionExpressions
{
	[Serializable]
	[PersistenceVersion(21, 0)]
    [PersistenceCompatibilityTypeAdded(21, 0)]
	internal sealed class SimpleMethodTypeConversion : ChangeDataTypeConversion
	{
		private readonly string method;

        public SimpleMethodTypeConversion(DataType resultType, string method)
			: base(resultType)
		{
			// Throws when method is null. Any non-null string, empty included, is accepted and
			// inserted into the expression as it is.
			Robustness.ValidateArgumentNotNull("method", method);
			this.method = method;
		}

		private SimpleMethodTypeConversion(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.method = info.GetString("Method");
		}

		public override string ConversionIdentifier
		{
			get
			{
				return "SimpleMethod";
			}
		}

		public override string GetExpression(DataType inputType)
		{
			// With method set to Upper this yields Upper([Value]).
			return Localization.FormatInvariant("{0}([Value])", this.method);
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
			info.AddValue("Method", this.method);
		}

		public override ConversionExpression AssignSettings(JsonBundle settings)
		{
            // The bundle is ignored; the new instance repeats the current result type and method.
            return new SimpleMethodTypeConversion(this.ResultType, this.method);
		}

		protected override void AddHistoryDetails(DataHistoryBuilder builder)
		{
		}
	}
}
