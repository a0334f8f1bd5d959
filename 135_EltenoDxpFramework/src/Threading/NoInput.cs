using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.Threading
{
  /// <summary>
  /// Describes an input with no values.
  /// </summary>
  [Immutable]
  internal sealed class NoInput
  {
  }
}
