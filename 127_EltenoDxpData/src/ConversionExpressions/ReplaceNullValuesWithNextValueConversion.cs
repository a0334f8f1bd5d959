/*
 * Fills each null with the next valid value in the column by emitting a FirstValidAfter([Value])
 * expression. The conversion has no settings of its own. GetSettings returns an empty bundle,
 * validation always succeeds and clears the reason, and AssignSettings hands back the same
 * instance.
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
	internal sealed class ReplaceNullValuesWithNextValueConversion : ReplaceNullValuesConversion
	{
		public const string ConversionTypeId = "ReplaceNullWithNextValue";

		public ReplaceNullValuesWithNextValueConversion()
		{
		}

		private ReplaceNullValuesWithNextValueConversion(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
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
				return Properties.Resources.DataTableHistory_NextValue;
			}
		}


		public override string GetExpression(DataType inputType)
		{
			return Localization.FormatInvariant("{0}([Value])", "FirstValidAfter");
		}

		public override JsonBundle GetSettings(DataColumn column)
		{
			return new JsonBundle();
		}

		public override ConversionExpression AssignSettings(JsonBundle settings)
		{
			// Nothing is read from the bundle, so returning this instance gives the same
			// conversion as building a new one.
			return this;
		}

		public override bool ValidateSettings(JsonBundle settings, out string localizedInvalidReason)
		{
			localizedInvalidReason = null;
			return true;
		}
	}
}
