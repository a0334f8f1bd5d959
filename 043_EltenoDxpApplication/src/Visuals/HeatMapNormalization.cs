using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data.Transformations;

namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Import;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Serves as the base class for all heat map normalization handlers.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.1.0")]
	public abstract class HeatMapNormalization : ISerializable
	{
		/// <summary>
		/// Each subclass maps itself to one method, and ApplyNormalization passes that method on to
		/// build the expression.
		/// </summary>
		internal abstract NormalizationMethods NormalizationMethod { get; }

		#region Construction
		/// <summary>
		/// Internal constructors keep the set of subclasses closed, which the type checks in
		/// ApplyNormalization depend on.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal HeatMapNormalization()
		{ }

		[DoNotUseOutsideAssembly]
		internal HeatMapNormalization(SerializationInfo info, StreamingContext context)
		{ }
		#endregion

		/// <summary>
		/// Factory method that creates an instance of <see cref="HeatMapNormalizationMean"/>.
		/// </summary>
		/// <returns>A new instance of <see cref="HeatMapNormalizationMean"/>.</returns>
		[ApiVersion("3.1.0")]
		public static HeatMapNormalizationMean CreateMeanNormalization()
		{
			return new HeatMapNormalizationMean();
		}

		/// <summary>
		/// Factory method that creates an instance of <see cref="HeatMapNormalizationTrimmedMean"/>.
		/// </summary>
		/// <param name="percentage"></param>
		/// <returns>A new instance of <see cref="HeatMapNormalizationTrimmedMean"/>.</returns>
		[ApiVersion("3.1.0")]
		public static HeatMapNormalizationTrimmedMean CreateTrimmedMeanNormalization(double percentage)
		{
			return new HeatMapNormalizationTrimmedMean(percentage);
		}

		/// <summary>
		/// Factory method that creates an instance of <see cref="HeatMapNormalizationPercentile"/>.
		/// </summary>
		/// <param name="percentage"></param>
		/// <returns>A new instance of <see cref="HeatMapNormalizationPercentile"/>.</returns>
		[ApiVersion("3.1.0")]
		public static HeatMapNormalizationPercentile CreatePercentileNormalization(double percentage)
		{
			return new HeatMapNormalizationPercentile(percentage);
		}

		/// <summary>
		/// Factory method that creates an instance of <see cref="HeatMapNormalizationScaleBetween0And1"/>.
		/// </summary>
		/// <returns>A new instance of <see cref="HeatMapNormalizationScaleBetween0And1"/>.</returns>
		[ApiVersion("3.1.0")]
		public static HeatMapNormalizationScaleBetween0And1 CreateScaleBetween0And1Normalization()
		{
			return new HeatMapNormalizationScaleBetween0And1();
		}

		/// <summary>
		/// Factory method that creates an instance of <see cref="HeatMapNormalizationSubtractMean"/>.
		/// </summary>
		/// <returns>A new instance of <see cref="HeatMapNormalizationSubtractMean"/>.</returns>
		[ApiVersion("3.1.0")]
		public static HeatMapNormalizationSubtractMean CreateSubtractMeanNormalization()
		{
			return new HeatMapNormalizationSubtractMean();
		}

		/// <summary>
		/// Factory method that creates an instance of <see cref="HeatMapNormalizationSubtractMedian"/>.
		/// </summary>
		/// <returns>A new instance of <see cref="HeatMapNormalizationSubtractMedian"/>.</returns>
		[ApiVersion("3.1.0")]
		public static HeatMapNormalizationSubtractMedian CreateSubtractMedianNormalization()
		{
			return new HeatMapNormalizationSubtractMedian();
		}

		/// <summary>
		/// Factory method that creates an instance of <see cref="HeatMapNormalizationZScoreCalculation"/>.
		/// </summary>
		/// <returns>A new instance of <see cref="HeatMapNormalizationZScoreCalculation"/>.</returns>
		[ApiVersion("3.1.0")]
		public static HeatMapNormalizationZScoreCalculation CreateZScoreCalculationNormalization()
		{
			return new HeatMapNormalizationZScoreCalculation();
		}

		/// <summary>
		/// Factory method that creates an instance of <see cref="HeatMapNormalizationStandardDeviation"/>.
		/// </summary>
		/// <returns>A new instance of <see cref="HeatMapNormalizationStandardDeviation"/>.</returns>
		[ApiVersion("3.1.0")]
		public static HeatMapNormalizationStandardDeviation CreateStandardDeviationNormalization()
		{
			return new HeatMapNormalizationStandardDeviation();
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			GetObjectData(info, context);
		}

		/// <summary>
		/// Builds a data flow that replaces every column of the data source with its normalized
		/// expression; all three arguments must be non-null.
		/// </summary>
		internal static DataFlow ApplyNormalization(DataSource dataSource, HeatMapNormalization heatMapNormalization, HeatMap heatMap)
		{
			Robustness.ValidateArgumentNotNull("dataSource", dataSource);
			Robustness.ValidateArgumentNotNull("heatMapNormalization", heatMapNormalization);
			Robustness.ValidateArgumentNotNull("heatMap", heatMap);

			ExpressionTransformation expressionTransformation = new ExpressionTransformation();
			// This stays empty only until one of the branches below assigns it; an unknown subtype
			// throws before it is used.
			string expression = string.Empty;

			// Since HeatMapNormalization has no public constructor, all subclasses should be covered here
			if (heatMapNormalization is HeatMapNormalizationMean ||
				heatMapNormalization is HeatMapNormalizationScaleBetween0And1 ||
				heatMapNormalization is HeatMapNormalizationSubtractMean ||
				heatMapNormalization is HeatMapNormalizationSubtractMedian ||
				heatMapNormalization is HeatMapNormalizationZScoreCalculation ||
				heatMapNormalization is HeatMapNormalizationStandardDeviation)
			{
				// Methods without a parameter pass 0 as the percentage argument.
				expression = NormalizationMethodsInfo.NormalizationExpression(
					heatMapNormalization.NormalizationMethod,
					ExpressionTransformation.ColumnNameSymbol,
					string.Empty,
					0d);
			}
			else if (heatMapNormalization is HeatMapNormalizationTrimmedMean)
			{
				// The cast cannot fail because the type check above succeeded, so the percentage
				// can be read directly.
				HeatMapNormalizationTrimmedMean heatMapTrimmedMean = heatMapNormalization as HeatMapNormalizationTrimmedMean;
				expression = NormalizationMethodsInfo.NormalizationExpression(
					heatMapNormalization.NormalizationMethod,
					ExpressionTransformation.ColumnNameSymbol,
					string.Empty,
					heatMapTrimmedMean.Percentage);
			}
			else if (heatMapNormalization is HeatMapNormalizationPercentile)
			{
				// The percentile value is passed through unchanged; no range check is done here.
				HeatMapNormalizationPercentile heatMapPercentile = heatMapNormalization as HeatMapNormalizationPercentile;
				expression = NormalizationMethodsInfo.NormalizationExpression(
					heatMapNormalization.NormalizationMethod,
					ExpressionTransformation.ColumnNameSymbol,
					string.Empty,
					heatMapPercentile.Percentage);
			}
			else
			{
				// Any new subclass must get a branch above, or using it here will throw.
				throw ExceptionHelper.InvalidOperation("The normalization type '{0}' is not supported", heatMapNormalization);
			}

			// The column selection "*" applies the expression to every column, with the symbol
			// standing for each column name in turn.
			expressionTransformation.ColumnReplacements.Add(expression, new ColumnSelection("*"));

			// The builder is disposed after Build returns; the returned flow must not depend on
			// the builder staying alive.
			using (DataFlowBuilder builder = new DataFlowBuilder(dataSource, new ImportContext(heatMap)))
			{
				builder.AddTransformation(expressionTransformation);
				return builder.Build();
			}
		}

		[Protected]
		internal virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{ }
	}

	/// <summary>
	/// A normalization option specifying which method should be used when rows are normalized.
	/// </summary>
	/// <seealso cref="HeatMapNormalization"/>
	/// <seealso cref="HeatMap"/>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.1.0")]
	public sealed class HeatMapNormalizationPercentile : HeatMapNormalization
	{
		/// <summary>
		/// The value is stored as given; its range is not validated at construction or on load.
		/// </summary>
		readonly double percentage;

		[DoNotUseOutsideAssembly]
		internal HeatMapNormalizationPercentile(double percentage)
		{
			this.percentage = percentage;
		}

		private HeatMapNormalizationPercentile(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The key "Percentage" must match the one written in GetObjectData.
			this.percentage = info.GetDouble("Percentage");
		}

		/// <summary>
		/// Gets the percentage.
		/// </summary>
		// ReSharper disable once MemberCanBePrivate.Global
		public double Percentage
		{
			[ApiVersion("3.1.0")]
			get { return this.percentage; }
		}

		internal override NormalizationMethods NormalizationMethod
		{
			get { return NormalizationMethods.Percentile; }
		}

		internal override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Percentage", percentage);
		}
	}

	/// <summary>
	/// A normalization option specifying which method should be used when rows are normalized.
	/// </summary>
	/// <seealso cref="HeatMapNormalization"/>
	/// <seealso cref="HeatMap"/>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.1.0")]
	public sealed class HeatMapNormalizationTrimmedMean : HeatMapNormalization
	{
		/// <summary>
		/// The trimmed mean percentage is stored as given, without any range check.
		/// </summary>
		readonly double percentage;

		[DoNotUseOutsideAssembly]
		internal HeatMapNormalizationTrimmedMean(double percentage)
		{
			this.percentage = percentage;
		}

		private HeatMapNormalizationTrimmedMean(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// This uses the same "Percentage" key as the percentile class; each type reads only
			// its own saved data.
			this.percentage = info.GetDouble("Percentage");
		}

		/// <summary>
		/// Gets the percentage.
		/// </summary>
		// ReSharper disable once MemberCanBePrivate.Global
		public double Percentage { [ApiVersion("3.1.0")] get { return this.percentage; } }

		internal override NormalizationMethods NormalizationMethod
		{
			get { return NormalizationMethods.TrimmedMean; }
		}

		internal override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Percentage", percentage);
		}
	}
}
