/*
 * Defines the navigation method registered as NavigatePeriod. It checks its three or four
 * arguments by hand: a hierarchy, then an integer or string, then an integer, and optionally one
 * more integer or string.
 */
using Elteno.Dxp.Data.Properties;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data.Hierarchies.Navigation
{
    [DoNotUseOutsideAssembly]
    class NavigateMethod : NavigationMethodBase, IInsertExpression, IPublicMethod
    {
        public NavigateMethod() : base("NavigatePeriod")
        {
        }

        public string Description
        {
            get { return Resources.NavigateMethod_Description; }
        }

        public string Section
        {
            get { return Sections.OVERFunctions; }
        }

        public string DisplayName
        {
            get { return Resources.NavigateMethod_DisplayName; }
        }

        public string ExpressionString
        {
            get { return " OVER (NavigatePeriod([Axis.], 1, -1, 1))"; }
        }

        public int InsertionPoint
        {
            // The template has four arguments, so the offset must skip the thirteen characters of
            // "], 1, -1, 1))" to reach the point just after "Axis.".
            get { return -13; }
        }

        internal override CalculationType GetReturnType(IList<CalculationType> arguments)
        {
            // This guard also ensures that arguments[2] exists before the checks below use it.
            if (arguments.Count != 3 && arguments.Count != 4)
            {
                return null;
            }
            // Only a Hierarchy passes here; node tuples and unknown types, which the other methods
            // accept, are rejected.
            if (arguments[0].ObjectType != CalculationObjectType.Hierarchy)
            {
                return null;
            }
            if (arguments[2].DataType != DataType.Integer)
            {
                return null;
            }
            // In the template NavigatePeriod([Axis.], 1, -1, 1), this second argument 1 passes as
            // an integer, and a string would pass as well.
            if (arguments[1].DataType != DataType.Integer && arguments[1].DataType != DataType.String)
            {
                return null;
            }
            if (arguments.Count == 4 && arguments[3].DataType != DataType.Integer && arguments[3].DataType != DataType.String)
            {
                return null;
            }
            return CalculationType.CreateNodeTupleType();
        }
    }
}
