using System.Runtime.CompilerServices;

// The task, task view and job builder parts override and call the framework's internal members.
[assembly: InternalsVisibleTo("Elteno.Dxp.Automation.Tasks")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Automation.Tasks.Views")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Automation.JobBuilder")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Automation.Tests")]
