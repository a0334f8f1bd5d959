/*
 * Computes the inverse normal value for a whole column at once, from one to three real argument
 * columns: x, an optional mean and an optional standard deviation. It walks all rows with a single
 * cursor and reuses results through a cache keyed on x. The cache is cleared whenever the mean or
 * standard deviation changes from the previous row, or when it grows past 1000 entries. AddMethods
 * registers one instance per argument count, and the query operator name carries that count.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations.Internals.ProbabilityDistributions;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.ProbabilityMethods.CalculationMethods
{
    /// <summary>
    /// The Q version of NORMINV.
    /// </summary>
	[DoNotUseOutsideAssemblyAttribute]
    internal class QNormMethod : ColumnMethod<Double>
    {
        /// <summary>
        /// The arity this instance was registered for; it is used only to build the query operator
        /// name.
        /// </summary>
        private readonly int numArguments;

        /// <summary>
        /// The result type is Real. Argument types come from SpecifyArgumentTypes, one Real per
        /// argument.
        /// </summary>
        public QNormMethod(int numArguments)
				: base("NormInv", "Elteno", DataType.Real, false, SpecifyArgumentTypes(numArguments))
        {
            this.numArguments = numArguments;
        }

		/// <summary>
		/// Adds all calculation methods to a list of methods.
		/// </summary>
		/// <param name="dataMethods">The methods to add to.</param>
		public static void AddMethods(System.Collections.Generic.List<DataMethod> dataMethods)
        {
            // Registers three overloads of "NormInv", so calls with 1, 2 or 3 arguments each
            // resolve.
            dataMethods.Add(new QNormMethod(1));
            dataMethods.Add(new QNormMethod(2));
			dataMethods.Add(new QNormMethod(3));
        }

        /// <summary>
        /// Builds one Real calculation type per argument; for example, 2 gives [Real, Real].
        /// </summary>
        private static ImmutableList<CalculationType> SpecifyArgumentTypes(int numArguments)
        {
            var argumentTypeBuilder = new ImmutableListBuilder<CalculationType>();
            for (int i = 0; i < numArguments; i++)
            {
                argumentTypeBuilder.Add(DataType.Real.CalculationType);
            }
            return argumentTypeBuilder.Build();
        }

		/// <summary>
		/// Fills the result column.
		/// </summary>
		/// <param name="columnBuilder">The column builder.</param>
		/// <param name="rowCount">The number of rows.</param>
		/// <param name="arguments">The argument columns.</param>
		protected override void CalculateColumnCore(ColumnBuilder<Double> columnBuilder, int rowCount, System.Collections.Generic.IList<IDataColumn> arguments)
		{
            // With no rows, no cursor is built and the column builder receives no items.
            if (rowCount == 0) return;

            // Get the implementation columns of the arguments
            CxxDataColumn dataColumnImpl = DataColumn.GetImplementationColumn(arguments[0]);
            // Mean and standard deviation columns exist only when enough arguments were passed;
            // otherwise they stay null and the defaults 0 and 1 apply later.
            CxxDataColumn mean = null;
            CxxDataColumn standardDeviation = null;
            if (arguments.Count > 1)
            {
                mean = DataColumn.GetImplementationColumn(arguments[1]);
            }
            if (arguments.Count > 2)
            {
                standardDeviation = DataColumn.GetImplementationColumn(arguments[2]);
            }            

            // Setup the DataRowCursorBuilder
            DataRowCursorBuilderContext context = dataColumnImpl.CursorContext;
            IDataPropertyRegistry propertyRegistry = context.TypeCheckContext.PropertyRegistry;
            GlobalMethodRegistry globalMethodRegistry = context.TypeCheckContext.GlobalMethodRegistry;
            CxxDataColumn[] dataColumns = new CxxDataColumn[arguments.Count];            
            for (int i = 0; i < arguments.Count; i++)
            {
                dataColumns[i] = DataColumn.GetImplementationColumn(arguments[i]);
            }
            // One cursor builder spans every argument column, so a single row walk reads x, mean
            // and standard deviation for the same row.
            DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(DataRowCursorBuilderContext.CreateWithInventedTableName(propertyRegistry, globalMethodRegistry, dataColumns));

            // The value cursors are obtained from the builder before Build is called. Inside the
            // loop they are read for whichever row drc has moved to.
            ExpressionCursor<double> c1 = cursorBuilder.Create<double>(dataColumnImpl);
            ExpressionCursor<double> c2 = null, c3 = null;
            if (mean != null)            
                c2 = cursorBuilder.Create<double>(mean);            
            if (standardDeviation != null)            
                c3 = cursorBuilder.Create<double>(standardDeviation);

            // The starting values match the defaults 0 and 1, so a one-argument call never clears
            // the cache for parameter reasons.
            double cachedMean = 0;
            double cachedStdDev = 1;
            // Maps an input x to its result for the current mean and standard deviation only.
            Dictionary<double, double> known = new Dictionary<double, double>();
            
            using (DataRowCursor2 drc = cursorBuilder.Build())
            {
                while (drc.MoveNext())
                {
                    // Any invalid argument gives an invalid item. Every row still adds exactly one
                    // item, so the result column stays as long as the input.
                    if (c1.IsCurrentValueValid == false || (c2 != null && c2.IsCurrentValueValid == false) || (c3 != null && c3.IsCurrentValueValid == false))
                    {
                        columnBuilder.AddInvalidItem();
                        continue;
                    }

                    double mu = c2 == null ? 0 : c2.CurrentValue;
                    double sigma = c3 == null ? 1 : c3.CurrentValue;
                    double result;

                    // Invalidate cache on new parameters.

                    if ((cachedMean != mu) || (cachedStdDev != sigma) || (known.Count > 1000))
                    {
                        known.Clear();
                        cachedMean = mu;
                        cachedStdDev = sigma;
                    }

                    if (known.TryGetValue(c1.CurrentValue, out result))
                    {
                        columnBuilder.AddItem(result);
                    }
                    else
                    {
                        // On a cache miss, a new distribution is built from this row's mean and
                        // standard deviation.
                        NormalDistribution distribution = new NormalDistribution(mu, sigma);
                        DataValue<double> value = DataValue.Create<double>();
                        distribution.CalculateInversePValue((DataValue<double>)c1.CurrentDataValueDoNotUse, value);

                        // A null result is written as invalid and is not cached, so the same x is
                        // recomputed if it appears again.
                        if (value.IsNullValue)
                        {
                            columnBuilder.AddInvalidItem();
                        }
                        else
                        {
                            known[c1.CurrentValue] = value.ValidValue;
                            columnBuilder.AddItem(value.ValidValue);
                        }
                    }
                                        
                }
            }
        }

        #region IPulicMethod Members

		/// <summary>
		/// Gets the default description of the method.
		/// </summary>
		/// <seealso cref="Elteno.Dxp.Data.Computations.IPublicMethod.Description"/>
        public override string Description
        {
            get
            {
                return Resources.NormInvMethod_Description;
            }
        }

        /// <summary>
        /// Gets the section of the method.
        /// </summary>
        /// <seealso cref="Elteno.Dxp.Data.Computations.IPublicMethod.Section"/>
        public override string Section
        {
            get { return Sections.StatisticalFunctions; }
        }

		/// <summary>
		/// Gets the syntax of the method.
		/// </summary>
		/// <seealso cref="Elteno.Dxp.Data.Computations.IPublicMethod.DisplayName"/>
        public override string DisplayName
        {
            get
			{
            	return Resources.NormInvMethod_DisplayName;
            }
        }

        #endregion

        /// <summary>
        /// The arity suffix separates the overloads, for example "NormInv$3".
        /// </summary>
        internal override string QueryOperatorName
        {
            get { return Name + "$" + numArguments; }
        }
    }
}
