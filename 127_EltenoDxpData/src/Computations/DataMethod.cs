namespace Elteno.Dxp.Data.Computations
{
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Framework.License;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Base class for all data methods.
	/// </summary>
	[ApiVersion("2.0")]
	public abstract class DataMethod : IDataMethodSignature
	{
		/// <summary>
		/// Namespace reserved for built-in methods. Registration compares it ordinally, while the
		/// check on added methods ignores case and surrounding spaces.
		/// </summary>
		internal const string EltenoNamespace = "Elteno";

		private readonly string name;
		private readonly string methodNamespace;
		private readonly IDataPropertiesAccessor mandatoryResultProperties;

		/// <summary>
		/// Gets the <see cref="DataMethodCategory"/> that this method belongs to.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract DataMethodCategory MethodCategory
		{
			[ApiVersion("2.0")]
			get;
		}

		#region IDataMethodSignature

		[DoNotUseOutsideAssembly]
		internal abstract string QueryOperatorName
		{
			get;
		}

		string IDataMethodSignature.QueryOperatorName
		{
			get
			{
				return this.QueryOperatorName;
			}
		}

		IList<CalculationType> IDataMethodSignature.ArgumentTypes
		{
			get
			{
				// A method that implements both interfaces reports the aggregation argument types,
				// because that check runs first.
				var aggregateMethod = this as Internals.IAggregationMethod;
				if (aggregateMethod != null)
				{
					return aggregateMethod.ArgumentTypes;
				}

				var ncfeMethod = this as Internals.INcfeMethod;
				if (ncfeMethod != null)
				{
					return ncfeMethod.ArgumentTypes;
				}

				// Methods that are neither aggregation nor NCFE methods report no argument types,
				// and a fresh list is returned on each call.
				return new List<CalculationType>();
			}
		}

		DataType IDataMethodSignature.ResultType
		{
			get
			{
				var aggregateMethod = this as Internals.IAggregationMethod;
				if (aggregateMethod != null)
				{
					return aggregateMethod.ResultType;
				}

				var ncfeMethod = this as Internals.INcfeMethod;
				if (ncfeMethod != null)
				{
					return ncfeMethod.ResultType;
				}

				// Unlike the argument types, a result type has no neutral default, so any method
				// outside the two interfaces throws here.
				throw ExceptionHelper.InvalidOperation("Invalid type of method: '{0}'.", this.GetType());
			}
		}

		bool IDataMethodSignature.IsRowMethod
		{
			get
			{
				var boolMethod = this as Internals.INcfeMethod;
				// Only NCFE methods can be row methods, and every other kind reports false.
				return boolMethod != null && boolMethod.RowBased;
			}
		}

		bool IDataMethodSignature.IsConstant
		{
			get
			{
				var boolMethod = this as Internals.INcfeMethod;
				// As with IsRowMethod, a method that is not an NCFE method is never constant.
				return boolMethod != null && boolMethod.IsConstant;
			}
		}

		/// <summary>
		/// Gets the namespace of this method. Set to Elteno if this method is built into Elteno.
		/// </summary>
		public string MethodNamespace
		{
			[ApiVersion("2.0")]
			get
			{
				return this.methodNamespace;
			}
		}

		/// <summary>
		/// Gets the name of this method.
		/// </summary>
		/// <value>
		/// The method name.
		/// </value>
		public string Name
		{
			[ApiVersion("2.0")]
			get
			{
				return this.name;
			}
		}

		ILicensedFeature IDataMethodSignature.RequiredLicensedFeature
		{
			get
			{
				return this.RequiredLicensedFeatureCore;
			}
		}

		/// <summary>
		/// Called by the registry just before a method is added, so overrides can set up their
		/// argument types before the method becomes visible to lookups.
		/// </summary>
		internal virtual void InitCustomArgumentTypes()
		{
		}

		[DoNotUseOutsideAssembly]
		internal virtual ILicensedFeature RequiredLicensedFeatureCore
		{
			get
			{
				// Defaults to the public RequiredLicense. Internal subclasses can override this to
				// ask for a licensed feature that is not a LicensedFunction.
				return this.RequiredLicense;
			}
		}

		/// <summary>
		/// The <see cref="LicensedFunction"/> that is required by this method.
		/// </summary>
		public virtual LicensedFunction RequiredLicense
		{
			[ApiVersion("2.0")]
			get
			{
				// Without an override, a method needs no license.
				return License.Functions.AlwaysEnabled;
			}
		}
		#endregion

		#region IDataMethodSignature

		IDataPropertiesAccessor IDataMethodSignature.MandatoryResultProperties
		{
			get
			{
				return this.MandatoryResultProperties;
			}
		}

		bool IDataMethodSignature.CreateOperatorDefinedListComparer
		{
			get
			{
				return this.CreateOperatorDefinedListComparer;
			}
		}

		bool IDataMethodSignature.PreservesValueSet
		{
			get
			{
				return this.PreservesValueSet;
			}
		}

		bool IDataMethodSignature.SupportsDistinct
		{
			get
			{
				return this.SupportsDistinct;
			}
		}

		bool IDataMethodSignature.AlwaysCache
		{
			get
			{
				return this.AlwaysCache;
			}
		}


		#endregion


		internal virtual bool IsObsolete
		{
			get
			{
				return false;
			}
		}

		internal virtual bool IsUISupportOnly
		{
			get
			{
				return false;
			}
		}

		[DoNotUseOutsideAssembly]
		internal IDataPropertiesAccessor MandatoryResultProperties
		{
			get
			{
				return this.mandatoryResultProperties;
			}
		}

		[DoNotUseOutsideAssembly]
		internal virtual bool CreateOperatorDefinedListComparer
		{
			get
			{
				return false;
			}
		}

		[DoNotUseOutsideAssembly]
		internal virtual bool PreservesValueSet
		{
			get
			{
				return false;
			}
		}

		[DoNotUseOutsideAssembly]
		internal virtual bool SupportsDistinct
		{
			get
			{
				return false;
			}
		}

		internal virtual bool AlwaysCache
		{
			get
			{
				return false;
			}
		}

		[DoNotUseOutsideAssembly]
		internal DataMethod(string name, string methodNamespace)
			: this(name, methodNamespace, null)
		{
		}

		/// <summary>
		/// Both name and namespace must be non-empty. The mandatory result properties may be null,
		/// and the two-argument constructor passes null.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal DataMethod(string name, string methodNamespace, IDataPropertiesAccessor mandatoryResultProperties)
		{
			// Make sure the argument is valid.
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			Robustness.ValidateArgumentNotNullOrEmptyString("methodNamespace", methodNamespace);

			// Save the name.
			this.name = name;
			this.methodNamespace = methodNamespace;
			this.mandatoryResultProperties = mandatoryResultProperties;
		}

		/// <summary>
		/// The list of method names that are in the 2.0 version of Elteno.
		/// </summary>
		private static readonly Bag<string> methodNamesIn20 = InitMethodNamesIn2_0();

		/// <summary>
		/// Every entry is stored upper-cased so the lookup in IsMethodNameAllowed ignores case.
		/// Some names, such as Sum, Product and Concatenate, appear twice because they belong to
		/// two groups.
		/// </summary>
		private static Bag<string> InitMethodNamesIn2_0()
		{
			Bag<string> bag = new Bag<string>();
			// Operators
			bag.Add("SE".ToUpperInvariant());
			// Row based methods
			bag.Add("PruneHierarchy".ToUpperInvariant());
			bag.Add("passthrough".ToUpperInvariant());
			bag.Add("Is Null".ToUpperInvariant());
			bag.Add("Is Not Null".ToUpperInvariant());
			bag.Add("Is Not Error".ToUpperInvariant());
			bag.Add("Is Error".ToUpperInvariant());
			bag.Add("If".ToUpperInvariant());
			bag.Add("columnFromConstant".ToUpperInvariant());
			bag.Add("Cast".ToUpperInvariant());
			bag.Add("String".ToUpperInvariant());
			bag.Add("Currency".ToUpperInvariant());
			bag.Add("Time".ToUpperInvariant());
			bag.Add("Date".ToUpperInvariant());
			bag.Add("DateTime".ToUpperInvariant());
			bag.Add("Integer".ToUpperInvariant());
			bag.Add("Real".ToUpperInvariant());
			bag.Add("Case".ToUpperInvariant());
			bag.Add("SN".ToUpperInvariant());

			// Row methods
			bag.Add("BaseRowId".ToUpperInvariant());
			bag.Add("Upper".ToUpperInvariant());
			bag.Add("Trim".ToUpperInvariant());
			bag.Add("Product".ToUpperInvariant());
			bag.Add("*".ToUpperInvariant());
			bag.Add("Tan".ToUpperInvariant());
			bag.Add("Substitute".ToUpperInvariant());
			bag.Add("Sqrt".ToUpperInvariant());
			bag.Add("Sin".ToUpperInvariant());
			bag.Add("~=".ToUpperInvariant());
			bag.Add("RXReplace".ToUpperInvariant());
			bag.Add("RowId".ToUpperInvariant());
			bag.Add("Round".ToUpperInvariant());
			bag.Add("Right".ToUpperInvariant());
			bag.Add("Rank".ToUpperInvariant());
			bag.Add("DenseRank".ToUpperInvariant());
			bag.Add("Power".ToUpperInvariant());
			bag.Add("Sum".ToUpperInvariant());
			bag.Add("+".ToUpperInvariant());
			bag.Add("PI".ToUpperInvariant());
			bag.Add("Or".ToUpperInvariant());
			bag.Add("Not".ToUpperInvariant());
			bag.Add("%".ToUpperInvariant());
			bag.Add("Mod".ToUpperInvariant());
			bag.Add("-".ToUpperInvariant());
			bag.Add("Mid".ToUpperInvariant());
			bag.Add("Max".ToUpperInvariant());
			bag.Add("Min".ToUpperInvariant());
			bag.Add("Lower".ToUpperInvariant());
			bag.Add("Log".ToUpperInvariant());
			bag.Add("Log10".ToUpperInvariant());
			bag.Add("Ln".ToUpperInvariant());
			bag.Add("Len".ToUpperInvariant());
			bag.Add("Left".ToUpperInvariant());
			bag.Add("Floor".ToUpperInvariant());
			bag.Add("Find".ToUpperInvariant());
			bag.Add("Exp".ToUpperInvariant());
			bag.Add("/".ToUpperInvariant());

			// TimeMethods
			bag.Add("DateTimeNow".ToUpperInvariant());
			bag.Add("DatePart".ToUpperInvariant());
			bag.Add("Year".ToUpperInvariant());
			bag.Add("YearAndWeek".ToUpperInvariant());
			bag.Add("Quarter".ToUpperInvariant());
			bag.Add("Month".ToUpperInvariant());
			bag.Add("Week".ToUpperInvariant());
			bag.Add("Day".ToUpperInvariant());
			bag.Add("DayOfMonth".ToUpperInvariant());
			bag.Add("DayOfYear".ToUpperInvariant());
			bag.Add("DayOfWeek".ToUpperInvariant());
			bag.Add("Hour".ToUpperInvariant());
			bag.Add("Minute".ToUpperInvariant());
			bag.Add("Second".ToUpperInvariant());
			bag.Add("Millisecond".ToUpperInvariant());
			bag.Add("DateDiff".ToUpperInvariant());
			bag.Add("DateAdd".ToUpperInvariant());

			// Other row methods 
			bag.Add("Cos".ToUpperInvariant());
			bag.Add("Concatenate".ToUpperInvariant());
			bag.Add("&".ToUpperInvariant());
			bag.Add("<".ToUpperInvariant());
			bag.Add("<=".ToUpperInvariant());
			bag.Add("<>".ToUpperInvariant());
			bag.Add("=".ToUpperInvariant());
			bag.Add(">".ToUpperInvariant());
			bag.Add(">=".ToUpperInvariant());
			bag.Add("ColumnProperty".ToUpperInvariant());
			bag.Add("Ceiling".ToUpperInvariant());
			bag.Add("Avg".ToUpperInvariant());
			bag.Add("ATan".ToUpperInvariant());
			bag.Add("ASin".ToUpperInvariant());
			bag.Add("And".ToUpperInvariant());
			bag.Add("AnalysisProperty".ToUpperInvariant());
			bag.Add("ACos".ToUpperInvariant());
			bag.Add("Abs".ToUpperInvariant());


			// Binning methods
			bag.Add("BinByStdDev".ToUpperInvariant());
			bag.Add("BinBySpecificLimits".ToUpperInvariant());
			bag.Add("BinByEvenIntervals".ToUpperInvariant());
			bag.Add("BinBySubstring".ToUpperInvariant());
			bag.Add("BinByEvenDistribution".ToUpperInvariant());

			// Aggregation methods
			bag.Add("Var".ToUpperInvariant());
			bag.Add("UOF".ToUpperInvariant());
			bag.Add("UniqueCount".ToUpperInvariant());
			bag.Add("UniqueConcatenate".ToUpperInvariant());
			bag.Add("UIF".ToUpperInvariant());
			bag.Add("UAV".ToUpperInvariant());
			bag.Add("U95".ToUpperInvariant());
			bag.Add("Sum".ToUpperInvariant());
			bag.Add("StdDev".ToUpperInvariant());
			bag.Add("Range".ToUpperInvariant());
			bag.Add("Q3".ToUpperInvariant());
			bag.Add("Q1".ToUpperInvariant());
			bag.Add("Product".ToUpperInvariant());
			bag.Add("P90".ToUpperInvariant());
			bag.Add("P10".ToUpperInvariant());
			bag.Add("PctOutliers".ToUpperInvariant());
			bag.Add("Outliers".ToUpperInvariant());
			bag.Add("MostCommon".ToUpperInvariant());
			bag.Add("Median".ToUpperInvariant());
			bag.Add("LOF".ToUpperInvariant());
			bag.Add("LIF".ToUpperInvariant());
			bag.Add("LAV".ToUpperInvariant());
			bag.Add("L95".ToUpperInvariant());
			bag.Add("IQR".ToUpperInvariant());
			bag.Add("Dimension".ToUpperInvariant());
			bag.Add("GroupByAll".ToUpperInvariant());
			bag.Add("GroupBy".ToUpperInvariant());
			bag.Add("First".ToUpperInvariant());
			bag.Add("Covariance".ToUpperInvariant());
			bag.Add("Count".ToUpperInvariant());
			bag.Add("Concatenate".ToUpperInvariant());
			bag.Add("WeightedAverage".ToUpperInvariant());


			// Distribution methods
			bag.Add("NormInv".ToUpperInvariant());
			bag.Add("FInv".ToUpperInvariant());
			bag.Add("TInv".ToUpperInvariant());
			bag.Add("ChiInv".ToUpperInvariant());
			bag.Add("NormDist".ToUpperInvariant());
			bag.Add("FDist".ToUpperInvariant());
			bag.Add("TDist".ToUpperInvariant());
			bag.Add("ChiDist".ToUpperInvariant());

			return bag;
		}

		/// <summary>
		/// Checks if this method name is allowed when defining a new aggregation method. 
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static bool IsMethodNameAllowed(string methodName)
		{
			// Compares the upper-cased name with the reserved set, so "sum", "Sum" and "SUM" are
			// all rejected. A null name throws.
			return !methodNamesIn20.Contains(methodName.ToUpperInvariant());
		}

		internal void ValidateNotEltenoNamespace()
		{
			// Surrounding spaces and case are ignored, so " elteno " is rejected the same way as
			// "Elteno".
			if (this.methodNamespace.Trim().Equals(EltenoNamespace, StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentException("The namespace for additional methods cannot be Elteno");
			}
		}

		/// <summary>
		/// Upon each usage of a standard data function that does not specify a formatter, a new instance of the method
		/// will be created. As such, if the method wants to avoid over-usage of memory or performance degradation, it
		/// may be necessary to override the 'canonical' version of each method in this way.
		/// </summary>
		/// <param name="arguments">The function arguments</param>
		/// <returns>An overriden formatter</returns>
		internal virtual Formatters.IDataFormatter GetFormatterOverride(IList<Expressions.SyntaxTree.Typechecked.TypecheckedColumnExpression> arguments)
		{
			// Null means no override, and the standard formatter is used.
			return null;
		}

		/// <summary>
		/// Upon each usage of a standard data function that does not specify a comparer, a new instance of the method
		/// will be created. As such, if the method wants to avoid over-usage of memory or performance degradation, it
		/// may be necessary to override the 'canonical' version of each method in this way.
		/// </summary>
		/// <param name="arguments">The function arguments</param>
		/// <returns>An overriden comparer</returns>
		internal virtual System.Collections.IComparer GetComparerOverride(IList<Expressions.SyntaxTree.Typechecked.TypecheckedColumnExpression> arguments)
		{
			// Null means no override, and the standard comparer is used.
			return null;
		}
	}
}
