/*
 * Defines the Next OVER function, one of the navigation methods whose check also allows an
 * optional second argument.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data.Hierarchies.Navigation
{
    [DoNotUseOutsideAssembly]
    class NextMethod : NavigationMethodBase, IInsertExpression, IPublicMethod
    {
        public NextMethod() : base("Next")
        {
        }

        public string Description
        {
            get { return Resources.NextMethod_Description; }
        }

        public string Section
        {
            get { return Sections.OVERFunctions; }
        }

        public string DisplayName
        {
            get { return Resources.NextMethod_DisplayName; }
        }

        public string ExpressionString
        {
            get { return " OVER (Next([Axis.]))"; }
        }

        public int InsertionPoint
        {
            // Counting back three from the end of " OVER (Next([Axis.]))" gives the point right
            // after "Axis.".
            get { return -3; }
        }

        internal override CalculationType GetReturnType(IList<CalculationType> arguments)
        {
            // Passing true accepts Next(x) and Next(x, 2) but returns null for Next(x, "a"),
            // because the second argument must be an integer.
            return GetReturnTypeNodeTuple(arguments,true);
        }
    }
}
