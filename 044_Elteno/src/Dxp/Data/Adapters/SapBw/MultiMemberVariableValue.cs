/*
 * A set of member values chosen together for one variable. Caption, display text and MDX are built
 * by joining each member's own result in list order, and Captions maps each identifier to its
 * caption. Serialize wraps every member in its own element inside an outer element. The XML
 * constructor walks the outer element's child nodes, passes each to the base Deserialize and casts
 * the result to MemberVariableValue.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    internal class MultiMemberVariableValue : VariableValue
    {
        internal const string LocalName = "MultiMemberVariableValue";
        private const string MemberVariableValueLocalName = "MemberVariableValue";

        public MultiMemberVariableValue(IList<MemberVariableValue> memberVariableValues)
        {
            // The caller's list is stored by reference, not copied, so later changes to it show
            // here.
            this.MemberValues = memberVariableValues;
        }

        internal MultiMemberVariableValue(XmlElement xmlElement)
        {
            this.MemberValues = new List<MemberVariableValue>();
            // Every child node is cast to XmlElement, so the outer element must contain only
            // element children.
            foreach (XmlElement element in xmlElement.ChildNodes)
            {
                this.MemberValues.Add((MemberVariableValue)Deserialize(element));
            }
        }

        public override string Caption
        {
            get { return string.Join(", ", this.MemberValues.Select(mv => mv.Caption)); }
        }

        public override IEnumerable<string> Identifiers
        {
            get { return this.MemberValues.Select(mv => mv.FirstIdentifier); }
        }

        public IList<MemberVariableValue> MemberValues { get; }

        internal override IDictionary<string, string> Captions
        {
            get
            {
                var result = new Dictionary<string, string>();
                foreach (MemberVariableValue value in this.MemberValues)
                {
                    // Duplicate identifiers collapse to one entry, with the last member's caption
                    // kept.
                    result[value.FirstIdentifier] = value.Caption;
                }

                return result;
            }
        }

        public override IReadOnlyList<PromptValue> ToPromptValues()
        {
            // Flattens every member's prompt values into one list, keeping member order.
            return this.MemberValues.SelectMany(mv => mv.ToPromptValues()).ToList();
        }

        public override string ToString(StandardValueDisplayFormat formatter)
        {
            return string.Join(", ", this.MemberValues.Select(mv => mv.ToString(formatter)));
        }

        internal override void Serialize(XmlWriter writer)
        {
            writer.WriteStartElement(LocalName);
            foreach (MemberVariableValue memberValue in this.MemberValues)
            {
                writer.WriteStartElement(MemberVariableValueLocalName);
                memberValue.Serialize(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        internal override string ComposeVariableMdx(SapBwVariableMetadata variable)
        {
            // Each member's clause comes from the base ComposeVariableMdx and is joined with
            // single spaces; an empty list gives an empty string.
            return string.Join(" ", this.MemberValues.Select(mv => mv.ComposeVariableMdx(variable)));
        }
    }
}
