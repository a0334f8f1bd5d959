using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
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
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.1")]
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [EltenoInternal]
    public enum ScriptFunctionDefinitionOutputType
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        Value,
        [EditorBrowsable(EditorBrowsableState.Never)]
        Column,
        [EditorBrowsable(EditorBrowsableState.Never)]
        Table,
    }
}
