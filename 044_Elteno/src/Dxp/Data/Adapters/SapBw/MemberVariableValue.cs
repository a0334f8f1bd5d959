/*
 * A single member chosen for a variable, made of an identifier, a caption and an optional path of
 * strings. Serialize writes the identifier and caption as attributes, and each path entry as a
 * child element, onto whatever element the caller has already opened. The XML constructor reads
 * the same names back, so the enclosing element belongs to the caller.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    internal class MemberVariableValue : VariableValue
    {
        internal const string ValueLocalName = "MemberVariableValue";
        private const string CaptionLocalName = "MemberVariableValueCaption";
        private const string PathLocalName = "MemberVariableValuePath";

        public MemberVariableValue(string identifier, string caption, IEnumerable<string> path = null)
        {
            this.identifier = identifier;
            // A null caption is stored as empty, so Caption never returns null.
            this.caption = caption ?? String.Empty;
            // The path is copied into a new list, so later changes to the caller's sequence do not
            // show here; a null path becomes an empty array.
            this.path = path == null ? (IReadOnlyList<string>)Array.Empty<string>() : new List<string>(path);
        }

        public MemberVariableValue(XmlElement xmlElement)
        {
            // XmlElement.GetAttribute returns an empty string when the attribute is absent, so
            // missing attributes give empty identifier or caption rather than null.
            this.identifier = xmlElement.GetAttribute(ValueLocalName);
            this.caption = xmlElement.GetAttribute(CaptionLocalName);

            var list = new List<string>();
            this.path = list;
            foreach (XmlElement element in xmlElement.SelectElements(PathLocalName))
            {
                list.Add(element.InnerText);
            }
        }

        private readonly string identifier;
        private readonly string caption;
        private readonly IReadOnlyList<string> path;

        public override string Caption
        {
            get { return this.caption; }
        }

        public override IEnumerable<string> Identifiers
        {
            get { return new[] { this.identifier }; }
        }

        public override IEnumerable<string> Path
        {
            get { return this.path; }
        }

        public override string ToString(StandardValueDisplayFormat formatter)
        {
            // The formatter decides how caption and identifier are combined for display.
            return formatter.Format(this.Caption, this.FirstIdentifier);
        }

        internal override void Serialize(XmlWriter writer)
        {
            writer.WriteAttributeString(ValueLocalName, this.identifier);
            writer.WriteAttributeString(CaptionLocalName, this.caption);
            foreach (string path in this.path)
            {
                writer.WriteElementString(PathLocalName, path);
            }
        }
    }
}
