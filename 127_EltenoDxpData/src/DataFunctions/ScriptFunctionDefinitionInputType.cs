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

namespace Elteno.Dxp.Data.DataFunctions
{
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.1")]
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [EltenoInternal]
    public enum ScriptFunctionDefinitionInputType
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        Value,
        [EditorBrowsable(EditorBrowsableState.Never)]
        Column,
        [EditorBrowsable(EditorBrowsableState.Never)]
        Table,
    }
}
