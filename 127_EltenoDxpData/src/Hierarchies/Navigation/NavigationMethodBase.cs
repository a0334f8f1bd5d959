/*
 * Abstract base for the OVER navigation methods. It fixes their category and query operator name
 * and requires each one to supply GetReturnType. It also offers a shared check for node-tuple
 * arguments.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data.Hierarchies.Navigation
{
    [DoNotUseOutsideAssembly]
    abstract class NavigationMethodBase : DataMethod
    {
        /// <summary>
        /// In the overrides shown, returning null rejects an argument list and a CalculationType
        /// accepts it.
        /// </summary>
        internal abstract CalculationType GetReturnType(IList<CalculationType> arguments);

        protected internal NavigationMethodBase(string name) :
            base(name, "Elteno")
        {
        }

        public static int OptionalArgMaxSteps { get { return 1000; } }

        public override DataMethodCategory MethodCategory
        {
            get { return DataMethodCategory.NavigationMethod; }
        }

        internal override string QueryOperatorName
        {
            get { return Name; }
        }

        protected static CalculationType GetReturnTypeNodeTuple(IList<CalculationType> arguments, bool allowOptionalArgument)
        {
            // The count must be 1, or 2 when allowOptionalArgument is true. With false, a count of
            // 2 fails the second test; counts of 0 or 3 fail the first.
            if ((arguments.Count != 1 && arguments.Count != 2) || (!allowOptionalArgument && arguments.Count != 1))
            {
                return null;
            }
            if (arguments[0].ObjectType != CalculationObjectType.NodeTuple &&
                arguments[0].ObjectType != CalculationObjectType.Unknown &&
                arguments[0].ObjectType != CalculationObjectType.Hierarchy)
            {
                return null;
            }
            // Only the object type of the first argument is checked, and only the data type of the
            // optional second.
            if (arguments.Count == 2 && arguments[1].DataType != DataType.Integer)
            {
                return null;
            }
            return CalculationType.CreateNodeTupleType();
        }
    }
}
