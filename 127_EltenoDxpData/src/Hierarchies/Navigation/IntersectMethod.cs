/*
 * Defines the Intersect OVER function. Unlike its siblings, it accepts any number of arguments,
 * and it types its result as an intersection rather than a node tuple.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data.Hierarchies.Navigation
{
    [DoNotUseOutsideAssembly]
    class IntersectMethod : NavigationMethodBase, IPublicMethod, IInsertExpression
    {
        public IntersectMethod() : base("Intersect")
        {
        }

        public string Description
        {
            get { return Resources.IntersectMethod_Description; }
        }

        public string Section
        {
            get { return Sections.OVERFunctions; }
        }

        public string DisplayName
        {
            get { return Resources.IntersectMethod_DisplayName; }
        }

        public string ExpressionString
        {
            get { return " OVER (Intersect([Axis.]))"; }
        }

        public int InsertionPoint
        {
            // Uses the same -3 offset as the other templates, landing just after "Axis." in " OVER
            // (Intersect([Axis.]))".
            get { return -3; }
        }

        internal override CalculationType GetReturnType(IList<CalculationType> arguments)
        {
            // Checks each argument in turn, and the first one of another object type ends the
            // check with null. An empty list passes and still yields an intersection type.
            for (int i = 0; i < arguments.Count; i++)
            {
                // Accepting Intersection means a value typed by CreateIntersectionType, this
                // method's own result type, can be passed back in as an argument.
                if (arguments[i].ObjectType != CalculationObjectType.NodeTuple &&
                    arguments[i].ObjectType != CalculationObjectType.Unknown &&
                    arguments[i].ObjectType != CalculationObjectType.Hierarchy &&
                    arguments[i].ObjectType != CalculationObjectType.Intersection)
                {
                    return null;
                }
            }
            return CalculationType.CreateIntersectionType();
        }
    }
}
