/*
 * Declares the public FiscalBinByDateTime binning method, registered once each for Date, DateTime
 * and Time input. Each variant returns a String and takes four arguments: a column of its input
 * type, a String and two Integers. The query operator name joins the method name and the input
 * type with a dollar sign, which tells the three registrations apart. Each variant reports itself
 * as not row based and lists Comparer and Formatter as the column properties it uses. Its
 * description and display name come from localized resources, and it is listed under the binning
 * functions section.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Methods.BinningMethods
{
    /// <summary>
    /// Method to bin by fiscal date, using various breaks.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class FiscalBinByDateTime : NcfeMethodBase, IPublicMethod
    {
        private readonly DataType inputType;

        /// <summary>
        /// Private, so instances come only from AddMethods, one for each supported input type.
        /// </summary>
        private FiscalBinByDateTime(DataType inputType)
            : base("FiscalBinByDateTime", DataType.String, SpecifyArgumentTypes(inputType))
        {
            this.inputType = inputType;
        }

        public override bool RowBased
        {
            get { return false; }
        }

        public string Description
        {
            get { return Properties.Resources.FiscalBinByDateTime_Description; }
        }

        public string Section
        {
            get { return Computations.Sections.BinningFunctions; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.FiscalBinByDateTime_DisplayName; }
        }

        /// <summary>
        /// Builds a new list on each call, so a caller that changes it does not affect later calls.
        /// </summary>
        internal override IList<string> ColumnPropertiesUsed
        {
            get
            {
                return new List<string>
                {
                    "Comparer",
                    "Formatter"
                };
            }
        }

        internal override string QueryOperatorName
        {
            get { return "FiscalBinByDateTime$" + this.inputType; }
        }

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new FiscalBinByDateTime(DataType.Date));
            dataMethods.Add(new FiscalBinByDateTime(DataType.DateTime));
            dataMethods.Add(new FiscalBinByDateTime(DataType.Time));
        }

        private static ImmutableList<CalculationType> SpecifyArgumentTypes(DataType inputType)
        {
            return CalculationType.Columns(inputType, DataType.String, DataType.Integer, DataType.Integer);
        }
    }
}
