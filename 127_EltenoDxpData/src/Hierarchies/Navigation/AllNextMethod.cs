/*
 * Describes the AllNext navigation method. It pairs its resource texts and OVER template with the
 * base class's check for a single argument.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data.Hierarchies.Navigation
{
    [DoNotUseOutsideAssembly]
    class AllNextMethod : NavigationMethodBase, IPublicMethod, IInsertExpression
    {
        public AllNextMethod() : base("AllNext")
        {
        }

        public string Description
        {
            get { return Resources.AllNext_Description; }
        }

        public string Section
        {
            get { return Sections.OVERFunctions; }
        }

        public string DisplayName
        {
            get { return Resources.AllNext_DisplayName; }
        }

        public string ExpressionString
        {
            get { return " OVER (AllNext([Axis.]))"; }
        }

        public int InsertionPoint
        {
            // As with the other templates ending in "[Axis.]))", counting back three from the end
            // puts the insertion point right after "Axis.".
            get { return -3; }
        }

        internal override CalculationType GetReturnType(IList<CalculationType> arguments)
        {
            // With false, a second argument fails the type check and the method returns null.
            return GetReturnTypeNodeTuple(arguments,false);
        }
    }
}
