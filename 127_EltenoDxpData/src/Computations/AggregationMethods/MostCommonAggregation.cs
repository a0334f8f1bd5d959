/*
 * Declares a most-common aggregation method for one data type, with a result of that same type and
 * licensing tied to the advanced aggregation feature. The value itself is never computed in C#.
 * Creating an accumulator always throws, so evaluation has to go through the query operator named
 * after the method.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class MostCommonAggregation<T> : AggregationMethod
	{
		private readonly DataType dataType;

		public MostCommonAggregation(DataType dataType) : base("MostCommon", "Elteno", false, new ImmutableList<DataType>(new []{dataType}))
		{
			Robustness.ValidateArgumentNotNull("dataType", dataType);

			// T must match the type's representation type, so a mismatched pair fails at
			// construction rather than later.
			if (dataType.RepresentationType != typeof(T))
			{
				throw new ArgumentException("Incompatible data type.");
			}

			this.dataType = dataType;
		}

		public override bool Abstraction
		{
			get { return false; }
		}

		public override string Description
		{
			get { return Elteno.Dxp.Data.Properties.Resources.MostCommon_Description; }
		}

		public override string DisplayName
		{
			get { return Elteno.Dxp.Data.Properties.Resources.MostCommon_DisplayName; }
		}

		public override LicensedFunction RequiredLicense
		{
			// This property throws on every read; the license comes from
			// RequiredLicensedFeatureCore instead.
			get { throw new InvalidOperationException("Attempt to read the licensed function from a non custom aggregation method."); }
		}

		internal override ILicensedFeature RequiredLicensedFeatureCore
		{
			get { return LicensedFeatures.AdvancedAggregationMethods; }
		}

		public override string Section
		{
			get { return Sections.TextFunctions; }
		}

		internal override IList<string> ColumnPropertiesUsed
		{
			// A new list is built on each read, so a caller that changes it does not affect later
			// reads.
			get { return new List<string>() { "Comparer" }; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		internal override DataType ResultType
		{
			get { return this.dataType; }
		}

		protected override IAccumulator CreateAccumulatorCore(IDataColumn[] arguments)
		{
			throw ExceptionHelper.InvalidOperation("{0} is implemented in C++ - use queries", Name);
		}
	}
}
