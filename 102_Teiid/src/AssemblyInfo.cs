using System;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

#region General Information

[assembly: AssemblyTitle("Elteno.Dxp.Data.Adapters.Teiid")]
[assembly: AssemblyDescription("Elteno data source connectivity plug-in for Denodo/Teiid.")]

#endregion

#region Version Information

[assembly: AssemblyVersion("62.2.19313.5940")]
[assembly: AssemblyFileVersion("62.2.19313.5940")]

#endregion

#region Configuration
#if DEBUG
[assembly: AssemblyConfiguration("DEBUG")]
#else
[assembly: AssemblyConfiguration("RELEASE")]
#endif
#endregion
