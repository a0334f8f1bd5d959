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
    [EltenoInternalAttribute()]
    public enum ScriptFunctionDefinitionLanguage
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        SPlus,
        [EditorBrowsable(EditorBrowsableState.Never)]
        DALDATRO,
        [EditorBrowsable(EditorBrowsableState.Never)]
        MATLAB,
        [EditorBrowsable(EditorBrowsableState.Never)]
        SAS,
        [EditorBrowsable(EditorBrowsableState.Never)]
        R,
        [EditorBrowsable(EditorBrowsableState.Never)]
        Python,
    }
}
