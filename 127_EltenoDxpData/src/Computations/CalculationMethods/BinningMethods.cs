/*
 * Declares the binning functions for calculated columns as method descriptors; none of them
 * computes bin values here. Four classes have a static AddMethods that appends one instance per
 * supported input data type to a caller-supplied list, and each builds QueryOperatorName from the
 * method name and the input type so that every overload gets a distinct key. These four are not
 * row-based and declare the comparer and formatter column properties they read.
 * BinBySubstringMethod is a single row-based instance with fixed String and Real arguments.
 * Display name, description and section come from resources for the public function listing.
 */
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// Bins the row value into classes of approximately the same size using the values in the Data Table
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class BinByEvenDistributionMethod : NcfeMethodBase, IPublicMethod
    {
        /// <summary>
        /// Kept only to build QueryOperatorName; the base constructor already receives the type
        /// inside the calculation types.
        /// </summary>
        private readonly DataType inputType;

        /// <summary>
        /// The first argument is a column of the input type and the second a Real; the result type
        /// is always String. This constructor is public, while the other binners' constructors are
        /// private.
        /// </summary>
        public BinByEvenDistributionMethod(DataType inputType)
            : base("BinByEvenDistribution", DataType.String, CalculationType.Columns(inputType, DataType.Real))
        {
            this.inputType = inputType;
        }

        /// <summary>
        /// Adds the method to the methodlist.
        /// </summary>
        /// <param name="dataMethods"></param>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            // Every available type except Boolean and Binary gets its own instance, so adding a
            // type to DataType.AvailableDataTypes adds an overload here automatically.
            foreach (DataType dt in DataType.AvailableDataTypes)
            {
                // Cannot bin booleans and binaries
                if (!dt.Equals(DataType.Boolean) && !dt.Equals(DataType.Binary))
                {
                    dataMethods.Add(new BinByEvenDistributionMethod(dt));
                }
            }
        }

        public override bool RowBased
        {
            get { return false; }
        }

        internal override IList<string> ColumnPropertiesUsed
        {
            // A new list is built on every get, so a caller that changes the returned list does
            // not affect later calls.
            get { return new List<string> { DataColumnProperties.DefaultProperties.Comparer, DataColumnProperties.DefaultProperties.Formatter }; }
        }

        internal override string QueryOperatorName
        {
            // Joins Name, the input type's text and Real with '$', so the key names both argument
            // types, e.g. the Date overload differs from the Integer one only in the middle part.
            get { return Name + "$" + inputType + "$" + DataType.Real; }
        }

        /// <summary>
        /// Only for internal/test usage! Do not use!
        /// Implemented only to match pattern of other non-row-based methods.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override bool CreateOperatorDefinedListComparer
        {
            get { return true; }
        }

        #region IPublicMethod Members

        public string Description
        {
            get { return Properties.Resources.BinByEvenDistribution_Description; }
        }

        public string Section
        {
            get { return Sections.BinningFunctions; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.BinByEvenDistribution_DisplayName; }
        }

        #endregion
    }


    /// <summary>
    /// Bins the row value in evenly spaced bins along the value series
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class BinByEvenIntervalsMethod : NcfeMethodBase, IPublicMethod
    {
        private readonly DataType inputType;

        /// <summary>
        /// Private, so instances exist only through AddMethods and only for the nine types listed
        /// there.
        /// </summary>
        private BinByEvenIntervalsMethod(DataType inputType)
            : base("BinByEvenIntervals", DataType.String, CalculationType.Columns(inputType, DataType.Real))
        {
            this.inputType = inputType;
        }

        public override bool RowBased
        {
            get { return false; }
        }

        internal override IList<string> ColumnPropertiesUsed
        {
            get { return new List<string> { DataColumnProperties.DefaultProperties.Comparer, DataColumnProperties.DefaultProperties.Formatter }; }
        }

        internal override string QueryOperatorName
        {
            get { return Name + "$" + inputType + "$" + DataType.Real; }
        }

        /// <summary>
        /// Only for internal/test usage! Do not use!
        /// Implemented to match pattern of other non-row-based methods.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override bool CreateOperatorDefinedListComparer
        {
            get { return true; }
        }

        /// <summary>
        /// Unlike the even-distribution and specific-limits binners, this uses a fixed list of nine
        /// date, time and numeric types rather than filtering AvailableDataTypes. String and other
        /// types get no overload, and a new type needs a new line here.
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new BinByEvenIntervalsMethod(DataType.Date));
            dataMethods.Add(new BinByEvenIntervalsMethod(DataType.DateTime));
            dataMethods.Add(new BinByEvenIntervalsMethod(DataType.Time));
            dataMethods.Add(new BinByEvenIntervalsMethod(DataType.TimeSpan));
            dataMethods.Add(new BinByEvenIntervalsMethod(DataType.Real));
            dataMethods.Add(new BinByEvenIntervalsMethod(DataType.Integer));
            dataMethods.Add(new BinByEvenIntervalsMethod(DataType.Currency));
            dataMethods.Add(new BinByEvenIntervalsMethod(DataType.LongInteger));
            dataMethods.Add(new BinByEvenIntervalsMethod(DataType.SingleReal));
        }

        #region IPublicMethod Members

        public string Description
        {
            get { return Properties.Resources.BinByEvenIntervalsMethod_Description; }
        }

        public string Section
        {
            get { return Sections.BinningFunctions; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.BinByEvenIntervalsMethod_DisplayName; }
        }

        #endregion
    }

    /// <summary>
    /// Bins the row value by specific limits
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class BinBySpecificLimitsMethod : NcfeMethodBase, IPublicMethod
    {
        private readonly DataType inputType;

        /// <summary>
        /// Arguments are described by the input type's own CalculationType followed by its
        /// MultipleArgumentsCalculationType, not by CalculationType.Columns, and there is no Real
        /// argument.
        /// </summary>
        private BinBySpecificLimitsMethod(DataType inputType)
            : base("BinBySpecificLimits", DataType.String, new ImmutableList<CalculationType>(
                inputType.CalculationType, inputType.MultipleArgumentsCalculationType))
        {
            this.inputType = inputType;
        }

        #region IPublicMethod Members

        public string DisplayName
        {
            get { return Properties.Resources.BinBySpecificLimits_DisplayName; }
        }

        public string Description
        {
            get { return Properties.Resources.BinBySpecificLimits_Description; }
        }

        public string Section
        {
            get { return Sections.BinningFunctions; }
        }

        #endregion

        public override bool RowBased
        {
            get { return false; }
        }

        internal override string QueryOperatorName
        {
            // Only the input type is appended, because this method has no fixed Real argument to
            // encode.
            get { return Name + "$" + inputType; }
        }

        /// <summary>
        /// Only for internal/test usage! Do not use!
        /// Implemented to match pattern of other non-row-based methods.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override bool CreateOperatorDefinedListComparer
        {
            get { return true; }
        }

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            // Same filter as BinByEvenDistributionMethod: one overload per available type except
            // Boolean and Binary.
            foreach (DataType dt in DataType.AvailableDataTypes)
            {
                if (!dt.Equals(DataType.Boolean) && !dt.Equals(DataType.Binary))
                {
                    dataMethods.Add(new BinBySpecificLimitsMethod(dt));
                }
            }
        }

        internal override IList<string> ColumnPropertiesUsed
        {
            get { return new List<string> { DataColumnProperties.DefaultProperties.Comparer, DataColumnProperties.DefaultProperties.Formatter }; }
        }
    }

    /// <summary>
    /// Bins by standard deviation
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class BinByStdDevMethod : NcfeMethodBase, IPublicMethod
    {
        private readonly DataType inputType;

        /// <summary>
        /// Takes three calculation types: the input type's CalculationType twice, then its
        /// MultipleArgumentsCalculationType.
        /// </summary>
        private BinByStdDevMethod(DataType inputType)
            : base("BinByStdDev", DataType.String, new ImmutableList<CalculationType>(
                inputType.CalculationType,
                inputType.CalculationType,
                inputType.MultipleArgumentsCalculationType
            ))
        {
            this.inputType = inputType;
        }

        /// <summary>
        /// Only Real and Currency get an overload; any other input type has no BinByStdDev entry.
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new BinByStdDevMethod(DataType.Real));
            dataMethods.Add(new BinByStdDevMethod(DataType.Currency));
        }

        public override bool RowBased
        {
            get { return false; }
        }

        internal override string QueryOperatorName
        {
            // Name and input type joined by '$'; with only two overloads, the two keys differ only
            // after the '$'.
            get { return Name + "$" + inputType; }
        }

        /// <summary>
        /// Only for internal/test usage! Do not use!
        /// Implemented to match pattern of other non-row-based methods.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override bool CreateOperatorDefinedListComparer
        {
            get { return true; }
        }

        internal override IList<string> ColumnPropertiesUsed
        {
            get { return new List<string> { DataColumnProperties.DefaultProperties.Comparer, DataColumnProperties.DefaultProperties.Formatter }; }
        }

        #region IPublicMethod Members

        public string Description
        {
            get { return Properties.Resources.BinByStdDevMethod_Description; }
        }

        public string Section
        {
            get { return Sections.BinningFunctions; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.BinByStdDevMethod_DisplayName; }
        }

        #endregion
    }

    /// <summary>
    /// Takes a String and a Real and returns a String. Unlike the other binners it is row-based,
    /// and only one instance exists, so QueryOperatorName is the bare name with no type suffix.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class BinBySubstringMethod : NcfeMethodBase, IPublicMethod
    {
        public BinBySubstringMethod()
            : base("BinBySubstring", DataType.String, CalculationType.Columns(DataType.String, DataType.Real))
        { }

        /// <summary>
        /// Row-based, in contrast to the four binners above, which all return false.
        /// </summary>
        public override bool RowBased => true;

        internal override string QueryOperatorName => Name;

        #region IPublicMethod Members

        public string Description
        {
            get { return Properties.Resources.BinBySubstringMethod_Description; }
        }

        public string Section
        {
            get { return Sections.BinningFunctions; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.BinBySubstringMethod_DisplayName; }
        }

        #endregion
    }
}
