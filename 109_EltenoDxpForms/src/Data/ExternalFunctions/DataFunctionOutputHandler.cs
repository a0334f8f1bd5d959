using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Internal;
using Forms = Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
  [DoNotUseOutsideAssembly]
  internal sealed class DataFunctionOutputHandler
  {
    readonly DataFunctionOutputType key;
    readonly string name;

    /// <summary>
    /// Name is the text shown to the user; the factory passes an empty string when the key has no
    /// display text.
    /// </summary>
    internal DataFunctionOutputHandler(DataFunctionOutputType key, string name)
    {
      this.key = key;
      this.name = name;
    }

    public string Name
    {
      get { return name; }
    }

    internal DataFunctionOutputType Key
    {
      get { return key; }
    }

    /// <summary>
    /// Determines if an operator is allowed to return the result to the specified output funtion handler.
    /// </summary>
    internal bool CanHandleType(DataFunctionOutputType type)
    {
      return type == this.key;
    }
  }
}
