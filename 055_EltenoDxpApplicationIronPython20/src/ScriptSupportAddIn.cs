/*
 * Adds IronPython support to the add-in system by registering one new IronPythonScriptEngine per
 * registration call.
 */
using Elteno.Dxp.Application.Extension;

namespace Elteno.Dxp.Application.IronPython20
{
    internal class ScriptSupportAddIn : AddIn
    {
        internal override void RegisterScriptEngines(AddIn.ScriptEngineRegistrar registrar)
        {
            registrar.Register(new IronPythonScriptEngine());
        }
    }
}
