/*
 * A numeric variable value whose caption follows the current culture while its identifier and XML
 * form stay culture-invariant. Serialize writes a single attribute using XmlConvert formatting.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    internal class NumericVariableValue : VariableValue
    {
        internal const string LocalName = "NumericVariableValue";

        public NumericVariableValue(double number)
        {
            this.Number = number;
        }

        public double Number { get; }

        public override string Caption
        {
            // For example, 1.5 shows as "1,5" under a culture with a decimal comma, while
            // Identifiers still gives "1.5".
            get { return this.Number.ToString(CultureInfo.CurrentCulture); }
        }

        public override IEnumerable<string> Identifiers
        {
            get { return new[] { this.Number.ToString(CultureInfo.InvariantCulture) }; }
        }

        public override string ToString(StandardValueDisplayFormat formatter)
        {
            // The formatter is not used; the culture-formatted caption is returned as is.
            return this.Caption;
        }

        internal override void Serialize(XmlWriter writer)
        {
            writer.WriteAttributeString(LocalName, XmlConvert.ToString(Number));
        }
    }
}
