using System;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// Takes no arguments, which is why the argument type list is empty, and every row gets the
    /// same constant.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class PIMethod : RowMethod<double>
    {
        public PIMethod() : base("PI", "Elteno", MethodProperties.None, ImmutableList<CalculationType>.Empty)
        {
        }

        /// <summary>
        /// A step-by-step documentation of what the method does. The description should contain enough information for advanced users to understand what the method does. See also <see cref="DataMethod.ResultType"/>.
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.PIMethod_Description; }
        }

        /// <summary>
        /// The name of the section where the method should be presented in the calculation expression builder.
        /// </summary>
        public override string Section
        {
            get { return Sections.MathFunctions; }
        }

        /// <summary>
        /// A string containing the name of the method as it should be shown to the end user. See also <see cref="Elteno.Dxp.Data.Computations.MethodDescription.ShortName"/> and <see cref="DataMethod.Name"/>.
        /// </summary>
        public override string DisplayName
        {
            get { return Properties.Resources.PIMethod_DisplayName; }
        }

        /// <summary>
        /// The query name is the method name, so a native query can compute PI as well.
        /// </summary>
        internal override string QueryOperatorName
        {
            get { return Name; }
        }

        /// <summary>
        /// The argument array is never read, because PI takes no parameters.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
        {
            result.ValidValue = Math.PI;
        }
    }
}
