/*
 * Holds a named list with child lists and elements, forming the tree that the portfolio saves as
 * XML. The tree is walked in pre- or post-order for elements, child lists and actions. ReadXml
 * rebuilds it using an explicit stack of open nodes, and WriteXml writes annotations, child lists
 * and elements in that order. Clone copies the whole subtree, and content equality compares name,
 * annotations, elements and child lists in order.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Elteno.Dxp.Application.Portfolio.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Portfolio.Model {
	internal class PortfolioList : PortfolioNode, IContentEquatable<PortfolioList> {
		private List<PortfolioElement> elements;
		private List<PortfolioList> lists;
		/// <summary>
		/// Set once in the constructor; a clone gets the same value through the memberwise copy.
		/// </summary>
		private Guid id;

		public PortfolioList() {
			this.id = Guid.NewGuid();
			this.Lists = new List<PortfolioList>();
			this.Elements = new List<PortfolioElement>();
			this.Name = string.Empty;
		}

		public List<PortfolioElement> Elements {
			get {
				return this.elements;
			}
			set {
				Robustness.ValidateArgumentNotNull("Elements", value);
				this.elements = value;
			}
		}

		public PortfolioList ParentList { get; set; }

		public Guid Id {
			get {
				return this.id;
			}
		}

		public List<PortfolioList> Lists {
			get {
				return this.lists;
			}
			set {
				Robustness.ValidateArgumentNotNull("Lists", value);
				this.lists = value;
			}
		}

		public virtual bool IsRoot {
			get {
				return false;
			}
		}

		public override PortfolioNodeType NodeType {
			get {
				return PortfolioNodeType.List;
			}
		}

		public override PortfolioNode Clone() {
			// The memberwise base copy shares the child collections, so Lists and Elements are
			// replaced with lists of cloned items; otherwise adding to or removing from the
			// clone's children would change the source too.
			PortfolioList result = (PortfolioList)base.Clone();
			result.Lists = CloneList<PortfolioList>(result.Lists);
			result.Elements = CloneList<PortfolioElement>(result.Elements);
			return result;
		}

		/// <summary>
		/// An index outside the elements, negative included, gives an empty string rather than an
		/// exception, and no index gives the list's own tooltip.
		/// </summary>
		public string GetTooltipText(int? elementIndex) {
			if (elementIndex.HasValue) {
				PortfolioElement element = null;
				try {
					element = this.elements[elementIndex.Value];
				} catch (ArgumentOutOfRangeException) { }
				return element?.GetTooltipText() ?? string.Empty;
			} else {
				return GetTooltipText();
			}
		}

	    /// <summary>
	    /// PostOrder yields the elements of nested lists before this list's own, and any other mode
	    /// yields the list's own elements first. Example: a list with element a and a child holding
	    /// b gives b, a for PostOrder and a, b otherwise.
	    /// </summary>
	    public override IEnumerable<PortfolioElement> GetElementsRecursively(TraversalMode traversalMode) {
	        bool depthFirst = traversalMode == TraversalMode.PostOrder;
	        if (depthFirst) {
	            foreach (PortfolioList list in this.lists) {
	                foreach (PortfolioElement element in list.GetElementsRecursively(traversalMode)) {
	                    yield return element;
	                }
	            }
	        }
	        foreach (PortfolioElement element in this.elements) {
	            yield return element;
	        }
	        if (!depthFirst) {
	            foreach (PortfolioList list in this.lists) {
	                foreach (PortfolioElement element in list.GetElementsRecursively(traversalMode)) {
	                    yield return element;
	                }
	            }
	        }
	    }

	    /// <summary>
	    /// PreOrder yields a list before its descendants, and PostOrder yields it after them.
	    /// </summary>
	    public IEnumerable<PortfolioList> GetListsRecursively(TraversalMode traversalMode) {
	        if (traversalMode == TraversalMode.PreOrder) {
	            yield return this;
	        }
	        foreach (PortfolioList list in Lists) {
	            foreach (PortfolioList subList in list.GetListsRecursively(traversalMode)) {
	                yield return subList;
	            }
	        }
	        if (traversalMode == TraversalMode.PostOrder) {
	            yield return this;
	        }
	    }

		/// <summary>
		/// Reads this list's Name from the current element, then walks the rest of the XML. current
		/// is the node receiving content, and the stack holds nodes whose element is still open; an
		/// end element pops back to the parent, or to this list when the stack is empty.
		/// </summary>
		public override void ReadXml(XmlReader reader) {
			PortfolioNode current = this;
			Stack<PortfolioNode> stack = new Stack<PortfolioNode>();
			AddProperties(current, reader);
			bool alreadyAdvanced = false;
			// CreateAnnotation reads through the annotation's end, which leaves the reader already
			// on the next node; alreadyAdvanced skips one Read so that node is not lost.
			while (alreadyAdvanced || reader.Read()) {
				alreadyAdvanced = false;
				if (reader.NodeType == XmlNodeType.EndElement) {
					if (stack.Count == 0) {
						current = this;
					} else {
						current = stack.Pop();
					}
				}
				if (reader.NodeType == XmlNodeType.Element) {
					switch (reader.Name) {
					case "Annotation":
						current.Annotations.Add(CreateAnnotation(reader));
						alreadyAdvanced = true;
						break;
					case "List":
						PortfolioList subList = new PortfolioList();
						AddProperties(subList, reader);

						// A List or Element child may sit only under a list or the root, and
						// inside an Element it makes the file count as corrupt.
						if(current.NodeType != PortfolioNodeType.List && current.NodeType != PortfolioNodeType.Root) {
							throw new CorruptListsFileException("Unable to read list file (incorrect structure).");
						}

						((PortfolioList)current).Lists.Add(subList);

						// An empty element has no end element to pop, so it is not pushed; pushing
						// it would leave the stack out of step with the XML.
						if (!reader.IsEmptyElement) {
							stack.Push(current);
							current = subList;
						}
						break;
					case "Element":
						PortfolioElement element = new PortfolioElement();
						AddProperties(element, reader);

						if (current.NodeType != PortfolioNodeType.List && current.NodeType != PortfolioNodeType.Root) {
							throw new CorruptListsFileException("Unable to read list file (incorrect structure).");
						}

						((PortfolioList)current).Elements.Add(element);

						if (!reader.IsEmptyElement) {
							stack.Push(current);
							current = element;
						}
						break;
					}
				}
			}
		}

		public override void WriteXml(XmlWriter writer) {
			this.WriteXml(writer, "List");
		}

		/// <summary>
		/// Returns true at once for the same instance; otherwise it compares the base name and
		/// annotations, then elements and child lists pairwise in order.
		/// </summary>
		public bool EqualContent(PortfolioList other) {
			if (other == null) {
				return false;
			}
			return ReferenceEquals(this, other) || base.EqualContent(other) &&
				PortfolioNode.EqualListContent(other.elements, this.elements) &&
				PortfolioNode.EqualListContent(other.lists, this.lists);
		}

		/// <summary>
		/// Only the base value and whether the collections are set feed the hash, so content-equal
		/// lists always get equal hashes.
		/// </summary>
		public override int GetContentHashCode() {
			int hashCode = base.GetContentHashCode();
			if (this.elements != null) {
				hashCode *= 37;
			}
			if (this.lists != null) {
				hashCode *= 37;
			}
			return hashCode;
		}

		/// <summary>
		/// Runs action on this list and every nested list, before the children for PreOrder and
		/// after them for PostOrder.
		/// </summary>
		internal void ForEach(Action<PortfolioList> action, TraversalMode mode = TraversalMode.PreOrder) {
			if (mode == TraversalMode.PreOrder) {
				action(this);
			}
			foreach (PortfolioList list in this.Lists) {
				list.ForEach(action, mode);
			}
			if (mode == TraversalMode.PostOrder) {
				action(this);
			}
		}

		/// <summary>
		/// The Name attribute is written only when it is not empty, and reading an element without
		/// it leaves Name as the empty string.
		/// </summary>
		protected void WriteXml(XmlWriter writer, string listElementName) {
			writer.WriteStartElement(listElementName);
			WriteProperties(writer);
			Serialize(writer, this.Annotations);
			Serialize(writer, this.Lists);
			Serialize(writer, this.Elements);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Enum.Parse throws for an unknown name, and the range check also rejects numeric strings
		/// outside String..Url, which Enum.Parse would accept. ReadElementContentAsString leaves
		/// the reader past the annotation's end element.
		/// </summary>
		private static PortfolioAnnotation CreateAnnotation(XmlReader reader) {
			PortfolioAnnotation annotation = new PortfolioAnnotation();
			reader.MoveToContent();
			string attrValue = reader.GetAttribute("Name");
			if (!string.IsNullOrEmpty(attrValue)) {
				annotation.Name = attrValue;
			}
			attrValue = reader.GetAttribute("Type");
			if (!string.IsNullOrEmpty(attrValue)) {
				annotation.Type = (PortfolioAnnotationType)Enum.Parse(typeof(PortfolioAnnotationType), attrValue);
				if (annotation.Type < PortfolioAnnotationType.String || annotation.Type > PortfolioAnnotationType.Url) {
					throw new InvalidOperationException(Localization.FormatInvariant("Incorrect value for the Annotation Type (was {0})", attrValue));
				}
			}
			annotation.Value = reader.ReadElementContentAsString();
			return annotation;
		}

		/// <summary>
		/// An empty or missing Name attribute keeps the node's existing name.
		/// </summary>
		private static void AddProperties(PortfolioNode current, XmlReader reader) {
			reader.MoveToContent();
			string attrValue = reader.GetAttribute("Name");
			if (!string.IsNullOrEmpty(attrValue)) {
				current.Name = attrValue;
			}
		}
	}
}
