/*
 * Replaces nulls with one constant, stored together with the DataType it belongs to. The
 * constructor and ValidateSettings both check the value against that type. GetExpression turns the
 * value into an SN call whose fallback is the constant cast to the input column's type. Settings
 * carry the value as a formatted string under "value", AssignSettings builds a new instance from
 * them, and serialization stores the type and value under "DataType" and "Value".
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.ConversionExpressions
{
	[Serializable]
	[PersistenceVersion(21, 0)]
    [PersistenceCompatibilityTypeAdded(21, 0)]
	internal sealed class ReplaceNullValuesWithSpecficValueConversion : ReplaceNullValuesConversion
	{
		public const string ConversionTypeId = "ReplaceNullWithSpecificValue";
		private readonly DataType dataType;
		private readonly object value;

		/// <summary>
		/// Throws an argument exception when dataType rejects the value, so an instance built here
		/// always holds a value its type accepts.
		/// </summary>
		public ReplaceNullValuesWithSpecficValueConversion(DataType dataType, object value)
		{
			string validationError;
			if (!dataType.Validate(value, out validationError))
			{
				throw ExceptionHelper.Argument("The type of 'value' does not match 'dataType'");
			}
			this.dataType = dataType;
			this.value = value;
		}

		private ReplaceNullValuesWithSpecficValueConversion(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.dataType = info.GetValue<DataType>("DataType");
			this.value = info.GetValue<object>("Value");
		}

		public override string ConversionType
		{
			get
			{
				return ConversionTypeId;
			}
		}

		protected override string LocalizedReplacementMethod
		{
			get
			{
				return dataType.Formatter.Format(value);
			}
		}


		public override string GetExpression(DataType inputType)
		{
			FormatConstantVisitor visitor = new FormatConstantVisitor(this.value);
			// The constant is cast to the input type, so with an input type named Integer the
			// result reads SN([Value], CAST(<constant> AS Integer)).
			return Localization.FormatInvariant("SN([Value], CAST({0} AS {1}))", this.dataType.Accept<string>(visitor), inputType.Name);
		}

		public override JsonBundle GetSettings(DataColumn column)
		{
			// This is a reference comparison. When the stored type is not the column's type
			// object, the stored type's formatter is used; otherwise the column's own formatter is
			// used. A null value becomes an empty string either way.
			if ((object) dataType != (object) column.DataType)
			{
				return new JsonBundle
				{
					{ "value", this.value == null ? string.Empty : dataType.Formatter.Format(value) }
				};
			}
			return new JsonBundle
				{
					{ "value", this.value == null ? string.Empty : column.Properties.Formatter.Format(value) }
				};
		}

		public override ConversionExpression AssignSettings(JsonBundle settings)
		{
			// The constructor throws if the bundle's value does not validate against the stored
			// type, so ValidateSettings is the check to run first.
			return new ReplaceNullValuesWithSpecficValueConversion(this.dataType, settings.GetObject("value"));
		}

		public override bool ValidateSettings(JsonBundle settings, out string localizedInvalidReason)
		{
			string validationError;
			object resultValue = settings.GetObject("value");
			// A missing or null value is rejected before Validate runs, with the same localized
			// message as a type mismatch.
			if (resultValue == null || !dataType.Validate(resultValue, out validationError))
			{
				localizedInvalidReason = Properties.Resources.ReplaceNullValuesWithSpecficValueConversion_InvalidValueErrorMessage;
				return false;
			}
			localizedInvalidReason = null;
			return true;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("DataType", this.dataType);
			info.AddValue("Value", this.value);
		}
	}
}
