/*
 * Registers LastNode among the OVER functions with its texts and template. Its arguments go
 * through the shared single-argument node-tuple helper.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data.Hierarchies.Navigation
{
    [DoNotUseOutsideAssembly]
    class LastNodeMethod : NavigationMethodBase, IInsertExpression, IPublicMethod
    {
        public LastNodeMethod() : base("LastNode")
        {
        }

        public string Description
        {
            get { return Resources.LastNodeMethod_Description; }
        }

        public string Section
        {
            get { return Sections.OVERFunctions; }
        }

        public string DisplayName
        {
            get { return Resources.LastNodeMethod_DisplayName; }
        }

        public string ExpressionString
        {
            get { return " OVER (LastNode([Axis.]))"; }
        }

        public int InsertionPoint
        {
            // Counting back three characters from the end of the template, this point sits just
            // after "Axis." inside the brackets.
            get { return -3; }
        }

        internal override CalculationType GetReturnType(IList<CalculationType> arguments)
        {
            // LastNode(x) yields a node tuple type when x is a node tuple, a hierarchy or unknown;
            // any extra argument yields null.
            return GetReturnTypeNodeTuple(arguments, false);
        }
    }
}
