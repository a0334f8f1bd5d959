/*
 * Defines the NextPeriod OVER function. Its return type check allows an integer as an optional
 * second argument besides the node argument.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data.Hierarchies.Navigation
{
    [DoNotUseOutsideAssembly]
    class NextPeriodMethod : NavigationMethodBase, IPublicMethod, IInsertExpression
    {
        public NextPeriodMethod() : base("NextPeriod")
        {
        }

        public string Description
        {
            get { return Resources.NextPeriod_Description; }
        }

        public string Section
        {
            get { return Sections.OVERFunctions; }
        }

        public string DisplayName
        {
            get { return Resources.NextPeriod_DisplayName; }
        }

        public string ExpressionString
        {
            get { return " OVER (NextPeriod([Axis.]))"; }
        }

        public int InsertionPoint
        {
            // Counting back three from the end of the template puts the insertion point after
            // "Axis.", inside the brackets.
            get { return -3; }
        }

        internal override CalculationType GetReturnType(IList<CalculationType> arguments)
        {
            // With true, both NextPeriod(x) and NextPeriod(x, 3) yield a node tuple type; three
            // arguments return null.
            return GetReturnTypeNodeTuple(arguments,true);
        }
    }
}
