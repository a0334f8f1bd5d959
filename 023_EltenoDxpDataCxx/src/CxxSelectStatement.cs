/*
 * Represents a select statement in one of two forms: a native AST handle with a lazy text
 * generator, or plain low-level query text with a zero handle. IsAst tells the executor which form
 * to send. Dispose passes the stored handle to the native free call.
 */
using System;

namespace Elteno.Dxp.Data.Cxx
{
  internal sealed class CxxSelectStatement : IDisposable
  {
    private readonly IntPtr handle;
    private readonly Func<string> stringGenerator;

    public CxxSelectStatement(IntPtr handle, Func<string> stringRepresentationGenerator)
    {
      this.handle = handle;
      stringGenerator = stringRepresentationGenerator;
    }

    public CxxSelectStatement(string lowLevelSelectExpression)
    {
      handle = IntPtr.Zero;
      stringGenerator = () => lowLevelSelectExpression;
    }

    public bool IsAst => handle != System.IntPtr.Zero;

    public IntPtr Handle => handle;

    public string Query => stringGenerator.Invoke();

    public void Dispose()
    {
      Internal.NativeMethods.Instance.SelectStatementFree(handle);
    }
  }
}
