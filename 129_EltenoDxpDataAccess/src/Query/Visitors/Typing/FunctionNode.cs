/*
 * Solves the type of a function call in a type expression tree by choosing among the overloads
 * that ExternalTypeArbiter.TryGetFunction returns for the function's name. TrySolve first types
 * any unsolved argument nodes on their own. It then looks for an overload whose parameter types
 * equal the argument types, scores the remaining overloads by how many arguments fit without
 * conversion, and finally falls back to the first overload. Once an overload is chosen, argument
 * nodes that do not already carry its parameter type are re-solved against that type, which can
 * give them an explicit cast. CompareTo orders function nodes by their argument nodes.
 */
namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
    using System.Collections.Generic;

    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal class FunctionNode : TypeExpressionNode
    {
        /// <summary>
        /// Wraps the single argument in a one-element list for the general constructor.
        /// </summary>
        public FunctionNode(string functionName, TypeExpressionNode parameterNode)
            : this(functionName, new List<TypeExpressionNode>(1) { parameterNode })
        {
        }

        /// <summary>
        /// Wraps both arguments, in call order, in a two-element list.
        /// </summary>
        public FunctionNode(string functionName, TypeExpressionNode firstParameterNode, TypeExpressionNode secondParameterNode)
            : this(functionName, new List<TypeExpressionNode>(2) { firstParameterNode, secondParameterNode })
        {
        }

        /// <summary>
        /// The list is stored as given, not copied, so later changes a caller makes to it also
        /// change this node's arguments. Its order is the order used when matching overload
        /// parameters.
        /// </summary>
        public FunctionNode(string functionName, IList<TypeExpressionNode> parameterTypes)
        {
            this.Name = functionName;
            this.Parameters = parameterTypes;
        }

        public string Name
        {
            get;
            private set;
        }

        public IList<TypeExpressionNode> Parameters
        {
            get;
            private set;
        }

        internal override bool TrySolve(ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType)
        {
            // Holds one entry per argument, in argument order. An entry stays null when the
            // argument node could not be typed without a suggestion.
            List<ExternalTypeInfo> actualTypes = new List<ExternalTypeInfo>(this.Parameters.Count);

            foreach (TypeExpressionNode node in this.Parameters)
            {
                ExternalTypeInfo childType;
                string childDataType;

                // Argument nodes that already have a ResultType are not solved again, so a type
                // set by an earlier pass is kept. A node whose context-free solve fails keeps a
                // null type and is retried against an overload's parameter type further down.
                if (node.ResultType == null && node.TrySolve(null, typeArbiter, out childType, out childDataType))
                {
                    node.ResultType = childType;
                    node.ExplicitCastDataType = childDataType;
                }

                actualTypes.Add(node.ResultType);
            }

            IList<FunctionType> schema;
            // An unknown function name fails the whole node and clears any type this node held.
            if (!typeArbiter.TryGetFunction(this.Name, out schema))
            {
                resultType = this.ResultType = null;
                explicitCastDataType = this.ExplicitCastDataType = null;
                return false;
            }

            // The suggested type only fills the return slot of this comparison signature.
            // HasSameArgumentTypesAs looks at parameter types alone, so the suggestion does not
            // influence which overload is picked.
            FunctionType actualType = new FunctionType(actualTypes, suggestedType);

            // Find functions with an exact argument type match.
            foreach (FunctionType functionType in schema)
            {
                // The first overload in schema order whose parameter count and types equal the
                // argument types wins, and any null argument type rules this step out. Arguments
                // keep their current types and casts.
                if (functionType.HasSameArgumentTypesAs(actualType))
                {
                    resultType = this.ResultType = functionType.ReturnType;
                    explicitCastDataType = this.ExplicitCastDataType = null;
                    return true;
                }
            }

            // Tracks the running best overload and its scores. Because the counts start at zero,
            // an overload with no exact or subtype matches and no implicit casts is never picked.
            FunctionType bestSoFar = null;
            int matchesSoFar = 0;
            int subtypesSoFar = 0;
            int implicitCastsSoFar = 0;

            // No exact match of argument types exists, prefer types that allow most argument types to match without convertion i.e. passes as subtype or non explicitly casted.
            foreach (FunctionType functionType in schema)
            {
                using (IEnumerator<ExternalTypeInfo> actual = actualTypes.GetEnumerator())
                using (IEnumerator<ExternalTypeInfo> expected = functionType.ParameterTypes.GetEnumerator())
                {
                    int matches = 0;
                    int subtypes = 0;
                    int implicitCasts = 0;
                    bool success = true;
                    // Pairs are compared only until either list runs out.
                    while (actual.MoveNext() && expected.MoveNext())
                    {
                        // A null entry from an unsolved child scores nothing here; it is solved
                        // against the expected type once an overload is chosen.
                        if (actual.Current == null)
                        {
                            continue;
                        }

                        // Each typed argument falls into one bucket: equal type, subtype of the
                        // parameter, convertible, or not convertible.
                        if (actual.Current.StructuralCompareTo(expected.Current) == 0)
                        {
                            matches += 1;
                        }
                        else if (typeArbiter.IsSubtype(actual.Current, expected.Current))
                        {
                            subtypes += 1;
                        }
                        else
                        {
                            ExternalTypeInfo resultingType;
                            string dataType;
                            // A conversion that needs an explicit cast (a non-empty dataType) is
                            // allowed but earns no score. An argument that cannot be converted at
                            // all rules the overload out.
                            if (typeArbiter.TryConvert(actual.Current, expected.Current, out resultingType, out dataType))
                            {
                                if (string.IsNullOrEmpty(dataType))
                                {
                                    implicitCasts += 1;
                                }
                            }
                            else
                            {
                                success = false;
                                break;
                            }
                        }
                    }

                    if (success)
                    {
                        // value "less" than zero is our best type so far
                        int value = matchesSoFar + subtypesSoFar - (matches + subtypes);

                        if (value < 0 || (value == 0 && implicitCasts > implicitCastsSoFar))
                        {
                            bestSoFar = functionType;
                            matchesSoFar = matches;
                            subtypesSoFar = subtypes;
                            implicitCastsSoFar = implicitCasts;
                        }
                    }
                }
            }

            if (bestSoFar != null)
            {
                using (IEnumerator<ExternalTypeInfo> expected = bestSoFar.ParameterTypes.GetEnumerator())
                using (IEnumerator<TypeExpressionNode> actual = this.Parameters.GetEnumerator())
                {
                    // Arguments with no type, or with a type different from the chosen parameter
                    // type, are re-solved with that parameter type as the suggestion. This is
                    // where a child can gain an ExplicitCastDataType.
                    while (expected.MoveNext() && actual.MoveNext())
                    {
                        TypeExpressionNode node = actual.Current;

                        if (node.ResultType == null || node.ResultType.StructuralCompareTo(expected.Current) != 0)
                        {
                            ExternalTypeInfo childType;
                            string childDataType;

                            // A child that cannot be typed as the parameter fails this node.
                            // Children already re-solved earlier in the loop keep their new types.
                            if (node.TrySolve(expected.Current, typeArbiter, out childType, out childDataType))
                            {
                                node.ResultType = childType;
                                node.ExplicitCastDataType = childDataType;
                            }
                            else
                            {
                                resultType = this.ResultType = null;
                                explicitCastDataType = this.ExplicitCastDataType = null;
                                return false;
                            }
                        }
                    }
                }

                // The call itself never gets a cast here; any casting is applied to its arguments.
                resultType = this.ResultType = bestSoFar.ReturnType;
                explicitCastDataType = this.ExplicitCastDataType = null;
                return true;
            }

            // No exact match of argument types exists, pick any variant and try to inject casts (likely to fail but worth a shot).
            foreach (FunctionType functionType in schema)
            {
                // Reached only when no overload scored. A failing argument returns false at once,
                // so only the first overload in schema order is actually tried.
                using (IEnumerator<ExternalTypeInfo> expected = functionType.ParameterTypes.GetEnumerator())
                using (IEnumerator<TypeExpressionNode> actual = this.Parameters.GetEnumerator())
                {
                    while (expected.MoveNext() && actual.MoveNext())
                    {
                        TypeExpressionNode node = actual.Current;

                        if (node.ResultType == null || node.ResultType.StructuralCompareTo(expected.Current) != 0)
                        {
                            ExternalTypeInfo childType;
                            string childDataType;

                            if (node.TrySolve(expected.Current, typeArbiter, out childType, out childDataType))
                            {
                                node.ResultType = childType;
                                node.ExplicitCastDataType = childDataType;
                            }
                            else
                            {
                                resultType = this.ResultType = null;
                                explicitCastDataType = this.ExplicitCastDataType = null;
                                return false;
                            }
                        }
                    }
                }

                resultType = this.ResultType = functionType.ReturnType;
                explicitCastDataType = this.ExplicitCastDataType = null;
                return true;
            }

            // An empty overload list ends here.
            resultType = this.ResultType = null;
            explicitCastDataType = this.ExplicitCastDataType = null;
            return false;
        }

        internal override int CompareTo(TypeExpressionNode right)
        {
            // LexicalCompareTypeWith is consulted first. When it returns 0, right is cast to
            // FunctionNode, and a right node of another class would throw InvalidCastException.
            int result = this.LexicalCompareTypeWith(right);
            if (0 != result)
            {
                return result;
            }

            return this.CompareTo((FunctionNode)right);
        }

        private int CompareTo(FunctionNode right)
        {
            // Beyond LexicalCompareTypeWith, ordering uses only the arguments. Fewer arguments
            // sort first (for example, 2 against 3 gives -1), and otherwise the first unequal pair
            // of argument nodes decides.
            int result = this.Parameters.Count - right.Parameters.Count;
            if (0 != result)
            {
                return result;
            }

            using (IEnumerator<TypeExpressionNode> left = this.Parameters.GetEnumerator())
            using (IEnumerator<TypeExpressionNode> rightTypes = right.Parameters.GetEnumerator())
            {
                while (left.MoveNext() && rightTypes.MoveNext())
                {
                    result = left.Current.CompareTo(rightTypes.Current);
                    if (0 != result)
                    {
                        return result;
                    }
                }
            }

            return 0;
        }
    }
}
