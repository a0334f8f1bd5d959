using System.Runtime.CompilerServices;

// The task views and the job builder use the tasks' internal classes and resources.
[assembly: InternalsVisibleTo("Elteno.Dxp.Automation.Tasks.Views")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Automation.JobBuilder")]
[assembly: InternalsVisibleTo("Elteno.Dxp.Automation.Tests")]
