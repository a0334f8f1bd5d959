using System.Runtime.CompilerServices;

// The tests parse command lines through the sender's internal classes.
[assembly: InternalsVisibleTo("Elteno.Dxp.Automation.ClientJobSender.Tests")]
