using System.Security.Permissions;
using log4net;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
  /// <summary>
  /// The registry keeping track of all extensions that have been installed.
  /// </summary>
  [EltenoInternal]
  public abstract class ExtensionRegistry : ReadOnlyService
  {
    /// <summary>
    /// Internal constructor limits subclasses to this assembly.
    /// </summary>
    internal ExtensionRegistry()
    {
    }
  }
}
