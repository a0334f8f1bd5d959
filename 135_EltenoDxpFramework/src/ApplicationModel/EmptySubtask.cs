using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ApplicationModel
{
  /// <summary>
  /// A progress subtask with an indeterminated amount of work to perform.
  /// </summary>
  [DoNotUseOutsideAssembly]
  internal class EmptySubtask : Subtask
  {
    /// <summary>
    /// An empty subtask with an indeterminated amount of work to perform.
    /// </summary>
    /// <param name="title">The title of the subtask.</param>
    internal EmptySubtask(string title) : base(title)
    {
    }
  }
}
