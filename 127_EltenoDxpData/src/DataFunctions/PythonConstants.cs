/*
 * Holds two shared string constants, each a fixed lowercase key name.
 */
namespace Elteno.Dxp.Data.DataFunctions
{
    internal class PythonConstants
    {
        public const string ForceDebugOutput = "forcedebugoutput";
        public const string Packages = "packages";
    }
}
