/*
 * Represents a range between two member values and hands captions, identifiers, prompt values and
 * XML off to the two endpoint MemberVariableValue objects. Serialize wraps each endpoint's
 * attributes in a named child element inside an outer element. The XML constructor reads those two
 * children back through the base Deserialize and casts the results, so the element names used in
 * both places must stay in step. ComposeVariableMdx turns the pair into an inclusive range clause
 * on the variable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    internal class IntervalMemberVariableValue : VariableValue
    {
        internal const string LocalName = "IntervalMemberVariableValue";
        private const string FromMemberLocalName = "FromMemberVariableValue";
        private const string ToMemberLocalName = "ToMemberVariableValue";

        public IntervalMemberVariableValue(MemberVariableValue fromValue, MemberVariableValue toValue)
        {
            FromMemberValue = fromValue;
            ToMemberValue = toValue;
        }

        internal IntervalMemberVariableValue(XmlElement xmlElement)
        {
            FromMemberValue = (MemberVariableValue)Deserialize(xmlElement.SelectRequiredElement(FromMemberLocalName));
            ToMemberValue = (MemberVariableValue)Deserialize(xmlElement.SelectRequiredElement(ToMemberLocalName));
        }

        public MemberVariableValue FromMemberValue { get; }

        public MemberVariableValue ToMemberValue { get; }

        public override string Caption
        {
            get
            {
                // The comparison is ordinal and case-sensitive. When both ends share the same
                // identifier the range collapses to one caption, so from "Jan" to "Jan" shows
                // "Jan" rather than "Jan - Jan".
                if (FromMemberValue.FirstIdentifier.Equals(ToMemberValue.FirstIdentifier, StringComparison.Ordinal))
                {
                    return FromMemberValue.Caption;
                }

                return FromMemberValue.Caption + " - " + ToMemberValue.Caption;
            }
        }

        public override IEnumerable<string> Identifiers => new[] { FromMemberValue.FirstIdentifier, ToMemberValue.FirstIdentifier };

        /// <summary>
        /// Indexer assignment is used rather than Add, so when both identifiers are equal the
        /// second entry overwrites the first and the result has one key instead of throwing.
        /// </summary>
        internal override IDictionary<string, string> Captions => new Dictionary<string, string>()
        {
            [FromMemberValue.FirstIdentifier] = FromMemberValue.Caption,
            [ToMemberValue.FirstIdentifier] = ToMemberValue.Caption
        };

        public override IReadOnlyList<PromptValue> ToPromptValues()
        {
            // Single throws unless each endpoint yields exactly one prompt value. The result
            // therefore always has two entries, from first and to second.
            return new[] { FromMemberValue.ToPromptValues().Single(), ToMemberValue.ToPromptValues().Single() };
        }

        public override string ToString(StandardValueDisplayFormat formatter)
        {
            return FromMemberValue.ToString(formatter) + " - " + ToMemberValue.ToString(formatter);
        }

        internal override void Serialize(XmlWriter writer)
        {
            writer.WriteStartElement(LocalName);
            writer.WriteStartElement(FromMemberLocalName);
            FromMemberValue.Serialize(writer);
            writer.WriteEndElement();
            writer.WriteStartElement(ToMemberLocalName);
            ToMemberValue.Serialize(writer);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        internal override string ComposeVariableMdx(SapBwVariableMetadata variable)
        {
            // For example, variable id V with endpoints A and B gives "V INCLUDING A : B".
            return string.Format(CultureInfo.InvariantCulture, "{0} INCLUDING {1} : {2}",
                variable.UniqueIdentifier, FromMemberValue.FirstIdentifier, ToMemberValue.FirstIdentifier);
        }
    }
}
