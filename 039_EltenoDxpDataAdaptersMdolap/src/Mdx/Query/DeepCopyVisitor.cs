namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
  /// <summary>
  /// A default visitor for creating a new copy of a MDX expression. When using 
  /// this visitor, no new expression nodes will have the same identity as the existing.
  /// </summary>
  internal sealed class DeepCopyVisitor : CopyVisitorBase
  {
    /// <summary>
    /// Copies the given MDX expression.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="obj"></param>
    /// <returns></returns>
    public static T Copy<T>(T obj) where T : Expression
    {
      // Built with copyAlways set, so every node in the result is a new instance and the input
      // tree is left untouched.
      var visitor = new DeepCopyVisitor();
      obj.Accept(visitor);
      // The cast holds as long as each Visit returns a node of the same type as the one it was
      // given, which every visitor in CopyVisitorBase does.
      return (T) visitor.Result;
    }

    private DeepCopyVisitor()
      : base(true)
    {
    }
  }
}
