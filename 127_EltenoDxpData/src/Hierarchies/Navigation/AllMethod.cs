/*
 * Defines the All navigation method. It holds fixed texts for listing it among the OVER functions,
 * a template to insert, and a return type check done by the base helper.
 */
using Elteno.Dxp.Data.Properties;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data.Hierarchies.Navigation
{
    [DoNotUseOutsideAssembly]
    class AllMethod : NavigationMethodBase, IInsertExpression, IPublicMethod
    {
        public AllMethod() : base("All")
        {
        }

        public string Description
        {
            get { return Resources.AllMethod_Description; }
        }

        public string Section
        {
            get { return Sections.OVERFunctions; }
        }

        public string DisplayName
        {
            get { return Resources.AllMethod_DisplayName; }
        }

        public string ExpressionString
        {
            get { return " OVER (All([Axis.]))"; }
        }

        /// <summary>
        /// Counting back three characters from the end of ExpressionString puts this point just
        /// after "Axis." inside the brackets.
        /// </summary>
        public int InsertionPoint
        {
            get { return -3; }
        }

        /// <summary>
        /// Passing false allows exactly one argument, which must be a node tuple, a hierarchy or
        /// unknown; any other argument list returns null.
        /// </summary>
        internal override CalculationType GetReturnType(IList<CalculationType> arguments)
        {
            return GetReturnTypeNodeTuple(arguments, false);
        }
    }
}
