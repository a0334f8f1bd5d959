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

// The connection dialog part and the tests use the adapter's internal view model, builder and types.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Elteno.Dxp.Forms.Data.Adapters.Teiid")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Elteno.Dxp.Data.Adapters.Teiid.Tests")]
