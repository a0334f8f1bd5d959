namespace Elteno.Dxp.Data.Computations.Internals
{
	/// <summary>
	/// Base class for a custom aggregation method. Derived classes should override virtual methods to
	/// provide behaviors such as localized names (descriptions) and how to create the column calculation.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal abstract class InternalAggregationMethod : DataMethod, IAggregationMethod, IMetadataUsageProvider, IAbstraction
	{
		/// <summary>
		/// The result type of the aggregation. Setting this to "undefined" to make the aggregation be based on the input column's type is not supported.
		/// </summary>
		private readonly DataType resultType;
		/// <summary>
		/// Returned as the licensed feature; the constructors do not check it for null.
		/// </summary>
		private readonly Elteno.Dxp.Framework.License.ILicensedFeature license;
		private readonly Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<CalculationType> argTypes;

		/// <summary>
		/// Create a new instance of this class.
		/// </summary>
		/// <param name="name">Name of the aggregation. Assumed to follow Elteno's style conventions.
		///				For example, the builtin-in aggregation "average" has the name "Avg"</param>
		/// <param name="resultType">The result type of the aggregation, e.g. <see cref="DataTypes.Integer"/>.
		///				Setting this to "undefined" to make the aggregation be based on the input column's type is not supported.</param>
		/// <param name="license">MandatoryCustomColumnFunctionLicense</param>
		/// <exception cref="System.ArgumentException"><paramref name="name"/> is empty</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="name"/> is null</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="license"/> is null</exception>
		protected InternalAggregationMethod(string name, DataType resultType, Elteno.Dxp.Framework.License.ILicensedFeature license, Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<CalculationType> argTypes)
			: this(name, resultType, license, (Elteno.Dxp.Data.DataProperties.IDataPropertiesAccessor) null, argTypes)
		{
		}

		/// <summary>
		/// Create a new instance of this class.
		/// </summary>
		/// <param name="name">Name of the aggregation. Assumed to follow Elteno's style conventions.
		///				For example, the builtin-in aggregation "average" has the name "Avg"</param>
		/// <param name="resultType">The result type of the aggregation, e.g. <see cref="DataTypes.Integer"/>.</param>
		/// <param name="license">MandatoryCustomColumnFunctionLicense</param>
		/// <param name="mandatoryResultProperties">All properties that must be added to a column containing the
		///				result of applying this method. If null, then all properties from the input column are copied.</param>
		/// <exception cref="System.ArgumentException"><paramref name="name"/> is empty</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="name"/> is null</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="license"/> is null</exception>
		protected InternalAggregationMethod(string name, DataType resultType, Elteno.Dxp.Framework.License.ILicensedFeature license, Elteno.Dxp.Data.DataProperties.IDataPropertiesAccessor mandatoryResultProperties, Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<CalculationType> argTypes)
			: base(name, "Elteno", mandatoryResultProperties)
		{
			this.resultType = resultType;
			this.license = license;
			this.argTypes = argTypes;
		}

		/// <summary>
		/// Creates the evaluator that will calculate the actual aggregation values.
		/// </summary>
		/// <param name="arguments">The arguments that will be fed to the aggregation</param>
		/// <returns><see cref="IGroupAccumulator"/> that will accumulate the input to the aggregation
		///				and produce the resulting data based on that.</returns>
		/// <exception cref="System.InvalidOperationException">
		/// Attempt to call this method when calculating the aggregation using C++ calculation.
		/// You can check that to see if a C++ version is available by
		/// <see cref="InternalAggregationMethod.TryCreateCxxWorker(out CxxIterativeAggregationOpWorker)"/>.
		/// <para/>
		/// Override this method to supply this method with a custom implementation. Alternatively, override
		/// <see cref="InternalAggregationMethod.TryCreateCxxWorker(out CxxIterativeAggregationOpWorker)"/>
		/// if the new aggregate can be calculated using a C++ implementation.
		/// </exception>
		public virtual IGroupAccumulator CreateGroupAccumulator(System.Collections.Generic.IList<DataColumnProperties> arguments)
		{
			// Throws unless a derived class overrides it; the default path expects the C++ worker
			// from TryCreateCxxWorker.
			throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("{0} is implemented in C++ - use queries", this.Name);
		}

		public override DataMethodCategory MethodCategory => DataMethodCategory.AggregationMethod;

		public virtual string Section => Sections.StatisticalFunctions;

		/// <summary>
		/// Where this aggregation is meant to be used.
		/// Returns true if this aggregation is an abstraction and is only intended to be used for dshipper,
		/// and that the user should be prevented from using it directly from the UI.
		/// </summary>
		public virtual bool Abstraction => true;

		/// <summary>
		/// Aggregations built on this class expose their license through
		/// RequiredLicensedFeatureCore, so this property always throws.
		/// </summary>
		public sealed override Elteno.Dxp.Framework.License.LicensedFunction RequiredLicense => throw new System.InvalidOperationException("Attempt to read the licensed function from a non custom aggregation method.");
					
		internal sealed override Elteno.Dxp.Framework.License.ILicensedFeature RequiredLicensedFeatureCore => license;

		/// <summary>
		/// The type of the aggregation.
		/// </summary>
		public DataType ResultType
		{
			get { return resultType; }
		}

		/// <summary>
		/// Called by the infrastructure to find out what the return type of the aggregation is.
		/// </summary>
		/// <remarks>
		/// Since this is an implementation of the IAggregationMethod interface this is not publically visible
		/// in Elteno.Dxp.
		/// </remarks>
		/// <param name="arguments">the calculation types of the aggregation's arguments</param>
		[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
		CalculationType IAggregationMethod.GetReturnType(System.Collections.Generic.IList<CalculationType> arguments)
		{
			return GetReturnType(arguments);
		}

		/// <summary>
		/// A list of types that the aggregation accepts for each argument. The last argument can have variable number of arguments.
		/// </summary>
		public Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<CalculationType> ArgumentTypes => this.argTypes;

		/// <summary>
		/// Called by the infrastructure to find out what the return type of the aggregation is.
		/// </summary>
		/// <param name="arguments">the calculation types of the aggregation's arguments</param>
		public CalculationType GetReturnType(System.Collections.Generic.IList<CalculationType> arguments)
		{
			// Works on a copy so expanding the variable argument never changes the stored
			// argTypes.
			var argumentTypes = new System.Collections.Generic.List<CalculationType>(this.argTypes);

			CalculationType variableArgsType = null;
			// Only the first type marked as variable is expanded.
			foreach (var ct in argumentTypes)
			{
				if (ct.VariableNumberOfArguments)
				{
					variableArgsType = ct;
					break;
				}
			}

			if (variableArgsType != null)
			{
				// With fewer arguments than declared types, the repeatable slot is taken to be
				// given zero times and is dropped.
				if (arguments.Count < argumentTypes.Count) // Last parameter is repeatable, but is not given any arguments.
				{
					argumentTypes.Remove(variableArgsType);
				}
				else if (variableArgsType.NestedTypes.Count > 0)
				{
					// Find the number of repeats it is enough to look at the total number of arguments.

					var index = argumentTypes.IndexOf(variableArgsType);
					// Arguments beyond the fixed ones, e.g. 5 arguments against 3 declared types
					// give reps = 3.
					var reps = arguments.Count - argumentTypes.Count + 1;
					// The counter advances once per nested type, so with several nested types
					// whole groups are inserted and the list can overshoot reps; the count check
					// below then rejects the call.
					for (var i = 0; i < reps;)
					{
						// Add the nested arguments as lone types to the list of arguments.
						foreach (var t in variableArgsType.NestedTypes)
						{
							// Advancing the index after each insert keeps the nested types in
							// their declared order.
							argumentTypes.Insert(index++, t);
							i++;
						}
					}

					argumentTypes.Remove(variableArgsType);
				}
			}

			// A count mismatch after expansion means no signature fits, signalled by null.
			if (arguments.Count != argumentTypes.Count)
			{
				return null;
			}

			var ok = true;
			var n = 0;
			foreach (var type in argumentTypes)
			{
				// A declared type of Any with an undefined data type acts as a wildcard that
				// accepts any Any argument with a concrete data type, but not an undefined one.
				if (type.ObjectType == CalculationObjectType.Any && type.DataType == DataType.Undefined)
				{
					if (arguments[n].ObjectType == CalculationObjectType.Any && arguments[n].DataType != DataType.Undefined)
					{
						n++;
						continue;
					}
					else
					{
						ok = false;
						break;
					}
				}
				else if (!arguments[n].Equals(type))
				{
					ok = false;
					break;
				}

				n++;
			}

			if (ok)
			{
				return this.ResultType.CalculationType;
			}

			return null;
		}

		bool IAggregationMethod.TryCreateCxxWorker(out Elteno.Dxp.Data.Cxx.CxxIterativeAggregationOpWorker worker)
		{
			return this.TryCreateCxxWorker(out worker);
		}

		/// <summary>
		/// Attempts to create a C++ worker, used for C++ calculation.
		/// </summary>
		[Elteno.Dxp.Internal.ProtectedAttribute]
		internal virtual bool TryCreateCxxWorker(out Elteno.Dxp.Data.Cxx.CxxIterativeAggregationOpWorker worker)
		{
			worker = null;
			return false;
		}

		/// <summary>
		/// Indicates whether this datamethod can be used for the group by aggregation computations
		/// </summary>
		[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
		internal override bool SupportsDistinct => true;

		/// <summary>
		/// Gets a list of data column properties used by this aggregation method.
		/// </summary>
		/// <remarks>
		/// By default all property types are required as input, return a list of properties that
		/// are not of interest for improved performans in case these are not in memory.
		/// </remarks>
		internal virtual System.Collections.Generic.IList<string> ColumnPropertiesUsed => new string[0];
		/// <summary>
		/// Explicit implementation forwards to the internal virtual so derived classes can override
		/// it.
		/// </summary>
		System.Collections.Generic.IList<string> Elteno.Dxp.Data.Computations.Internals.IMetadataUsageProvider.ColumnPropertiesUsed
			=> ColumnPropertiesUsed;
		/// <summary>
		/// Aggregations never report table properties as used.
		/// </summary>
		System.Collections.Generic.IList<string> Elteno.Dxp.Data.Computations.Internals.IMetadataUsageProvider.DataTablePropertiesUsed
			=> new string[0];
	}
}
