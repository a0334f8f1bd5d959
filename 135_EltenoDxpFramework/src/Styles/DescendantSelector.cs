/*
 * Matches a styled element when the child selector matches it and the ancestor selector matches
 * some element on its parent chain. It renders as both parts joined by a space. Path length and
 * class counts add both parts, the matched element name comes from the child and the first element
 * name from the ancestor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Styles;

[ImmutableObject(true)]
internal class DescendantSelector : Selector {
  private readonly Selector ancestorSelector;
  private readonly Selector childSelector;

  public DescendantSelector(Selector ancestorSelector, Selector childSelector) {
    Robustness.ValidateArgumentNotNull(nameof(ancestorSelector), ancestorSelector);
    Robustness.ValidateArgumentNotNull(nameof(childSelector), childSelector);
    this.ancestorSelector = ancestorSelector;
    this.childSelector = childSelector;
  }

  public override bool CanMatch(IStyledElement element, List<KeyValuePair<IStyledElement, TypeSelector>> matchingTypeSelectors) {
    // The child is tested first, so the parent walk runs only for elements that can match at all.
    if (!childSelector.CanMatch(element, matchingTypeSelectors)) {
      return false;
    }
    // Starts at the parent, so an element never counts as its own ancestor, and stops after the
    // root, whose Parent is null.
    for (IStyledElement parent = element.Parent; parent != null; parent = parent.Parent) {
      if (ancestorSelector.CanMatch(parent, matchingTypeSelectors)) {
        return true;
      }
    }
    return false;
  }

  public override void AppendHtmlCssSelectorCore(StringBuilder builder) {
    ancestorSelector.AppendHtmlCssSelectorCore(builder);
    builder.Append(' ');
    childSelector.AppendHtmlCssSelectorCore(builder);
  }

  public override bool Equals(object obj) {
    DescendantSelector other = obj as DescendantSelector;
    if (other == null) {
      return false;
    }
    return this.ancestorSelector.Equals(other.ancestorSelector) && this.childSelector.Equals(other.childSelector);
  }

  public override int GetHashCode() {
    // Scaling the ancestor hash by 397 makes the order of the two parts count, so swapped pairs
    // usually hash differently.
    return ancestorSelector.GetHashCode() * 397 + childSelector.GetHashCode();
  }

  protected override int PathLengthCore() {
    return ancestorSelector.PathLength + childSelector.PathLength;
  }

  protected override string GetMatchedElementNameCore() {
    return childSelector.MatchedElementName;
  }

  protected override string GetFirstElementNameCore() {
    return ancestorSelector.FirstElementName;
  }

  protected override int CountClassesOrPseudoClassesCore() {
    return childSelector.CountClassesOrPseudoClasses + ancestorSelector.CountClassesOrPseudoClasses;
  }
}
