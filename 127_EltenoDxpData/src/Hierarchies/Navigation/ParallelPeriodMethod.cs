/*
 * Registers ParallelPeriod as an OVER function with its localized texts and template. Its
 * arguments go through the base helper with no optional argument.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data.Hierarchies.Navigation
{
    [DoNotUseOutsideAssembly]
    class ParallelPeriodMethod : NavigationMethodBase, IPublicMethod, IInsertExpression
    {
        public ParallelPeriodMethod() : base("ParallelPeriod")
        {
        }

        public string Description
        {
            get { return Resources.ParallelPeriod_Description; }
        }

        public string Section
        {
            get { return Sections.OVERFunctions; }
        }

        public string DisplayName
        {
            get { return Resources.ParallelPeriod_DisplayName; }
        }

        public string ExpressionString
        {
            get { return " OVER (ParallelPeriod([Axis.]))"; }
        }

        public int InsertionPoint
        {
            // Counting back three characters from the end of the template puts this point just
            // after "Axis.", before "]))".
            get { return -3; }
        }

        internal override CalculationType GetReturnType(IList<CalculationType> arguments)
        {
            // Passing false limits the call to one argument; ParallelPeriod(x, 1) fails the check
            // and returns null.
            return GetReturnTypeNodeTuple(arguments,false);
        }
    }
}
