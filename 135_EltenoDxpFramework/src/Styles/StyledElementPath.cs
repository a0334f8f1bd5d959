/*
 * Describes an element by its name, classes, pseudo-classes and its parent's path, so the whole
 * ancestor chain takes part in equality and hashing. Create builds a path from an element and
 * takes the parent's part from the parent's GetPath. Comparisons are ordinal and sensitive to the
 * order of classes. Two elements with identical descriptions all the way up the chain compare
 * equal and hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Styles
{
  internal class StyledElementPath
  {
    private static readonly string[] Empty = new string[] { };
    readonly string name;
    readonly string[] classes;
    readonly string[] pseudoClasses;
    readonly StyledElementPath parent;

    private StyledElementPath(string name, IEnumerable<string> classes, IEnumerable<string> pseudoClasses, StyledElementPath parent)
    {
      this.name = Robustness.ValidateNotNull(name);
      // Null class sequences become the shared empty array, so the equality and hashing loops
      // never see null.
      this.classes = classes == null ? Empty : classes.ToArray();
      this.pseudoClasses = pseudoClasses == null ? Empty : pseudoClasses.ToArray();
      this.parent = parent;
    }

    public StyledElementPath Parent
    {
      get { return parent; }
    }

    public static StyledElementPath Create(IStyledElement element)
    {
      if (element == null) {
        return null;
      }
      StyledElementPath parentPath = element.Parent == null ? null : element.Parent.GetPath();
      return new StyledElementPath(element.Name, element.EnumerateClasses(), element.EnumeratePseudoClasses(), parentPath);
    }

    public override int GetHashCode()
    {
      // Starts from the parent's hash, or 97 at the root, and folds in each name, class and
      // pseudo-class by multiplying by 37 and adding. Overflow wraps in the default unchecked
      // context.
      int result = parent != null ? parent.GetHashCode() : 97;
      result = result * 37 + name.GetHashCodeOrdinal();
      foreach (string c in classes) {
        result = result * 37 + c.GetHashCodeOrdinal();
      }
      foreach (string pc in pseudoClasses) {
        result = result * 37 + pc.GetHashCodeOrdinal();
      }
      return result;
    }

    public override bool Equals(object obj)
    {
      StyledElementPath otherPath = obj as StyledElementPath;
      if (otherPath == null) {
        return false;
      }
      if (!name.EqualsOrdinal(otherPath.name)) {
        return false;
      }
      if (!AreClassesEqual(classes, otherPath.classes)) {
        return false;
      }
      if (!AreClassesEqual(pseudoClasses, otherPath.pseudoClasses)) {
        return false;
      }
      // Parents are compared recursively, so two paths are equal only if every ancestor matches.
      return parent == null ? otherPath.parent == null : parent.Equals(otherPath.parent);
    }

    /// <summary>
    /// Compared position by position, so ["a","b"] and ["b","a"] are not equal.
    /// </summary>
    private static bool AreClassesEqual(string[] cs, string[] otherCs)
    {
      if (cs.Length != otherCs.Length) {
        return false;
      }
      for (int i = 0; i < cs.Length; i++) {
        if (!cs[i].EqualsOrdinal(otherCs[i])) {
          return false;
        }
      }
      return true;
    }
  }
}
