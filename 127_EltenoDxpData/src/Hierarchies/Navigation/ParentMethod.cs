/*
 * Defines the Parent OVER navigation function, with its display texts, its insertion template and
 * the base class's single-argument type check.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data.Hierarchies.Navigation
{
    [DoNotUseOutsideAssembly]
    class ParentMethod : NavigationMethodBase, IPublicMethod, IInsertExpression
    {
        public ParentMethod() : base("Parent")
        {
        }

        public string Description
        {
            get { return Resources.ParentMethod_Description; }
        }

        public string Section
        {
            get { return Sections.OVERFunctions; }
        }

        public string DisplayName
        {
            get { return Resources.ParentMethod_DisplayName; }
        }

        public string ExpressionString
        {
            get { return " OVER (Parent([Axis.]))"; }
        }

        public int InsertionPoint
        {
            // Counting back three from the end of " OVER (Parent([Axis.]))" gives the point after
            // "Axis.".
            get { return -3; }
        }

        internal override CalculationType GetReturnType(IList<CalculationType> arguments)
        {
            // Parent(x) yields a node tuple type when x is a node tuple, a hierarchy or unknown;
            // any other argument list yields null.
            return GetReturnTypeNodeTuple(arguments,false);
        }
    }
}
