/*
 * Converts a LiveView timestamp into a TimeSpan for intervals or a local DateTime otherwise. An
 * out-of-range conversion is captured as a runtime error instead of being thrown, so exactly one
 * of Value and Error is set.
 */
using System;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal.Utilities;
using DraraNor.SB;

namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	internal sealed class LdmTimestamp
	{
		private LdmTimestamp(object value)
		{
			this.Value = value;
		}

		private LdmTimestamp(DataAdapterMethodError conversionError)
		{
			this.Error = conversionError;
		}

		public object Value { get; }

		public DataAdapterMethodError Error { get; }

		public static LdmTimestamp Create(Timestamp timestamp)
		{
			try
			{
				if (timestamp.IsInterval())
				{
					return new LdmTimestamp(timestamp.ToTimeSpan());
				}

				return new LdmTimestamp(timestamp.ToLocalDateTime());
			}
			catch (ArgumentOutOfRangeException ex)
			{
				// The message names the target type, chosen the same way as the conversion, and
				// the exception's message goes in as the external error detail.
				string message = Localization.Format(Resources.TimestampConversionError, timestamp, timestamp.IsInterval() ? "TimeSpan" : "DateTime");
				var error = DataAdapterMethodError.CreateKnownRuntimeError(message, new[] { new LocalizedKeyValuePair(Dxp.Data.Access.Properties.Resources.DataAdapterExternalError_ExternalErrorLabel, ex.Message) });
				return new LdmTimestamp(error);
			}
		}
	}
}
