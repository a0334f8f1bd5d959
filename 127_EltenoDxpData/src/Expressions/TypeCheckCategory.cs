using System;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions
{
    /* The typecheckers do both normal typechecking (e.g. checking if the operator '+' work with
     * the types of its clauses, etc), but they also do something called check categories,
     * which is used to check that clauses are either 
     * 
     * - from the same universe *and* yield the same result, e.g. column1+column2, or
     * - from the same universe *but* doesn't yield the same result, e.g. mylist.Name+mylist.Type,
     *   which becomes mylist.Name+" "+mylist.Type
     * - from two different universes that coincide (have the same number of rows), e.g.
     *   column1+mylist.Name
     * - or that the operation is ok to do regardless of universe or number of rows, e.g.
     *   $invocation.Value + 1
     * 
     * However the typechecker will for the first two say that _both_ are from the same universe
     * as well as we _know_ that they have the same number of rows. For the third and fourth
     * category it won't know _either_ way, and the clauses etc may or may not have the same 
     * number of rows.
     * 
     * In some situations, these similar output expressions could be treated differently in
     * the binding process, which is why we calculate them during the type checking process.
     */

    [DoNotUseOutsideAssembly]
    internal enum TypeCheckCategory
    {        
        /* Expressions that yields one value per row in some table, where that table
         * is either a database table or a UDS, or in other words, an in-memory data table. */
        Column, 
        /* Expressions from tables that are hierarchies can't be combined, see ParsedHierachyObject
         * for more details */
        Hierarchy
    }
}
