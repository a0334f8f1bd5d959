using System.Linq;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataFunctions.Executors;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.SPlus;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Where a data function runs, as the data layer picks the client for its script.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class DataFunctionExecutionTests
	{
		/// <summary>
		/// On the installed client with a Python interpreter set, a trusted Python script runs on
		/// that interpreter: it needs no Python service of a server (none is reachable here).
		/// </summary>
		[Fact]
		public void APythonScriptRunsOnTheInstalledClientsInterpreter()
		{
			DataDocument.Run(document =>
			{
				var context = new ImportContext(document);
				context.GetService<DataFunctionSettings>().CustomPythonFilename = "python3";
				var python = (PythonScriptExecutor)context.GetService<FunctionExecutorRegistry>()[DataFunctionExecutorTypeIdentifiers.PythonScriptExecutor];
				DataFunctionDefinition script = new DataFunctionDefinitionBuilder("Twice", DataFunctionExecutorTypeIdentifiers.PythonScriptExecutor).Build();

				Assert.Empty(python.GetPromptRequests(context, script).ToList());
			});
		}
	}
}
