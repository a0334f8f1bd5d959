/*
 * Exposes AllPrevious as an OVER navigation function with localized texts and a template. Type
 * checking is left to the shared node-tuple helper.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data.Hierarchies.Navigation
{
    [DoNotUseOutsideAssembly]
    class AllPreviousMethod : NavigationMethodBase, IPublicMethod, IInsertExpression
    {
        public AllPreviousMethod() : base("AllPrevious")
        {
        }

        public string Description
        {
            get { return Resources.AllPrevious_Description; }
        }

        public string Section
        {
            get { return Sections.OVERFunctions; }
        }

        public string DisplayName
        {
            get { return Resources.AllPrevious_DisplayName; }
        }

        public string ExpressionString
        {
            get { return " OVER (AllPrevious([Axis.]))"; }
        }

        public int InsertionPoint
        {
            // Three characters back from the end of " OVER (AllPrevious([Axis.]))" is the spot
            // after "Axis.", just before "]))".
            get { return -3; }
        }

        internal override CalculationType GetReturnType(IList<CalculationType> arguments)
        {
            // AllPrevious(x) passes the check when x is a node tuple, a hierarchy or unknown;
            // AllPrevious(x, 2) returns null.
            return GetReturnTypeNodeTuple(arguments,false);
        }
    }
}
