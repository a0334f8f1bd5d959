using System.Runtime.CompilerServices;

// The program's main part and the data access dialogs use the internal classes of the user interface.
[assembly: InternalsVisibleTo("Elteno.Dxp.Main")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Access")]
// The tests drive the dialogs as their callers in this assembly do.
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Main.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Automation.Tasks.Views")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Automation.JobBuilder")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application.Profiler")]
