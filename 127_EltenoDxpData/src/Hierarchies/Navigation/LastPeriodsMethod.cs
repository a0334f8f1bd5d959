/*
 * Defines LastPeriods, an OVER function whose count comes before the node argument. Because the
 * order differs, it runs its own argument check instead of the base helper.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data.Hierarchies.Navigation
{
    [DoNotUseOutsideAssembly]
    class LastPeriodsMethod : NavigationMethodBase, IPublicMethod, IInsertExpression
    {
        public LastPeriodsMethod() : base("LastPeriods")
        {
        }

        public string Description
        {
            get { return Resources.LastPeriods_Description; }
        }

        public string Section
        {
            get { return Sections.OVERFunctions; }
        }

        public string DisplayName
        {
            get { return Resources.LastPeriods_DisplayName; }
        }

        public string ExpressionString
        {
            get { return " OVER (LastPeriods(1, [Axis.]))"; }
        }

        public int InsertionPoint
        {
            // Counting back three lands after "Axis.", so the count 1 in the template is left in
            // place.
            get { return -3; }
        }

        internal override CalculationType GetReturnType(IList<CalculationType> arguments)
        {
            // Requires exactly two arguments: LastPeriods(1, x) goes on to the next checks, while
            // LastPeriods(x) and LastPeriods(1, x, y) return null.
            if (arguments.Count != 2)
            {
                return null;
            }
            // The count must have the Integer data type; any other data type rejects the call.
            if (arguments[0].DataType != DataType.Integer)
            {
                return null;
            }
            // Unlike Intersect, this position does not accept an Intersection argument.
            if (arguments[1].ObjectType != CalculationObjectType.NodeTuple &&
                arguments[1].ObjectType != CalculationObjectType.Unknown &&
                arguments[1].ObjectType != CalculationObjectType.Hierarchy)
            {
                return null;
            }
            return CalculationType.CreateNodeTupleType();
        }
    }
}
