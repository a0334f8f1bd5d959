/*
 * Declares a two-member internal enum that tells public from private visibility. Besides internal
 * access, it carries the DoNotUseOutsideAssembly attribute.
 */
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Defines how the library is shown in different context
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute()]
    internal enum TypeIdentifierVisibility
    {
        /// <summary>
        /// Public comes first and so has value 0, which is also what
        /// default(TypeIdentifierVisibility) yields; Private is 1.
        /// </summary>
        Public, Private
    }
}
