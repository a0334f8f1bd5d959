using System.Runtime.CompilerServices;

// Elteno.Dxp.Framework saves assembly bindings through the internal AssemblyBinding.SaveAssemblyBindingsToFile.
[assembly: InternalsVisibleTo("Elteno.Dxp.Framework")]
[assembly: InternalsVisibleTo("Elteno.Dxp.SubProcess")]
