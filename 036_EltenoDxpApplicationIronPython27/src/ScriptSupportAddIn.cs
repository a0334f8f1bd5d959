/*
 * Registers one IronPython script engine instance with the add-in's script engine registrar.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Scripting;

namespace Elteno.Dxp.Application.IronPython27
{
	class ScriptSupportAddIn : AddIn
	{
		internal override void RegisterScriptEngines(ScriptEngineRegistrar registrar)
		{
			registrar.Register(new IronPythonScriptEngine());
		}
	}
}
