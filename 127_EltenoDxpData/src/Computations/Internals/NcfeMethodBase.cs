namespace Elteno.Dxp.Data.Computations.Internals
{
	/// <summary>
	/// Base class for column methods; return type resolution mirrors
	/// InternalAggregationMethod.GetReturnType, so keep the two in step.
	/// </summary>
	internal abstract class NcfeMethodBase : DataMethod, INcfeMethod, IMetadataUsageProvider
	{
		private readonly DataType resultType;
		private readonly Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<CalculationType> argumentTypes;

		protected NcfeMethodBase(string name, DataType resultType, Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<CalculationType> argumentTypes)
			: this(name, resultType, (Elteno.Dxp.Data.DataProperties.IDataPropertiesAccessor)null, argumentTypes)
		{
		}

		protected NcfeMethodBase(string name, DataType resultType, Elteno.Dxp.Data.DataProperties.IDataPropertiesAccessor mandatoryOutputProperties, Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<CalculationType> argumentTypes)
			: base(name, "Elteno", mandatoryOutputProperties)
		{
			this.resultType = resultType;
			this.argumentTypes = argumentTypes;
		}

		public virtual CxxDataColumn CalculateColumn(CalculationContext context, CxxDataColumn[] arguments)
		{
			// The default path expects the C++ data engine; only managed implementations override
			// this.
			throw new System.InvalidOperationException("This datamethod has a C++ dataengine implementation that should be run instead");
		}

		public virtual bool IsConstant => false;

		public override DataMethodCategory MethodCategory => DataMethodCategory.ColumnMethod;

		public Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<CalculationType> ArgumentTypes => this.argumentTypes;

		public CalculationType GetReturnType(System.Collections.Generic.IList<CalculationType> arguments)
		{
			// Copy so expansion of the variable argument leaves the stored list intact.
			var argumentTypes = new System.Collections.Generic.List<CalculationType>(this.argumentTypes);

			CalculationType variableArgsType = null;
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
				// Too few arguments means the repeatable slot was given zero times, so it is
				// removed.
				if (arguments.Count < argumentTypes.Count) // Last parameter is repeatable, but is not given any arguments.
				{
					argumentTypes.Remove(variableArgsType);
				}
				else if (variableArgsType.NestedTypes.Count > 0)
				{
					// Find the number of repeats it is enough to look at the total number of arguments.

					var index = argumentTypes.IndexOf(variableArgsType);
					// Example: 4 arguments with 2 declared types give reps = 3 insertions of the
					// nested types.
					var reps = arguments.Count - argumentTypes.Count + 1;
					// Increments once per nested type, so multi-type groups can overshoot reps and
					// then fail the count check.
					for (var i = 0; i < reps;)
					{
						// Add the nested arguments as lone types to the list of arguments.
						foreach (var t in variableArgsType.NestedTypes)
						{
							argumentTypes.Insert(index++, t);
							i++;
						}
					}

					argumentTypes.Remove(variableArgsType);
				}
			}

			if (arguments.Count != argumentTypes.Count)
			{
				return null;
			}

			var ok = true;
			var n = 0;
			foreach (var type in argumentTypes)
			{
				// Any with an undefined data type matches any Any argument whose data type is
				// defined.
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

		public DataType ResultType => this.resultType;

		/// <summary>
		/// Gets a list of data column properties used by this method.
		/// </summary>
		/// <remarks>
		/// By default all property types are required as input, return a list of properties that
		/// are not of interest for improved performans in case these are not in memory.
		/// </remarks>
		internal virtual System.Collections.Generic.IList<string> ColumnPropertiesUsed => new string[0];

		public abstract bool RowBased
		{
			get;
		}

		System.Collections.Generic.IList<string> Elteno.Dxp.Data.Computations.Internals.IMetadataUsageProvider.ColumnPropertiesUsed
			=> ColumnPropertiesUsed;

		System.Collections.Generic.IList<string> Elteno.Dxp.Data.Computations.Internals.IMetadataUsageProvider.DataTablePropertiesUsed
			=> new string[0];
	}
}
