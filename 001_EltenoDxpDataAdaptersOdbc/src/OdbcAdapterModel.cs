/*
 * Immutable, driver-specific adapter settings, created through the mutable nested Builder. The
 * connection builder chooses among models by ValidityCondition and reads the rest to select
 * transforms, formatters and schema strategies. Default builds a model with Builder defaults:
 * AlwaysTrue validity, the zero value of each enum, false flags and null SqlInfo, escape sequences
 * and function call formatters. The Builder names EscapeCharHandling and EscapeCharSequences feed
 * EscapeStrategy and EscapeSequences.
 */
using System.Collections.Generic;

using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Odbc.Info;
using Elteno.Dxp.Data.Adapters.Odbc.ConnectionContext;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
	internal sealed class OdbcAdapterModel
	{
		/// <summary>
		/// Each access builds a new instance.
		/// </summary>
		internal static OdbcAdapterModel Default => new OdbcAdapterModel.Builder().Build();

		/// <summary>
		/// Evaluated against the connection context; the connection builder uses the first model
		/// for which this is true.
		/// </summary>
		internal ContextPredicate ValidityCondition { get; }
		internal ColumnMetadataStrategy ColumnStrategy { get; }
		internal BooleanValueStrategy BooleanStrategy { get; }
		internal bool SupportsBoolInAggregateFunctions { get; }
		internal TopLimitStyle TopLimitStyle { get; }
		internal bool SupportsExplicitCastFromBoolToInt { get; }
		internal IInfoProvider SqlInfo { get; }
		internal EscapeCharStrategy EscapeStrategy { get; }
		internal CastExpressionFormattingStrategy CastFormattingStrategy { get; }
		internal FunctionCallFormatters FunctionCallFormatters { get; }

		/// <summary>
		/// Read only when EscapeStrategy is Custom.
		/// </summary>
		internal IReadOnlyCollection<EscapeSequence> EscapeSequences { get; }

		private OdbcAdapterModel(
			ContextPredicate validityCondition,
			ColumnMetadataStrategy columnStrategy,
			BooleanValueStrategy booleanStrategy,
			bool supportsBoolInAggregateFunctions,
			TopLimitStyle topLimitStyle,
			bool supportsExplicitCastFromBoolToInt,
			IInfoProvider sqlInfo,
			EscapeCharStrategy escapeStrategy,
			IReadOnlyCollection<EscapeSequence> escapeSequences,
			CastExpressionFormattingStrategy castFormattingStrategy,
			FunctionCallFormatters functionCallFormatters)
		{
			this.ValidityCondition = validityCondition;
			this.ColumnStrategy = columnStrategy;
			this.BooleanStrategy = booleanStrategy;
			this.SupportsBoolInAggregateFunctions = supportsBoolInAggregateFunctions;
			this.TopLimitStyle = topLimitStyle;
			this.SupportsExplicitCastFromBoolToInt = supportsExplicitCastFromBoolToInt;
			this.SqlInfo = sqlInfo;
			this.EscapeStrategy = escapeStrategy;
			this.EscapeSequences = escapeSequences;
			this.CastFormattingStrategy = castFormattingStrategy;
			this.FunctionCallFormatters = functionCallFormatters;
		}

		/// <summary>
		/// Transform adds the boolean expression conversion step to the query transform sequence.
		/// </summary>
		internal enum BooleanValueStrategy
		{
			Default,
			Transform
		}

		/// <summary>
		/// Default chooses between CONVERT and CAST from the driver's reported convert functions.
		/// </summary>
		internal enum CastExpressionFormattingStrategy
		{
			Default,
			Sql92,
			OdbcConvert,
		}

		/// <summary>
		/// Default is handled exactly like Query by the connection builder.
		/// </summary>
		internal enum ColumnMetadataStrategy
		{
			Default,
			Query,
			Catalog,
			InformationSchema
		}

		internal enum EscapeCharStrategy
		{
			Default,
			Custom
		}

		internal sealed class Builder
		{
			/// <summary>
			/// AlwaysTrue by default, so a model built without setting a condition matches any
			/// connection.
			/// </summary>
			internal ContextPredicate ValidityCondition { get; set; } = ContextPredicate.AlwaysTrue;
			internal ColumnMetadataStrategy ColumnStrategy { get; set; }
			internal BooleanValueStrategy BooleanStrategy { get; set; }
			internal bool SupportsBoolInAggregateFunctions { get; set; }
			internal TopLimitStyle TopLimitStyle { get; set; }
			internal bool SupportsExplicitCastFromBoolToInt { get; set; }
			internal IInfoProvider SqlInfo { get; set; }
			internal EscapeCharStrategy EscapeCharHandling { get; set; }
			internal CastExpressionFormattingStrategy CastFormattingStrategy { get; set; }
			internal FunctionCallFormatters FunctionCallFormatters { get; set; }

			internal IReadOnlyCollection<EscapeSequence> EscapeCharSequences { get; set; }

			/// <summary>
			/// Values are copied into the new model at this moment, so later builder changes do not
			/// affect it. The escape sequence collection reference is shared, not copied.
			/// </summary>
			internal OdbcAdapterModel Build()
			{
				return new OdbcAdapterModel(
					this.ValidityCondition,
					this.ColumnStrategy,
					this.BooleanStrategy,
					this.SupportsBoolInAggregateFunctions,
					this.TopLimitStyle,
					this.SupportsExplicitCastFromBoolToInt,
					this.SqlInfo,
					this.EscapeCharHandling,
					this.EscapeCharSequences,
					this.CastFormattingStrategy,
					this.FunctionCallFormatters);
			}
		}
	}
}
