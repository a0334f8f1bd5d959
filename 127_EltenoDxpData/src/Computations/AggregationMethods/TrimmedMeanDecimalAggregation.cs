/*
 * Computes a trimmed mean of currency values for each group. The aggregation method declares a
 * currency column plus a real trim argument and creates the accumulator. In Bind, the accumulator
 * reads its trim percentage from the accumulators that feed argument 1, whose "First" result
 * GetDependencies asks for. Accumulate then fills one result slot per group, and GetResults
 * streams the slots back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class TrimmedMeanDecimalAccumulator : ISortedGroupAccumulator, IGroupAccumulator, IDependentGroupAccumulator
	{
		private bool[] isNotNull;
		private int resultSize;
		private decimal[] results;
		/// <summary>
		/// Fraction of the list to drop, half at each end. It stays zero until Bind sets it, and
		/// zero averages every value.
		/// </summary>
		private double trim;

		public void Bind(int argumentIndex, IGroupAccumulator[] accumulators)
		{
			if (argumentIndex == 1)
			{
				foreach (var accumulator in accumulators)
				{
					using (var enumerator = accumulator.GetResults().GetEnumerator())
					{
						if (enumerator.MoveNext())
						{
							// A percentage argument of 20 gives 0.2. If several accumulators yield
							// a value, the last one in the array wins.
							trim = (double)enumerator.Current.ValidValue / 100;
						}
					}
				}
			}
		}

		public IList<string> GetDependencies(int argumentIndex)
		{
			if (argumentIndex == 1)
			{
				return new[] { "First" };
			}

			return Array.Empty<string>();
		}

		public IEnumerable<DataValue> GetResults()
		{
			// The same DataValue is mutated for every slot, so read each value before advancing
			// the enumerator.
			var result = DataValue.Create<decimal>();
			for (var i = 0; i < resultSize; i++)
			{
				if (!isNotNull[i])
				{
					result.SetNullValue();
				}
				else
				{
					result.ValidValue = results[i];
				}

				yield return result;
			}
		}

		public void Initialize(int resultCount)
		{
			resultSize = resultCount;
			// The arrays are allocated only on the first call; later calls keep the existing
			// arrays and their contents.
			if (results is null)
			{
				results = new decimal[resultSize];
				isNotNull = new bool[resultSize];
			}
		}

		public void Terminate()
		{
		}

		public void Accumulate(int resultIndex, IList values)
		{
			if (values.Count > 0)
			{
				// A trim outside [0, 1) leaves the slot unwritten.
				if (0 <= trim && trim < 1)
				{
					if (values.Count == 1)
					{
						results[resultIndex] = (decimal)values[0];
						isNotNull[resultIndex] = true;

						return;
					}

					// Example: 10 values with trim 0.2 give start = (int)(10 * 0.2 / 2) = 1 and
					// end = 9, so indices 1 to 8 are averaged.
					var start = (int)(values.Count * trim / 2);
					var end = values.Count - start;

					if (start <= end)
					{
						var sum = 0m;

						var typedValues = (IList<decimal>)values;
						for (var i = start; i < end; i++)
						{
							sum += typedValues[i];
						}

						results[resultIndex] = sum / (end - start);
						isNotNull[resultIndex] = true;
					}
				}
			}
		}
	}

	[DoNotUseOutsideAssembly]
	internal class TrimmedMeanDecimalAggregation : InternalAggregationMethod, IPublicMethod
	{
		public TrimmedMeanDecimalAggregation() : base(
			"TrimmedMean",
			DataType.Currency,
			LicensedFeatures.AdvancedAggregationMethods,
			CalculationType.Columns(DataType.Currency, DataType.Real))
		{
		}

		public string Description => Properties.Resources.TrimmedMeanAggregation_Description;

		public string DisplayName => Properties.Resources.TrimmedMeanAggregation_DisplayName;

		internal override string QueryOperatorName
		{
			get { return Name + "$" + DataType.Currency; }
		}

		public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments)
		{
			return new TrimmedMeanDecimalAccumulator();
		}
	}
}
