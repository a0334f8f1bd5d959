/*
 * Base for list and element nodes. It holds a name and an annotation list, builds tooltip text and
 * deep-clones annotations, and it provides the content equality, hashing and XML helpers that
 * subclasses share. The setters reject null, so Name and Annotations stay non-null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Portfolio.Model {
	internal abstract class PortfolioNode : IPortfolioNode, ICloneable, IContentEquatable<PortfolioNode>, IXmlSerializable {
		/// <summary>
		/// Upper bound, in characters, on tooltip text.
		/// </summary>
		public const int MaxTooltipLength = 2048;
		private List<PortfolioAnnotation> annotations;

		public abstract PortfolioNodeType NodeType { get; }

		protected PortfolioNode() {
			this.Annotations = new List<PortfolioAnnotation>();
		}

		public List<PortfolioAnnotation> Annotations {
			get {
				return this.annotations;
			}
			set {
				Robustness.ValidateArgumentNotNull("Annotations", value);
				this.annotations = value;
			}
		}
		private string name = string.Empty;
		[DefaultValue("")]
		public string Name {
			get {
				return this.name;
			}
			set {
				Robustness.ValidateArgumentNotNull("Name", value);
				this.name = value;
			}
		}

		public abstract IEnumerable<PortfolioElement> GetElementsRecursively(TraversalMode traversalMode);

		/// <summary>
		/// MemberwiseClone shares the annotation list, so it is replaced with a list of cloned
		/// annotations; PortfolioList builds on this for its own collections.
		/// </summary>
		public virtual PortfolioNode Clone() {
			PortfolioNode result = (PortfolioNode)this.MemberwiseClone();
			result.Annotations = CloneList<PortfolioAnnotation>(result.Annotations);
			return result;
		}

		/// <summary>
		/// Puts the name first, then each annotation's display name on its own line. Appending
		/// stops once the text passes 2048 characters, and the result is cut to 2048, so a long
		/// annotation cannot make it larger. An InvalidOperationException in the loop, such as from
		/// the list changing while enumerated, yields an empty string.
		/// </summary>
		public string GetTooltipText() {
			StringBuilder builder = new StringBuilder(this.Name);
			try {
				foreach (PortfolioAnnotation annotation in this.Annotations) {
					if (builder.Length > MaxTooltipLength) {
						break;
					}
					builder.AppendLine();
					builder.Append(annotation.DisplayName);
				}
			} catch (InvalidOperationException) {
				return string.Empty;
			}
			return Strings.Truncate(builder.ToString(), MaxTooltipLength);
		}

		public override string ToString() {
			return this.Name;
		}

		public abstract void ReadXml(XmlReader reader);

		object ICloneable.Clone() {
			return this.Clone();
		}

		public bool EqualContent(PortfolioNode other) {
			if (other == null) {
				return false;
			}
			// Names compare ordinally, so names that differ only in case are unequal.
			return ReferenceEquals(this, other) ||
				EqualListContent(other.annotations, this.annotations) &&
				other.Name.EqualsOrdinal(this.Name);
		}

		public virtual int GetContentHashCode() {
			int hashCode = 23;
			if (this.annotations != null) {
				hashCode *= 37;
			}
			if (this.Name != null) {
				hashCode = hashCode * 37 + this.Name.GetHashCodeOrdinal();
			}
			return hashCode;
		}

		/// <summary>
		/// Yields element names in PostOrder, with nested lists' elements first and duplicates
		/// kept.
		/// </summary>
		public IEnumerable<string> GetNamesRecursively() {
			foreach (PortfolioElement element in GetElementsRecursively(TraversalMode.PostOrder)) {
				yield return element.Name;
			}
		}

		public XmlSchema GetSchema() {
			return null;
		}

		internal static void Serialize<T>(XmlWriter writer, IEnumerable<T> items) where T : IXmlSerializable {
			foreach (T element in items) {
				element.WriteXml(writer);
			}
		}

		/// <summary>
		/// ConvertAll keeps the order and count of the source list.
		/// </summary>
		protected static List<T> CloneList<T>(List<T> list) where T : ICloneable {
			return list.ConvertAll((T listItem) => (T)listItem.Clone());
		}

		/// <summary>
		/// Lists are equal only with the same count and each pair equal at the same index, so the
		/// same items in another order count as different.
		/// </summary>
		protected static bool EqualListContent<T>(IList<T> list1, IList<T> list2) where T : IContentEquatable<T> {
			if (list1.Count != list2.Count) {
				return false;
			}
			for (int index = 0; index < list1.Count; ++index) {
				if (!list1[index].EqualContent(list2[index])) {
					return false;
				}
			}
			return true;
		}

		protected void ReadAnnotation(XmlReader reader) {
			PortfolioAnnotation annotation = new PortfolioAnnotation();
			// ReadSubtree confines the annotation's reading to its own element.
			annotation.ReadXml(reader.ReadSubtree());
			this.Annotations.Add(annotation);
		}

		protected void ReadProperties(XmlReader reader) {
			string attrValue = reader.GetAttribute("Name");
			if (!string.IsNullOrEmpty(attrValue)) {
				this.Name = attrValue;
			}
		}

		protected void WriteProperties(XmlWriter writer) {
			if (!string.IsNullOrEmpty(this.Name)) {
				writer.WriteAttributeString("Name", this.Name);
			}
		}

		public abstract void WriteXml(XmlWriter writer);
	}
}
