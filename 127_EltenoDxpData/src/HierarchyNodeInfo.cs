/*
 * Holds an immutable pair of a key object and a value object, both set in the constructor and
 * neither checked for null.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Cursors;
namespace Elteno.Dxp.Data
{
  [DoNotUseOutsideAssembly]
  internal class HierarchyNodeInfo
  {
    private readonly object keyOf;
    private readonly object value;

    public HierarchyNodeInfo(object keyOf, object value)
    {
      this.keyOf = keyOf;
      this.value = value;
    }
    
    public object KeyOf
    {
      get { return keyOf; }
    }
    
    public object Value
    {
      get { return value; }
    }
  }
}
