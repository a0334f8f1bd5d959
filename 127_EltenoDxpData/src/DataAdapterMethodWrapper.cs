namespace Elteno.Dxp.Data
{
	using System.Collections.Generic;
	using System.Linq;

	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Framework.License;
	using Elteno.Dxp.Internal.Utilities;
	using DataMethod=Elteno.Dxp.Data.Computations.DataMethod;

	/// <summary>
	/// Class that wraps an <see cref="Elteno.Dxp.Data.Access.Adapters.DataAdapterMethod"/> and provide an implementation of <see cref="Elteno.Dxp.Data.Computations.IDataMethodSignature"/> and <see cref="Elteno.Dxp.Data.Computations.IPublicMethod"/>
	/// </summary>
	internal sealed class DataAdapterMethodWrapper : IPublicMethod, IDataMethodSignature
	{
		private readonly IList<CalculationType> argumentTypes;
		private readonly DataAdapterMethod method;
		private readonly GlobalMethodRegistry globalMethodRegistry;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataAdapterMethodWrapper"/> class.
		/// </summary>
		/// <param name="method">The method to wrap.</param>
		/// <param name="globalMethodRegistry">The global method registry to use.</param>
		public DataAdapterMethodWrapper(DataAdapterMethod method, GlobalMethodRegistry globalMethodRegistry)
		{
			this.method = method;
			this.globalMethodRegistry = globalMethodRegistry;
			// Argument types are compiled once here, so later changes to the wrapped method's
			// argument types are not reflected in ArgumentTypes.
			this.argumentTypes = method.ArgumentTypes.Select(CompileArgumentType).ToList();
		}

		/// <summary>
		/// Gets the argument types.
		/// </summary>
		public IList<CalculationType> ArgumentTypes
		{
			get { return this.argumentTypes; }
		}

		/// <summary>
		/// Gets a value indicating whether a method is RC since the adapter based method never has this property.
		/// </summary>
		public bool CreateOperatorDefinedListComparer
		{
			get { return false; }
		}

		/// <summary>
		/// Gets the description of this data method.
		/// </summary>
		public string Description
		{
			get
			{
				// The adapter's own description wins; only when it is null or empty does the
				// registry supply one.
				if (!string.IsNullOrEmpty(this.method.Description))
				{
					return this.method.Description;
				}
				else
				{
					IList<DataMethod> dataMethodList;
					// When several methods share the name, only the first registered one is
					// consulted, and only if it is an IPublicMethod; otherwise the description is
					// empty.
					if (this.globalMethodRegistry.TryGetMethods(this.Name, out dataMethodList))
					{
						IPublicMethod publicMethod = dataMethodList[0] as IPublicMethod;
						if (publicMethod != null)
						{
							return publicMethod.Description;
						}
					}
				}

				return string.Empty;
			}

		}

		/// <summary>
		/// Gets the localized display name.
		/// </summary>
		public string DisplayName
		{
			get { return this.method.DisplayName; }
		}

		/// <summary>
		/// Gets a property accessor containing mandatory result properties for the method.
		/// </summary>
		/// <remarks>
		/// This property does always return <see langword="null"/> since Method objects defined in Query Servers do not have mandatory properties
		/// </remarks>
		public IDataPropertiesAccessor MandatoryResultProperties
		{
			get { return null; }
		}

		/// <summary>
		/// Gets the method category.
		/// </summary>
		/// <exception cref="EltenoException">If the method is not of a known <see cref="DataAdapterMethodCategory"/></exception>
		public DataMethodCategory MethodCategory
		{
			get
			{
				// Only Aggregation and Column map to a data method category; any other adapter
				// category makes this getter throw, so callers must not probe it for unknown
				// categories.
				switch (this.method.Category)
				{
					case DataAdapterMethodCategory.Aggregation:
						return DataMethodCategory.AggregationMethod;
					case DataAdapterMethodCategory.Column:
						return DataMethodCategory.ColumnMethod;
					default:
						throw ExceptionHelper.InvalidOperation("Attempt to use method '{0}' of unknown category: {1}", this.Name, this.method.Category);
				}
			}
		}

		/// <summary>
		/// Gets the registered name of the method.
		/// </summary>
		public string Name
		{
			get { return this.method.Name; }
		}

		/// <summary>
		/// Gets the namespace of the method.
		/// </summary>
		public string MethodNamespace
		{
			get
			{
				// Every adapter-based method reports the same fixed namespace, whatever adapter it
				// comes from.
				return "Elteno";
			}
		}

		/// <summary>
		/// Gets a value indicating whether or not the method preserves the value set.
		/// </summary>
		/// <remarks> Method objects defined in Query servers never preserves valueset.
		/// </remarks>
		public bool PreservesValueSet
		{
			get { return false; }
		}

		/// <summary>
		/// Gets whether or not this method supports the DISTINCT keyword in SQL.
		/// </summary>
		public bool SupportsDistinct
		{
			get { return this.method.SupportsDistinct; }
		}

		/// <summary>
		/// Gets the name to use as an operator in queries. If not set <code>Name</code> is returned instead.
		/// </summary>
		public string QueryOperatorName
		{
			// An empty operator name means queries fall back to Name, as the summary describes.
			get { return string.Empty; }
		}

		/// <summary>
		/// Gets whether the result of the method always should be cached or not.
		/// </summary>
		public bool AlwaysCache
		{
			get { return false; }
		}

		/// <summary>
		/// Gets the feature protecting the method.
		/// </summary>
		public ILicensedFeature RequiredLicensedFeature
		{
			get { return License.Functions.AlwaysEnabled; }
		}

		/// <summary>
		/// Gets the return data type.
		/// </summary>
		public DataType ResultType
		{
			get { return DataType.ToDataType(this.method.ResultType); }
		}

		/// <summary>
		/// Gets a value indicating whether or not the metod is a row method.
		/// </summary>
		public bool IsRowMethod
		{
			// Any category other than Aggregation counts as a row method, including categories
			// that MethodCategory rejects.
			get { return this.method.Category != DataAdapterMethodCategory.Aggregation; }
		}

		/// <summary>
		/// Gets a value indicating whether or not the method always yields the same result when evaulated.
		/// </summary>
		public bool IsConstant
		{
			get
			{
				return false;
			}
		}

        /// <summary>
        /// Gets the name of the method's section.
        /// </summary>
        public string Section
        {
            get { return method.Section; }
        }

		/// <summary>
		/// Compiles a <see cref="ArgumentType"/> into a <see cref="CalculationType"/>.
		/// </summary>
		/// <param name="arg">The <see cref="ArgumentType"/> to compile.</param>
		/// <returns>The resulting instance of <see cref="CalculationType"/>.</returns>
		internal static CalculationType CompileArgumentType(ArgumentType arg)
		{
			// Each argument shape maps to a calculation type: a plain data type maps to its
			// calculation type, an untyped argument maps to Undefined, and a nested list is
			// compiled recursively into a multiple-arguments type.
			return arg.Unwrap(
				t => DataType.ToDataType(t).CalculationType,
				() => DataType.Undefined.CalculationType,
				t => CalculationType.CreateMultipleArguments(CompileArgumentTypes(t)));
		}

		/// <summary>
		/// Compiles a collection of <see cref="ArgumentType"/> instances into <see cref="CalculationType"/> instances.
		/// </summary>
		/// <param name="args">The arguments to compile.</param>
		internal static IEnumerable<CalculationType> CompileArgumentTypes(IEnumerable<ArgumentType> args)
		{
			// The result is lazy; it is evaluated each time it is enumerated.
			return args.Select(CompileArgumentType);
		}
	}
}
