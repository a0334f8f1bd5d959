using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.License.Cache
{
    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.42")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://www.elteno.com/schemas/LicenseCache1.0.xsd")]
    [EltenoInternal]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class Function
    {
        private string _id;

        [EditorBrowsable(EditorBrowsableState.Never)]
        internal Function() { }

        internal Function(string id) => Id = id;

        [XmlAttribute]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string Id
        {
            get => _id;
            set => _id = value;
        }

        public override string ToString() => Id;
    }
}
