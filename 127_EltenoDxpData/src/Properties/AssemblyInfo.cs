using System.Runtime.CompilerServices;

// The application and user-interface parts above the data layer use its internal classes.
[assembly: InternalsVisibleTo("Elteno.Dxp.Application")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Web")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.SharedComponents")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Data.Access")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Main")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Data.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Web.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Forms.Tests")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Automation.Tasks")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Automation.JobBuilder")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Automation.Tasks.Views")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application.IronPython27")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application.IronPython20")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Application.Profiler")]
