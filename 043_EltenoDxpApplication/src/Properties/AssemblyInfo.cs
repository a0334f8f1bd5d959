using System.Runtime.CompilerServices;

// The user-interface parts above the application layer use its internal classes (its resources among them).
[assembly: InternalsVisibleTo("Elteno.Dxp.Web")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.SharedComponents")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Access")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Main")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Loader.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Web.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Automation.Tasks")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Automation.Tasks.Views")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Automation.JobBuilder")]
[assembly: InternalsVisibleTo("Elteno.Dxp.DALDATRO.Tools")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application.IronPython27")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application.IronPython20")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application.Profiler")]
