/*
 * Marks the top of the list tree: it reports itself as root and is written as a "Lists" element
 * rather than "List". Its Root node type lets ReadXml place lists and elements directly under it.
 */
using System.Xml;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Portfolio.Model {
	internal class PortfolioRoot : PortfolioList, IContentEquatable<PortfolioRoot> {
		public override bool IsRoot {
			get {
				return true;
			}
		}
		public override PortfolioNodeType NodeType {
			get {
				return PortfolioNodeType.Root;
			}
		}

		public override void WriteXml(XmlWriter writer) {
			this.WriteXml(writer, "Lists");
		}

		public bool EqualContent(PortfolioRoot other) {
			return base.EqualContent(other);
		}
	}
}
