using System.Reflection;

[assembly: AssemblyTitle("Elteno.Dxp.Drawing")]
[assembly: AssemblyDescription("Elteno.Dxp.Drawing")]
