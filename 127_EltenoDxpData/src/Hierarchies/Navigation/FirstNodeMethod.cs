/*
 * Supplies the FirstNode OVER function. The name passed to the base becomes its query operator,
 * and its return type comes from the single-argument node-tuple check.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data.Hierarchies.Navigation
{
    [DoNotUseOutsideAssembly]
    class FirstNodeMethod : NavigationMethodBase, IInsertExpression, IPublicMethod
    {
        public FirstNodeMethod() : base("FirstNode")
        {
        }

        public string Description
        {
            get { return Resources.FirstNodeMethod_Description; }
        }

        public string Section
        {
            get { return Sections.OVERFunctions; }
        }

        public string DisplayName
        {
            get { return Resources.FirstNodeMethod_DisplayName; }
        }

        public string ExpressionString
        {
            get { return " OVER (FirstNode([Axis.]))"; }
        }

        public int InsertionPoint
        {
            // Counting back three characters from the end of the template points just after
            // "Axis.", inside "[Axis.]".
            get { return -3; }
        }

        internal override CalculationType GetReturnType(IList<CalculationType> arguments)
        {
            // Any argument count other than one returns null, and so does a first argument that is
            // not a node tuple, a hierarchy or unknown.
            return GetReturnTypeNodeTuple(arguments,false);
        }
    }
}
